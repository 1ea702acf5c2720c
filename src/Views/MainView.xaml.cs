/*
 * Start screen: sets its localized title and button text, and its start button opens PairingView
 * and closes this window.
 */
using EvveTia.Resx;
using System.Windows;

namespace EvveTia.Views
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            this.Title = string.Format(StrResource.utility, StrResource.title);
            this.btn_Start.Content = StrResource.start;
        }

        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            var pairingView = new PairingView();
            pairingView.Show();
            this.Close();
        }
    }
}
