/*
 * Lets a PasswordBox take part in data binding through attached properties. Setting BindPassword
 * to true hooks the box's PasswordChanged event. Typing then copies Password into BoundPassword,
 * which a binding can read. A change to BoundPassword from the binding side is written back into
 * the box. A private UpdatingPassword flag marks writes that come from the box itself, so they are
 * not echoed back into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Reef.Controls
{
    /// <summary>
    /// http://stackoverflow.com/questions/18760031/what-is-a-good-alternative-to-passwordbox-for-binding
    /// </summary>
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Bindable copy of the password, defaulting to an empty string; changes to it are written
        /// back to the box only while BindPassword is true.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        /// <summary>
        /// Switch that attaches or detaches the PasswordChanged listener on the box it is set on.
        /// </summary>
        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Per-box flag that is true only while HandlePasswordChanged is pushing the box's own text
        /// into BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            if (d == null || !GetBindPassword(d))
            {
                return;
            }

            // IMPORTANT: first unhook event handler to avoid infinite loop
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string) e.NewValue;

            // When the change came from the box itself, the box already holds this text, so it is
            // left untouched.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // IMPORTANT: hook the event handler back up so we're notified if the _bound_ password is changed.
            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event
            var box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            // Removing before adding means that toggling, or setting true twice, never leaves the
            // handler subscribed more than once.
            var wasBound = (bool)(e.OldValue);
            var needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        /// <summary>
        /// Sets the flag, copies the password and clears the flag, so OnBoundPasswordChanged sees
        /// the flag set during this write and skips writing the same text back.
        /// </summary>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }


        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
