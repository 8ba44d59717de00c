/*
 * User control exposing a label string and a brush as dependency properties, so XAML can bind or
 * style them while code sets them through plain wrapper properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Reef.Controls
{
    /// <summary>
    /// Interaction logic for SessionTypeBadge.xaml
    /// </summary>
    public partial class SessionTypeBadge : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so the default value is null and no change callback runs
        /// when the value is set.
        /// </summary>
        public static DependencyProperty BadgeLabelProperty =
           DependencyProperty.Register("BadgeLabel", typeof(String), typeof(SessionTypeBadge));
        public static DependencyProperty BadgeColorProperty =
           DependencyProperty.Register("BadgeColor", typeof(Brush), typeof(SessionTypeBadge));

        public SessionTypeBadge()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; bindings write the property directly
        /// without passing through it.
        /// </summary>
        public String BadgeLabel
        {
            get { return (String)GetValue(BadgeLabelProperty); }
            set { SetValue(BadgeLabelProperty, value); }
        }

        public Brush BadgeColor
        {
            get { return (Brush)GetValue(BadgeColorProperty); }
            set { SetValue(BadgeColorProperty, value); }
        }
    }
}
