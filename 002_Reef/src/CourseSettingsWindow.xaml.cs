/*
 * Code-behind for a window that edits a course's settings through a CreateNewCourseModel stored as
 * its DataContext. The constructor builds the model, and the DataContext change handler wires the
 * model's events and the application-wide gateway events to this window. Most handlers either
 * filter keyboard input, adjust text selection, or forward user actions to the model. When the
 * model reports that a course was created, the window raises CourseUpdatedEvent and closes.
 * Closing clears the DataContext, which unsubscribes and disposes the model.
 */
using Reef.Gateway;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Threading;

namespace Reef
{
    public partial class CourseSettingsWindow : Window
    {
        /// <summary>
        /// Help page opened in the default browser by NotSureLMSLink_Click.
        /// </summary>
        private const string NEED_HELP_HYPERLINK = "http://lms-help.example/lms-setup-instructions";

        #region Events and Callbacks
        private Action<CourseV7> courseUpdatedEvent;
        /// <summary>
        /// Custom accessors that add or remove a handler without locks. Each loop reads the current
        /// delegate and builds the combined or reduced one. It then swaps it in with
        /// CompareExchange, retrying if another thread changed the field in between.
        /// </summary>
        public event Action<CourseV7> CourseUpdatedEvent
        {
            add
            {
                Action<CourseV7> previousHandler;
                Action<CourseV7> currentHandler = courseUpdatedEvent;
                do
                {
                    previousHandler = currentHandler;
                    Action<CourseV7> newHandler = (Action<CourseV7>)Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref courseUpdatedEvent, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
            remove
            {
                Action<CourseV7> previousHandler;
                Action<CourseV7> currentHandler = courseUpdatedEvent;
                do
                {
                    previousHandler = currentHandler;
                    Action<CourseV7> newHandler = (Action<CourseV7>)Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref courseUpdatedEvent, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        #endregion
        /// <summary>
        /// A direct cast, so it returns null once the DataContext has been cleared on closing.
        /// </summary>
        public CreateNewCourseModel MyContext
        {
            get { return (CreateNewCourseModel)this.DataContext; }
        }

        /// <summary>
        /// Assigning DataContext raises a DataContext change, and Window_DataContextChanged then
        /// subscribes to the new model. The three Clone calls give the model separate objects for
        /// the editable copy and the before/current snapshots, instead of sharing the caller's
        /// course.
        /// </summary>
        public CourseSettingsWindow(CourseV7 course, bool isSessionActive, bool isCurrentQuestionIsActive)
        {
            InitializeComponent();
            SetWarningIcon();
          
            this.DataContext = new CreateNewCourseModel(course, isSessionActive);
            this.Title = course.CourseName + " Settings";

            //this keeps track which value was changed for ClickerDeviceSettingsUpdate
            MyContext.CourseToUpdate = course.Clone();
            MyContext.PrevCourseState = course.Clone();
            MyContext.CurrentCourseState = course.Clone();
            MyContext.LoadMNVCourseToolLink();
            MyContext.IsCurrentQuestionActive = isCurrentQuestionIsActive;
        }

        /// <summary>
        /// Converts the Windows warning icon from a GDI icon handle into a WPF BitmapSource so an
        /// Image element can show it.
        /// </summary>
        private void SetWarningIcon()
        {
            System.Drawing.Icon icon = SystemIcons.Warning;
            BitmapSource bms = Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                                                                    Int32Rect.Empty,
                                                                    BitmapSizeOptions.FromEmptyOptions());
            warningIcon1.Source = bms;
        }

        /// <summary>
        /// Keeps subscriptions paired with the model in use. The old model's handlers, including
        /// the global gateway handler, are removed before it is disposed, and the same set is
        /// attached to the new one. Removing a freshly constructed GatewayEventHandler works
        /// because delegates compare equal by target and method.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe from Old DataContext Events
            if (e.OldValue != null)
            {
                CreateNewCourseModel vm = (CreateNewCourseModel)e.OldValue;

                vm.CourseCreatedEvent -= CourseCreatedEvent;
                vm.AutoCompleteListUpdatedEvent -= AutoCompleteListCallback;
                vm.PointsPerQuestionValidationErrorEvent -= PointsPerQuestionValidationErrorEvent;
                vm.CopyLMSLinkToClipboardEvent -= CopyLMSLinkToClipboardEvent;
                vm.CourseCreateValidationErrorEvent -= this.CourseCreateValidationErrorEvent;
             
                App.GatewayClient.GatewayEvent -= new GatewayEventHandler(GatewayClient_GatewayEvent);
              
                vm.Dispose();
            }

            // Subscribe to the New DataContext Events
            if (e.NewValue != null)
            {
                CreateNewCourseModel vm = (CreateNewCourseModel)e.NewValue;

                vm.CourseCreatedEvent += CourseCreatedEvent;
                vm.AutoCompleteListUpdatedEvent += AutoCompleteListCallback;
                vm.PointsPerQuestionValidationErrorEvent += PointsPerQuestionValidationErrorEvent;
                vm.CopyLMSLinkToClipboardEvent += CopyLMSLinkToClipboardEvent;
                vm.CourseCreateValidationErrorEvent += this.CourseCreateValidationErrorEvent;
             
                App.GatewayClient.GatewayEvent += new GatewayEventHandler(GatewayClient_GatewayEvent);
            }
        }

        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Matches any run of characters other than digits, '.' and '-'; for example, typing
            // "a" is blocked and "7" passes.
            Regex regex = new Regex("[^0-9.-]+");

            // allow all inputs with is a number or decimal  
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }

            var textBox = sender as TextBox;


            // Dont allow an input of "." when the textbox already contains one
            if (e.Text == "." && textBox.Text.Contains('.'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// An empty or whitespace-only box is reset to "0" when it loses focus.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "0";
            }
                      

            // Caret position appears to linger after the loss of focus. This clears whatever the highlighted range is.
            textBox.Select(0, 0);
        }

        private void CourseCreateValidationErrorEvent(string errorMessage)
        {
            MessageBox.Show(errorMessage);
        }

        private void CopyLMSLinkToClipboardEvent(string link)
        {
            System.Windows.Clipboard.SetText(link);
        }

        #region Callbacks
        /// <summary>
        /// Empty messages are ignored. Otherwise the error is shown and the model is switched to
        /// the question settings view so the faulty field is visible.
        /// </summary>
        private void PointsPerQuestionValidationErrorEvent(string errorMessage)
        {
            if (!string.IsNullOrEmpty(errorMessage))
                   {
                       MessageBox.Show(errorMessage);
                   // ensure Question Settings tab is displayed when error in Points Per question
                        Dispatcher.Invoke(new Action(() => { if (MyContext != null)
                        { MyContext.ReefQuizzingIsVisible = true;} }));
               }
        }

        private void GatewayClient_GatewayEvent(object source, GatewayEventArgs e)
        {
            MyContext.OnGatewayEvent(source, e);
        }

        /// <summary>
        /// Subscribers are invoked on the UI thread with the created course before the window
        /// closes, and closing then clears and disposes the model.
        /// </summary>
        private void CourseCreatedEvent(CourseV7 course)
        {
            if (this.courseUpdatedEvent != null)
            {
                Dispatcher.Invoke(this.courseUpdatedEvent, course);
            }

            this.Close();
        }

        /// <summary>
        /// Supplies the model's suggestions to the auto-complete box and tells it population has
        /// finished.
        /// </summary>
        private void AutoCompleteListCallback(List<string> updatedList)
        {
            autoCompleteNames.ItemsSource = updatedList;
            autoCompleteNames.PopulateComplete();
        }
        #endregion

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Walks two levels into the control's visual tree to reach its inner TextBox and moves the
        /// caret to the start of the text.
        /// </summary>
        private void autoCompleteNames_LostFocus(object obj, RoutedEventArgs e)
        {
            if (!(obj is AutoCompleteBox))
            {
                return;
            }

            AutoCompleteBox autoCompleteBoxObj = (AutoCompleteBox)obj;
            DependencyObject dObject = VisualTreeHelper.GetChild(autoCompleteBoxObj, 0);
            DependencyObject myTextBox = VisualTreeHelper.GetChild(dObject, 0);

            TextBox obj_TextBox = myTextBox as TextBox;
            obj_TextBox.SelectionStart = 0;
        }

        private void startDatePicker_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            MessageBox.Show("Start date must be a valid date.");
        }

        private void endDatePicker_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            MessageBox.Show("End date must be a valid date.");
        }

        /// <summary>
        /// Like TextBox_PreviewTextInput but without '-', so negative values cannot be typed. The
        /// duplicate-dot check reads the model's PointsPerQuestionString rather than the box text.
        /// </summary>
        private void DefaultScore_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.]+");

            // allow all inputs with is a number or decimal  
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }

            // Dont allow an input of "." when the textbox already contains one
            if (e.Text == "." && this.MyContext.PointsPerQuestionString.Contains('.'))
            {
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Validation failures come back through PointsPerQuestionValidationErrorEvent, which shows
        /// the message.
        /// </summary>
        private void PointsPerQuestionLostFocus(object sender, RoutedEventArgs e)
        {
            MyContext.IsPointsPerQuestionValid();
        }

        /// <summary>
        /// Setting DataContext to null runs the unsubscribe and Dispose path in
        /// Window_DataContextChanged.
        /// </summary>
        private void CourseSettingsWindow_Closing(object sender, EventArgs e)
        {
            this.DataContext = null;
        }

        private void NotSureLMSLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(NEED_HELP_HYPERLINK) { UseShellExecute = true });
        }

        /// <summary>
        /// These three handlers keep the link box fully selected on keyboard focus, on mouse
        /// capture, and whenever a partial selection appears, so a copy always takes the whole
        /// link.
        /// </summary>
        private void LMSLink_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        private void LMSLink_GotMouseCapture(object sender, MouseEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        private void LMSLink_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null && !String.IsNullOrEmpty(tb.SelectedText))
            {
                if (tb.SelectedText != tb.Text)
                {
                    tb.SelectAll();
                }
            }
        }

        /// <summary>
        /// Forwarding is skipped when no model is present, as after closing.
        /// </summary>
        private void autoCompleteNames_TextChanged(object sender, RoutedEventArgs e)
        {
            AutoCompleteBox autoCompleteBoxObj = sender as AutoCompleteBox;
            if(this.MyContext != null)
            {
                this.MyContext.autoCompletionBox_TextChanged(autoCompleteBoxObj);
            }
        }

        /// <summary>
        /// The radio buttons store the timer direction as the strings "UP" or "DOWN" on the model.
        /// </summary>
        private void TimerCountupRadioButton_Click(object sender, RoutedEventArgs e)
        {
            this.MyContext.PollingTimerType = "UP";
        }

        private void TimerCountdownRadioButton_Click(object sender, RoutedEventArgs e)
        {
            this.MyContext.PollingTimerType = "DOWN";
        }
    }
}
