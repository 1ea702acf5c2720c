/*
 * Tests DeviceListener.Process without Windows sending anything. Notify builds the notification in
 * unmanaged memory and calls Process directly. The test watches the dongle and mouse pairs, then
 * asserts which events arrive for a watched arrival, a lower-case removal and a device the test
 * treats as unwatched.
 */
using EvveTia.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

namespace EvveTia.Tests
{
    public class DeviceListenerTests
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        // Calls Process with a DEV_BROADCAST_DEVICEINTERFACE laid out as Windows does: size, device
        // type 5, reserved, class GUID, then the UTF-16 name from offset 28.
        private static void Notify(DeviceListener listener, int eventType, string name)
        {
            // The trailing "\0" gives PtrToStringUni its terminator; without it the read would run
            // past the buffer.
            byte[] nameBytes = System.Text.Encoding.Unicode.GetBytes(name + "\0");
            IntPtr broadcast = Marshal.AllocHGlobal(28 + nameBytes.Length);
            try
            {
                Marshal.WriteInt32(broadcast, 0, 28 + nameBytes.Length);
                Marshal.WriteInt32(broadcast, 4, 5);
                Marshal.WriteInt32(broadcast, 8, 0);
                // The GUID bytes go at offset 12, after the three ints.
                Marshal.Copy(new Guid("4D1E55B2-F16F-11CF-88CB-001111000030").ToByteArray(), 0, broadcast + 12, 16);
                Marshal.Copy(nameBytes, 0, broadcast + 28, nameBytes.Length);
                bool handled = false;
                // hwnd is Zero because Process never reads it.
                listener.Process(IntPtr.Zero, WM_DEVICECHANGE, new IntPtr(eventType), broadcast, ref handled);
            }
            finally
            {
                // Freed in finally, so an exception from Process or from a handler still releases
                // the buffer.
                Marshal.FreeHGlobal(broadcast);
            }
        }

        [Fact]
        public void ReportsArrivalAndRemovalOfWatchedDevicesOnly()
        {
            var listener = new DeviceListener();
            listener.AddDevice(Common.NagaV3Pro_Dongle_VidPid);
            listener.AddDevice(Common.NagaV3Pro_Mouse_VidPid);
            var events = new List<DeviceListenerEvent>();
            listener.RaiseDeviceEvent += (sender, e) => events.Add(e);

            Notify(listener, DBT_DEVICEARRIVAL, @"\\?\HID#VID_1532&PID_00E8&MI_00#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.Single(events);
            Assert.True(events[0].GetVidPid() == Common.NagaV3Pro_Dongle_VidPid);
            Assert.True(events[0].IsConnected());

            // The same device in lower case: the match must ignore case, and a removal must give
            // IsConnected false.
            Notify(listener, DBT_DEVICEREMOVECOMPLETE, @"\\?\hid#vid_1532&pid_00e8&mi_00#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.Equal(2, events.Count);
            Assert.True(events[1].GetVidPid() == Common.NagaV3Pro_Dongle_VidPid);
            Assert.False(events[1].IsConnected());

            // This path must not match, so the count stays 2.
            Notify(listener, DBT_DEVICEARRIVAL, @"\\?\HID#VID_046D&PID_C077#7&2b3c4d5e&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.Equal(2, events.Count);
        }
    }
}
