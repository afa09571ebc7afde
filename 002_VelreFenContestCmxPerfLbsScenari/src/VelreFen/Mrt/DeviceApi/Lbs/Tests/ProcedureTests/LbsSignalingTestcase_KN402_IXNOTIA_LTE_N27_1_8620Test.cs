/*
 * MSTest tests that run the LTE-N27-1-8620 test case through LbsProcedureTestBase. The factory
 * methods give the base class the test case instance and the class settings. Tests run the case in
 * default and energy-saving recovery modes, and once as packaged Setup, TestRun and Cleanup steps.
 * The edit test changes three settings, runs iteration 0 and asserts that the changed values are
 * kept.
 */
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CmxPerf.Lbs.Scenario.TestPackages.KN402;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Logging = VelreFen.Mrt.DeviceApi.SharedLib.Logging;

namespace VelreFen.Mrt.DeviceApi.Lbs.Tests.ProcedureTests
{
	[TestClass]
	public class LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620Test : LbsProcedureTestBase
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
		public void TestRun()
		{
			TestRun(TestPackages.TestRunModes.Default);
		}

		[TestMethod, TestCategory(TestCategories.SoftwareValidation)]
		public void TestRun_EnergySavingExceptionHandling()
		{
			TestRun(TestPackages.TestRunModes.EnergySavingRecovery);
		}

		/// <summary>
		/// The test case object itself is returned as the test context, with no conformance
		/// wrapper.
		/// </summary>
		protected override TestPackages.ITestContext CreateLbsConformanceTestContext()
		{
			Logging::DslReport.Information("Create test instance '{0}'.", "LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620");
			var testcase = new LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620();
			return testcase;
		}

		protected override ITestClassSettings CreateLbsTestclassSettings() => new TestClassSettings();

		/// <summary>
		/// Steps run in the order they are added: setup, run, cleanup.
		/// </summary>
		[TestMethod, TestCategory(TestCategories.IntegrationTest)]
		public void TestRunPackaged()
		{
			var teststeps = new TestPackages.TestStepCollection();
			teststeps.Add(TestPackages.TestStepType.Setup);
			teststeps.Add(TestPackages.TestStepType.TestRun);
			teststeps.Add(TestPackages.TestStepType.Cleanup);
			GenericTestSteps(teststeps, TestPackages.TestRunModes.Default);
		}

		/// <summary>
		/// Runs the test case with edited settings, then checks that the edits are still present
		/// after the run.
		/// </summary>
		[TestMethod, TestCategory(TestCategories.IntegrationTest)]
		public void EditTest_ChangedSettingsHasExpectedValues()
		{
			var testcase = new LbsSignalingTestcase_KN402_IXNOTIA_LTE_N27_1_8620();
			while (!TestEnvironment.IsEnvironmentReady()) Thread.Sleep(100);
			TestControl.TestEnvironment = TestEnvironment;
			TestControl.AttachPreparation();
			// Starts from the test case's own default settings before the plan is applied.
			TestControl.Settings = (LbsConformanceContainer)testcase.CreateDefaultTestSettings();

			var testplan = TestControl.LbsPlanProvider.GetPlans().FirstOrDefault();

			// If no plan is available the whole body is skipped and the test ends without any
			// assertion.
			if (testplan != null)
			{
				LbsEditor.InitializeSettings(testplan, TestControl.Settings);
				// One iteration replaces the default iteration count of 0.
				TestControl.Settings.LbsbsLimitsSettings.NumberOfIterations = 1;
				TestControl.Settings.CellSettings[1].GsmCellSettings.RatSwitchCapabilityFallback = GsmRatSwitchCapabilityFallback.None;
				TestControl.Settings.CellSettings[0].LteCellSettings.DownlinkPower = new Contest.CommonTypes.Power(1, Contest.CommonTypes.Power.PowerUnit.dBm);

				// A failed close is only logged as a warning and does not stop the run.
				if (!TestControl.CanCloseTestcase()) Logging::DslTrace.Warning("CanCloseTestcase could not be executed successfully.");

				// Hooks this class's factory so TestControl.TestRun creates the test case through
				// it.
				TestControl.CreateLbsConformanceTestContextInternal = CreateLbsConformanceTestContext;
				var testRunParameter = new LbsConformanceRunParamsContainer(isPropertyEditSessionNeeded: false, isToBeStored: false);
				// Index 0 matches the iteration number passed to TestRun.
				testRunParameter.IterationSpecificSettings[0] = TestControl.Settings;
				TestControl.TestRun(0, testRunParameter);

				Assert.That.Child("Cell 0 DL power").IsNotNull(() => TestControl.Settings.CellSettings[0].LteCellSettings.DownlinkPower);
				Assert.That.Child("Cell 0 DL power").IsEqual(() => TestControl.Settings.CellSettings[0].LteCellSettings.DownlinkPower, 1);
				Assert.That.Child("Cell 1 DL power").IsNotNull(() => TestControl.Settings.CellSettings[1].GsmCellSettings.RatSwitchCapabilityFallback);
				Assert.That.Child("Cell 1 DL power").IsEqual(() => TestControl.Settings.CellSettings[1].GsmCellSettings.RatSwitchCapabilityFallback, GsmRatSwitchCapabilityFallback.None);
			}

		}
	}
}
