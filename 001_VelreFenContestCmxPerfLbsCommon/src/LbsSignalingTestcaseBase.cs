using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.PropertyGui;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Logging;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using System;
using System.Linq;

namespace VelreFen.Contest.CmxPerf.Lbs.Common
{
    /// <summary>
    /// This class should be inherited by all LTE Signaling testcases to have functionalities bundled here. This simplifies the testcase implementation furthermore.
    /// </summary>
    [Serializable]
    public abstract partial class LbsSignalingTestcaseBase : ICmxPerformanceTestcase, ITestcasePropertyManager
    {
        public System.Guid PropertyGuiGuid { get; } = KnownPropertyGuiGuid.LbsConformanceGuiGuid;
        #region Private fields

        private string observation = string.Empty;
        private IVerdictReporter verdictReporter;
#pragma warning disable SA1133 // Do not combine attributes
        /// <summary>
        /// Fields marked NonSerialized are not kept when the test case is serialized. They are null
        /// after deserialization until settings initialization or Execute sets them again.
        /// </summary>
        [NonSerialized]
        private RatSignaling ratSignaling;
        [NonSerialized]
        private LbsSignaling lbsSignaling;
        [NonSerialized]
        private LbsRnDProductsInfoProvider rnDProductsInfoProvider;
        [NonSerialized]
        private Lbs.PropertyContainer.LbsConformanceContainer settings;
#pragma warning restore SA1133 // Do not combine attributes

        #endregion Private fields

        #region Public properties
        public abstract ITestMetadata Metadata { get; set; }

        /// <summary>
        /// Gets the testcase properties.
        /// </summary>
        /// <value>
        /// The testcase properties.
        /// </value>
        public ITestcasePropertyManager TestcaseProperties
        {
            get
            {
                // The test case acts as its own property manager.
                return this;
            }
        }

        /// <summary>
        /// Gets the settings container exposed to the property manager.
        /// </summary>
        /// <value>
        /// The settings container.
        /// </value>
        IPropertyToplevelContainer ITestcasePropertyManager.Settings
        {
            get
            {
                return this.Settings;
            }
        }
        #endregion Public properties

        #region Protected properties
        /// <summary>
        /// Gets the settings interface. This interface returns the settings class typed object in TestcaseProperties>InitializeSettings() method. 
        /// If no null argument is used within the method then the typed settings class object is returned from GUI component provider and serialized if it is not testplan execution mode.
        /// If testplan execution mode is used the old serialized object is returned an nothing is serialized. if the first provided argument is null then settings classtype invoked by the constructor is returned. No serialization occurs in this mode.
        /// </summary>
        /// <value>
        /// The settings interface.
        /// </value>
        protected Lbs.PropertyContainer.LbsConformanceContainer Settings
        {
            get
            {
                return this.settings;
            }

            set
            {
                this.settings = value;
            }
        }

        protected string TestCase
        {
            get
            {
                // Uses the runtime type, so logs show the derived test case name.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [in recovery mode].
        /// </summary>
        /// <value>
        /// <c>true</c> if [in recovery mode]; otherwise, <c>false</c>.
        /// </value>
        protected bool InRecoveryMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the service provider.
        /// </summary>
        /// <value>
        /// The service provider.
        /// </value>
        protected IContestPlatformServiceProvider ServiceProvider
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the R and D products information provider.
        /// </summary>
        /// <value>
        /// The R and D products information provider.
        /// </value>
        protected LbsRnDProductsInfoProvider RnDProductsInfoProvider
        {
            get
            {
                return this.rnDProductsInfoProvider;
            }

            private set
            {
                this.rnDProductsInfoProvider = value;
            }
        }

        /// <summary>
        /// Gets the rat signaling.
        /// </summary>
        /// <value>
        /// The rat signaling.
        /// </value>
        protected RatSignaling RatSignaling
        {
            get
            {
                return this.ratSignaling;
            }

            private set
            {
                this.ratSignaling = value;
            }
        }

        /// <summary>
        /// Gets the LBS signaling.
        /// </summary>
        /// <value>
        /// The lbs signaling.
        /// </value>
        protected LbsSignaling LbsSignaling
        {
            get
            {
                return this.lbsSignaling;
            }

            private set
            {
                this.lbsSignaling = value;
            }
        }

        /// <summary>
        /// Gets the LBS server configurator.
        /// </summary>
        /// <value>
        /// The LBS server configurator.
        /// </value>
        protected ILbsServerConfigurationService LbsServerConfigurator
        {
            get;
            private set;
        }
        #endregion Protected properties

        #region Private properties

        /// <summary>
        /// Gets or sets a value indicating whether the [verdict is set].
        /// </summary>
        /// <value>
        ///  <c>true</c> if the [verdict is set]; otherwise, <c>false</c>.
        /// </value>
        private bool IsVerdictSet
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of recovery attempts that were done in case the test case failed.
        /// </summary>
        private uint NumberOfRecoveries
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the maximum recovery attempts.
        /// </summary>
        /// <value>
        /// The maximum recovery attempts.
        /// </value>
        private uint MaximumRecoveryAttempts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DUT information service.
        /// </summary>
        /// <value>
        /// The DUT information service.
        /// </value>
        private IDutInformationService DutInformationService
        {
            get;
            set;
        }

        #endregion Private properties

        /// <summary>
        /// Executes the test case.
        /// </summary>
        public virtual void Execute(IContestPlatformServiceProvider serviceProvider)
        {
            // check iv settings modification is required
            if (!RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
            {
                // Without R&D for this test case the settings are rebuilt from the defaults, so
                // any R&D edits are dropped. The emergency-call flag is the one user choice kept,
                // and a mandatory emergency call is forced on either way.
                bool isE911 = Settings.Common.UseEmergencyCall;
                // re-initialize settings, the current structure is saved.
                InitializeSettings();
                // re-activate E911 in case it was disabled
                Settings.Common.UseEmergencyCall = isE911 || Settings.Common.IsEmergencyCallMandatory;
            }

            IIterationResult measurementResult = null;

            this.IsVerdictSet = false;
            try
            {
                // Checked inside the try so the failure still goes through the verdict handling in
                // the catch and finally blocks.
                if (serviceProvider == null)
                {
                    throw new System.ArgumentNullException("serviceProvider", "serviceBroker is null in LbsSignalingTestcaseBase.Execute");
                }

                ServiceProvider = serviceProvider;
                // Must run before the reporter and the DUT information service are used below,
                // since both are assigned here.
                InitalizeContestServices();
                RatSignaling = new RatSignaling(serviceProvider, Settings);
                LbsSignaling = new LbsSignaling(serviceProvider, Settings);

                DslTrace.Information("Run Mode:" + serviceProvider.GetService<IPathSearchService>().RunMode, "Execute");
                // Virtual-device runs can at best pass with restrictions. The restriction marks
                // the result as not coming from real hardware.
                if (serviceProvider.GetService<IPathSearchService>().RunMode == LogicalDeviceRunMode.Virtual)
                {
                    this.verdictReporter.SetCurrentVerdict(Verdict.PassedWithRestrictions, "Test" + this.Metadata.TestcaseDescription + "Test step" + this.RatSignaling.ActiveSubTest.SubTestId);
                    this.verdictReporter.AddRestriction(RestrictionType.VirtualDeviceUsed, "Virtual mode");
                }

                // In R&D mode the retry limit comes from the test settings; otherwise it comes
                // from the DUT information.
                this.MaximumRecoveryAttempts = this.Settings.RndMode == true ? (uint)Settings.RnDCommunicationProtocolsSettings.MaximumRecoveryAttempts : DutInformationService.Lbs.MaximumRetryAttemptsNr;

                DslTrace.Information("Running" + TestCase, "Execute");
                DslTrace.Information($"Number of Recoveries configured via Generic Configuration: {NumberOfRecoveries}", "Execute");

                if (RnDProductsInfoProvider.VerifyNsaLicense())
                {
                    DslTrace.Information("NSA R&D set as available by test case settings", "Execute");
                }
                if (RnDProductsInfoProvider.VerifySaLicense())
                {
                    DslTrace.Information("SA R&D set as available by test case settings", "Execute");
                }

                if (Settings.RndMode == true)
                {
                    verdictReporter.AddRestriction(RestrictionType.Modified, "RnD mode activated");
                    DslReport.Warning("R&D mode is detected. This test case cannot be used for certification");
                    if (RnDProductsInfoProvider.GetRnDAvailabilityForTestCase())
                    {
                        DslReport.Information(Settings.CreateRndChangesTrace());
                    }
                    else
                    {
                        DslReport.Warning(
                            "Either this test case is not suitable for R&D, or R&D license is not present: using default test settings (except E911 call if this was modified)");
                    }
                }
                else if (RnDProductsInfoProvider.VerifyNsaLicense() || RnDProductsInfoProvider.VerifySaLicense())
                {
                    DslReport.Information("No RnD Mode detected for this test case execution");
                }
                else
                {
                    DslTrace.Information("No RnD Mode detected for this test case execution", "Execute");
                }

                // Additional check to ensure full 3GPP test cases do not have e911 enabled
                if (this.Metadata.SpecificationData.Issuer.Equals("3gpp", StringComparison.OrdinalIgnoreCase) && this.Settings.Common.UseEmergencyCall)
                {
                    DslReport.Warning("E911 call enabled for a 3GPP test case. This test case cannot be used for certification");
                    this.verdictReporter.AddRestriction(RestrictionType.Modified, "E911 activated for a 3GPP test case");
                }

                // Additional check to ensure test cases available in KT005 are not certifiable
                if (this.Metadata.RsProductInformation.DisplayLicenseName.Equals("LBS5-KT005"))
                {
                    DslReport.Warning("R&D product detected for this test case. This test case cannot be used for certification");
                    verdictReporter.AddRestriction(RestrictionType.Other, "Not conformance package");
                }

                if (this.StatisticalEvaluationReqiured)
                {
                    ExecutePerformanceTestCase(ref measurementResult);
                }
                else
                {
                    // check for RRC test cases
                    if (this.Metadata.RsProductInformation.DisplayLicenseName.Contains("LBS5-KN") == true && !this.Metadata.RsProductInformation.DisplayLicenseName.Contains("LBS5-KN901"))
                    {
                        RunPreamble();
                        this.RunProcedure(out measurementResult);
                        RunPostamble();
                        RatSignaling.SetVerdict(measurementResult.Success ? Verdict.Passed : Verdict.Failed);
                    }
                    else
                    {
                        RunPreamble();
                        this.RetVerdict = RunProcedureSupl(out this.observation, ServiceProvider);
                        RunPostamble();
                        if (RetVerdict == LbsVerdict.Passed)
                        {
                            RatSignaling.SetVerdict(Verdict.Passed);
                        }
                        else if (RetVerdict == LbsVerdict.Failed)
                        {
                            RatSignaling.SetVerdict(Verdict.Failed, this.observation);
                        }
                        else if (RetVerdict == LbsVerdict.Inconclusive)
                        {
                            RatSignaling.SetVerdict(Verdict.Inconclusive, this.observation);
                        }
                        else
                        {
                            RatSignaling.SetVerdict(Verdict.Aborted, this.observation);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (RatSignaling != null)
                {
                    // In .NET Framework a ThreadAbortException is raised again at the end of the
                    // catch block unless the abort is reset. The verdict, cleanup and logs
                    // therefore have to be handled before leaving this block.
                    if (e is System.Threading.ThreadAbortException)
                    {
                        DslTrace.Debug("Swallowed exception to allow proper verdict. Exception: " + e.Message, "Execute");
                        RatSignaling.SetVerdict(Verdict.Aborted);
                        RatSignaling.TestCleanUp(false);
                        RatSignaling.RetrieveSignalingLogs();
                    }
                    else if (e is TestAbortException)
                    {
                        DslReport.Error("Swallowed exception to allow proper verdict. Exception: " + e.Message);
                        RatSignaling.SetVerdict(Verdict.Failed);
                        RatSignaling.TestCleanUp(false);
                        RatSignaling.RetrieveSignalingLogs();
                    }
                    else if (e is TestNotApplicableException)
                    {
                        DslReport.Error("Swallowed exception to allow proper verdict. Exception: " + e.Message);
                        RatSignaling.SetVerdict(Verdict.NotApplicable);
                        // Marking cleanup as done stops the finally block from tearing down a test
                        // system that was never set up for this case.
                        RatSignaling.IsTestSystemCleanUpDone = true;
                    }
                    else
                    {
                        DslReport.Error(e.Message);
                        RatSignaling.SetVerdict(Verdict.Inconclusive);
                        // Unknown exceptions are reported as Inconclusive and then passed on to
                        // the caller. The finally block still cleans up.
                        throw;
                    }
                }
                else
                {
                    DslReport.Error(e.Message);
                    SetVerdict(Verdict.Inconclusive);
                    throw;
                }
            }
            finally
            {
                // Runs on every exit path, including after a rethrow. Cleanup and log retrieval
                // are skipped only when already marked done.
                if (RatSignaling != null)
                {
                    RatSignaling.SetVerdict(Verdict.Inconclusive);
                    if (!(RatSignaling.IsTestSystemCleanUpDone))
                    {
                        RatSignaling.TestSystemCleanUp(false);
                        RatSignaling.RetrieveSignalingLogs();
                    }
                }
                else
                {
                    this.SetVerdict(Verdict.Inconclusive);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:LbsSignalingTestcaseBase"/> class.
        /// </summary>
        protected LbsSignalingTestcaseBase() { }

        /// <summary>
        /// Initializes the settings interface. This method initializes the generic data structures for the GUI.
        /// </summary>
        /// <param name="optionKeyService">The option key service.</param>
        void ITestcasePropertyManager.InitializeSettings(IOptionKeyCheckService optionKeyService)
        {
            // The provider is created first because the derived InitializeSettings and the R&D GUI
            // setup below can query it.
            RnDProductsInfoProvider = new LbsRnDProductsInfoProvider(this, optionKeyService);
            IPropertyToplevelContainer settingsContainer = AllocateContainer();

            SetSettingsContainer(settingsContainer, optionKeyService);

            // SetSettingsContainer may be overridden in behaviour only through this class. The
            // check makes sure the typed Settings really is the container that was just allocated
            // before anything fills it.
            if (this.Settings != settingsContainer)
            {
                throw new InvalidOperationException("SetSettingsContainer call was inconsistent.");
            }

            // Derived settings are filled in before the R&D subcontainers are added on top of
            // them.
            InitializeSettings();
            InitializeRnDGuiContainers();
        }

        /// <summary>
        /// Initializes the settings member. This method is called inside the public InitializeSettings method after basic initializations are performed.
        /// </summary>
        protected virtual void InitializeSettings()
        {
        }

        /// <summary>
        /// Allocates a settings container.
        /// </summary>
        /// <returns>New settings container.</returns>
        private static IPropertyToplevelContainer AllocateContainer()
        {
            return new Lbs.PropertyContainer.LbsConformanceContainer();
        }

        /// <summary>
        /// Executes the performance test case.
        /// </summary>
        /// <param name="measurementResult">The measurement result.</param>
        private void ExecutePerformanceTestCase(ref IIterationResult measurementResult)
        {
            // The count starts at zero and the test is "<=", so the run is tried up to
            // MaximumRecoveryAttempts + 1 times. For example, a maximum of 2 gives runs with
            // counts 0, 1 and 2, which is three tries.
            while (this.NumberOfRecoveries <= this.MaximumRecoveryAttempts)
            {
                try
                {
                    this.RunPreamble();

                    // One iteration can span several phases. RunProcedure is called again while
                    // the server reports PhaseCompleted, and the preamble is not repeated between
                    // phases.
                    do
                    {
                        this.RunProcedure(out measurementResult);
                    }
                    while (measurementResult.LbsServerIterationStatus == LbsServerIterationStatus.PhaseCompleted);

                    if (measurementResult.LbsServerIterationStatus == LbsServerIterationStatus.IterationCompleted)
                    {
                        DslTrace.Information("Setting Final verdict to " + measurementResult.IterationVerdict.Value, "ExecutePerformanceTestCase");

                        // An iteration that ends without a verdict is reported as Inconclusive
                        // rather than NotInitialized.
                        Verdict measurementResultOverwrite = measurementResult.IterationVerdict == Verdict.NotInitialized ? Verdict.Inconclusive : measurementResult.IterationVerdict;

                        RatSignaling.SetVerdict(measurementResultOverwrite);
                    }

                    this.InRecoveryMode = false;
                    this.RunPostamble();

                    // Only a completed iteration ends the loop. Any other status runs the
                    // postamble, counts as a recovery and starts again from the preamble.
                    if (measurementResult.LbsServerIterationStatus == LbsServerIterationStatus.IterationCompleted)
                    {
                        break;
                    }
                }
                catch(Exception e1)
                {
                    if (e1 is TestRecoveryException)
                    {
                        DslReport.Error(e1.Message);
                        // Recovery mode stays on only while a retry is still left. On the last
                        // allowed try it is cleared, so the postamble runs as a normal teardown.
                        this.InRecoveryMode = !(this.MaximumRecoveryAttempts == this.NumberOfRecoveries);
                        this.RunPostamble();
                        // The loop condition keeps NumberOfRecoveries <= MaximumRecoveryAttempts,
                        // so this unsigned subtraction cannot wrap. For example, 2 - 0 prints 2 on
                        // the first failure.
                        DslReport.Warning($"Recovery Required. Remaining Recovery Attempts: {this.MaximumRecoveryAttempts - this.NumberOfRecoveries}");
                    }
                    else
                    {
                        // Only TestRecoveryException leads to a retry. Any other exception clears
                        // recovery mode and ends the whole loop.
                        this.InRecoveryMode = false;
                        throw;
                    }
                }

                // Reached after a TestRecoveryException and after an iteration that did not
                // complete. The break skips this increment.
                this.NumberOfRecoveries++;
            }

            // The loop can end without a break once the tries run out, so recovery mode is cleared
            // here as well.
            this.InRecoveryMode = false;
        }

        /// <summary>
        /// Releases the memory.
        /// </summary>
        private void ReleaseMemory()
        {
            // A null LbsSettings is skipped.
            this.LbsSignaling.LbsSettings?.ClearCellContainers();
        }

        private void SetSettingsContainer(IPropertyToplevelContainer settingsContainer, IOptionKeyCheckService optionKeyService)
        {
            this.Settings = (Lbs.PropertyContainer.LbsConformanceContainer)settingsContainer;
        }

        /// <summary>
        /// Sets the verdict.
        /// </summary>
        /// <param name="verdict">The verdict.</param>
        /// <param name="observ">The observation.</param>
        private void SetVerdict(Verdict verdict, string observ = "")
        {
            // The first verdict set through this method wins. Later calls are only traced.
            if (!this.IsVerdictSet)
            {
                this.verdictReporter.SetCurrentVerdict(verdict, observ);
                this.IsVerdictSet = true;
            }
            else
            {
                DslTrace.Information("Final Verdict is already set, not setting again..", "SetVerdict");
            }
        }

        /// <summary>
        /// Initalizes the contest services.
        /// </summary>
        private void InitalizeContestServices()
        {
            IReporterService reporterService = ServiceProvider.GetService<IReporterService>();
            this.verdictReporter = reporterService.GetReporter<IVerdictReporter>();

            LbsServerConfigurator = ServiceProvider.GetService<ILbsServerConfigurationService>();

            ITextReporter textReporter = reporterService.GetReporter<ITextReporter>();
            // Routes the device API logging to the platform text reporter for this run.
            DapiLoggingSetup.SetLogger(new TextLogger(textReporter), new TraceLogger(textReporter), null);

            DutInformationService = ServiceProvider.GetService<IDutInformationService>();
        }

        /// <summary>
        /// Initializes the R and D gui containers.
        /// </summary>
        private void InitializeRnDGuiContainers()
        {
            bool nsaLicense = RnDProductsInfoProvider.VerifyNsaLicense();
            bool saLicense = RnDProductsInfoProvider.VerifySaLicense();

            // The lists are checked in this order and the first match wins. A name found in none
            // of them gets no R&D subcontainers and only a trace error.
            if (LbsRnDProductsInfoProvider.NSA_PRODUCTS_WITH_RND_GUI.Contains(Metadata.RsProductInformation.DisplayLicenseName))
            {
                Settings.InitializeRnDSubcontainers(this, nsaLicense, true);
            }
            else if (LbsRnDProductsInfoProvider.NSA_PRODUCTS_WITHOUT_RND_GUI.Contains(Metadata.RsProductInformation.DisplayLicenseName))
            {
                Settings.InitializeRnDSubcontainers(this, nsaLicense, false);
            }
            else if (LbsRnDProductsInfoProvider.SA_PRODUCTS_WITH_RND_GUI.Contains(Metadata.RsProductInformation.DisplayLicenseName))
            {
                Settings.InitializeRnDSubcontainers(this, saLicense, false);
            }
            else if (LbsRnDProductsInfoProvider.SA_PRODUCTS_WITHOUT_RND_GUI.Contains(Metadata.RsProductInformation.DisplayLicenseName))
            {
                Settings.InitializeRnDSubcontainers(this, saLicense, false);
            }
            else
            {
                DslTrace.Error("Invalid License Name (or product not included yet in the RnD information lists)", "InitializeRnDGuiContainers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [statistical evaluation reqiured].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [statistical evaluation reqiured]; otherwise, <c>false</c>.
        /// </value>
        protected bool StatisticalEvaluationReqiured { get; set; } = true;

        /// <summary>
        /// Starts as Passed, so the verdict check only changes it once the SUPL procedure returns a
        /// result.
        /// </summary>
        private LbsVerdict RetVerdict { get; set; } = LbsVerdict.Passed;
    }
}
