/*
 * Mirrors a CourseV7 record as bindable properties for a sidebar entry and adds attendance state
 * that is set separately. Each setter returns early when the value is unchanged; otherwise it
 * stores the value and raises notifications through OnPropertyChanged. OnPropertyChanged passes
 * InnerOnPropertyChanged to PropertyChangedNotificationInterceptor.Intercept as a callback.
 * IsArchived and ConnectedVisible have no field of their own, so the EndDate and
 * IsAttendanceActive setters also raise their names.
 */
namespace Reef
{
	#pragma warning disable 1591

	public class CourseSidebarAdapter : System.ComponentModel.INotifyPropertyChanged
	{
		private System.Guid _courseId;
		public System.Guid CourseId
		{
			get { return this._courseId; }
			set
			{
				if (System.Collections.Generic.EqualityComparer<System.Guid>.Default.Equals(this._courseId, value)) { return; }
				this._courseId = value;
				this.OnPropertyChanged("CourseId");
			}
		}

		private string _courseName;
		public string CourseName
		{
			get { return this._courseName; }
			set
			{
				// The comparison is ordinal, so a change of letter case alone counts as a new
				// value and raises a notification.
				if (string.Equals(this._courseName, value, System.StringComparison.Ordinal)) { return; }
				this._courseName = value;
				this.OnPropertyChanged("CourseName");
			}
		}

		private System.DateTime _dateAdded;
		public System.DateTime DateAdded
		{
			get { return this._dateAdded; }
			set
			{
				if (System.Collections.Generic.EqualityComparer<System.DateTime>.Default.Equals(this._dateAdded, value)) { return; }
				this._dateAdded = value;
				this.OnPropertyChanged("DateAdded");
			}
		}

		private System.DateTime _endDate;
		public System.DateTime EndDate
		{
			get { return this._endDate; }
			set
			{
				if (System.Collections.Generic.EqualityComparer<System.DateTime>.Default.Equals(this._endDate, value)) { return; }
				this._endDate = value;
				// IsArchived is computed from EndDate, so bindings on it are told to re-read it
				// whenever EndDate changes.
				this.OnPropertyChanged("IsArchived");
				this.OnPropertyChanged("EndDate");
			}
		}

		private System.Nullable<System.Guid> _attendanceId;
		public System.Nullable<System.Guid> AttendanceId
		{
			get { return this._attendanceId; }
			set
			{
				// Nullable.Equals treats two nulls as equal, so setting null again raises nothing.
				if (System.Nullable.Equals(this._attendanceId, value)) { return; }
				this._attendanceId = value;
				this.OnPropertyChanged("AttendanceId");
			}
		}

		private bool _isAttendanceActive;
		public bool IsAttendanceActive
		{
			get { return this._isAttendanceActive; }
			set
			{
				if (this._isAttendanceActive == value) { return; }
				this._isAttendanceActive = value;
				this.OnPropertyChanged("ConnectedVisible");
				this.OnPropertyChanged("IsAttendanceActive");
			}
		}

		private bool _isCheckingForAttendance;
		public bool IsCheckingForAttendance
		{
			get { return this._isCheckingForAttendance; }
			set
			{
				if (this._isCheckingForAttendance == value) { return; }
				this._isCheckingForAttendance = value;
				this.OnPropertyChanged("IsCheckingForAttendance");
			}
		}

		public bool ConnectedVisible
		{
			get { return this.IsAttendanceActive; }
		}

		public bool IsArchived
		{
			// Today is midnight of the current local date. An EndDate at midnight today therefore
			// counts as archived, while one at 15:00 today is still later than Today and does not.
			get { return this.EndDate <= System.DateTime.Today; }
		}

		/// <summary>
		/// Copies only the course fields, so AttendanceId and the two attendance flags keep their
		/// values. A null c throws on its first access.
		/// </summary>
		public void Update(CourseV7 c)
		{
			this.CourseId = c.Identifier;
			this.CourseName = c.CourseName;
			this.DateAdded = c.DateAdded;
			this.EndDate = c.EndDate;
		}

		public CourseSidebarAdapter(CourseV7 c)
		{
			this.Update(c);
		}

		/// <summary>
		/// Keeps the subscriber delegates out of binary serialization of the adapter.
		/// </summary>
		[field: System.NonSerialized]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public virtual void InnerOnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a subscriber removed between the null check and the
			// call cannot cause a null invocation.
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public virtual void OnPropertyChanged(string propertyName)
		{
			Reef.Utilities.PropertyChangedNotificationInterceptor.Intercept(this, () => this.InnerOnPropertyChanged(propertyName), propertyName);
		}
	}

}
