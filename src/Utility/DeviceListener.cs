/*
 * Turns Windows device-change messages into arrival and removal events for a chosen set of USB
 * devices. Start registers a window for HID interface notices, and that window's messages are to
 * be passed to Process. Process keeps only interface arrivals and removals, reads the device path
 * and compares it with the VID/PID pairs added through AddDevice. The first matching pair raises
 * RaiseDeviceEvent with a connected flag, and paths that match no pair are ignored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveTia.Utility
{
    /// <summary>
    /// Watches the HID devices in its list and raises RaiseDeviceEvent when one arrives or is removed.
    /// </summary>
    public class DeviceListener
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        /// <summary>
        /// Mirrors the Windows layout: three ints and a 16-byte GUID. The name starts at offset 28
        /// and runs past the struct as a null-terminated UTF-16 string, so dbcc_name only marks
        /// where it begins.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        private readonly List<VidPid> _devices = new List<VidPid>();

        public event EventHandler<DeviceListenerEvent> RaiseDeviceEvent;

        public void AddDevice(VidPid vidPid)
        {
            _devices.Add(vidPid);
        }

        public int DeviceNum()
        {
            return _devices.Count;
        }

        public void RemoveAll()
        {
            _devices.Clear();
        }

        /// <summary>
        /// Registers the window for arrival and removal notices of HID device interfaces.
        /// </summary>
        public void Start(IntPtr hwnd)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            // Windows reads the filter's size from dbcc_size, so it is set from the marshalled
            // layout.
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = GUID_DEVINTERFACE_HID;
            RegisterDeviceNotification(hwnd, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        public void Process(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_DEVICECHANGE)
            {
                return;
            }
            long eventType = wParam.ToInt64();
            if (eventType != DBT_DEVICEARRIVAL && eventType != DBT_DEVICEREMOVECOMPLETE)
            {
                return;
            }
            // The first three ints are the header that every broadcast shares, so dbcc_devicetype
            // can be checked before the rest is trusted.
            var header = Marshal.PtrToStructure<DEV_BROADCAST_DEVICEINTERFACE>(lParam);
            if (header.dbcc_devicetype != DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }
            // The name looks like \\?\HID#VID_1532&PID_00E8&MI_00#...
            string name = Marshal.PtrToStringUni(lParam + (int)Marshal.OffsetOf<DEV_BROADCAST_DEVICEINTERFACE>("dbcc_name"));
            // Example: VidPid("1532","00E8") builds VID_1532&PID_00E8, which is found in
            // \\?\hid#vid_1532&pid_00e8&mi_00#... regardless of case. Only the first matching
            // entry raises an event, so a duplicate entry still gives one event.
            foreach (var vidPid in _devices)
            {
                if (name.IndexOf("VID_" + vidPid.strVID + "&PID_" + vidPid.strPID, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    RaiseDeviceEvent?.Invoke(this, new DeviceListenerEvent(vidPid, eventType == DBT_DEVICEARRIVAL));
                    return;
                }
            }
        }
    }
}
