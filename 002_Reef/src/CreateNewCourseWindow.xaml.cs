/*
 * Dialog code-behind that lets its XAML-declared CreateNewCourseModel create the course and reacts
 * to that model's events. Window_DataContextChanged wires the model's created, suggestion-list and
 * validation-error events to this window, and unhooks and disposes any model it replaces. Text
 * typed into the institution box goes to the model, which sends back suggestions through
 * AutoCompleteListUpdatedEvent. When a course is created, the window raises
 * CourseCreatedWindowEvent with it and closes. On close, DataContext is set to null, so the same
 * change handler unhooks and disposes the model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Reef.Utilities;

namespace Reef
{
    /// <summary>
    /// Interaction logic for CreateNewCourseWindow.xaml
    /// </summary>
    public partial class CreateNewCourseWindow : Window
    {
        /// <summary>
        /// Raised with the created course just before the dialog closes.
        /// </summary>
        public event Action<CourseV7> CourseCreatedWindowEvent;
        
        private const string InstitutionRequestURLLink = "http://portal.example/institution-request";


        /// <summary>
        /// Null when DataContext is not a CreateNewCourseModel, such as after the Closed handler
        /// clears it.
        /// </summary>
        private CreateNewCourseModel MyContext
        {
            get { return DataContext as CreateNewCourseModel; }
        }

        #region Constructor

        public CreateNewCourseWindow(string defaultInstitutionName)
        {
            InitializeComponent();

            // This works only after InitializeComponent, because the XAML-declared model becomes
            // DataContext there; the value reaches the institution box through its two-way
            // binding.
            this.MyContext.Institution = defaultInstitutionName;

            // focus the on the first text box at attempted start up for convenience
            this.courseNameTextBox.Focus();
        }

        #endregion

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking before disposing stops a discarded model from calling back into this
            // window.
            if (e.OldValue != null)
            {
                var oldModel = (CreateNewCourseModel)e.OldValue;
                oldModel.CourseCreatedEvent -= this.CourseCreatedEvent;
                oldModel.AutoCompleteListUpdatedEvent -= this.AutoCompleteListCallback;
                oldModel.CourseCreateValidationErrorEvent -= this.CourseCreateValidationErrorEvent;
                oldModel.Dispose();
            }
            if (e.NewValue != null)
            {
                var newModel = (CreateNewCourseModel)e.NewValue;
                newModel.CourseCreatedEvent += this.CourseCreatedEvent;
                newModel.AutoCompleteListUpdatedEvent += this.AutoCompleteListCallback;
                newModel.CourseCreateValidationErrorEvent += this.CourseCreateValidationErrorEvent;
            }
        }

        private void CourseCreateValidationErrorEvent(string errorMessage)
        {
            MessageBox.Show(errorMessage);
        }
        private void CourseCreatedEvent(CourseV7 course)
        {
            if (CourseCreatedWindowEvent != null)
            {
                // Invoke runs the handlers on the window's dispatcher thread and waits for them,
                // so subscribers receive the course before Close runs.
                this.Dispatcher.Invoke(CourseCreatedWindowEvent, course);
            }
            this.Close();
        }

        private void AutoCompleteListCallback(List<string> updatedList)
        {
            this.autoCompleteNames.ItemsSource = updatedList;
            // PopulateComplete tells the toolkit box that the new suggestions are ready to
            // display.
            this.autoCompleteNames.PopulateComplete();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void InstitutionLink_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Enter your institution in the Your Institution field. " +
                            "If your institution appears in the drop list, select it. If your institution does not appear " +
                            "in the drop list it will be added to the Pellenix Learning database when you click Create.");
        }
        private void InstitutionLink_Click(object sender, MouseButtonEventArgs e)
        {
            this.OpenBrowser(InstitutionRequestURLLink);

        }
        private void OpenBrowser(string url)
        {
            // Starting a process with a URL hands it to the shell, which opens it in the default
            // browser.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }


        private void autoCompleteNames_LostFocus(object obj, RoutedEventArgs e)
        {
            if (!(obj is AutoCompleteBox))
            {
                return;
            }

            var autoCompleteBox = (AutoCompleteBox)obj;

            // grab the child automcomplete textbox so we can set it's scroll value
            var textBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(autoCompleteBox, 0), 0) as TextBox;
            // The inner text box is the first child of the box's first visual child; moving the
            // caret to the start scrolls a long institution name back to its beginning when focus
            // leaves.
            textBox.SelectionStart = 0;
        }


        /// <summary>
        /// The DatePicker raises this when typed text cannot be parsed as a date.
        /// </summary>
        private void startDatePicker_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            MessageBox.Show("Start date must be a valid date.");
        }

        private void endDatePicker_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            MessageBox.Show("End date must be a valid date.");
        }

        /// <summary>
        /// Clearing DataContext fires Window_DataContextChanged with a null new value, which
        /// unhooks and disposes the model.
        /// </summary>
        private void CreateNewCourseWindowClosed(object sender, EventArgs e)
        {
            // because a toolkit bug: http://wpftoolkit.codeplex.com/workitem/16023

            this.DataContext = null;
        }

        private void autoCompleteNames_TextChanged(object sender, RoutedEventArgs e)
        {
            var autoCompleteBox = sender as AutoCompleteBox;
            // Nothing is forwarded when no model is attached, as after the Closed handler clears
            // DataContext.
            if (this.MyContext != null)
            {
                this.MyContext.autoCompletionBox_TextChanged(autoCompleteBox);
            }
        }
    }
}
