/*
 * Describes the pairing flow as data. PairingFactory fills a DeviceInfo with the device type, the
 * receiver and device VID/PID pairs, and a dictionary of numbered steps. Each step holds its text,
 * its image and a completion flag that the pairing window updates as devices connect.
 */
using EvveTia.Resx;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace EvveTia.Utility
{
    class DeviceInfo
    {
        public DeviceSolution DeviceSolution { get; set; }
        public VidPid DongleVidPid { get; set; }
        public VidPid DeviceVidPid { get; set; }
        public int PairingStepNum { get; set; }

        /// <summary>
        /// Keyed by 1-based step number from 1 to PairingStepNum; the window reads the keys
        /// _startStepNum and _startStepNum + 1.
        /// </summary>
        public Dictionary<int, PairingStepDetail> PairingStepDetailDic { get; set; }
        public DeviceInfo()
        {
            PairingStepDetailDic = new Dictionary<int, PairingStepDetail>();
        }
    }

    class PairingStepDetail
    {
        public string Step { get; set; }
        public BitmapImage Image { get; set; }
        public string ActionTips { get; set; }
        public bool HadCompleted { get; set; }
    }

    class PairingFactory
    {
        private const string StepImageUri = "pack://application:,,,/Resources/step_placeholder.png";

        public void ConfigureDevicePairingInfo(DeviceInfo deviceInfo)
        {
            deviceInfo.DeviceSolution = DeviceSolution.NagaV3Pro;
            deviceInfo.DongleVidPid = Common.NagaV3Pro_Dongle_VidPid;
            deviceInfo.DeviceVidPid = Common.NagaV3Pro_Mouse_VidPid;
            // With two steps, both are on screen at once, and the first Pair press starts pairing
            // directly.
            deviceInfo.PairingStepNum = 2;
            deviceInfo.PairingStepDetailDic[1] = new PairingStepDetail
            {
                Step = StrResource.step1,
                ActionTips = StrResource.step1_tips,
                Image = new BitmapImage(new Uri(StepImageUri))
            };
            deviceInfo.PairingStepDetailDic[2] = new PairingStepDetail
            {
                Step = StrResource.step2,
                ActionTips = StrResource.step2_tips,
                Image = new BitmapImage(new Uri(StepImageUri))
            };
        }
    }
}
