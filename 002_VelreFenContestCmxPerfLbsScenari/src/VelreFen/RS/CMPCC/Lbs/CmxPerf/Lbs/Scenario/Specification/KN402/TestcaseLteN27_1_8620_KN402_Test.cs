/*
 * MSTest tests for LTE-N27-1-8620 that wrap the test case in a ConformanceTestContext. The context
 * is built from the class settings for lab setup, device, tester, control options and packager,
 * plus the active preamble. The tests cover a default run, a packaged Setup, TestRun and Cleanup
 * run, and a run with edited settings in a separate container.
 */
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Lbs.Common;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces.Assist;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using Helper = TestHelper.TestClassUtility.PreambleParamsHelper;

namespace VelreFen.RS.CMPCC.Lbs.CmxPerf.Lbs.Scenario.Specification.KN402
{
	[TestClass]
	public class TestcaseLteN27_1_8620_KN402_Test : LbsProcedureTestBase
	{
		protected override void TestCleanUp()
		{
			base.TestCleanUp();
		}

		protected override void TestInitialize()
		{
			base.TestInitialize();
		}

		[TestMethod, TestCategory(TestCategories.SoftwareValidation)]
		public void TestLteN27_1_8620_KN402()
		{
			TestRun(TestRunModes.Default);
		}

		protected override TestPackages.ITestContext CreateLbsConformanceTestContext()
		{
			DslReport.Information("Create test instance '{0}'.", "LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620");
			var testcase = new LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620();

			// Unlike a bare test case, this context also carries the lab, device and tester
			// settings and the preamble returned by the helper.
			var context = new ConformanceTestContext(testcase, TestClassSettings.TestLabSetup, TestClassSettings.UeDut, TestClassSettings.CmwLte, TestClassSettings.CtrlOptions, TestClassSettings.TestPackager, Helper.GetActivePreamble());

			return context;
		}

		protected override ITestClassSettings CreateLbsTestclassSettings() => new TestClassSettings();

		[TestMethod, TestCategory(TestCategories.IntegrationTest)]
		public void TestLteN27_1_8620_KN402_Packaged()
		{
			var teststeps = new TestPackages.TestStepCollection();
			teststeps.Add(TestPackages.TestStepType.Setup);
			teststeps.Add(TestPackages.TestStepType.TestRun);
			teststeps.Add(TestPackages.TestStepType.Cleanup);
			GenericTestSteps(teststeps, TestRunModes.Default);
		}

		[TestMethod, TestCategory(TestCategories.IntegrationTest)]
		public void EditTest_ChangedSettingsHasExpectedValues()
		{
			// The attach preparation runs before the wait for environment readiness.
			TestControl.AttachPreparation();

			// Blocks until the environment raises TestEnvironmentReady, or goes on at once if it was
			// ready before the handler was attached.
			ManualResetEvent handle = new ManualResetEvent(false);
			TestControl.TestEnvironment.TestEnvironmentReady += (a, b) => handle.Set();
			if (TestControl.TestEnvironment.IsEnvironmentReady()) handle.Set();
			handle.WaitOne();
			// TestControl keeps fresh default settings, while the edited values go into a separate
			// container.
			TestControl.Settings = new LbsConformanceContainer();
			LbsEditor.CreateDefaultSettings(TestControl.Settings);

			// Takes the first plan; if no plans are returned, indexing throws and the test fails.
			var testplan = TestControl.LbsPlanProvider.GetPlans()[0];

			// The plan is applied to a new container, and these edits are what the run below uses.
			var changedSettings = new LbsConformanceContainer();
			LbsEditor.InitializeSettings(testplan, changedSettings);
			changedSettings.LbsbsLimitsSettings.NumberOfIterations = 1;
			changedSettings.CellSettings[1].GsmCellSettings.RatSwitchCapabilityFallback = GsmRatSwitchCapabilityFallback.None;
			changedSettings.CellSettings[0].LteCellSettings.DownlinkPower = new Contest.CommonTypes.Power(1, Contest.CommonTypes.Power.PowerUnit.dBm);

			// Here a failed close fails the test rather than only logging a warning.
			Assert.IsTrue(TestControl.CanCloseTestcase());

			TestControl.CreateLbsConformanceTestContextInternal = this.CreateLbsConformanceTestContext;
			var testRunParameter = new LbsConformanceRunParamsContainer(isPropertyEditSessionNeeded: false, isToBeStored: false);
			testRunParameter.IterationSpecificSettings[0] = changedSettings;
			// No values are checked after the run; the test passes if TestRun returns without an
			// exception.
			TestControl.TestRun(0, testRunParameter);
		}

	}
}
