/*
 * Wraps an IList<T> and raises ListChanged after each change made through the wrapper, giving the
 * affected index and item. Lookups, counts and enumeration pass straight to the wrapped list and
 * raise nothing. Each mutating member changes the wrapped list first and raises the event only
 * after that call returns, so an exception from the wrapped list raises no event. One event type
 * covers every kind of change, so handlers get only a position and an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;	

namespace Jaldefen.Fennonia.Core
{
    public class ObservableList<T> : IList<T>
    {
        /// <summary>
        /// Occurs when the list list is changed. A delegate for list changed events.
        /// </summary>
        public event ListChangedEventHandler<T> ListChanged;

        /// <summary>
        /// With no subscribers nothing happens; otherwise every handler runs synchronously before
        /// the mutating method returns.
        /// </summary>
        protected virtual void OnListChanged(ListChangedEventArgs<T> e)
        {
            if (ListChanged != null)
            {
                ListChanged(this, e);
            }
        }


        /// <summary>
        /// An internal <see cref="IList"/> to use.
        /// </summary>
        private IList<T> internalList;

        /// <summary>
        /// Creates a new <see cref="ObservableList(Of T)"/> instance.
        /// </summary>
        public ObservableList()
        {
            this.internalList = new List<T>();
        }
        /// <summary>
        /// Creates a new <see cref="ObservableList(Of T)"/> instance.
        /// </summary>
        public ObservableList(IList<T> list)
        {
            // Keeps the given list itself rather than a copy, so changes made through the caller's
            // reference raise no event.
            this.internalList = list;
        }
        /// <summary>
        /// Creates a new <see cref="ObservableList(Of T)"/> instance.
        /// </summary>
        public ObservableList(IEnumerable<T> collection)
        {
            // Copies the sequence into a new List<T>, so later changes to the source are not seen
            // here.
            this.internalList = new List<T>(collection);
        }

        public int IndexOf(T item)
        {
            return this.internalList.IndexOf(item);
        }

        public void Insert(int index, T item)
        {            
            this.internalList.Insert(index, item);
            OnListChanged(new ListChangedEventArgs<T>(index, item));
        }

        public void RemoveAt(int index)
        {
            // Reads the item first so the event can report what was removed; an invalid index
            // throws here, before anything changes.
            T item = this.internalList[index];
            this.internalList.RemoveAt(index);
            OnListChanged(new ListChangedEventArgs<T>(index, item));
        }

        public T this[int index] 
        {
            get 
            {
                return this.internalList[index];
            }
            set 
            { 
                this.internalList[index] = value;
                // Reports the new value; the value it replaced is not passed on.
                OnListChanged(new ListChangedEventArgs<T>(index, value));
            }
        }

        public void Add(T item)
        {            
            this.internalList.Add(item);
            // Reports the position just appended, even when an equal item occurs earlier.
            OnListChanged(new ListChangedEventArgs<T>(this.internalList.Count - 1, item));
        }

        public void Clear()
        {
            this.internalList.Clear();
            // Index -1 with default(T) marks a clear, and it is raised even when the list was
            // already empty.
            OnListChanged(new ListChangedEventArgs<T>(-1, default(T)));
        }

        public bool Contains(T item)
        {
            return this.internalList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.internalList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get 
            { 
                return this.internalList.Count;
            }
        }

        public bool IsReadOnly
        {
            get 
            { 
                return this.internalList.IsReadOnly;
            }
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        public bool Remove(T item)
        {
            lock (this)
            {
                // Taken before removal, and Remove drops only the first match, so removing 5 from
                // [5, 3, 5] reports index 0.
                int index = this.internalList.IndexOf(item);
                if (this.internalList.Remove(item))
                {
                    OnListChanged(new ListChangedEventArgs<T>(index, item));
                    return true;
                }
                else
                {
                    // Item absent: the list is unchanged and no event is raised.
                    return false;
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.internalList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.internalList.GetEnumerator();
        }
    }
}
