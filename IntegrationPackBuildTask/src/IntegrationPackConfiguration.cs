/*
 * Reads integration pack settings from the metadata of one MSBuild item into typed properties. The
 * constructor copies product name, company and pack file name as strings. It wraps the category
 * name and an icon-derived appearance in a Category, and parses the version text into IpVersion
 * through OrchestratorModelHelper. A null item leaves every property unset. The resource file is
 * kept only when its absolute path exists on disk, and it is then also stored on the category.
 */
using System;

namespace IntegrationPackBuildTask
{
    public class IntegrationPackConfiguration
    {
        private static readonly string productNameMeta = "ProductName";
        private static readonly string categoryNameMeta = "CategoryName";
        private static readonly string versionMeta = "Version";
        private static readonly string companyMeta = "Company";
        private static readonly string eulaFileMeta = "EULAfile";
        private static readonly string resourceFileMeta = "ResourceFile";
        private static readonly string packFileMeta = "IntegrationPackFile";

        private string configurationName;
        public string ProductName
        {
            get
            {
                return this.configurationName;
            }
            set
            {
                this.configurationName = value;
            }
        }

        private Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.Category category;
        public Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.Category Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        private string company;
        public string Company
        {
            get
            {
                return this.company;
            }
            set
            {
                this.company = value;
            }
        }

        private Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.IpVersion version;
        public Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.IpVersion Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        private string ipFile;
        public string IntegrationPackFile
        {
            get
            {
                return this.ipFile;
            }
            set
            {
                this.ipFile = value;
            }
        }

        private string resourceFile;
        public string ResourceFile
        {
            get
            {
                return resourceFile;
            }
            set
            {
                resourceFile = value;
            }
        }

        public IntegrationPackConfiguration(Microsoft.Build.Framework.ITaskItem taskItem)
        {
            if (taskItem != null)
            {
                // MSBuild's GetMetadata returns an empty string for absent metadata, so unset
                // values become empty strings, not null.
                this.ProductName = taskItem.GetMetadata(productNameMeta);
                // The icon is read from the literal "Icon" metadata key. If it is empty,
                // GetAppearanceByIconName throws ArgumentException, so the constructor fails and
                // Execute reports the error.
                this.Category = new Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.Category() 
                { 
                    Name = taskItem.GetMetadata(categoryNameMeta), 
                    Appearance = OrchestratorModelHelper.GetAppearanceByIconName(taskItem.GetMetadata("Icon"))
                };

                this.Company = taskItem.GetMetadata(companyMeta);
                // The version must be two dot-separated digit groups such as "1.0"; anything else
                // throws from the helper.
                this.Version = OrchestratorModelHelper.GetVersionFromString(taskItem.GetMetadata(versionMeta));
                this.IntegrationPackFile = taskItem.GetMetadata(packFileMeta);

                // An empty ResourceFile value makes Path.GetFullPath throw, so this metadata must
                // be present even though a nonexistent file is tolerated. Relative paths resolve
                // against the current directory.
                string resourcePath = System.IO.Path.GetFullPath(taskItem.GetMetadata(resourceFileMeta));
                // If the file is absent, ResourceFile and the category's resource file both stay
                // unset, and no error is raised.
                if (System.IO.File.Exists(resourcePath))
                {
                    this.ResourceFile = resourcePath;
                    this.Category.ResourceFile = this.ResourceFile;
                }
            }
        }
    }
}
