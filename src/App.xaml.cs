using EvveTia.Utility;
using System.Windows;

namespace EvveTia
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The vendor's app engine holds the devices open, so it is asked to exit first.
            Common.CloseAnne();
            base.OnStartup(e);
        }
    }
}
