/*
 * Instantiates every test case type that Program lists and runs the pre-run sequence on each:
 * initialize the settings, configure the test plan, then read the metadata.
 */
using System;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Example;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Platform;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    public class TestcaseCatalogTests
    {
        [Fact]
        public void EveryTestcaseGivesSettingsTestplanAndMetadata()
        {
            foreach (Type type in Program.TestcaseTypes())
            {
                try
                {
                    // A fresh platform for each type keeps one case's test plan from leaking into
                    // the next.
                    var platform = new ContestPlatform();
                    // Activator needs a public parameterless constructor on each type.
                    var testcase = (ICmxPerformanceTestcase)Activator.CreateInstance(type);
                    testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);
                    testcase.ConfigureTestplanEditor(platform.TestplanEditor);
                    var settings = (LbsConformanceContainer)testcase.TestcaseProperties.Settings;
                    Assert.NotEmpty(settings.CellSettings);
                    Assert.NotEmpty(platform.TestplanEditor.Describe());
                    Assert.False(string.IsNullOrEmpty(testcase.Metadata.TestcaseNumber));
                }
                catch (Exception e)
                {
                    // Wrapping the exception puts the failing type's name in the message. The loop
                    // stops at the first failure, so the types after it go unchecked in that run.
                    throw new Xunit.Sdk.XunitException($"{type.Name}: {e}");
                }
            }
        }
    }
}
