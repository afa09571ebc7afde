/*
 * Sets up a default core network for a signaling test session. On construction it registers a PLMN
 * from the active SIM card's MCC and MNC, then a subscriber whose IMSI and key come from the same
 * SIM, both through the shared signaling access. EPS and 5GS tracking areas are added under that
 * PLMN, and the Delete methods remove tracking areas, the subscriber and the PLMN again. The PLMN
 * has to exist before any tracking area is added, and the constructor creates it first.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
using System.Collections.ObjectModel;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling
{
    public class CoreNetworkConfigurator
    {
        private readonly ILbsCommonServiceProvider _commonServiceProvider;
        /// <summary>
        /// DeleteTrackingArea walks this collection. The Add methods return their configurator
        /// without storing it here, so callers must add entries themselves if they want them
        /// removed.
        /// </summary>
        public Collection<ITrackingAreaConfigurator> TrackingAreaConfigurator { get; } = new Collection<ITrackingAreaConfigurator>();

        public CoreNetworkConfigurator(NetworkSettingsContainer settings, ILbsCommonServiceProvider commonServiceProvider)
        {
            Settings = settings;
            _commonServiceProvider = commonServiceProvider;
            DslTrace.Information("Creating default DSL PLMN and subscriber");
            // Both requests read the active SIM card at construction time, so later SIM changes
            // are not reflected in the PLMN or subscriber.
            PlmnConfigurator = AddPlmn();
            SubscriberConfigurator = AddSubscriber();
        }

        public NetworkSettingsContainer Settings { get; }
        public ITrackingAreaConfigurator EpsTrackingAreaConfigurator { get; set; }
        public IPlmnConfigurator PlmnConfigurator { get; }
        private ISubscriberConfigurator SubscriberConfigurator { get; set; }

        public IEpsTrackingAreaConfigurator AddEpsTrackingArea()
        {
            DslReport.Information("Adding EPS Tracking Area");
            // The tracking area code is fixed at 1, so every call requests an area with the same
            // code.
            var request = new Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config.CreateEpsTrackingAreaRequest { Tac = new Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common.TrackingAreaCode { Value = 1 } };
            var configurator = PlmnConfigurator.AddEpsTrackingArea(request);
            return configurator;
        }

        public IFiveGsTrackingAreaConfigurator Add5GsTrackingArea()
        {
            DslReport.Information("Adding 5G Tracking Area");
            var request = new Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config.Create5gsTrackingAreaRequest { Tac = new Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common.TrackingAreaCode { Value = 1 } };
            var configurator = PlmnConfigurator.Add5GsTrackingArea(request);
            return configurator;
        }
        public void DeletePlmn()
        {
            // Removal goes through the same shared core network configurator that created the PLMN
            // in AddPlmn.
            _commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.RemovePlmn(PlmnConfigurator);
            DslTrace.Information("Default PLMN deleted");
        }

        public void DeleteTrackingArea()
        {
            if (TrackingAreaConfigurator != null)
            {
                foreach (var taConfigurator in TrackingAreaConfigurator)
                {
                    // Each entry is cast to its concrete area interface so that it can be passed
                    // to RemoveTrackingArea on the PLMN.
                    if (taConfigurator is IEpsTrackingAreaConfigurator eps)
                    {
                        PlmnConfigurator.RemoveTrackingArea(eps);
                        DslTrace.Information("EPS tracking area deleted");
                    }
                    if (taConfigurator is IFiveGsTrackingAreaConfigurator fiveGs)
                    {
                        PlmnConfigurator.RemoveTrackingArea(fiveGs);
                        DslTrace.Information("5Gs tracking area deleted");
                    }
                }   
            }
            // Cleared after removal so that a later call does not try to remove the same areas
            // again.
            TrackingAreaConfigurator?.Clear();
        }

        public void DeleteSubscriber()
        {
            // Uses the configurator stored by AddSubscriber during construction.
            _commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.RemoveSubscriber(SubscriberConfigurator);
            DslTrace.Information("Default subscriber removed");
        }

        private IPlmnConfigurator AddPlmn()
        {
            var request = new Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config.CreatePlmnRequest
            {
                Mcc = _commonServiceProvider.DutInformationService.GetActiveSimCard().Mcc.Current.ToSriStringUtf8Type(),
                Mnc = _commonServiceProvider.DutInformationService.GetActiveSimCard().Mnc.Current.ToSriStringUtf8Type(),
            };
            DslReport.Information($"Addding PLMN {request.Mcc}-{request.Mnc}");
            return _commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.AddPlmn(request);
        }

        private ISubscriberConfigurator AddSubscriber()
        {
            // The IMSI is the plain string concatenation of MCC, MNC and MSIN, e.g. "001" + "01" +
            // "0123456789" gives "001010123456789". OPc use is switched off and sent with an empty
            // value.
            var request = new Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Config.CreateSubscriberRequest
            {
                Imsi = (_commonServiceProvider.DutInformationService.GetActiveSimCard().Mcc.Current + _commonServiceProvider.DutInformationService.GetActiveSimCard().Mnc.Current + _commonServiceProvider.DutInformationService.GetActiveSimCard().Msin.Current).ToSriStringUtf8Type(),
                SecretKey = _commonServiceProvider.DutInformationService.GetActiveSimCard().K.Current.ToSriStringUtf8Type(),
                UseOpc = new Rs.Mrt.Common.BoolValue() { Value = false },
                Opc = new Rs.Mrt.Common.StringUtf8Value() { Value = string.Empty }
            };
            // The secret key is masked in the trace, while the IMSI and OPc settings are logged as
            // they are.
            string logMsg = $"IMSI:{request.Imsi}, SecretKey:***, UseOpc: {request.UseOpc}, Opc: {request.Opc}";
            DslTrace.Information(logMsg);

            // Stored as well as returned; the constructor assigns the same value again, and
            // DeleteSubscriber relies on it.
            SubscriberConfigurator = _commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.AddSubscriber(request);
            return SubscriberConfigurator;
        }
    }
}
