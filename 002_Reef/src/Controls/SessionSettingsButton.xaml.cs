using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reef.Controls
{
    /// <summary>
    /// Interaction logic for SessionSettingsButton.xaml
    /// </summary>
    public partial class SessionSettingsButton : UserControl
    {
        public static DependencyProperty ButtonCommandProperty = DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(SessionSettingsButton), new UIPropertyMetadata(null));
        public static DependencyProperty ButtonIsEnabledProperty = DependencyProperty.Register("ButtonIsEnabled", typeof(bool), typeof(SessionSettingsButton), new UIPropertyMetadata(null));

        public ICommand ButtonCommand
        {
            get { return Gear.Command; }
            set { Gear.Command = value; }
        }

        public bool ButtonIsEnabled
        {
            get { return Gear.IsEnabled; }
            set { Gear.IsEnabled = value; }
        }

        public SessionSettingsButton()
        {
            InitializeComponent();
        }
    }
}
