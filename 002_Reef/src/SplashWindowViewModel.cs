using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Reef.Utilities;
using System;
using System.Threading;

namespace Reef
{
	public class SplashWindowViewModel : INotifyPropertyChanged
	{
		public bool DownloadInProgress
		{
			get { return this.downloadInProgress; }
			set
			{
				if (this.downloadInProgress == value)
				{
					return;
				}
				this.downloadInProgress = value;
				this.OnPropertyChanged("DownloadInProgress");
			}
		}
		private bool downloadInProgress;

		public int CurrentDownloadBytes
		{
			get { return this.currentDownloadBytes; }
			set
			{
				if (this.currentDownloadBytes == value)
				{
					return;
				}
				this.currentDownloadBytes = value;
				this.OnPropertyChanged("DownloadPercentage");
				this.OnPropertyChanged("CurrentDownloadBytes");
			}
		}
		private int currentDownloadBytes;

		public int TotalDownloadBytes
		{
			get { return this.totalDownloadBytes; }
			set
			{
				if (this.totalDownloadBytes == value)
				{
					return;
				}
				this.totalDownloadBytes = value;
				this.OnPropertyChanged("DownloadPercentage");
				this.OnPropertyChanged("TotalDownloadBytes");
			}
		}
		private int totalDownloadBytes;

		public int DownloadPercentage
		{
			get
			{
				// A zero or negative total keeps the result at 0 until a real total is known.
				if (this.TotalDownloadBytes <= 0)
				{
					return 0;
				}
				// Example: 1 of 3 bytes gives 33.33, rounded to 33; 2 of 3 gives 66.67, rounded to
				// 67.
				return (int)Math.Round(((float)this.CurrentDownloadBytes / this.TotalDownloadBytes) * 100.0f);
			}
		}

		public string Version
		{
			get { return this.version; }
			set
			{
				// Ordinal comparison, so only an exact character-for-character match counts as
				// unchanged.
				if (string.Equals(this.version, value, System.StringComparison.Ordinal))
				{
					return;
				}
				this.version = value;
				this.OnPropertyChanged("Version");
			}
		}
		private string version;

		public string Copyright
		{
			get { return this.copyright; }
			set
			{
				if (string.Equals(this.copyright, value, System.StringComparison.Ordinal))
				{
					return;
				}
				this.copyright = value;
				this.OnPropertyChanged("Copyright");
			}
		}
		private string copyright;

		#region INotifyPropertyChanged implementation

		[NonSerialized]
		private PropertyChangedEventHandler propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Retries until CompareExchange installs the combined delegate over the same value
				// it was built from, so a handler added at the same moment by another thread is
				// not lost.
				PropertyChangedEventHandler h = this.propertyChanged;
				PropertyChangedEventHandler prev;
				do
				{
					prev = h;
					PropertyChangedEventHandler h2 = (PropertyChangedEventHandler)Delegate.Combine(prev, value);
					h = Interlocked.CompareExchange(ref this.propertyChanged, h2, prev);
				}
				while ((object)h != (object)prev);
			}
			remove
			{
				PropertyChangedEventHandler h = this.propertyChanged;
				PropertyChangedEventHandler prev;
				do
				{
					prev = h;
					PropertyChangedEventHandler h2 = (PropertyChangedEventHandler)Delegate.Remove(prev, value);
					h = Interlocked.CompareExchange(ref this.propertyChanged, h2, prev);
				}
				while ((object)h != (object)prev);
			}
		}

		public virtual void InnerOnPropertyChanged(string propertyName)
		{
			// Copied to a local so that a handler removed between the null check and the call
			// cannot make the call throw.
			var ph = this.propertyChanged;
			if (ph != null)
			{
				ph(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public virtual void OnPropertyChanged(string propertyName)
		{
			Action action = () => InnerOnPropertyChanged(propertyName);
			PropertyChangedNotificationInterceptor.Intercept(this, action, propertyName);
		}

		#endregion
	}
}
