/*
 * Carries the VID/PID pair that matched and whether the device arrived (true) or was removed
 * (false), both fixed at construction.
 */
using System;

namespace EvveTia.Utility
{
    public class DeviceListenerEvent : EventArgs
    {
        private readonly VidPid _vidPid;
        private readonly bool _connected;

        public DeviceListenerEvent(VidPid vidPid, bool connected)
        {
            _vidPid = vidPid;
            _connected = connected;
        }

        public VidPid GetVidPid()
        {
            return _vidPid;
        }

        public bool IsConnected()
        {
            return _connected;
        }
    }
}
