/*
 * Operations a signaling cell exposes: configuring its downlink and uplink schedulers, creating it
 * with a tracking area configurator, then starting and stopping it.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell
{
    public interface ICell
    {
        void ConfigureResourceSchedulerDl();
        void ConfigureResourceSchedulerUl();
        void CreateCell(ITrackingAreaConfigurator trackingAreaConfigurator);
        void StartCell();
        void StopCell();
    }
}
