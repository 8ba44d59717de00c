/*
 * A user control showing a spinner over a translucent overlay, exposing the overlay brush and
 * spinner size as dependency properties so markup can bind or override them. The registered
 * defaults are null and 0, but the constructor immediately replaces them with local values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Reef.Controls
{
    public partial class NetworkSpinner : UserControl
    {
        public static DependencyProperty SpinnerOverlayColorProperty = DependencyProperty.Register("SpinnerOverlayColor", typeof(Brush), typeof(NetworkSpinner), new UIPropertyMetadata(null));
        public static DependencyProperty SpinnerWidthProperty  = DependencyProperty.Register("SpinnerWidth", typeof(int), typeof(NetworkSpinner), new UIPropertyMetadata(0));
        public static DependencyProperty SpinnerHeightProperty = DependencyProperty.Register("SpinnerHeight", typeof(int), typeof(NetworkSpinner), new UIPropertyMetadata(0));

        public Brush SpinnerOverlayColor
        {
            get { return (Brush)GetValue(SpinnerOverlayColorProperty); }
            set { SetValue(SpinnerOverlayColorProperty, value); }
        }

        public int SpinnerWidth
        {
            get { return (int)GetValue(SpinnerWidthProperty); }
            set { SetValue(SpinnerWidthProperty, value); }
        }

        public int SpinnerHeight
        {
            get { return (int)GetValue(SpinnerHeightProperty); }
            set { SetValue(SpinnerHeightProperty, value); }
        }

        public NetworkSpinner()
        {
            InitializeComponent();
            // ARGB alpha 179 out of 255 gives a white overlay about 70% opaque.
            SpinnerOverlayColor = new SolidColorBrush(Color.FromArgb(179, 255, 255, 255));
            // Freezing makes the brush unmodifiable and shareable across threads; a different
            // brush can still be assigned through the property.
            SpinnerOverlayColor.Freeze();
            SpinnerWidth = 64;
            SpinnerHeight = 64;
        }
    }
}
