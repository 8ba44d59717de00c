using System;
using System.Collections.Generic;
using System.ComponentModel;
using Reef.Utilities;

namespace Reef
{
    /// <summary>
    /// This is an observable object type that enables data binding to a specialized list that is NOT a List of Strings.
    /// Typically used for Bindings that require a DisplayMemberPath.
    /// </summary>
    [Serializable]
    public class AttendanceParticipantListViewAdapter : AttendanceParticipantIdentifiable, INotifyPropertyChanged
    {
        private Guid identifier;
        private string name;

        /// <summary>
        /// Id if this is a registered user, unique clicker ID if otherwise
        /// </summary>
        public Guid Identifier
        {
            get { return identifier; }
            set
            {
                if (EqualityComparer<Guid>.Default.Equals(identifier, value)) return;
                identifier = value;
                OnPropertyChanged("Id");
                OnPropertyChanged("Identifier");
            }
        }

        /// <summary>
        /// The student/participant's name, or user ID if this is not a registered user
        /// </summary>
        public string Name
		{
			get { return name; }
			set
			{
				if (string.Equals(name, value, StringComparison.Ordinal)) return;
				name = value;
				OnPropertyChanged("Name");
			}
		}

        public Guid Id { get { return Identifier; } }

        /// <summary>
        /// Updates this AttendanceParticipantListViewAdapter from an AttendanceParticipantResponseV1.
        /// </summary>
        /// <param name="attendanceParticipantResponseV1">The AttendanceParticipantResponseV1 object containing information to populate the AttendanceParticipantListViewAdapter object</param>
        public void Update(AttendanceParticipantResponseV1 attendanceParticipantResponseV1)
        {
            Identifier = attendanceParticipantResponseV1.UserId;
            Name = String.IsNullOrEmpty(attendanceParticipantResponseV1.NonRegisteredClickerId) ? attendanceParticipantResponseV1.FirstName + " " + attendanceParticipantResponseV1.LastName : attendanceParticipantResponseV1.NonRegisteredClickerId;
        }

        [NonSerialized]
        private PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, original);
                } while (handler != original);
            }
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, remaining, original);
                }
                while (handler != original);
            }
        }

        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            var handler = this.propertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
    }
}
