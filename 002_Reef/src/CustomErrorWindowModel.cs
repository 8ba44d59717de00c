/*
 * View model for an error dialog with a title, a message and up to two buttons, each bound through
 * a RelayCommand built from a caller-supplied action. Property setters skip unchanged values and
 * raise change notifications, which go through PropertyChangedNotificationInterceptor instead of
 * straight to PropertyChanged. Whether the second button shows is derived from whether its command
 * exists.
 */
using System;
using System.ComponentModel;
using Reef.Utilities;
using ReefUI.Utilities;

namespace Reef
{
    public class CustomErrorWindowModel : INotifyPropertyChanged
    {
        private String title;
        private String message;
        private String button1Label;
        private String button2Label;
        private RelayCommand button1Command;
        private RelayCommand button2Command;

        public String Title
        {
            get { return title; }
            set
            {
                // Ordinal equality means assigning an identical or still-null title raises no
                // notification; the other string setters follow the same rule.
                if (String.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                OnPropertyChanged("Title");
            }
        }

        public String Message
        {
            get { return message; }
            set
            {
                if (String.Equals(message, value, StringComparison.Ordinal))
                    return;

                message = value;
                OnPropertyChanged("Message");
            }
        }

        public String Button1Label
        {
            get { return button1Label; }
            set
            {
                if (String.Equals(button1Label, value, StringComparison.Ordinal))
                    return;

                button1Label = value;
                OnPropertyChanged("Button1Label");
            }
        }

        public String Button2Label
        {
            get { return button2Label; }
            set
            {
                if (String.Equals(button2Label, value, StringComparison.Ordinal))
                    return;

                button2Label = value;
                OnPropertyChanged("Button2Label");
            }
        }

        /// <summary>
        /// Computed, not stored; it changes only when Button2Command is set, which is why that
        /// setter also announces Button2Visible.
        /// </summary>
        public Boolean Button2Visible
        {
            get
            {
                return Button2Command != null;
            }
        }

        public RelayCommand Button1Command
        {
            get { return button1Command; }
            private set
            {
                if (Object.Equals(button1Command, value))
                    return;

                button1Command = value;
                OnPropertyChanged("Button1Command");
            }
        }

        public RelayCommand Button2Command
        {
            get { return button2Command; }
            private set
            {
                if (Object.Equals(button2Command, value))
                    return;

                button2Command = value;
                OnPropertyChanged("Button2Visible");
                OnPropertyChanged("Button2Command");
            }
        }

        /// <summary>
        /// Fills placeholder title, message and labels but leaves both commands null, so
        /// Button2Visible is false.
        /// </summary>
        public CustomErrorWindowModel()
        {
            this.Title = "Title";
            this.Message = "Example Message that goes on and on and on. There are many words in this message. Example Message that goes on and on and on. There are many words in this message. Example Message that goes on and on and on. There are many words in this message. Example Message that goes on and on and on. There are many words in this message.";
            this.Button1Label = "OK";
            this.Button2Label = "Cancel";
        }

        public CustomErrorWindowModel(String title, String button1Label, String button2Label, Action<Object> button1Action, Action<Object> button2Action)
        {
            this.Title = title;
            this.Button1Label = button1Label;
            this.Button2Label = button2Label;

            // A null action leaves its command null; for the second button that hides it through
            // Button2Visible.
            if (button1Action != null)
            {
                this.Button1Command = new RelayCommand(button1Action);
            }

            if (button2Action != null)
            {
                this.Button2Command = new RelayCommand(button2Action);
            }
        }

        /// <summary>
        /// Chains to the label and command setup first, then sets Message; the other constructor
        /// never sets Message, so it stays null there.
        /// </summary>
        public CustomErrorWindowModel(String title, String message, String button1Label, String button2Label, Action<Object> button1Action, Action<Object> button2Action) : this(title, button1Label, button2Label,  button1Action, button2Action)
        {
            this.Message = message;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler into a local before the null check stops a subscriber removed
        /// between the check and the call from causing a null invocation.
        /// </summary>
        public virtual void InnerOnPropertyChanged(String propertyName)
        {
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every property setter funnels through here; the event is not raised directly but wrapped
        /// in a delegate and handed, with this object and the property name, to
        /// PropertyChangedNotificationInterceptor.Intercept.
        /// </summary>
        public virtual void OnPropertyChanged(String propertyName)
        {
            var action = (Action)delegate () {
                this.InnerOnPropertyChanged(propertyName);
            };
            PropertyChangedNotificationInterceptor.Intercept(this, action, propertyName);
        }
    }
}
