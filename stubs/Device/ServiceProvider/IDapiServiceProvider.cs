// Stand-in for the instrument's device API (DAPI): the handle a test reaches the instrument through.
namespace VelreFen.Mrt.DeviceApi.ServiceProvider
{
    public interface IDapiServiceProvider
    {
    }
}
