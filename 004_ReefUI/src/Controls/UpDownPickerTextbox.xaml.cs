/*
 * Edits a minutes:seconds time through a text box and two step buttons, storing it in separate
 * dependency properties: PickerTextboxValue (DateTime), PickerValueSeconds (int) and
 * PickerValueString (string). The step handlers read the minute and second of PickerTextboxValue,
 * add or subtract StepTextbox seconds, and clamp the total to the minute-and-second totals of
 * Minimum and MaximumTextbox. They write the result only to PickerValueSeconds, and neither
 * handler assigns PickerTextboxValue. PreviewTextInput rejects a keystroke before it lands by
 * setting Handled, and TextChanged puts back a deleted colon and copies the text into
 * PickerValueString.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReefUI.Controls {
    /// <summary>
    /// Interaction logic for UpDownPickerTextbox.xaml
    /// </summary>
    public partial class UpDownPickerTextbox : UserControl {
        public UpDownPickerTextbox() {
            InitializeComponent();
        }

        public static DependencyProperty StepTextboxProperty =
            DependencyProperty.Register(
            "StepTextbox",
            typeof(int),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata(30));

        public int StepTextbox {
            get { return (int)GetValue(StepTextboxProperty); }
            set { SetValue(StepTextboxProperty, value); }
        }

        /// <summary>
        /// The DateTime defaults use today's date from when the metadata is created. The handlers
        /// read only Minute and Second, so this default cap is 59*60+59 = 3599 seconds.
        /// </summary>
        public static DependencyProperty MaximumTextboxProperty =
            DependencyProperty.Register(
            "MaximumTextbox",
            typeof(DateTime),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 59, 59)));

        public DateTime MaximumTextbox {
            get { return (DateTime)GetValue(MaximumTextboxProperty); }
            set { SetValue(MaximumTextboxProperty, value); }
        }

        /// <summary>
        /// Read by the decrease handler as a floor of 0*60+1 = 1 second.
        /// </summary>
        public static DependencyProperty MinimumProperty =
            DependencyProperty.Register(
            "Minimum",
            typeof(DateTime),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 1)));

        public DateTime Minimum {
            get { return (DateTime)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static DependencyProperty DefaultProperty =
            DependencyProperty.Register(
            "Default",
            typeof(DateTime),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 30)));

        public DateTime Default {
            get { return (DateTime)GetValue(DefaultProperty); }
            set { SetValue(DefaultProperty, value); }
        }

        public static DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(UpDownPickerTextbox));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static DependencyProperty PickerTextboxValueProperty =
            DependencyProperty.Register(
            "PickerTextboxValue",
            typeof(DateTime),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 30)));

        public DateTime PickerTextboxValue {
            get { return (DateTime)GetValue(PickerTextboxValueProperty); }
            set { this.SetValue(PickerTextboxValueProperty, value); }
        }

        public static DependencyProperty PickerValueSecondsProperty =
            DependencyProperty.Register(
            "PickerValueSeconds",
            typeof(int),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata(30));

        public int PickerValueSeconds {
            get { return (int)GetValue(PickerValueSecondsProperty); }
            set { this.SetValue(PickerValueSecondsProperty, value); }
        }

        public static DependencyProperty PickerValueStringProperty =
            DependencyProperty.Register(
            "PickerValueString",
            typeof(string),
            typeof(UpDownPickerTextbox),
            new PropertyMetadata("00:30"));

        public string PickerValueString {
            get { return (string)GetValue(PickerValueStringProperty); }
            set { this.SetValue(PickerValueStringProperty, value); }
        }

        private void PART_IncreaseButton_Click(object sender, RoutedEventArgs e) {
            var currentTime = PickerTextboxValue;
            int seconds = currentTime.Second;
            int minutes = currentTime.Minute;
            // Hours and the date are dropped. For example, a value of 00:02:45 gives 2*60+45 = 165
            // seconds, and 165 + 30 = 195 is under 3599, so PickerValueSeconds becomes 195.
            int totalSeconds = (minutes * 60) + seconds;
            int stepped = totalSeconds + StepTextbox;

            // Hours in MaximumTextbox are ignored too, so a maximum of 1:10:00 caps the value at
            // 10*60+0 = 600 seconds.
            if(stepped > (MaximumTextbox.Minute * 60) + MaximumTextbox.Second) {
                PickerValueSeconds = (MaximumTextbox.Minute * 60) + MaximumTextbox.Second;
            } else {
                PickerValueSeconds = stepped;
            }
        }

        private void PART_DecreaseButton_Click(object sender, RoutedEventArgs e) {
            var currentTime = PickerTextboxValue;
            int seconds = currentTime.Second;
            int minutes = currentTime.Minute;
            int totalSeconds = (minutes * 60) + seconds;
            int stepped = totalSeconds - StepTextbox;

            // For example, 00:00:20 minus 30 gives -10, which is below the default floor of 1, so
            // PickerValueSeconds becomes 1.
            if(stepped < (Minimum.Minute * 60) + Minimum.Second) {
                PickerValueSeconds = (Minimum.Minute * 60) + Minimum.Second;
            } else {
                PickerValueSeconds = stepped;
            }
        }

        /// <summary>
        /// Keeps the text in the "mm:ss" shape after edits and copies it into PickerValueString. It
        /// throws if sender is not a TextBox.
        /// </summary>
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox t = sender as TextBox;
            string value = t.Text;
            var changes = e.Changes;
            bool delete = false;

            // Any change in the batch that removed characters, including typing over a selection,
            // counts as a deletion.
            foreach(TextChange change in changes) {
                if(change.RemovedLength > 0) {
                    delete = true;
                    break;
                }
            }

            // When a deletion took out the colon, it is put back at index 2, or at the end if the
            // text is shorter. For example, "1234" becomes "12:34" and "1" becomes "1:", with the
            // caret placed just after the colon. Assigning t.Text runs this handler again, and on
            // that pass the colon is present, so it goes to the else branch.
            if(delete && !value.Contains(":")) {
                int newIndex = value.Length >= 2 ? 2 : value.Length;
                value = value.Insert(newIndex, ":");
                t.Text = value;
                t.Select(value.IndexOf(":") + 1, 0);
            } else {
                // PickerValueString defaults to "00:30", so this copy is skipped only if it has
                // been set to null.
                if(PickerValueString != null) {
                    PickerValueString = value;
                    if(!delete) {
                        // After typing, a caret left right on the colon of a three-character text
                        // is moved past it. For example, typing 2 into "1:" at index 1 gives "12:"
                        // with the caret at 2, which moves to 3.
                        t.Select(t.SelectionStart == value.IndexOf(":") && value.Length == 3 ? t.SelectionStart + 1 : t.SelectionStart, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs before the typed text is inserted. Each rule below can only set Handled to true,
        /// never clear it, so any rejecting rule wins.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            TextBox t = sender as TextBox;
            string current = t.Text;

            // A selection that contains the colon cannot be typed over, so the separator survives.
            // With no selection, five characters ("mm:ss") means the text is full.
            if(t.SelectedText.Length > 0) {
                if(t.SelectedText.Contains(":")) {
                    e.Handled = true;
                }
            } else {
                if(current.Length >= 5) {
                    e.Handled = true;
                }
            }

            // Stops a third digit on a side that already has two. In "1:23", a caret after index 1
            // is in the full seconds side. When the colon is at index 2, a caret before it is in
            // the full minutes side.
            if((current.Length == 4 && current.IndexOf(":") == 1 && t.SelectionStart > 1 && t.SelectedText.Length == 0) ||
                (current.IndexOf(":") == 2 && t.SelectionStart < 2 && t.SelectedText.Length == 0)) {
                e.Handled = true;
            }

            // Only digits pass, so a typed ":" is always rejected here.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[0-9]+$");
            if(!regex.IsMatch(e.Text)) {
                e.Handled = true;
            } else {
                // At four characters, the code notes which non-colon positions hold 0. It rejects
                // typing another 0 when the other digits are all zero, as in "00:0" or "0:00",
                // since that would make "00:00".
                if(current.Length == 4) {
                    bool isFirstIndexZero = false;
                    bool isSecondIndexZero = false;
                    bool isThirdIndexZero = false;
                    bool isFourthIndexZero = false;

                    if(current[0].ToString() != ":" && int.Parse(current[0].ToString()) == 0) {
                        isFirstIndexZero = true;
                    }

                    if(current[1].ToString() != ":" && int.Parse(current[1].ToString()) == 0) {
                        isSecondIndexZero = true;
                    }

                    if(current[2].ToString() != ":" && int.Parse(current[2].ToString()) == 0) {
                        isThirdIndexZero = true;
                    }

                    if(current[3].ToString() != ":" && int.Parse(current[3].ToString()) == 0) {
                        isFourthIndexZero = true;
                    }

                    if((int.Parse(e.Text) == 0 && isFirstIndexZero != false && isSecondIndexZero != false && isFourthIndexZero != false) ||
                        (int.Parse(e.Text) == 0 && isFirstIndexZero != false && isThirdIndexZero != false && isFourthIndexZero != false)) {
                        e.Handled = true;
                    }
                } else if(current.Length == 5 && t.SelectedText.Length < 2) {
                    // With "00:00" and fewer than two characters selected, every digit is
                    // rejected.
                    if(int.Parse(current[0].ToString()) == 0 && int.Parse(current[1].ToString()) == 0 && int.Parse(current[3].ToString()) == 0 && int.Parse(current[4].ToString()) == 0) {
                        e.Handled = true;
                    }
                }

                if(e.Text != ":") {
                    if(current.Length == 5) {
                        // The tens digit of minutes or seconds may not exceed 5. Their index
                        // depends on where the colon is, here 0 and 3 for "12:34", so typing 7 at
                        // index 3 is rejected while 5 passes. This length is reached only with a
                        // selection, because unselected full text was already rejected above.
                        if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 3 && int.Parse(e.Text) > 5)) {
                            e.Handled = true;
                        }
                    } else if(current.Length == 4) {
                        // A colon at index 1 puts the seconds' first digit at index 2.
                        if(current[1].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 2 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        } else if(current[2].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 3 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        }
                    } else if(current.Length == 3) {
                        // Three-character texts are checked by colon position. A colon at 0, 1 or
                        // 2 puts the second tens digit at index 1, 2 or 3.
                        if(current[0].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 1 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        } else if(current[1].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 2 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        } else if(current[2].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 3 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        }
                    } else if(current.Length == 2) {
                        if(current[0].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 1 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        } else if(current[1].ToString() == ":") {
                            if((t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 2 && int.Parse(e.Text) > 5)) {
                                e.Handled = true;
                            }
                        }
                    } else if((current.Length == 1 && t.SelectionStart == 0 && int.Parse(e.Text) > 5) || (t.SelectionStart == 1 && int.Parse(e.Text) > 5)) {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
