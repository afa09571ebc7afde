// Stand-in for the device API's instrument log retrieval (CMX logging).
using System.Collections.Generic;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.Simulation;

namespace VelreFen.Mrt.DeviceApi.SharedLib.CmxControl.Logging
{
    public class CmxLoggingConfiguration
    {
        public CmxLoggingConfiguration(IDapiServiceProvider dapi, string ipAddress)
        {
            Dapi = dapi;
            IpAddress = ipAddress;
        }

        public IDapiServiceProvider Dapi { get; }

        public string IpAddress { get; }

        /// <summary>Folder the logs are written to.</summary>
        public string TargetDirectory { get; set; }
    }

    public interface ICmxLoggingRetrieveResults
    {
        IEnumerable<string> ErrorMessages { get; }
    }

    public class CmxLoggingConfigurator
    {
        private readonly CmxLoggingConfiguration configuration;
        private string loggerId;

        public CmxLoggingConfigurator(CmxLoggingConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>Asks the instrument for the id of its signalling logger; false if it has none.</summary>
        public bool RetrieveLoggerId()
        {
            loggerId = (configuration.Dapi as SimulatedInstrument)?.SignallingLoggerId;
            return loggerId != null;
        }

        /// <summary>Downloads the signalling log into the target directory.</summary>
        public ICmxLoggingRetrieveResults RetrieveLogs()
        {
            var errors = new List<string>();
            if (loggerId == null)
            {
                errors.Add("No logger id; call RetrieveLoggerId first");
            }
            else
            {
                var written = SimulatedInstrument.From(configuration.Dapi).WriteSignallingLog(configuration.TargetDirectory);
                if (written == null)
                {
                    errors.Add($"Target directory '{configuration.TargetDirectory}' does not exist");
                }
            }

            return new RetrieveResults(errors);
        }

        private sealed class RetrieveResults : ICmxLoggingRetrieveResults
        {
            public RetrieveResults(IEnumerable<string> errorMessages)
            {
                ErrorMessages = errorMessages;
            }

            public IEnumerable<string> ErrorMessages { get; }
        }
    }
}
