/*
 * A dialog window whose two constructors differ only in how the message arrives: as a list of
 * formatted inlines placed directly into the text element, or as a plain string handed to the
 * model. Both convert the given System.Drawing icon into a WPF image and set a
 * CustomErrorWindowModel as the data context, which carries the title, labels and button actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Reef
{
    /// <summary>
    /// Interaction logic for CustomErrorWindow.xaml
    /// </summary>
    public partial class CustomErrorWindow
    {
        private CustomErrorWindowModel MyContext
        {
            get
            {
                return (CustomErrorWindowModel)DataContext;
            }
        }

        public CustomErrorWindow(String title, List<Inline> inlines, Icon systemIcon, String action1Label, String action2Label, Action<Object> action1, Action<Object> action2)
        {
            InitializeComponent();

            // Int32Rect.Empty converts the whole icon rather than a cropped region of it.
            icon.Source = Imaging.CreateBitmapSourceFromHIcon(
                systemIcon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            DataContext = new CustomErrorWindowModel(title, action1Label, action2Label, action1, action2);

            // Clearing first removes any inlines the XAML placed there; the model's Message stays
            // null in this overload.
            messageTextBox.Inlines.Clear();
            messageTextBox.Inlines.AddRange(inlines);
        }

        public CustomErrorWindow(String title, String message, Icon systemIcon, String action1Label, String action2Label, Action<Object> action1, Action<Object> action2)
        {
            InitializeComponent();

            icon.Source = Imaging.CreateBitmapSourceFromHIcon(
                systemIcon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            DataContext = new CustomErrorWindowModel(title, message, action1Label, action2Label, action1, action2);
        }
    }
}
