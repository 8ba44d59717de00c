/*
 * Backs one row of a polling participants grid, holding a user id, a display name and an answered
 * flag, and raising change events when a setter gets a new value. Setting HasAnswered also raises
 * events for the text and sort values derived from it, so bound columns refresh. The Update
 * overloads and the Participant constructor fill the row from an attendance response or a
 * Participant. Each event is routed through PropertyChangedNotificationInterceptor.Intercept.
 */
using System;
using System.ComponentModel;

using Reef.Utilities;

namespace Reef
{
	public class PollingParticipantsDataGridAdapter : INotifyPropertyChanged, AttendanceParticipantIdentifiable, SessionParticipantIdentifiable
	{
		private Guid _userId;

		private string _name;

		private bool _hasAnswered;

		public Guid UserId
		{
			get { return _userId; }
			set
			{
				if (_userId == value)
					return;

				_userId = value;
				// Id returns UserId, so bindings on Id are told of the change too.
				OnPropertyChanged("Id");
				OnPropertyChanged("UserId");
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value)
					return;

				_name = value;
				OnPropertyChanged("Name");
			}
		}

		public bool HasAnswered
		{
			get { return _hasAnswered; }
			set
			{
				if (_hasAnswered == value)
					return;

				_hasAnswered = value;
				// These two properties have no fields of their own, so bindings only refresh when
				// they are raised here.
				OnPropertyChanged("HasAnsweredText");
				OnPropertyChanged("QuestionsAnsweredSortValue");
				OnPropertyChanged("HasAnswered");
			}
		}

		public string HasAnsweredText
		{
			get
			{
				return (HasAnswered ? "✓" : "");
			}
		}

		public int QuestionsAnsweredSortValue
		{
			get
			{
				// Answered rows sort as 1 and the rest as 0, which groups them when the column is
				// sorted.
				return (HasAnswered ? 1 : 0);
			}
		}

		public void Update(bool hasAnswered)
		{
			HasAnswered = hasAnswered;
		}

		#region Implementation of SessionParticipantIdentifiable

		public Guid Id
		{
			get { return UserId; }
		}

		#endregion

		public void Update(AttendanceParticipantResponseV1 attendanceParticipantResponseV1)
		{
			UserId = attendanceParticipantResponseV1.UserId;
			// For example, an empty clicker id with "Ann" and "Lee" gives "Ann Lee", while a
			// non-empty clicker id is used as the name.
			Name = string.IsNullOrEmpty(attendanceParticipantResponseV1.NonRegisteredClickerId) ? attendanceParticipantResponseV1.FirstName + " " + attendanceParticipantResponseV1.LastName : attendanceParticipantResponseV1.NonRegisteredClickerId;
		}

		public void Update(Participant participant)
		{
			UserId = participant.Identifier;
			Name = participant.Name;
		}

		public PollingParticipantsDataGridAdapter(Participant p)
		{
			UserId = p.Identifier;
			Name = p.Name;
		}

		public PollingParticipantsDataGridAdapter()
		{

		}

		#region INotifyPropertyChanged Members

		/// <summary>Multicast event for property change notifications.</summary>
		[field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

		public virtual void InnerOnPropertyChanged(string propertyName)
		{
			// Copying to a local means a handler removed between the check and the call cannot
			// leave a null to invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public virtual void OnPropertyChanged(string propertyName)
		{
			// The raise is passed to the interceptor as a delegate, together with the property
			// name, instead of being invoked here.
			PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
		}

		#endregion
	}
}
