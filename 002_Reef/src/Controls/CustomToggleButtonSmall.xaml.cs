/*
 * Wraps a single ToggleButton in a user control and exposes its look and state as dependency
 * properties: five image sources for the normal, hover, pressed, selected and inactive states, a
 * text, a checked flag and an image size. Clicks are not handled here. Subscribing to Click
 * attaches the handler directly to the inner button, so that button is the event's sender. The
 * properties only hold values for markup, styles and bindings; this class never reads them back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Reef.Controls
{
    /// <summary>
    /// Interaction logic for CustomToggleButtonSmall.xaml
    /// </summary>
    public partial class CustomToggleButtonSmall : UserControl
    {
        /// <summary>
        /// Registered on this control type so each image can be set in markup, styled or bound;
        /// every image defaults to null.
        /// </summary>
        public static DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(CustomToggleButtonSmall),
                                                                                           new UIPropertyMetadata(null));
        public static DependencyProperty HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(CustomToggleButtonSmall));
        public static DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(CustomToggleButtonSmall));
        public static DependencyProperty SelectedImageProperty = DependencyProperty.Register("SelectedImage", typeof(ImageSource), typeof(CustomToggleButtonSmall));
        public static DependencyProperty InactiveImageProperty = DependencyProperty.Register("InactiveImage", typeof(ImageSource), typeof(CustomToggleButtonSmall));

        public static DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(CustomToggleButtonSmall));
        /// <summary>
        /// Binds two-way by default, so a plain binding on IsChecked writes the control's changes
        /// back to its source without Mode=TwoWay; the default value is false.
        /// </summary>
        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CustomToggleButtonSmall), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Image size defaults to 22 by 27 units; both are ints, so fractional sizes cannot be
        /// stored.
        /// </summary>
        public static DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(int), typeof(CustomToggleButtonSmall), new FrameworkPropertyMetadata(22));
        public static DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(int), typeof(CustomToggleButtonSmall), new FrameworkPropertyMetadata(27));

        public CustomToggleButtonSmall()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The accessors forward to the inner button from the XAML, so handlers receive that
        /// ToggleButton as sender; they rely on the button field set by InitializeComponent, which
        /// the constructor has already run.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { button.Click += value; }
            remove { button.Click -= value; }
        }

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }

        }

        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public ImageSource SelectedImage
        {
            get { return (ImageSource)GetValue(SelectedImageProperty); }
            set { SetValue(SelectedImageProperty, value); }
        }

        public ImageSource InactiveImage
        {
            get { return (ImageSource)GetValue(InactiveImageProperty); }
            set { SetValue(InactiveImageProperty, value); }
        }
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        /// <summary>
        /// Plain wrapper over the dependency property; bindings and styles set the value through
        /// the property system and never call this setter, so logic added here would not run for
        /// them.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public int ImageWidth
        {
            get { return (int)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public int ImageHeight
        {
            get { return (int)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        #endregion Properties
    }
}
