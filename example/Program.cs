/*
 * Loads the test-case classes of the Scenario assembly and either lists them or runs one by name
 * on a ContestPlatform. Run keeps a fixed order: settings are initialized first, because
 * everything printed after them reads them, then the test plan editor is configured, the metadata
 * is printed, the case is executed, and the verdict is read from the platform's reporter.
 */
using System;
using System.Linq;
using System.Reflection;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Platform;

namespace VelreFen.Contest.CmxPerf.Lbs.Example
{
    /// <summary>
    /// The start: does the platform's part for one test case of the Scenario assembly, with the stand-in platform.
    /// With no argument it lists the test-case classes it can load.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 0 after a listing or after any run, even one whose Execute threw, and 2 when the
        /// name matches no class.
        /// </summary>
        public static int Main(string[] args)
        {
            var testcases = TestcaseTypes();
            if (args.Length == 0)
            {
                Console.WriteLine($"{testcases.Length} test-case classes:");
                foreach (Type t in testcases)
                {
                    Console.WriteLine("  " + t.Name);
                }

                return 0;
            }

            // Matches the simple or the full name; when two classes share a simple name, the first
            // in full-name order wins.
            Type type = testcases.FirstOrDefault(t => t.Name == args[0] || t.FullName == args[0]);
            if (type == null)
            {
                Console.Error.WriteLine($"unknown test case '{args[0]}'");
                return 2;
            }

            var platform = new ContestPlatform();
            // The filter in TestcaseTypes ensures a public parameterless constructor, which
            // CreateInstance needs.
            var testcase = (ICmxPerformanceTestcase)Activator.CreateInstance(type);
            Run(testcase, platform);
            return 0;
        }

        /// <summary>The test-case classes of the Scenario assembly that the platform can create.</summary>
        public static Type[] TestcaseTypes()
        {
            // Abstract types and types without a public parameterless constructor are left out
            // because Main creates the chosen type with Activator.CreateInstance.
            return Assembly.Load("VelreFen.Contest.CmxPerf.Lbs.Scenario").GetTypes()
                .Where(t => typeof(ICmxPerformanceTestcase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName)
                .ToArray();
        }

        /// <summary>What the platform does with a test case: settings, test plan, metadata, then the run.</summary>
        public static void Run(ICmxPerformanceTestcase testcase, ContestPlatform platform)
        {
            testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);
            testcase.ConfigureTestplanEditor(platform.TestplanEditor);

            Console.WriteLine("== Settings");
            // This cast, and the cast of each cell to TimeStepCellSettings on the next line, throw
            // InvalidCastException for other types, and they run outside the try below.
            var settings = (LbsConformanceContainer)testcase.TestcaseProperties.Settings;
            Console.WriteLine($"Cells: {string.Join(", ", settings.CellSettings.Select(c => $"{c.GetType().Name} {((TimeStepCellSettings)c).DownlinkPower}"))}");
            Console.WriteLine($"Deployment: {settings.NetworkSettings.DeploymentOption.Value}, EPS fallback {settings.NetworkSettings.EpsFallBack}, emergency call {settings.Common.UseEmergencyCall}");
            // A null RndMode, meaning R&D is not offered, prints "off"; false prints "False".
            Console.WriteLine($"Sub-tests: {settings.SubTests.Length}, time steps {settings.SubTests.Sum(s => s.TimeSteps.Count())}, R&D mode {settings.RndMode?.ToString() ?? "off"}");
            var gnss = settings.LbsSettings.GnssSettings;
            Console.WriteLine($"LBS: transport {settings.LbsSettings.SignalingTransport}, test {gnss.TestCase3Gpp}, scenarios {gnss.TestScenarios.Count()}, active {gnss.ActiveScenario}");
            Console.WriteLine($"Limits: response time {settings.LbsbsLimitsSettings.ResponseTimeLimit}, horizontal accuracy {settings.LbsbsLimitsSettings.HorizontalAccuracy}, iterations {settings.LbsbsLimitsSettings.NumberOfIterations}");

            Console.WriteLine("== Test plan");
            foreach (string line in platform.TestplanEditor.Describe())
            {
                Console.WriteLine(line);
            }

            Console.WriteLine("== Metadata");
            ITestMetadata m = testcase.Metadata;
            Console.WriteLine($"{m.TestcaseNumber}: {m.TestcaseDescription}");
            Console.WriteLine($"Product {m.RsProductInformation.DisplayLicenseName}, specification {m.SpecificationData.Issuer} {m.SpecificationData.Title}, version {m.TestcaseVersion}");
            Console.WriteLine($"Runtime {m.RuntimeInfo.AverageRuntime} +- {m.RuntimeInfo.RuntimeUncertaintyRange}, visible {m.IsVisible}");

            Console.WriteLine("== Run");
            // Only SUPL test cases get the platform's SUPL packages laid out, and this happens
            // before Execute.
            if (testcase is SuplSignalingTestcaseBase)
            {
                platform.LayOutSuplPackages();
            }

            // Catching here lets the verdict line below print even when Execute throws.
            try
            {
                testcase.Execute(platform);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Execute ended with {e.GetType().Name}: {e.Message}");
            }

            Console.WriteLine($"== Verdict: {platform.Reporter.Verdicts.Verdict}");
        }
    }
}
