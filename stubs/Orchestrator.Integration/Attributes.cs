// Stand-in for the Orchestrator integration SDK: only the attributes that the pack's activities
// carry. The host stand-in (stubs/OrchestratorHost) reads them.
using System;

namespace Microsoft.SystemCenter.Orchestrator.Integration
{
    /// <summary>Marks a class as an activity with the name that the host shows.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public ActivityAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>Marks a class whose activity method the host calls again every Interval seconds.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityMonitorAttribute : Attribute
    {
        public int Interval { get; set; }
    }

    /// <summary>Marks a class whose outputs are published as one data item.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityDataAttribute : Attribute
    {
        public ActivityDataAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>An input of an activity or of a configuration entry.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityInputAttribute : Attribute
    {
        public ActivityInputAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public string Default { get; set; }
        public string Options { get; set; }
        public bool Optional { get; set; }
    }

    /// <summary>An output of an activity or of a data item; without a name the property's name is shown.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityOutputAttribute : Attribute
    {
        public ActivityOutputAttribute() { }
        public ActivityOutputAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>The configuration entry that the host fills before the activity runs.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityConfigurationAttribute : Attribute
    {
    }

    /// <summary>The method that the host calls to run the activity.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActivityMethodAttribute : Attribute
    {
    }
}
