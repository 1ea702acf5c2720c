/*
 * Two states of a device: unplugged or plugged.
 */
namespace EvveTia.Utility
{
    public enum RebootDeviceState
    {
        Unplugged,
        Plugged
    }
}
