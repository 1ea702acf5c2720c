/*
 * Pairs a receiver with a device and shuts down an external engine process, using one shared
 * DeviceInterface for all device I/O. WiredPairing reads an identifier block from one device,
 * writes it to a second device and reads it back to confirm. WirelessPairing polls a dongle until
 * it reports a paired state. Both pairing methods return 1 on success, 0 on a failed exchange, and
 * a negative code when a device cannot be opened. CloseAnne asks the engine to exit and waits for
 * it, while timercallback waits for engine processes to disappear and kills any that remain.
 */
using System;
using System.Linq;
using System.Threading;

namespace EvveTia.Utility
{
    public class Common
    {
        /// <summary>
        /// VID and PID are kept as hex strings, and every caller parses them with
        /// Convert.ToUInt32(value, 16) before opening or probing a device.
        /// </summary>
        public static VidPid NagaV3Pro_Dongle_VidPid = new VidPid("1532", "00E8");
        public static VidPid NagaV3Pro_Mouse_VidPid = new VidPid("1532", "00E7");

        /// <summary>
        /// The static pairing methods and the pairing window's presence checks all share this one
        /// instance, so every open and command goes through it.
        /// </summary>
        public static DeviceInterface _device = new DeviceInterface();

        /// <summary>
        /// Returns -1 if getmidcodedev cannot be opened and -2 if setmidcodedev cannot. It returns
        /// 1 when the read-back from setmidcodedev matches what was read from getmidcodedev, and 0
        /// for any other outcome. A SendCommand return of 0x02 counts as success throughout.
        /// </summary>
        public static int WiredPairing(VidPid getmidcodedev, VidPid setmidcodedev, DeviceSolution deviceSolution)
        {
            byte SPECIAL_MIDCODE_CMD = 0x95;
            byte SET_MIDCODE_CMD = 0x24;
            byte GET_MIDCODE_CMD = 0xA4;
            int result = 0;
            var dev_get = _device.OpenDev(Convert.ToUInt32(getmidcodedev.strVID, 16), Convert.ToUInt32(getmidcodedev.strPID, 16), 0, 0, 4, 0x5B, 0, 0);
            if (dev_get == IntPtr.Zero)
            {
                return -1;
            }
            var dev_set = _device.OpenDev(Convert.ToUInt32(setmidcodedev.strVID, 16), Convert.ToUInt32(setmidcodedev.strPID, 16), 0, 0, 4, 0x5B, 0, 0);
            if (dev_set == IntPtr.Zero)
            {
                return -2;
            }

            if (dev_get != IntPtr.Zero && dev_set != IntPtr.Zero)
            {
                if (deviceSolution == DeviceSolution.WiredKeyboard)
                {
                    byte[] tx_hyper = new byte[2];
                    Array.Clear(tx_hyper, 0, tx_hyper.Length);
                    //check hyper shift status
                    tx_hyper[0] = 0x05;
                    // For WiredKeyboard only, a 2-byte status query whose first byte is 0x05 must
                    // return 0x02 before pairing continues; any other reply ends with 0.
                    if (_device.SendCommand(dev_get, 0x00, 0x00, 0x04, 0, 0, 0x02, 0x0a, 200, tx_hyper, tx_hyper) != 0x02)
                    {
                        return result;
                    }
                }
                byte[] tx = new byte[6];
                Array.Clear(tx, 0, tx.Length);
                // Each call passes the same array as both the send and the receive buffer, so the
                // bytes forwarded to dev_set below are whatever this read left in tx.
                if (_device.SendCommand(dev_get, 0x00, 0x00, SPECIAL_MIDCODE_CMD, 0, 0, 0x06, 0x0a, 200, tx, tx) == 0x02)
                {//check path
                    if (_device.SendCommand(dev_set, 0x00, 0x00, SET_MIDCODE_CMD, 0x00, 0x00, 0x06, 0x0a, 200, tx, tx) == 0x02)
                    {
                        byte[] rx_data = new byte[6];
                        Array.Clear(rx_data, 0, rx_data.Length);
                        _device.SendCommand(dev_set, 0x00, 0x00, GET_MIDCODE_CMD, 0x00, 0x00, 0x06, 0x0a, 200, rx_data, rx_data);
                        // Only bytes 0 to 3 of the six are compared, so bytes 4 and 5 do not
                        // affect the result.
                        if (rx_data[0] == tx[0] && rx_data[1] == tx[1] && rx_data[2] == tx[2] && rx_data[3] == tx[3])
                        {
                            result = 1;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns -1 if the dongle cannot be opened. It first asks up to 3 times, 200 ms apart,
        /// for a 0x02 answer to the mode query, and only then polls command 0xBF up to 5 times, 500
        /// ms apart. It returns 1 when a reply is 0x02 with byte 1 equal to 0x01. In the worst case
        /// it sleeps 3×200 + 5×500 = 3100 ms plus command time, then returns 0.
        /// </summary>
        public static int WirelessPairing(VidPid donglevidpid)
        {
            int result = 0;
            var dev_dongle = _device.OpenDev(Convert.ToUInt32(donglevidpid.strVID, 16), Convert.ToUInt32(donglevidpid.strPID, 16), 0, 0, 4, 0x5B, 0, 0);
            if (dev_dongle == IntPtr.Zero)
            {
                return -1;
            }
            bool isDongleMode = false;
            if (dev_dongle != IntPtr.Zero)
            {
                
                int retry = 0;
                for (retry = 0; retry < 3; retry++)
                {
                    byte GET_DONGLE_MODE_CMD = 0x04;
                    byte[] tx_dongle = new byte[6];
                    Array.Clear(tx_dongle, 0, tx_dongle.Length);
                    tx_dongle[0] = 0x05;
                    tx_dongle[1] = 0x00;
                    if (_device.SendCommand(dev_dongle, 0x00, 0x00, GET_DONGLE_MODE_CMD, 0x00, 0x00, 0x06, 0x0a, 200, tx_dongle, tx_dongle) == 0x02)
                    {
                        isDongleMode = true;
                        break;
                    }
                    Thread.Sleep(200);
                }
                if (isDongleMode)
                {
                    retry = 0;
                    for (retry = 0; retry < 5; retry++)
                    {
                        // A new zeroed 80-byte buffer is made on each try, so a byte 1 left over
                        // from an earlier reply cannot count as success.
                        byte[] rx_dongle = new byte[80];
                        if (_device.SendCommand(dev_dongle, 0x00, 0x00, 0xBF, 0x00, 0x00, 0x06, 0x0a, 200, rx_dongle, rx_dongle) == 0x02 &&
                            rx_dongle[1] == 0x01)
                        {
                            result = 1;
                            break;
                        }
                        Thread.Sleep(500);
                    }
                }
            }
            return result;
        }

        private static string AnneExePath = @"C:\Program Files\Ixtelin\IxtelinAppEngine\IxtelinAppEngine.exe";
        private static string cmdparameter = "--exit-application";
        public static event Action<RebootDeviceState> RebootDeviceStateChanged;
        static AutoResetEvent exitappevent = new AutoResetEvent(false);
        /// <summary>
        /// Created disarmed: a due time of Timeout.Infinite means the callback runs only after
        /// Change re-arms it, and then every 15000 ms, with exitappevent as its state.
        /// </summary>
        static Timer checkrazerapptimer= new Timer(new TimerCallback(timercallback), exitappevent, Timeout.Infinite, 15000);
        static int tickcount = 0;

        /// <summary>
        /// Does nothing if the executable is not at the fixed path. Otherwise it runs it with the
        /// exit argument and blocks the calling thread, polling every 100 ms, until that launched
        /// process has exited.
        /// </summary>
        public static void CloseAnne()
        {
            if (System.IO.File.Exists(AnneExePath))
            {
                using System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(AnneExePath, cmdparameter);
                process.StartInfo = startInfo;
                process.StartInfo.UseShellExecute = false;
                process.Start();
                while (!process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The loop body runs for tickcount 0 to 14, giving 15 one-second sleeps, and the list
        /// refreshed after the last sleep is checked below. Engine processes therefore get about 15
        /// seconds before each still-running one is killed. exitappevent is set on both paths, so a
        /// waiter is released either way.
        /// </summary>
        private static void timercallback(Object obj)
        {
            var explist = System.Diagnostics.Process.GetProcessesByName("IxtelinAppEngine");
            // Checks once a second, up to 15 times, whether the engine has exited before it is
            // killed.
            tickcount = 0;
            while (tickcount++ < 15)
            {
                if (explist.Count() == 0)
                {
                    exitappevent.Set();
                    return;
                }
                Thread.Sleep(1000);
                explist = System.Diagnostics.Process.GetProcessesByName("IxtelinAppEngine");
            }
            if (explist.Count() > 0)
            {
                foreach (var process in explist)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
            exitappevent.Set();
        }

        private static void NotifyRebootDeviceState(RebootDeviceState state)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot make the call land on null.
            var handler = RebootDeviceStateChanged;
            if (handler != null)
            {
                handler(state);
            }
        }
    }
}
