/*
 * Wraps one TargetGradedAnswerPointDataV1 as a bindable object. Its correctness flag and X and Y
 * coordinates are copied once, at construction, into properties that raise PropertyChanged when
 * they change. Later changes to the data object are not seen here. Subscription and raising follow
 * the same lock-free and interceptor pattern as the other adapters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Reef.Utilities;

namespace Reef
{
	public class TargetGradedAnswerPointAdapter : INotifyPropertyChanged
	{
		public bool PendingAnswerCorrect
		{
			get { return this.pendingAnswerCorrect; }
			set
			{
				if (this.pendingAnswerCorrect == value)
				{
					return;
				}
				this.pendingAnswerCorrect = value;
				this.OnPropertyChanged("PendingAnswerCorrect");
			}
		}
		private bool pendingAnswerCorrect;

		public double X
		{
			get { return x; }
			set
			{
				// Exact equality, so setting the same coordinate again raises nothing.
				if (x == value) return;
				x = value;
				this.OnPropertyChanged("X");
			}
		}
		private double x;

		public double Y
		{
			get { return y; }
			set
			{
				if (y == value) return;
				y = value;
				this.OnPropertyChanged("Y");
			}
		}
		private double y;

		/// <summary>
		/// A null argument throws on the first property read. No handler can be attached yet, so
		/// the setter notifications here reach no one.
		/// </summary>
		public TargetGradedAnswerPointAdapter(TargetGradedAnswerPointDataV1 targetGradedAnswerPointDataV1)
		{
			this.PendingAnswerCorrect = targetGradedAnswerPointDataV1.AnswerCorrect;
			this.X = targetGradedAnswerPointDataV1.X;
			this.Y = targetGradedAnswerPointDataV1.Y;
		}

		#region INotifyPropertyChanged implementation

		[NonSerialized]
		private PropertyChangedEventHandler propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Compare-and-swap loop: rebuilds the combined delegate from the latest value
				// until no other thread has changed the field in between.
				PropertyChangedEventHandler h = this.propertyChanged;
				PropertyChangedEventHandler prev;
				do
				{
					prev = h;
					PropertyChangedEventHandler h2 = (PropertyChangedEventHandler)Delegate.Combine(prev, value);
					h = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, h2, prev);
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
					h = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, h2, prev);
				}
				while ((object)h != (object)prev);
			}
		}

		public virtual void InnerOnPropertyChanged(string propertyName)
		{
			// A local copy keeps a concurrent unsubscribe from nulling the delegate between the
			// check and the call.
			var ph = this.propertyChanged;
			if (ph != null)
			{
				ph(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
		}

		#endregion
	}
}
