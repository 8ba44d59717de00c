/*
 * Page code-behind that shows an add-course button and hands the dashboard view model to its
 * XAML-declared AddCourseModel. Clicks are raised again as AddNewCourse on the page's dispatcher,
 * and a replaced model is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Reef.Utilities;

namespace Reef
{
    /// <summary>
    /// Interaction logic for AddCoursePage.xaml
    /// </summary>
    public partial class AddCoursePage
    {
        private AddCourseModel MyContext
        {
            get { return this.DataContext as AddCourseModel; }
        }

        public event Action<object, RoutedEventArgs> AddNewCourse;

        #region Constructors

        public AddCoursePage(DashboardViewModel parent)
        {
            this.InitializeComponent();
            // MyContext is non-null here only because the XAML sets an AddCourseModel as
            // DataContext during InitializeComponent.
            this.MyContext.ParentModel = parent;
        }

        #endregion

        private void AddCoursePageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = (AddCourseModel)e.OldValue;
            var newModel = (AddCourseModel)e.NewValue;

            if (oldModel != null)
            {
                oldModel.Dispose();
            }
        }

        public void AddNewCourseClick(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(AddNewCourse, sender, e);
        }
    }
}
