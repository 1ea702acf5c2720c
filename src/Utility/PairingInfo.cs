using EvveTia.Resx;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace EvveTia.Utility
{
    class DeviceInfo
    {
        public DeviceSolution DeviceSolution { get; set; }
        public VidPid DongleVidPid { get; set; }
        public VidPid DeviceVidPid { get; set; }
        /// <summary>
        /// The total number of steps. PairingView compares it with the start step to decide between
        /// Next and Pair.
        /// </summary>
        public int PairingStepNum { get; set; }

        /// <summary>
        /// Keyed by step number starting at 1, up to PairingStepNum. PairingView indexes it
        /// directly, so the keys must have no gaps.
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
}
