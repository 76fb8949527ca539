/*
 * Checks the integration pack build from two sides. The first test opens the .oip archive built
 * beside the tests and compares its activity list with the activity types in the pack assembly.
 * The second runs the BuildIntegrationPack task in memory with bad metadata and checks the errors
 * it logs. Run builds a task with one activity and the given version and icon. Engine collects the
 * error messages so that their order can be asserted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using IntegrationPackBuildTask;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.SystemCenter.Orchestrator.Integration;
using SocialMediaIntegrationPack;
using Xunit;

public class PackTests
{
    [Fact]
    public void TheBuildWritesThePackWithEveryActivityAndDependency()
    {
        // BaseDirectory ends with a slash, for example ".../bin/Debug/net48/"; after trimming it,
        // GetDirectoryName gives ".../bin/Debug" and GetFileName gives "Debug". The pack is then
        // looked up under the same configuration as the tests.
        string configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
        // The four ".." segments climb out of net48, the configuration, bin and the test project
        // folder.
        string pack = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SocialMediaIntegrationPack/bin",
            configuration, "net48/SocialMediaIntegrationPack.oip");
        using (ZipArchive zip = ZipFile.OpenRead(pack))
        {
            XDocument description = XDocument.Load(zip.GetEntry("IntegrationPack.xml").Open());
            // Both sides are sorted, so the order in the XML doesn't matter, but a duplicate or
            // missing entry fails. Passing false means only types that declare ActivityAttribute
            // themselves count, not types that inherit it.
            Assert.Equal(typeof(TwitterActivity).Assembly.GetTypes().Where(t => t.IsDefined(typeof(ActivityAttribute), false)).Select(t => t.FullName).OrderBy(n => n),
                description.Descendants("Activity").Select(a => (string)a.Attribute("Class")).OrderBy(n => n));
            // Entry names are bare file names. All four libraries must be in the archive, and
            // other entries are allowed.
            Assert.Subset(new HashSet<string>(zip.Entries.Select(e => e.Name)),
                new HashSet<string> { "SocialMediaIntegrationPack.dll", "LinqToTwitter.dll", "RestSharp.dll", "Newtonsoft.Json.dll" });
        }
    }

    [Fact]
    public void BadMetadataFailsTheTaskWithAnError()
    {
        // One engine serves both runs, so its errors add up in logging order.
        var engine = new Engine();
        Assert.False(Run("1.0", "", engine));
        Assert.False(Run("1.0.0", "Twitter", engine));
        // Across both runs exactly these two errors must appear, in this order.
        Assert.Equal(new[] { "Icon name cannot be empty", "version has incorrect format" }, engine.Errors);
    }

    private static bool Run(string version, string activityIcon, IBuildEngine engine)
    {
        // The task gets in-memory TaskItems, and their metadata keys are the ones it reads; only
        // the version and the activity icon change between calls.
        var task = new BuildIntegrationPack
        {
            BuildEngine = engine,
            Directories = new TaskItem("Tools", new Hashtable { { "WorkingDirectory", Path.GetTempPath() } }),
            Configuration = new TaskItem("Pack", new Hashtable
            {
                { "ProductName", "Pack" }, { "CategoryName", "Category" }, { "Version", version }, { "Company", "Company" },
                { "ResourceFile", "Pack.dll" }, { "IntegrationPackFile", "Test.oip" }, { "Icon", "Pack" }
            }),
            Activities = new ITaskItem[]
            {
                new TaskItem("Act", new Hashtable { { "Library", "Pack.dll" }, { "Class", "Act" }, { "DisplayName", "Act" }, { "Icon", activityIcon } })
            }
        };
        return task.Execute();
    }

    /// <summary>
    /// A minimal build engine that records only error messages. Warnings and other events are
    /// dropped, and nested project builds report failure.
    /// </summary>
    private class Engine : IBuildEngine
    {
        public readonly List<string> Errors = new List<string>();
        public bool ContinueOnError { get { return false; } }
        public int LineNumberOfTaskNode { get { return 0; } }
        public int ColumnNumberOfTaskNode { get { return 0; } }
        public string ProjectFileOfTaskNode { get { return ""; } }
        public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e.Message); }
        public void LogWarningEvent(BuildWarningEventArgs e) { }
        public void LogMessageEvent(BuildMessageEventArgs e) { }
        public void LogCustomEvent(CustomBuildEventArgs e) { }
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return false; }
    }
}
