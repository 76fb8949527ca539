// Stand-in for the Orchestrator integration toolkit's model and pack builder. It runs no WiX: the
// builder writes the pack file as a zip holding one XML description and every dependency file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain
{
    public class IpVersion
    {
        public IpVersion(string major, string minor) { Major = major; Minor = minor; }
        public string Major { get; private set; }
        public string Minor { get; private set; }
        public override string ToString() { return Major + "." + Minor; }
    }

    /// <summary>Icon image names and the background colour of an activity or category.</summary>
    public class AppearanceInfo
    {
        public AppearanceInfo(string smallImage, string largeImage, string color)
        {
            SmallImage = smallImage;
            LargeImage = largeImage;
            Color = color;
        }
        public string SmallImage { get; private set; }
        public string LargeImage { get; private set; }
        public string Color { get; private set; }
    }

    /// <summary>One activity of the pack.</summary>
    public class ObjectType
    {
        public string LibraryName { get; set; }
        public string ClassName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public AppearanceInfo Appearance { get; set; }
    }

    /// <summary>The pack's category and the activities in it.</summary>
    public class Category : List<ObjectType>
    {
        public string Name { get; set; }
        public string ResourceFile { get; set; }
        public AppearanceInfo Appearance { get; set; }
    }

    public class QuickIntegrationModel
    {
        private readonly List<string> dependencies = new List<string>();
        public string ProductName { get; set; }
        public IpVersion Version { get; set; }
        public string Manufacturer { get; set; }
        public string IntegrationPackFile { get; set; }
        public string WorkingDirectory { get; set; }
        /// <summary>
        /// This stub's builder never reads WixDirectory or IsCleanupRequired, because it zips the
        /// files itself; the toolkit's builder runs the WiX tools from that directory to make the
        /// pack.
        /// </summary>
        public string WixDirectory { get; set; }
        public bool IsCleanupRequired { get; set; }
        public Category Category { get; set; }
        public IEnumerable<string> Dependencies { get { return dependencies; } }
        public void AddDependency(string path) { dependencies.Add(path); }
        public void ClearDependencies() { dependencies.Clear(); }
    }
}

namespace Microsoft.SystemCenter.Orchestrator.Integration.Toolkit.Wizard.Domain.Writers
{
    public class IntegrationPackBuilder
    {
        private readonly QuickIntegrationModel model;

        public IntegrationPackBuilder(QuickIntegrationModel model) { this.model = model; }

        public event Action<string> OnStatusChanged;

        public void Build()
        {
            Status("Describing " + model.ProductName + " " + model.Version);
            var category = model.Category;
            var description = new XElement("IntegrationPack",
                new XElement("Product", model.ProductName),
                new XElement("Version", model.Version.ToString()),
                new XElement("Manufacturer", model.Manufacturer),
                new XElement("Category", new XAttribute("Name", category.Name ?? ""),
                    new XAttribute("ResourceFile", Path.GetFileName(category.ResourceFile ?? "")),
                    Appearance(category.Appearance),
                    category.Select(activity => new XElement("Activity",
                        new XAttribute("Library", activity.LibraryName),
                        new XAttribute("Class", activity.ClassName),
                        new XAttribute("Name", activity.Name),
                        new XAttribute("Description", activity.Description),
                        Appearance(activity.Appearance)))));

            Directory.CreateDirectory(model.WorkingDirectory);
            string packFile = Path.Combine(model.WorkingDirectory, model.IntegrationPackFile);
            Status("Writing " + packFile);
            File.Delete(packFile);
            using (ZipArchive zip = ZipFile.Open(packFile, ZipArchiveMode.Create))
            {
                using (Stream stream = zip.CreateEntry("IntegrationPack.xml").Open())
                {
                    description.Save(stream);
                }
                foreach (string dependency in model.Dependencies)
                {
                    Status("Adding " + dependency);
                    zip.CreateEntryFromFile(dependency, Path.GetFileName(dependency));
                }
            }
            Status("Integration pack written: " + packFile);
        }

        private static XElement Appearance(AppearanceInfo appearance)
        {
            return new XElement("Appearance", new XAttribute("Small", appearance.SmallImage),
                new XAttribute("Large", appearance.LargeImage), new XAttribute("Color", appearance.Color));
        }

        private void Status(string status)
        {
            if (OnStatusChanged != null) OnStatusChanged(status);
        }
    }
}
