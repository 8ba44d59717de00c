using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Reef.Utilities
{
    /// <summary>
    /// A Reef implementation that is used to assist with simple data input errors.
    /// Also updates changes that are listened to.
    /// </summary>
    public abstract class ObservableValidationObject : ViewModelBase, INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler != null)
                InvokeEvent(handler, this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyFunction)
        {
            var propExpr = propertyFunction.Body as MemberExpression;
            if (propExpr != null && propExpr.Member != null)
                this.OnPropertyChanged(propExpr.Member.Name);
        }

        /// <summary>
        /// Provides a central location for the use of SpinnerIsActive
        /// </summary>
        private bool spinnerIsActive; 
        public virtual bool SpinnerIsActive
        {
            get { return spinnerIsActive; }
            set
            { 
                if (spinnerIsActive != value)
                {
                    spinnerIsActive = value;
                    this.OnPropertyChanged(() => this.SpinnerIsActive);
                }
            }
        }


        private Tuple<PropertyInfo, string> submitError = new Tuple<PropertyInfo, string>(null, null);
        private Tuple<PropertyInfo, string> SubmitError 
        {
            get { return submitError; }
            set { submitError = value; }
        }


        /// <summary>
        /// The message of the current submit error, or null if there is none.
        /// </summary>
        public string CurrentErrorMessage
        {
            get
            {
                if (SubmitError != null)
                    return SubmitError.Item2;
                else
                    return null;
            }
        }
        #region IDataErrorInfoInterface
        public string Error
        {
            get { return null; }
        }       

        public string this[string columnName]
        {
            get
            {
                if (SubmitError != null && SubmitError.Item1 != null && SubmitError.Item1.Name == columnName)
                    return SubmitError.Item2;
                else
                    return null;
            }
        }
        #endregion

        public void SetPropertyAgnosticSubmitError(string error)
        {
            this.SubmitError = new Tuple<PropertyInfo, string>(null, error);
            OnPropertyChanged(() => CurrentErrorMessage);
            this.OnSubmitErrorChanged();
        }
        
        /// <summary>
        /// Sets the data error. When bound to the immediate parent (the next data context "up" the tree) it has an effect on the "invalid validation" of the bound property
        /// </summary> 
        /// <typeparam name="T">The property that is bound. You may use this in complex bindings but we find it easiest to use for simple bindings</typeparam>
        /// <param name="property">The property lambda expression funciton that is the target of the binding location</param>
        /// <param name="error">the error to present if the binding is invalid</param>
        public void SetSubmitError<T>(Expression<Func<T>> property, string error)
        {
            var propExpr = property.Body as MemberExpression;
            if (propExpr != null)
            {
                var prop = propExpr.Member as PropertyInfo;
                if (prop != null)
                {
                    this.SubmitError = new Tuple<PropertyInfo, string>(prop, error);
                    OnPropertyChanged(prop.Name);
                    OnPropertyChanged(() => CurrentErrorMessage);
                    this.OnSubmitErrorChanged();
                }
            }
        }

        /// <summary>
        /// Sets the data error to null if the error that was currently in the submit error buffer matches the currently bound data error validation property. Otherwise it does nothing.
        /// </summary>
        /// <typeparam name="T">The data type of the lambda input</typeparam>
        /// <param name="property">the lambda expression function that has the binding reference</param>
        public void RemoveSubmitError<T>(Expression<Func<T>> property)
        {
            var prop = ((MemberExpression)property.Body).Member as PropertyInfo;
            if (prop != null)
            {
                if (SubmitError.Item1 != null && SubmitError.Item1.Name == prop.Name)
                    ClearSubmitError();
            }
        }

        /// <summary>
        /// Reset the ViewModel's DataError to null and notify parent that the error is empty.
        /// </summary>
        public void ClearSubmitError()
        {
            string name = null;
            if (SubmitError != null && SubmitError.Item1 != null)
                name = SubmitError.Item1.Name;

            this.SubmitError = new Tuple<PropertyInfo, string>(null, null);
            if (!String.IsNullOrEmpty(name))
                OnPropertyChanged(name);
            OnPropertyChanged(() => CurrentErrorMessage);
            this.OnSubmitErrorChanged();
        }

        /// <summary>
        /// This is a delegate intended to serve as a central location for error massaging
        /// </summary>
        public delegate void OnError(string context, Exception err);

        /// <summary>
        /// Called when a submit error changes value or state
        /// </summary>
        public virtual void OnSubmitErrorChanged()
        {
            return;
        }
    }
}
