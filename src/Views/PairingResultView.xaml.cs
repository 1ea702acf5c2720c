/*
 * Shows a pairing result as localized text and lets the user retry or close. Try again opens a new
 * PairingView at the saved step and closes this window, while Close only closes it.
 */
using EvveTia.Resx;
using System.Windows;

namespace EvveTia.Views
{
    public partial class PairingResultView : Window
    {
        /// <summary>
        /// The step at which PairingView is reopened, passed through unchanged from the
        /// constructor.
        /// </summary>
        private int _startStepNum;

        /// <summary>
        /// result is what Common's pairing returns: 1 paired, -1 the dongle could not be opened,
        /// -2 the device could not be opened, 0 failed.
        /// </summary>
        public PairingResultView(int result, int startStepNum)
        {
            InitializeComponent();
            this.Title = string.Format(StrResource.utility, StrResource.title);
            _startStepNum = startStepNum;
            switch (result)
            {
                case 1:
                    this.tblock_Result.Text = StrResource.pair_success;
                    break;
                case -1:
                    this.tblock_Result.Text = StrResource.dongle_not_opened;
                    break;
                case -2:
                    this.tblock_Result.Text = StrResource.device_not_opened;
                    break;
                // Covers 0 and any other code, such as 2; all of them show pair_failed.
                default:
                    this.tblock_Result.Text = StrResource.pair_failed;
                    break;
            }
            this.btn_TryAgain.Content = StrResource.try_again;
            this.btn_Close.Content = StrResource.close;
        }

        private void Btn_TryAgain_Click(object sender, RoutedEventArgs e)
        {
            var pairingView = new PairingView(_startStepNum);
            pairingView.Show();
            this.Close();
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
