/*
 * Sets up and activates a path switch table for a set of cell settings. ConfigureAndActivate
 * resolves the cells' channels, checks them for frequency clashes and gets back a configurator.
 * Each LTE or NR cell then receives its antenna systems, power levels, noise and placement hints.
 * When the settings are an LbsSettingsContainer, the signal generator and LBS server logical
 * devices are also set up. Only after all of this does the configurator search a path, and the
 * resulting table is stored and activated.
 */
using System.Collections.Generic;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

namespace VelreFen.Contest.CmxPerf.Lbs.Common
{
    public class CommonPathSearch
    {
        /// <summary>
        /// Used only to build the resolver, not read directly elsewhere in this class.
        /// </summary>
        private readonly IEnumerable<ICellSettingsCommon> cellSettings;
        private readonly IPathSearchService pathSearchService;

        private readonly ILbsSignalGeneratorService smbvServices;
        private readonly ILbsServerConfigurationService lbsServerService;
        private readonly ILbsSettings lbsSettings;
       

        public CommonPathSearch(
            IPathSearchService pathSearchService,
            IEnumerable<ICellSettingsCommon> cellSettings, ILbsSettings lbsSetting, 
            ILbsSignalGeneratorService smbvService, ILbsServerConfigurationService lbsServer)
        {
            this.cellSettings = cellSettings;
            this.pathSearchService = pathSearchService;
            this.lbsSettings = lbsSetting;
            this.smbvServices = smbvService;
            this.lbsServerService = lbsServer;
        }

        /// <summary>
        /// Replaced on every ConfigureAndActivate call.
        /// </summary>
        ITestplanSetupChannelResolver<ICellSettingsCommon> resolver;

        /// <summary>
        /// Null until ConfigureAndActivate reaches SearchPath; afterwards it holds the table from
        /// the latest call.
        /// </summary>
        private IPathSwitchTable<ICellSettingsCommon> Table { get; set; }

        public void ConfigureAndActivate()
        {
            resolver = this.pathSearchService.GetResolver(this.cellSettings);
            // The lookup and clash check run before any cell is configured, so ConfigurePathSearch
            // works on the resolved cells this configurator exposes.
            var pathSearchConfigurator = resolver.LookupChannelsAndValidateFrequencyClashes();
            ConfigurePathSearch(pathSearchConfigurator);
            // Settings of any other type skip both device setups, but the path search and table
            // activation still run.
            if (this.lbsSettings is LbsSettingsContainer)
            {
                this.smbvServices.SetupLogicalDevice((LbsSettingsContainer)this.lbsSettings);
                // A null or empty LriVersion parameter falls back to the fixed default string; a
                // set value is read a second time.
                var lriIniValue = TcConfigurationReader.GetParameterValue("LriVersion").IsNullOrEmpty() ? "12.53.2" : TcConfigurationReader.GetParameterValue("LriVersion");

                lbsServerService.SetupLogicalDevice((LbsSettingsContainer)this.lbsSettings, lriIniValue);
            }
            // The table is stored under id 0 before it is activated.
            this.Table = pathSearchConfigurator.SearchPath();
            this.Table.StoreWithId(0);
            ((IPathSwitchTable)this.Table).ActivateTable();
        }

        /// <summary>
        /// Downlink is called twice: once with the cell's antenna system and once with WithLrg.
        /// </summary>
        private static void TransferCommonData<T>(IPathSearchCellConfigurator<T> cellConfigurator, ICellConfigurationChannelResolved<ICellSettingsCommon> cellSettings)
            where T : IPathSearchCellConfigurator<T>          
        {
            cellConfigurator.Downlink(cellSettings.CellData.DownlinkAntennaSystem);
            cellConfigurator.Downlink(AntennaSystemSpecialBehaviours.WithLrg);
            cellConfigurator.Uplink(cellSettings.CellData.UplinkAntennaSystem);

            // The array has one element, so the loop body runs exactly once per cell.
            var timeStepCellSettings = new[] { (ITimeStepCellSettings)cellSettings.CellData };

            var anyCellIsPoweredFlag = false;
            foreach (var stepSetting in timeStepCellSettings)
            {
                if (stepSetting.CellIsPowered)
                {
                    cellConfigurator.Downlink(stepSetting.DownlinkPower);
                    cellConfigurator.Uplink(stepSetting.UplinkPower);
                    anyCellIsPoweredFlag = true;
                }

                if (stepSetting.NoiseEnabled)
                {
                    cellConfigurator.Noise(stepSetting.NoisePower);
                }

                // Example: a cell with CellIsPowered false and NoiseEnabled true gets its noise
                // power first, then a warning, then -85 dBm downlink and -20 dBm uplink.
                if (!anyCellIsPoweredFlag)
                {
                    DslReport.Warning($"Cell {cellSettings.CellId} isn't powered in any time step. Using default power values for path search.");
                    cellConfigurator.Downlink(-85d.dBm());
                    cellConfigurator.Uplink(-20d.dBm());
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of CellData. LTE cells get two placement hints and NR
        /// cells get one.
        /// </summary>
        private static void ConfigurePathSearch(IPathSearchConfigurator<ICellSettingsCommon> pathSearchConfigurator)
        {
            foreach (var cellSetting in pathSearchConfigurator.Cells)
            {
                if (cellSetting.CellData is ICellSettingsLte)
                {
                    var ce = pathSearchConfigurator.ConfigureLteCell(cellSetting.CellId);
                    TransferCommonData<IPathSearchCellConfiguratorLte>(ce, cellSetting);
                    // The selected connectors are rather arbitrary, but they give results similar to the previous framework
                    ce.AddPlacementHint(new CellPlacementHint(1, 1));
                    ce.AddPlacementHint(new CellPlacementHint(2, 0));
                }
                else if (cellSetting.CellData is ICellSettingsNr)
                {
                    var ce = pathSearchConfigurator.ConfigureNrCell(cellSetting.CellId);
                    TransferCommonData<IPathSearchCellConfiguratorNr>(ce, cellSetting);
                    // The selected connectors are rather arbitrary, but they give results similar to the previous framework
                    ce.AddPlacementHint(new CellPlacementHint(1, 0));
                }
                else
                {
                    // Cells of any other type get no antenna, power or hint configuration here;
                    // they are only traced.
                    DslTrace.Warning($"Rat type not implemented{cellSetting.CellData}", "ConfigurePathSearch");
                }               
            }
        }
    }
}
