using System.Windows.Controls;

namespace ReefUI.Controls {
    /// <summary>
    /// Interaction logic for HorizontalSeparator.xaml
    /// </summary>
    public partial class HorizontalSeparator : UserControl {
        public HorizontalSeparator() {
            InitializeComponent();
        }
    }
}
