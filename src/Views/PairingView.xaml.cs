/*
 * Walks the user through numbered pairing steps two at a time, with uc_step1 and uc_step2 showing
 * steps _startStepNum and _startStepNum + 1 of the DeviceInfo built in the constructor. A
 * DeviceListener hooked into the window's message loop reports plug and unplug events, which set
 * _connDongle and _connDevice. UpdateUI turns those flags into step check marks and enables or
 * disables Pair. Pair either advances through the steps or, when the last pair is shown, runs the
 * matching Common pairing method on a BackgroundWorker and replaces this window with
 * PairingResultView. While Common reports the Unplugged reboot state, device events are ignored.
 */
using EvveTia.Resx;
using EvveTia.Utility;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace EvveTia.Views
{
    /// <summary>
    /// PairingView.xaml 的交互逻辑
    /// </summary>
    public partial class PairingView : Window
    {
        /// <summary>
        /// Started in OnSourceInitialized, which WPF raises before Loaded, so it is already running
        /// before ConfigureUI registers the VID/PID pairs to watch.
        /// </summary>
        DeviceListener _devlistener = new DeviceListener();
        private VidPid _currentDongle;
        private VidPid _currentDevice;
        /// <summary>
        /// Presence flags for the receiver and the device, seeded by IsExist in ConfigureUI and
        /// then kept current by HandleDeviceListenerEvent.
        /// </summary>
        private bool _connDongle, _connDevice;
        private DeviceInfo _deviceInfo = new DeviceInfo();
        /// <summary>
        /// The first of the two steps on screen; Back and Pair move it by one or two.
        /// </summary>
        private int _startStepNum = 1;
        private BackgroundWorker _pairingWorker = new BackgroundWorker();
        private int _pairingResult;
        /// <summary>
        /// True while Common reports RebootDeviceState.Unplugged; any other state clears it.
        /// </summary>
        private bool _shouldUnplug;
        /// <summary>
        /// A startStepNum other than 1 opens the window partway through the flow; the step data is
        /// built here, before Window_Loaded reads it.
        /// </summary>
        public PairingView(int startStepNum = 1)
        {
            InitializeComponent();
            this.Title = string.Format(StrResource.utility, StrResource.title);
            _startStepNum = startStepNum;
            PairingFactory pairingFactory = new PairingFactory();
            pairingFactory.ConfigureDevicePairingInfo(_deviceInfo);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigureUI();

            _pairingWorker.DoWork += PairingWorker_DoWork;
            _pairingWorker.RunWorkerCompleted += PairingWorker_RunWorkerCompleted;

            // Because this is a static event, it holds this window until OnClosed removes the
            // handler.
            Common.RebootDeviceStateChanged += Common_RebootDeviceStateChanged;
            //监听重启状态
        }

        private void Common_RebootDeviceStateChanged(RebootDeviceState state)
        {
            if (state == RebootDeviceState.Unplugged)
            {
                _shouldUnplug = true;
                return;
            }

            _shouldUnplug = false;
        }

        /// <summary>
        /// For wired types, including the configured NagaV3Pro, step 1 is done when the receiver is
        /// present and the last step is done when the device is present; with two steps, Pair needs
        /// both. Example: receiver present and device absent gives step 1 checked, step 2 unchecked
        /// and Pair disabled. Wireless types branch on _startStepNum instead. There, step 1 counts
        /// as done when the receiver is absent and step 4 when it is present. For a start other
        /// than 1 or 3, nothing changes.
        /// </summary>
        private void UpdateUI()
        {
            bool connDongle = false;
            bool connDevice = false;
            if (_deviceInfo.DeviceSolution == DeviceSolution.NagaV3Pro ||
                _deviceInfo.DeviceSolution == DeviceSolution.WiredKeyboard ||
                _deviceInfo.DeviceSolution == DeviceSolution.WiredViperV4Pro)
            {
                connDongle = _connDongle;
                _deviceInfo.PairingStepDetailDic[1].HadCompleted = connDongle;

                connDevice = _connDevice;
                _deviceInfo.PairingStepDetailDic[_deviceInfo.PairingStepNum].HadCompleted = connDevice;
                UpdateStepUI();

                if (_deviceInfo.PairingStepNum == 2)
                {
                    btn_Pair.IsEnabled = connDongle && connDevice;
                }
                else
                {
                    btn_Pair.IsEnabled = connDongle || connDevice;
                }
            }
            else if (_deviceInfo.DeviceSolution == DeviceSolution.WirelessMouse ||
                     _deviceInfo.DeviceSolution == DeviceSolution.WirelessKeyboard)
            {
                switch (_startStepNum)
                {

                    case 1:
                        connDongle = !_connDongle;
                        _deviceInfo.PairingStepDetailDic[1].HadCompleted = connDongle;
                        UpdateStepUI();
                        btn_Pair.IsEnabled = connDongle;
                        break;
                    case 3:
                        connDongle = _connDongle;
                        _deviceInfo.PairingStepDetailDic[4].HadCompleted = connDongle;
                        UpdateStepUI();
                        btn_Pair.IsEnabled = connDongle;
                        break;
                }
            }
            else if (_deviceInfo.DeviceSolution == DeviceSolution.WirelessChair)
            {
                switch (_startStepNum)
                {

                    case 1:
                        connDongle = !_connDongle;
                        _deviceInfo.PairingStepDetailDic[1].HadCompleted = connDongle;
                        UpdateStepUI();
                        btn_Pair.IsEnabled = connDongle;
                        break;
                    case 3:
                        connDongle = _connDongle;
                        _deviceInfo.PairingStepDetailDic[4].HadCompleted = connDongle;
                        UpdateStepUI();
                        btn_Pair.IsEnabled = connDongle;
                        break;
                }
            }
        }

        /// <summary>
        /// A key missing from the dictionary leaves the matching control unchanged.
        /// </summary>
        private void UpdateStepUI()
        {
            if (_deviceInfo.PairingStepDetailDic.ContainsKey(_startStepNum))
            {
                this.uc_step1.StepComplete = _deviceInfo.PairingStepDetailDic[_startStepNum].HadCompleted;
            }
            if (_deviceInfo.PairingStepDetailDic.ContainsKey(_startStepNum + 1))
            {
                this.uc_step2.StepComplete = _deviceInfo.PairingStepDetailDic[_startStepNum + 1].HadCompleted;
            }
        }

        /// <summary>
        /// Registers the receiver, and for wired types the device, only while the listener watches
        /// nothing. Later calls from Back and Pair therefore neither add duplicates nor re-read
        /// presence. The button reads next when PairingStepNum minus the start is at least 2. With
        /// 2 steps and start 1 the gap is 1, so it reads pair.
        /// </summary>
        private void ConfigureUI()
        {
            if (_devlistener.DeviceNum() == 0)
            {
                _currentDongle = _deviceInfo.DongleVidPid;
                _devlistener.AddDevice(_currentDongle);
                //check dongle mode
                _connDongle = Common._device.IsExist(Convert.ToUInt32(_currentDongle.strVID, 16),
                                                    Convert.ToUInt32(_currentDongle.strPID, 16), null, 1);

                if (_deviceInfo.DeviceSolution == DeviceSolution.NagaV3Pro ||
                    _deviceInfo.DeviceSolution == DeviceSolution.WiredKeyboard ||
                    _deviceInfo.DeviceSolution == DeviceSolution.WiredViperV4Pro)
                {
                    _currentDevice = _deviceInfo.DeviceVidPid;
                    _devlistener.AddDevice(_currentDevice);
                    //check mouse
                    _connDevice = Common._device.IsExist(Convert.ToUInt32(_currentDevice.strVID, 16),
                                                    Convert.ToUInt32(_currentDevice.strPID, 16), null, 1);
                }
            }

            if (_deviceInfo.PairingStepNum - _startStepNum >= 2)
            {
                btn_Pair.Content = StrResource.next;
            }
            else
            {
                btn_Pair.Content = StrResource.pair;
            }

            if (_deviceInfo.PairingStepDetailDic.ContainsKey(_startStepNum))
            {
                var stepDetail = _deviceInfo.PairingStepDetailDic[_startStepNum];

                this.step1.Content = stepDetail.Step;
                this.uc_step1.ImageSource = stepDetail.Image;
                this.tblock_step1Message.Text = stepDetail.ActionTips;
            }
            if (_deviceInfo.PairingStepDetailDic.ContainsKey(_startStepNum + 1))
            {
                var stepDetail = _deviceInfo.PairingStepDetailDic[_startStepNum + 1];

                this.step2.Content = stepDetail.Step;
                this.uc_step2.ImageSource = stepDetail.Image;
                this.tblock_step2Message.Text = stepDetail.ActionTips;
            }
            UpdateUI();
        }

        #region for device event
        /// <summary>
        /// Hooks WindowProc into this window's Win32 message loop so the listener sees its
        /// messages, then starts the listener with the window handle.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
                hwndSource.AddHook(WindowProc);

            _devlistener.RaiseDeviceEvent += HandleDeviceListenerEvent;
            _devlistener.Start(new WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// Always returns IntPtr.Zero; whether a message counts as handled is left to the listener
        /// through the ref flag.
        /// </summary>
        virtual protected IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            _devlistener.Process(hwnd, msg, wParam, lParam, ref handled);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Updates only the flag whose VID/PID matches, checking the receiver first. Events for
        /// other devices still refresh the UI with the flags unchanged.
        /// </summary>
        private void HandleDeviceListenerEvent(object sender, DeviceListenerEvent e)
        {
            if (_shouldUnplug)
            {
                return;
            }

            if (e.IsConnected())
            {
                if (_currentDongle == e.GetVidPid())
                {
                    _connDongle = true;
                }
                else if (_currentDevice == e.GetVidPid())
                {
                    _connDevice = true;
                }
            }
            else
            {
                if (_currentDongle == e.GetVidPid())
                {
                    _connDongle = false;
                }
                else if (_currentDevice == e.GetVidPid())
                {
                    _connDevice = false;
                }
            }
            
            UpdateUI();
        }
        #endregion

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Image_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.Close();
        }

        /// <summary>
        /// Dragging anywhere on the window moves it. DragMove throws InvalidOperationException if
        /// the left button is not down, so the exception is caught and ignored.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Removing the handler from the static Common event releases this window and stops it
        /// reacting to later reboot states; the listener's devices and subscription are dropped
        /// too.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Common.RebootDeviceStateChanged -= Common_RebootDeviceStateChanged;
            this._devlistener.RemoveAll();
            this._devlistener.RaiseDeviceEvent -= HandleDeviceListenerEvent;
        }


        /// <summary>
        /// Start 1 returns to MainView. From start 3 or higher, four flags around the current pair
        /// are cleared and the start moves back by two; for example, from start 3 steps 1 to 4 are
        /// cleared and the start becomes 1. From start 2, steps 1 to 3 are cleared and the start
        /// becomes 1.
        /// </summary>
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            if (_startStepNum == 1)
            {
                var mainView = new MainView();
                mainView.Show();
                this.Close();
                return;
            }
            if ((_startStepNum - 2) >= 1)
            {
                var preStep = _deviceInfo.PairingStepDetailDic[_startStepNum - 2];
                preStep.HadCompleted = false;
                var currentStep = _deviceInfo.PairingStepDetailDic[_startStepNum - 1];
                currentStep.HadCompleted = false;
                var nextStep = _deviceInfo.PairingStepDetailDic[_startStepNum];
                nextStep.HadCompleted = false;
                var nnextStep = _deviceInfo.PairingStepDetailDic[_startStepNum + 1];
                nnextStep.HadCompleted = false;
                _startStepNum -= 2;
                ConfigureUI();
            }
            else
            {
                if ((_startStepNum - 2) == 0)
                {
                    var currentStep = _deviceInfo.PairingStepDetailDic[_startStepNum - 1];
                    currentStep.HadCompleted = false;
                    var nextStep = _deviceInfo.PairingStepDetailDic[_startStepNum];
                    nextStep.HadCompleted = false;
                    var nnextStep = _deviceInfo.PairingStepDetailDic[_startStepNum + 1];
                    nnextStep.HadCompleted = false;

                    _startStepNum -= 1;
                    ConfigureUI();
                }
            }
        }

        /// <summary>
        /// Compares PairingStepNum with the second shown step. If they are equal, the last pair is
        /// on screen: with more than two steps the current step is marked done, then pairing starts
        /// with both buttons disabled, and IsBusy blocks a second run. A gap of one advances by one
        /// step; a gap of two or more marks both shown steps done and advances by two. Example:
        /// with 4 steps, start 1 jumps to 3, and the next press pairs.
        /// </summary>
        private void Btn_Pair_Click(object sender, RoutedEventArgs e)
        {
            int nextStepNum = _startStepNum + 1;
            if (_deviceInfo.PairingStepNum - nextStepNum == 0)
            {
                if (_deviceInfo.PairingStepNum > 2)
                {
                    var nextStep = _deviceInfo.PairingStepDetailDic[_startStepNum];
                    nextStep.HadCompleted = true;
                    UpdateUI();
                }
                if (!_pairingWorker.IsBusy)
                {
                    this.btn_Back.IsEnabled = false;
                    this.btn_Pair.IsEnabled = false;
                    _pairingWorker.RunWorkerAsync();
                }
            }
            else if (_deviceInfo.PairingStepNum - nextStepNum == 1)
            {
                var nextStep = _deviceInfo.PairingStepDetailDic[_startStepNum];
                nextStep.HadCompleted = true;
                _startStepNum += 1;
                ConfigureUI();
            }
            else if (_deviceInfo.PairingStepNum - nextStepNum >= 2)
            {
                var nextStep = _deviceInfo.PairingStepDetailDic[_startStepNum];
                nextStep.HadCompleted = true;
                var nnextStep = _deviceInfo.PairingStepDetailDic[_startStepNum + 1];
                nnextStep.HadCompleted = true;
                _startStepNum += 2;
                ConfigureUI();
            }
        }

        /// <summary>
        /// Runs on a worker thread and only reads fields set on the UI thread before
        /// RunWorkerAsync. Solutions outside both groups leave Result unset.
        /// </summary>
        private void PairingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_deviceInfo.DeviceSolution == DeviceSolution.NagaV3Pro ||
                _deviceInfo.DeviceSolution == DeviceSolution.WiredKeyboard ||
                _deviceInfo.DeviceSolution == DeviceSolution.WiredViperV4Pro)
            {
                e.Result = Common.WiredPairing(_currentDongle, _currentDevice, _deviceInfo.DeviceSolution);
            }
            else if (_deviceInfo.DeviceSolution == DeviceSolution.WirelessMouse ||
                     _deviceInfo.DeviceSolution == DeviceSolution.WirelessKeyboard ||
                     _deviceInfo.DeviceSolution == DeviceSolution.WirelessChair)
            {
                e.Result = Common.WirelessPairing(_currentDongle);
            }
        }

        /// <summary>
        /// Raised on the UI thread because the worker was started from it, so the window can open
        /// PairingResultView and close itself here.
        /// </summary>
        private void PairingWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null Result converts to 0, the same value as a failed pairing. An exception thrown
            // by the pairing call is shown as a failed pairing too.
            _pairingResult = e.Error == null ? Convert.ToInt32(e.Result) : 0;

            PairingResultView view = new PairingResultView(_pairingResult, _startStepNum);
            view.Show();
            this.Close();
        }

        /// <summary>
        /// Only ever enlarges: once the control is wider than 1200 px the font becomes 40, and it
        /// is not set back if the control narrows.
        /// </summary>
        private void lb_CurrentTitle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var s = sender as Control;
            if (s.ActualWidth > 1200)
            {
                s.FontSize = 40;
            }
        }
    }
}
