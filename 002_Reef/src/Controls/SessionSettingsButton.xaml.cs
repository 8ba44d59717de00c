/*
 * A user control exposing a command and an enabled flag as dependency properties, so a parent view
 * can bind both to the button inside its markup. The enabled flag defaults to true, and the
 * command defaults to null.
 */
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
        public static DependencyProperty ButtonIsEnabledProperty = DependencyProperty.Register("ButtonIsEnabled", typeof(bool), typeof(SessionSettingsButton), new UIPropertyMetadata(true));

        public ICommand ButtonCommand
        {
            get { return (ICommand)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        public bool ButtonIsEnabled
        {
            get { return (bool)GetValue(ButtonIsEnabledProperty); }
            set { SetValue(ButtonIsEnabledProperty, value); }
        }

        public SessionSettingsButton()
        {
            InitializeComponent();
        }
    }
}
