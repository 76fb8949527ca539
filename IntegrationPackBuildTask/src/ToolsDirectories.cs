/*
 * Holds the working and WiX directory paths taken from the WorkingDirectory and WixDirectory
 * metadata of one MSBuild item. Paths are stored exactly as given. BuildIntegrationPack later
 * makes the working directory absolute but passes the WiX directory on unchanged.
 */
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;

namespace IntegrationPackBuildTask
{
    public class ToolsDirectories
    {
        private static readonly string workingDirMetaName = "WorkingDirectory";
        private static readonly string wixDirMetaName = "WixDirectory";
        
        /// <summary>
        /// Puth to working directory where will located integration pack
        /// </summary>
        private string workingDirectory;
        public string WorkingDirectory
        {
            get
            {
                return this.workingDirectory;
            }
            set
            {
                this.workingDirectory= value;
            }
        }
        
        /// <summary>
        /// Path to directory with wix tool
        /// </summary>
        private string wixDirectory;
        public string WixDirectory
        {
            get
            {
                return this.wixDirectory;
            }
            set
            {
                this.wixDirectory = value;
            }
        }

        /// <summary>
        /// A null item leaves both paths null. Absent metadata yields empty strings instead,
        /// because GetMetadata never returns null for a missing name.
        /// </summary>
        public ToolsDirectories(ITaskItem value)
        {
            if (value != null)
            {
                this.WorkingDirectory = value.GetMetadata(workingDirMetaName);
                this.WixDirectory = value.GetMetadata(wixDirMetaName);
            }
        }
    }
}
