/*
 * Builds an Orchestrator integration pack as an MSBuild task from item metadata. Execute reads
 * directory paths and pack settings from two single items through ToolsDirectories and
 * IntegrationPackConfiguration, then fills a QuickIntegrationModel with those settings. It adds
 * one activity per Activities item to the model's category and registers the additional resource
 * files as dependencies, in that order, before IntegrationPackBuilder runs. Any exception along
 * the way is caught, logged as a build error and returned as false.
 */
using System;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace IntegrationPackBuildTask
{
    public class BuildIntegrationPack : Task
    {
        [Required]
        public ITaskItem Directories { get; set; }

        [Required]
        public ITaskItem Configuration { get; set; }

        [Required]
        public ITaskItem[] Activities { get; set; }

        public ITaskItem[] AdditionalResource { get; set; }

        public override bool Execute()
        {
            try
            {
                Log.LogMessage(MessageImportance.Normal, "Prepare to create Integration Pack");

                // get tools dir
                ToolsDirectories directories = new ToolsDirectories(this.Directories);

                // get ip configuration
                IntegrationPackConfiguration configuration = new IntegrationPackConfiguration(this.Configuration);

                // create model
                Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.QuickIntegrationModel model = new Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.QuickIntegrationModel()
                {
                    ProductName = configuration.ProductName,
                    Version = configuration.Version,
                    IntegrationPackFile = configuration.IntegrationPackFile,
                    WorkingDirectory = System.IO.Path.GetFullPath(directories.WorkingDirectory),
                    WixDirectory = directories.WixDirectory,                   
                    Manufacturer = configuration.Company,
                    IsCleanupRequired = false,
                    Category = configuration.Category
                };

                // fill model with activities
                foreach (ITaskItem item in this.Activities)
                {
                    // A missing or empty Icon on any activity item throws here, which aborts the
                    // whole build through the catch below.
                    model.Category.Add(OrchestratorModelHelper.ParseActivityFromTaskItem(item));
                }

                // fill model with resource files
                model.ClearDependencies();
                // AdditionalResource is optional, unlike the required inputs, so it may be null.
                if (this.AdditionalResource != null && this.AdditionalResource.Length > 0)
                {
                    // Items whose ItemSpec is empty are skipped rather than resolved to a path.
                    foreach (ITaskItem item in this.AdditionalResource.Where(item => !string.IsNullOrEmpty(item.ItemSpec)))
                    {
                        // Relative paths resolve against the process's current directory.
                        string path = System.IO.Path.GetFullPath(item.ItemSpec);
                        model.AddDependency(path);
                        Log.LogMessage(MessageImportance.High, "File added: " + path);
                    }
                }

                // build ip
                Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.Writers.IntegrationPackBuilder builder = new Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.Writers.IntegrationPackBuilder(model);

                // log progress
                string lastStatus = string.Empty;
                // The closure captures lastStatus, so consecutive identical statuses are logged
                // only once.
                builder.OnStatusChanged += delegate(string status) 
                {
                    if (lastStatus != status)
                    {
                        lastStatus = status;
                        Log.LogMessage(MessageImportance.Normal, status);
                    }
                };

                // Build runs only after the handler is attached, so every status it raises can be
                // logged.
                builder.Build();

                return true;
            }
            catch (Exception ex)
            {
                // The stack trace goes out at low importance, so it appears only at detailed
                // verbosity, while the next line records the message as the build error.
                Log.LogMessage(MessageImportance.Low, ex.StackTrace);
                Log.LogErrorFromException(ex);
                // Returning false tells MSBuild the task failed.
                return false;
            }
        }
    }
}
