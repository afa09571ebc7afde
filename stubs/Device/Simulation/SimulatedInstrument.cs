// Stand-in for the radio test instrument: one in-process simulation of its cells, core network, IMS and the UE under test.
using VelreFen.Mrt.DeviceApi.ServiceProvider;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    public sealed class SimulatedInstrument : IDapiServiceProvider
    {
        public void PowerUe(bool on) { }

        public string SendAtCommand(string command) { return "OK"; }
    }
}
