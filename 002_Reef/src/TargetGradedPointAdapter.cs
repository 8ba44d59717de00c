/*
 * Adapts one TargetGradedAnswerDataV1 for binding. Assigning the data copies its AnswerGraded flag
 * into PendingGraded and rebuilds a list holding one TargetGradedAnswerPointAdapter per entry of
 * AnswerLocations. The order is: data notification, then PendingGraded, then the new list, so
 * listeners see the data change before its derived values. Subscription and raising follow the
 * lock-free pattern used by the point adapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Reef.Utilities;
using ReefUI;

namespace Reef
{
	public class TargetGradedPointAdapter : INotifyPropertyChanged
	{
		/// <summary>
		/// Assigning this public field directly skips notification and leaves PendingGraded and the
		/// point list out of step with it.
		/// </summary>
		public TargetGradedAnswerDataV1 targetGradedPointData;
		public bool PendingGraded
		{
			get { return this.pendingGraded; }
			set
			{
				if (this.pendingGraded == value)
				{
					return;
				}
				this.pendingGraded = value;
				this.OnPropertyChanged("PendingGraded");
			}
		}
		private bool pendingGraded;

		public List<TargetGradedAnswerPointAdapter> AnswerLocationAdpaterList
		{
			get { return answerLocationAdpaterList; }
			set
			{
				// Object.Equals treats identical references and two nulls as equal, so only a
				// different list raises a notification.
				if (Object.Equals(this.answerLocationAdpaterList, value))
				{
					return;
				}
				this.answerLocationAdpaterList = value;
				this.OnPropertyChanged("AnswerLocationAdpaterList");
			}
		}
		private List<TargetGradedAnswerPointAdapter> answerLocationAdpaterList;

		public TargetGradedAnswerDataV1 TargetGradedPointData
		{
			get { return targetGradedPointData; }
			set
			{
				// A null argument at construction matches the still-null field and returns here,
				// leaving PendingGraded false and the list null.
				if (Object.Equals(this.targetGradedPointData, value))
				{
					return;
				}
				this.targetGradedPointData = value;
				this.OnPropertyChanged("TargetGradedPointData");

				this.PendingGraded = this.targetGradedPointData.AnswerGraded;

				// A new list is built every time, so the list setter always sees a different
				// reference and notifies; an empty AnswerLocations gives an empty list.
				List<TargetGradedAnswerPointAdapter> list = new List<TargetGradedAnswerPointAdapter>();
				foreach (TargetGradedAnswerPointDataV1 targetGradedAnswerPointDataV1 in
						this.targetGradedPointData.AnswerLocations)
				{
					list.Add(new TargetGradedAnswerPointAdapter(targetGradedAnswerPointDataV1));
				}
				this.AnswerLocationAdpaterList = list;
			}
		}
		public TargetGradedPointAdapter(TargetGradedAnswerDataV1 targetGradedPointData)
		{
			this.TargetGradedPointData = targetGradedPointData;
		}

		#region INotifyPropertyChanged implementation

		[NonSerialized]
		private PropertyChangedEventHandler propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Retries until the field still holds the delegate that the combination was built
				// from.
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
