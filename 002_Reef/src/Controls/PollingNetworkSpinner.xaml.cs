using System.Windows.Controls;

namespace Reef.Controls
{
    /// <summary>
    /// Interaction logic for PollingNetworkSpinner.xaml
    /// </summary>
    public partial class PollingNetworkSpinner : UserControl
    {
        public PollingNetworkSpinner()
        {
            this.InitializeComponent();
        }
    }
}
