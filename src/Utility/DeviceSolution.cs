/*
 * Device setups; WiredPairing takes one as its third argument.
 */
namespace EvveTia.Utility
{
    public enum DeviceSolution
    {
        NagaV3Pro,
        WiredKeyboard,
        WiredViperV4Pro,
        WirelessMouse,
        WirelessKeyboard,
        WirelessChair
    }
}
