/*
 * A user control whose LabelText dependency property, null by default, supplies the text for its
 * markup to display; the code-behind only registers that property and loads the component.
 */
using System.Windows;
using System.Windows.Controls;

namespace Reef.Controls
{
    /// <summary>
    /// Interaction logic for RoundedRectLabel.xaml
    /// </summary>
    public partial class RoundedRectLabel : UserControl
    {
        public static DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(RoundedRectLabel), new UIPropertyMetadata(null));

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public RoundedRectLabel()
        {
            InitializeComponent();
        }
    }
}
