using System.Windows.Controls;

namespace ReefUI.Controls {
    /// <summary>
    /// Interaction logic for VerticalSeparator.xaml
    /// </summary>
    public partial class VerticalSeparator : UserControl {
        public VerticalSeparator() {
            InitializeComponent();
        }
    }
}
