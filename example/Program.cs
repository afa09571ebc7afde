using System;
using System.Linq;
using System.Reflection;

namespace VelreFen.Contest.CmxPerf.Lbs.Example
{
    /// <summary>
    /// The start: does the platform's part for one test case of the Scenario assembly.
    /// With no argument it lists the test-case classes it can load.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Assembly scenario = Assembly.Load("VelreFen.Contest.CmxPerf.Lbs.Scenario");
            var testcases = scenario.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.GetProperty("Metadata") != null)
                .OrderBy(t => t.FullName)
                .ToList();
            if (args.Length == 0)
            {
                Console.WriteLine($"{testcases.Count} test-case classes:");
                testcases.ForEach(t => Console.WriteLine("  " + t.Name));
                return 0;
            }

            Console.Error.WriteLine($"unknown test case '{args[0]}'");
            return 2;
        }
    }
}
