/*
 * An ObservableCollection that can add or remove many items while raising a single Reset
 * collection-change event instead of one per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Reef.Utilities
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification = false;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // While the flag is set, OnCollectionChanged swallows the per-item events. A single
            // Reset follows only if at least one item was added, so an empty input raises nothing.
            _suppressNotification = true;
            bool wasAdded = false;

            foreach (T item in list)
            {
                Add(item);
                wasAdded = true;
            }
            _suppressNotification = false;

            if (wasAdded)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            _suppressNotification = true;
            bool wasRemoved = false;

            foreach (T item in list)
            {
                var isRemoved = Remove(item);
                // Latches true once any Remove succeeds. Remove takes only the first matching
                // item, and items absent from the collection are skipped silently.
                wasRemoved = wasRemoved ? wasRemoved : isRemoved;
            }
            _suppressNotification = false;

            if (wasRemoved)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
