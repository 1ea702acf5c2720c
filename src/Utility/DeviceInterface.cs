/*
 * Wraps three functions exported by the native DeviceLib, so callers can open a device handle,
 * send commands through that handle and check whether a device is present. Each public method
 * forwards its arguments unchanged to a static P/Invoke declaration, and the class holds no state
 * of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace EvveTia.Utility
{
    /// <summary>
    /// Thin wrapper over the vendor's native device library DeviceLib (DeviceLib.dll on Windows).
    /// </summary>
    public class DeviceInterface
    {
        /// <summary>
        /// Given without an extension, so the runtime adds the platform's library prefix and suffix
        /// when it probes for the file.
        /// </summary>
        private const string DeviceLib = "DeviceLib";

        /// <summary>
        /// Returns IntPtr.Zero when the device cannot be opened.
        /// </summary>
        public IntPtr OpenDev(uint vid, uint pid, int usagePage, int usage, int interfaceNumber, int reportLength, int reportId, int flags)
        {
            return NativeOpenDev(vid, pid, usagePage, usage, interfaceNumber, reportLength, reportId, flags);
        }

        /// <summary>
        /// Returns the device's status, 0x02 on success. The reply's bytes are written into reply.
        /// </summary>
        public int SendCommand(IntPtr handle, byte transactionId, byte commandClass, byte commandId, byte protocolType, byte remainingPackets,
                               byte parameterLength, int retries, int waitMs, byte[] parameters, byte[] reply)
        {
            return NativeSendCommand(handle, transactionId, commandClass, commandId, protocolType, remainingPackets,
                                     parameterLength, retries, waitMs, parameters, reply);
        }

        public bool IsExist(uint vid, uint pid, string devicePath, int interfaceCount)
        {
            return NativeIsExist(vid, pid, devicePath, interfaceCount);
        }

        [DllImport(DeviceLib, EntryPoint = "OpenDev", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr NativeOpenDev(uint vid, uint pid, int usagePage, int usage, int interfaceNumber, int reportLength, int reportId, int flags);

        /// <summary>
        /// Cdecl must match the native export's calling convention. [In, Out] on reply makes the
        /// marshaller copy what the native side writes back into the managed array, which is how
        /// SendCommand hands back the reply bytes.
        /// </summary>
        [DllImport(DeviceLib, EntryPoint = "SendCommand", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeSendCommand(IntPtr handle, byte transactionId, byte commandClass, byte commandId, byte protocolType, byte remainingPackets,
                                                    byte parameterLength, int retries, int waitMs, byte[] parameters, [In, Out] byte[] reply);

        /// <summary>
        /// The bool return uses the default 4-byte Win32 BOOL marshalling, so any non-zero native
        /// result reads as true.
        /// </summary>
        [DllImport(DeviceLib, EntryPoint = "IsExist", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool NativeIsExist(uint vid, uint pid, string devicePath, int interfaceCount);
    }
}
