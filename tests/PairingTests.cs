/*
 * Exercises Common.WiredPairing and Common.WirelessPairing through DeviceInterface. SetDevice, a
 * further DeviceLib export, sets whether a device is plugged and which status it answers with.
 * Plug, Open and Store wrap SetDevice and the two DeviceInterface calls, so each test can set plug
 * state and stored bytes, run pairing and check the return code. Device state carries over between
 * tests, so every test first sets the plug state it needs.
 */
using EvveTia.Utility;
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace EvveTia.Tests
{
    // Runs Common's pairing against the DeviceLib stand-in (stubs/DeviceLib.c), whose simulated
    // devices are shared by all the tests in this class.
    public class PairingTests
    {
        private const int Success = 0x02;
        private const int Failure = 0x03;
        private static readonly VidPid Dongle = Common.NagaV3Pro_Dongle_VidPid;
        private static readonly VidPid Mouse = Common.NagaV3Pro_Mouse_VidPid;

        [DllImport("DeviceLib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetDevice(uint vid, uint pid, int plugged, int status);

        /// <summary>
        /// Hex strings become numbers: for example, "1532" becomes 0x1532 (5426) and "00E8" becomes
        /// 232.
        /// </summary>
        private static void Plug(VidPid vidPid, bool plugged, int status = Success)
        {
            SetDevice(Convert.ToUInt32(vidPid.strVID, 16), Convert.ToUInt32(vidPid.strPID, 16), plugged ? 1 : 0, status);
        }

        private static IntPtr Open(VidPid vidPid)
        {
            return Common._device.OpenDev(Convert.ToUInt32(vidPid.strVID, 16), Convert.ToUInt32(vidPid.strPID, 16), 0, 0, 4, 0x5B, 0, 0);
        }

        private static void Store(VidPid vidPid, byte commandId, byte[] parameters)
        {
            // Sends parameters under commandId and ignores the returned status; the tests call it
            // before pairing to set up the device's data.
            Common._device.SendCommand(Open(vidPid), 0x00, 0x00, commandId, 0x00, 0x00, (byte)parameters.Length, 0x0a, 200, parameters, new byte[parameters.Length]);
        }

        [Fact]
        public void WiredPairingCopiesTheDongleCodeToTheMouse()
        {
            byte[] code = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            Plug(Dongle, true);
            Plug(Mouse, true);
            Store(Dongle, 0x15, code);

            Assert.Equal(1, Common.WiredPairing(Dongle, Mouse, DeviceSolution.NagaV3Pro));

            byte[] reply = new byte[6];
            // Reads back the mouse's bytes, with reply doubling as the parameter buffer; the test
            // expects them to equal the dongle's code.
            Assert.Equal(Success, Common._device.SendCommand(Open(Mouse), 0x00, 0x00, 0xA4, 0x00, 0x00, 0x06, 0x0a, 200, reply, reply));
            Assert.Equal(code, reply);
        }

        [Fact]
        public void WiredPairingReportsWhichDeviceFailed()
        {
            Plug(Dongle, false);
            Plug(Mouse, true);
            // Expected codes: -1 when the dongle is unplugged, -2 when the mouse is unplugged, and
            // 0 when the mouse answers Failure.
            Assert.Equal(-1, Common.WiredPairing(Dongle, Mouse, DeviceSolution.NagaV3Pro));

            Plug(Dongle, true);
            Plug(Mouse, false);
            Assert.Equal(-2, Common.WiredPairing(Dongle, Mouse, DeviceSolution.NagaV3Pro));

            Plug(Mouse, true, Failure);
            Assert.Equal(0, Common.WiredPairing(Dongle, Mouse, DeviceSolution.NagaV3Pro));
        }

        [Fact]
        public void WirelessPairingSucceedsWhenTheDongleReportsPaired()
        {
            Plug(Dongle, true);
            Store(Dongle, 0x3F, new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x00 });

            Assert.Equal(1, Common.WirelessPairing(Dongle));
        }

        [Fact]
        public void WirelessPairingFailures()
        {
            Plug(Dongle, false);
            Assert.Equal(-1, Common.WirelessPairing(Dongle));

            Plug(Dongle, true, Failure);
            Store(Dongle, 0x3F, new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x00 });
            // The same stored bytes as in the success case, but the Failure status must give 0.
            Assert.Equal(0, Common.WirelessPairing(Dongle));

            Plug(Dongle, true);
            Assert.Equal(0, Common.WirelessPairing(Dongle));
        }
    }
}
