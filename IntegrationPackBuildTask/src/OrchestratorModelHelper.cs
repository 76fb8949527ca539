/*
 * Static helpers that turn MSBuild metadata strings into Orchestrator toolkit domain objects: a
 * pack version, an activity object type and an icon appearance. Each one validates its input and
 * throws rather than returning a default, so bad metadata surfaces as an exception in the caller.
 */
using System;
using Microsoft.Build.Framework;
using Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain;
using System.Text.RegularExpressions;

namespace IntegrationPackBuildTask
{
    public class OrchestratorModelHelper
    {
        /// <summary>
        /// Exactly two digit groups joined by one dot: "2.10" matches, while "2", "1.0.0" and
        /// "v1.0" do not.
        /// </summary>
        private static string versionFormat = @"^\d+\.\d+$";

        public static IpVersion GetVersionFromString(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                // The exception message is the input itself, which is null or empty here.
                throw new System.ArgumentException(version);
            }

            Regex regEx = new Regex(versionFormat);
            if (!regEx.IsMatch(version))
            {
                throw new System.FormatException("version has incorrect format");
            }

            string[] versions = version.Split('.');
            if (versions.Length == 2)
            {
                // For example, "1.5" yields IpVersion("1", "5"), with both parts passed as
                // strings.
                return new IpVersion(versions[0], versions[1]);
            }
            else throw new System.Exception("Impossible to conver string to IpVersion: probably string has wrong format.");
        }

        public static Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.ObjectType ParseActivityFromTaskItem(ITaskItem item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException();
            }

            // Only Icon is validated; the other metadata fall back to empty strings when unset.
            string iconName = item.GetMetadata("Icon");

            ObjectType result = new Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.ObjectType() 
            {
                LibraryName = item.GetMetadata("Library"),
                Description = item.GetMetadata("Description"),
                ClassName = item.GetMetadata("Class"),
                Name = item.GetMetadata("DisplayName"),
                Appearance = GetAppearanceByIconName(iconName)
            };
            
            return result;
        }

        public static AppearanceInfo GetAppearanceByIconName(string iconName)
        {
            if (string.IsNullOrEmpty(iconName))
                throw new System.ArgumentException("Icon name cannot be empty");

            // For example, "Connect" gives the image names "Connect_16" and "Connect_32".
            return new AppearanceInfo(string.Format("{0}{1}", iconName, "_16"), string.Format("{0}{1}", iconName, "_32"), "000000");
        }
    }
}
