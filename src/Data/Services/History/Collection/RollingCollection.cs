/*
 * Observable collection with a size cap. AddRolling drops the first item when full, and
 * PrependRolling inserts at the front and drops the last item when over the cap.
 */
using System;
using System.Collections.ObjectModel;

namespace WeldingCommon.Data.Services.History.Collection
{
    public class RollingCollection<T> : ObservableCollection<T>
    {
        public int MaxCount { get; }

        public RollingCollection(int maxCount)
        {
            // Zero or negative sizes are rejected here, so every collection holds at least one
            // item.
            if (maxCount <= 0) throw new ArgumentOutOfRangeException(nameof(maxCount));
            MaxCount = maxCount;
        }

        public void AddRolling(T item)
        {
            if (Count == MaxCount) RemoveAt(0);
            Add(item);
        }

        public void PrependRolling(T item)
        {
            Insert(0, item);
            if (Count > MaxCount) RemoveAt(Count - 1);
        }
    }
}
