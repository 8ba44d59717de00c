using System.Windows.Controls;

namespace Reef.Controls
{
    /// <summary>
    /// Interaction logic for SplashSpinner.xaml
    /// </summary>
    public partial class SplashSpinner : UserControl
    {
        public SplashSpinner()
        {
            InitializeComponent();
        }
    }
}
