// Stand-in for the Orchestrator runbook server that hosts the pack: it loads the pack assembly, runs
// one activity by its [Activity] name and prints its outputs. A monitor runs again every Interval.
// Usage: OrchestratorHost.exe PACK.dll "Activity Name" [--interval=SECONDS] [--runs=N] [Name=Value ...]
// Name=Value fills the configuration entry's and the activity's inputs; a missing one takes its Default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OrchestratorHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: OrchestratorHost.exe PACK.dll \"Activity Name\" [--interval=SECONDS] [--runs=N] [Name=Value ...]");
                return 2;
            }
            Type type = Assembly.LoadFrom(args[0]).GetTypes()
                .FirstOrDefault(t => t.GetCustomAttributes<ActivityAttribute>(false).Any(a => a.Name == args[1]));
            if (type == null)
            {
                Console.Error.WriteLine("No activity named " + args[1]);
                return 2;
            }
            var values = args.Skip(2).Select(arg => arg.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");
            object activity = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties().Where(p => p.IsDefined(typeof(ActivityConfigurationAttribute), true)))
            {
                object configuration = Activator.CreateInstance(property.PropertyType);
                Fill(configuration, values);
                property.SetValue(activity, configuration);
            }
            Fill(activity, values);

            MethodInfo method = type.GetMethods().First(m => m.IsDefined(typeof(ActivityMethodAttribute), true));
            var monitor = type.GetCustomAttribute<ActivityMonitorAttribute>(true);
            string interval, runs;
            values.TryGetValue("--interval", out interval);
            values.TryGetValue("--runs", out runs);
            for (int run = 1; ; run++)
            {
                try
                {
                    method.Invoke(activity, null);
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine("Error: " + e.InnerException.Message);
                    return 1;
                }
                Print(activity);
                if (monitor == null || (runs != null && run >= int.Parse(runs)))
                {
                    return 0;
                }
                Thread.Sleep(1000 * (interval != null ? int.Parse(interval) : monitor.Interval));
            }
        }

        private static void Fill(object target, IDictionary<string, string> values)
        {
            foreach (PropertyInfo property in target.GetType().GetProperties())
            {
                var input = property.GetCustomAttribute<ActivityInputAttribute>(true);
                string value;
                if (input != null && (values.TryGetValue(input.Name, out value) || (value = input.Default) != null))
                {
                    property.SetValue(target, Convert.ChangeType(value, property.PropertyType));
                }
            }
        }

        /// <summary>Prints each output; a list gives one line an item, with the item's own outputs.</summary>
        private static void Print(object activity)
        {
            foreach (PropertyInfo property in activity.GetType().GetProperties())
            {
                var output = property.GetCustomAttribute<ActivityOutputAttribute>(true);
                if (output == null)
                {
                    continue;
                }
                object value = property.GetValue(activity);
                IEnumerable items = value is string || !(value is IEnumerable) ? new[] { value } : (IEnumerable)value;
                foreach (object item in items)
                {
                    Console.WriteLine((output.Name ?? property.Name) + ": " + Describe(item));
                }
            }
        }

        private static string Describe(object item)
        {
            var outputs = item == null ? new PropertyInfo[0] : item.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(ActivityOutputAttribute), true)).ToArray();
            return outputs.Length == 0 ? Convert.ToString(item)
                : string.Join("; ", outputs.Select(p => (p.GetCustomAttribute<ActivityOutputAttribute>(true).Name ?? p.Name) + "=" + p.GetValue(item)));
        }
    }
}
