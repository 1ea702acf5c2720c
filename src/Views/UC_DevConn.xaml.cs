/*
 * Shows one pairing step's image and a check mark. Setting StepComplete to true shows the check
 * and dims the whole control to 35% opacity; false hides the check and restores full opacity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveTia.Views
{
    /// <summary>
    /// UC_DevConn.xaml 的交互逻辑
    /// </summary>
    public partial class UC_DevConn : UserControl
    {
        private ImageSource _imageSource;
        private bool _stepComplete;
        public UC_DevConn()
        {
            InitializeComponent();
        }

        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set 
            {
                _imageSource = value;
                // Setting any source, null included, makes the image visible.
                this.image_conn.Visibility = Visibility.Visible;
                this.image_conn.Source = this._imageSource; 
            }
        }

        public bool StepComplete
        {
            get { return _stepComplete; }
            set
            {
                _stepComplete = value;
                if (_stepComplete)
                {
                    image_checkCircle.Visibility = Visibility.Visible;
                    this.Opacity = 0.35;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the check mark's space in layout while it
                    // is not shown.
                    image_checkCircle.Visibility = Visibility.Hidden;
                    this.Opacity = 1.0;
                }
            }
        }
    }
}
