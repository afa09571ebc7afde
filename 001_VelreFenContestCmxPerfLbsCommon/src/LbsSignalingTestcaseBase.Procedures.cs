using System;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

namespace VelreFen.Contest.CmxPerf.Lbs.Common
{
    /// <summary>
    /// The test steps that Execute runs: preamble, procedure and postamble. Every step is virtual;
    /// the GNSS and SUPL bases and the test cases replace the ones they need.
    /// </summary>
    public abstract partial class LbsSignalingTestcaseBase
    {
        /// <summary>
        /// Sets up the test system and attaches the DUT.
        /// </summary>
        protected virtual void RunPreamble()
        {
            DslTrace.Debug("Inside RunPreamble", "RunPreamble");
            RatSignaling.PerformCommonSetup(InRecoveryMode);
            RatSignaling.PerformAttach();
            // Handles only the events already queued.
            RatSignaling.CommonServiceProvider.Dispatcher.DispatchEvents(TimeSpan.Zero, () => false);
        }

        /// <summary>
        /// Runs one iteration of the test procedure. Without an own procedure the protocol procedure
        /// is run and its verdict becomes the iteration's success.
        /// </summary>
        /// <param name="measurementResult">The result of the iteration.</param>
        protected virtual void RunProcedure(out IIterationResult measurementResult)
        {
            DslTrace.Debug("Inside RunProcedure", "RunProcedure");
            string observation;
            LbsVerdict verdict = RunProtocolProcedure(out observation);
            measurementResult = new IterationResult(LbsServerIterationStatus.IterationCompleted, verdict == LbsVerdict.Passed, observation);
        }

        /// <summary>
        /// Cleans up the DUT connection and the test system.
        /// </summary>
        protected virtual void RunPostamble()
        {
            DslTrace.Debug("Inside RunPostamble", "RunPostamble");
            RatSignaling.TestCleanUp(InRecoveryMode);
        }

        /// <summary>
        /// Runs the SUPL procedure of a non-statistical test case. Without an own SUPL procedure the
        /// protocol procedure is run.
        /// </summary>
        /// <param name="observ">The observation reported with a verdict other than passed.</param>
        /// <param name="serviceProvider">The platform service provider.</param>
        /// <returns>The verdict of the procedure.</returns>
        protected virtual LbsVerdict RunProcedureSupl(out string observ, IContestPlatformServiceProvider serviceProvider)
        {
            return RunProtocolProcedure(out observ);
        }

        /// <summary>
        /// Updates the IP information in the test bed after the attach. The base has no LBS server
        /// settings to update.
        /// </summary>
        protected virtual void UpdateIpInfo()
        {
        }

        /// <summary>
        /// Sets up the test plan editor. The base adds no cells and no loops; each test case sets up
        /// its own.
        /// </summary>
        /// <param name="configurator">The test plan editor configurator.</param>
        public virtual void ConfigureTestplanEditor(ITestplanEditorConfigurator configurator)
        {
        }

        /// <summary>
        /// Runs the protocol procedure of the test case. The base has none, so nothing is decided.
        /// </summary>
        /// <param name="observation">The observation for the verdict.</param>
        /// <returns>The verdict of the procedure.</returns>
        public virtual LbsVerdict RunProtocolProcedure(out string observation)
        {
            observation = "No protocol procedure defined for " + TestCase;
            return LbsVerdict.Inconclusive;
        }

        /// <summary>
        /// Creates a new settings container filled with the test case's default settings. The
        /// test case's own settings stay as they are.
        /// </summary>
        /// <returns>The new settings container.</returns>
        public virtual IPropertyToplevelContainer CreateDefaultTestSettings()
        {
            var current = Settings;
            Settings = (Lbs.PropertyContainer.LbsConformanceContainer)AllocateContainer();
            InitializeSettings();
            var defaults = Settings;
            Settings = current;
            return defaults;
        }
    }
}
