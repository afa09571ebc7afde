/*
 * Checks what a test case hands the platform before any run. InitializeSettings fills an
 * LbsConformanceContainer through an option-key check, ConfigureTestplanEditor writes cells and
 * loops into the platform's editor, and Metadata names the case. Each test that configures the
 * test plan initializes the settings first. A private key check that refuses every key shows what
 * an R&D product leaves unset when its licence is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KC111;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KT005;
using VelreFen.Contest.Platform;
using VelreFen.Contest.Technologies.Lbs;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    /// <summary>What the platform gets from a test case before a run: settings, test plan, metadata.</summary>
    public class SettingsTestplanMetadataTests
    {
        private readonly ContestPlatform platform = new ContestPlatform();

        [Fact]
        public void InitializeSettingsFillsTheConformanceContainer()
        {
            ICmxPerformanceTestcase testcase = new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1();
            // The settings read below are filled by this call, which is given the platform's
            // option-key check.
            testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);

            var settings = (LbsConformanceContainer)testcase.TestcaseProperties.Settings;
            // One cell of each RAT, LTE first and NR second, which matches the Option3 deployment
            // checked next.
            Assert.IsType<LteCellSettings>(settings.CellSettings[0]);
            Assert.IsType<NrCellSettings>(settings.CellSettings[1]);
            Assert.Equal(NetworkArchitectureDeployment.Option3, settings.NetworkSettings.DeploymentOption);
            Assert.Equal(2, settings.LbsSettings.GnssSettings.TestScenarios.Count());
            // Both values are rounded to three decimal places before they are compared.
            Assert.Equal(101.3, settings.LbsbsLimitsSettings.HorizontalAccuracy.Meters, 3);
        }

        [Fact]
        public void ConfigureTestplanEditorSetsTheEnDcScenarioAndTheLoops()
        {
            ICmxPerformanceTestcase testcase = new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1();
            testcase.TestcaseProperties.InitializeSettings(platform.OptionKeyCheck);
            testcase.ConfigureTestplanEditor(platform.TestplanEditor);

            TestplanEditorConfigurator plan = platform.TestplanEditor;
            // Two cells in all, split into one LTE and one NR cell for EN-DC; the literals are
            // uint to match the configurator's counts.
            Assert.Equal((2u, 1u, 1u), (plan.NumberOfCells, plan.EnDcLteCells, plan.EnDcNrCells));
            Assert.Equal(new[] { CellRat.Lte, CellRat.Nr }, plan.Cells.Select(c => c.Rat));
            Assert.Equal(new[] { GnssPositioningMethod.MsA, GnssPositioningMethod.MsB }, plan.LoopValues<GnssPositioningMethod>());
            // The signalling-protocol loop is read back through path search rather than the
            // editor, and C-Plane must be its active value.
            Assert.Equal(SignalingProtocolType.CPlane, platform.PathSearch.GetTestplanConfiguration().EnumLoop<SignalingProtocolType>().Active);
        }

        [Fact]
        public void ConfigureTestplanEditorRefusesANullConfigurator()
        {
            ICmxPerformanceTestcase testcase = new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1();
            // The null check fires even though the settings were never initialized.
            Assert.Throws<ArgumentNullException>(() => testcase.ConfigureTestplanEditor(null));
        }

        [Fact]
        public void MetadataNamesTheCaseAndItsReleaseVisibility()
        {
            ITestMetadata metadata = new LbsSignalingTestcase_KC111_Ts37_571_13_2_1_1().Metadata;
            Assert.Equal("13.2.1-1", metadata.TestcaseNumber);
            Assert.Equal("LBS5-KC111", metadata.RsProductInformation.DisplayLicenseName);
            Assert.True(metadata.IsVisible);
            // A freshly generated Guid belongs to no release, so IsInRelease gives false for an id
            // it does not know.
            Assert.False(ReleaseDefinition.IsInRelease(Guid.NewGuid()));
        }

        [Fact]
        public void RefusedLicenceKeepsTheRndProductOutOfRndMode()
        {
            var keyCheck = new RefusingKeyCheck();
            ICmxPerformanceTestcase testcase = new LbsSignalingTestcase_KT005_Ts37_571_LBS_RnD_NSA_CPL();
            testcase.TestcaseProperties.InitializeSettings(keyCheck);

            // Initializing the R&D test case asks the key check for option 1452.
            Assert.Contains(1452, keyCheck.Asked);
            // With that key refused, RndMode stays null instead of being set.
            Assert.Null(((LbsConformanceContainer)testcase.TestcaseProperties.Settings).RndMode);
        }

        /// <summary>An option-key check that refuses every key and records what was asked.</summary>
        private sealed class RefusingKeyCheck : IOptionKeyCheckService
        {
            /// <summary>
            /// Every index asked for, in call order, with repeats kept.
            /// </summary>
            public List<int> Asked { get; } = new List<int>();

            public bool VerifyOptionKey(int optionIndex)
            {
                Asked.Add(optionIndex);
                // Refuses whatever index is asked.
                return false;
            }
        }
    }
}
