/*
 * Code-behind for the debug server window. It creates a fresh ServerPathEasterEggModel as its data
 * context, forwards radio button names to it, and drives two spinners. The chosen radio property
 * name is kept in a static field across window instances, saved on close and restored on the next
 * open.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Reef
{
    /// <summary>
    /// A debug feature for testing.
    /// </summary>
    public partial class ServerPathEasterEggWindow : Window
    {
        private ServerPathEasterEggModel MyContext => (ServerPathEasterEggModel)DataContext;
        /// <summary>
        /// Static, so the selection outlives the window for the rest of the process. It stays empty
        /// until the first close, so the first window restores the default radio.
        /// </summary>
        private static string lastPropertyName = "";

        public ServerPathEasterEggWindow()
        {
            InitializeComponent();
            this.DataContext = new ServerPathEasterEggModel();
            MyContext.SetCurrentRadioButton(lastPropertyName);
            DelaySpinner.Content = ServerPath.GetRequestDelay().ToString();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            lastPropertyName = MyContext.GetCurrentSelectedProperty();
        }

        private void RadioButton_Checked(object obj, RoutedEventArgs e)
        {
            if (!(obj is System.Windows.Controls.RadioButton))
                return;

            var selectedControl = (System.Windows.Controls.RadioButton)obj;
            // The control's Name, for example "devServer", is what the model's UpdateCustomPath
            // matches on.
            MyContext.LastRadioName = selectedControl.Name;
        }

        private void DelaySpinner_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var control = (Xceed.Wpf.Toolkit.ButtonSpinner)sender;
            var text = (string)control.Content;
            // Empty content counts as 0. Each spin moves by one and is clamped at 0, so decreasing
            // from "0" gives -1 and then 0 again.
            var number = string.IsNullOrEmpty(text) ? 0 : Convert.ToInt32(text);

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                number += 1;
            }
            else
            {
                number -= 1;
            }

            if (number < 0) number = 0;

            ServerPath.SetRequestDelay(number);
            control.Content = number.ToString();
        }

        private void ResetFailureTimeSpinner_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var control = (Xceed.Wpf.Toolkit.ButtonSpinner)sender;
            var input = (int)control.Content;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                input += 1;
            }
            else
            {
                input -= 1;
            }

            if (input < 0) input = 0;

            MyContext.ResetFailureTime = input;
        }
    }
}
