/*
 * A Freezable carrying one bindable Data value. Being a Freezable, it can sit in resources and
 * receive an inherited DataContext, so elements outside the visual tree can bind through its Data.
 */
using System.Windows;

namespace Reef.Utilities
{
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable needs this factory for cloning, and it returns a new, empty proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
