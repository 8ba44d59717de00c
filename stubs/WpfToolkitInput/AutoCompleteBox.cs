/*
 * Stand-in for the WPF Toolkit's AutoCompleteBox: a text box whose drop-down lists the items of
 * ItemsSource that start with the typed text; picking one puts its text in the box. Only the
 * members the REEF program uses. The template's first child holds the TextBox.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]

namespace System.Windows.Controls
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_SelectionAdapter", Type = typeof(ListBox))]
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox), new FrameworkPropertyMetadata(string.Empty, OnTextChanged, (d, value) => value ?? string.Empty));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueMemberPathProperty =
            DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata(null));

        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        private TextBox textBox;
        private Popup popup;
        private ListBox list;

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The property of an item whose value is shown and put in the box; the item's ToString when unset.
        /// </summary>
        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// Shows the items of ItemsSource that match the text, once the caller has filled it.
        /// </summary>
        public void PopulateComplete()
        {
            if (list == null)
                return;

            var matches = new List<string>();
            string text = Text ?? string.Empty;
            if (ItemsSource != null && text.Length > 0)
            {
                foreach (object item in ItemsSource)
                {
                    string value = ValueOf(item);
                    if (value != null && value.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                        matches.Add(value);
                }
            }

            // The drop-down lists the matched strings rather than the items, so a pick yields only
            // text; the toolkit control lists the items themselves and reports the pick through
            // SelectedItem.
            list.ItemsSource = matches;
            popup.IsOpen = matches.Count > 0 && !(matches.Count == 1 && matches[0] == text) && IsKeyboardFocusWithin;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (textBox != null)
                textBox.TextChanged -= TextBox_TextChanged;
            if (list != null)
                list.PreviewMouseLeftButtonDown -= List_Picked;

            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            popup = GetTemplateChild("PART_Popup") as Popup;
            list = GetTemplateChild("PART_SelectionAdapter") as ListBox;

            if (textBox != null)
            {
                textBox.Text = Text;
                textBox.TextChanged += TextBox_TextChanged;
            }
            if (list != null)
                list.PreviewMouseLeftButtonDown += List_Picked;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (popup == null || !popup.IsOpen)
                return;

            if (e.Key == Key.Down)
            {
                list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                list.SelectedIndex = Math.Max(list.SelectedIndex - 1, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && list.SelectedItem != null)
            {
                Pick((string)list.SelectedItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
                e.Handled = true;
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue && popup != null)
                popup.IsOpen = false;
        }

        private void List_Picked(object sender, MouseButtonEventArgs e)
        {
            // Picked before the list item takes the focus away from the text box.
            var element = e.OriginalSource as FrameworkElement;
            if (element != null && element.DataContext is string)
            {
                Pick((string)element.DataContext);
                e.Handled = true;
            }
        }

        private void Pick(string value)
        {
            popup.IsOpen = false;
            Text = value;
            textBox.CaretIndex = value.Length;
            textBox.Focus();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = textBox.Text;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            if (box.textBox != null && box.textBox.Text != (string)e.NewValue)
                box.textBox.Text = (string)e.NewValue;
            box.RaiseEvent(new RoutedEventArgs(TextChangedEvent, box));
            // This stub refills the drop-down on every change of Text. The toolkit control instead
            // raises Populating, waits MinimumPopulateDelay and fills the list itself, so a caller
            // there needs PopulateComplete only after cancelling Populating.
            box.PopulateComplete();
        }

        private string ValueOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(ValueMemberPath))
                return item == null ? null : item.ToString();

            var property = item.GetType().GetProperty(ValueMemberPath);
            object value = property == null ? null : property.GetValue(item);
            return value == null ? null : value.ToString();
        }
    }
}
