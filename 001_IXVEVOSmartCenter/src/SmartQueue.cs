using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// SmartQueue manages a list of objects that can be used when background queue processing
    /// </summary>
    /// <typeparam name="T">Type of data to be used</typeparam>
    public class SmartQueue<T> where T : class
    {
        /// <summary>
        /// Use the Queue for temporary things to process. when this list is empty we go back and try to fetch another pass from
        /// ObjectList
        /// </summary>
        protected readonly Queue<T> QueuedObjects;

        /// <summary>
        /// ObjectList holds our TilePages, which we know will never run out
        /// </summary>
        protected readonly ObservableCollection<T> ObjectList;

        internal SmartQueue()
        {
            ObjectList = new ObservableCollection<T>();
            QueuedObjects = new Queue<T>();
        }

        /// <summary>
        /// Gets the next object to use, first checks the queue, then goes to the ObjectList
        /// </summary>
        /// <returns>First object waiting in queue, in original order, or the first object of ObjectList, or null if no objects</returns>
        protected T GetNextData()
        {
            // QueuedObjects is the lock for the queue, and ObjectList's own lock is held while it
            // is read, as UpdateList does.
            lock (QueuedObjects)
            {
                if (QueuedObjects.Count > 0)
                    return QueuedObjects.Dequeue();
                // ObjectList[0] is only looked at, not removed. The caller has to remove it, or
                // the same item comes back on every call.
                lock (ObjectList)
                    return ObjectList != null && ObjectList.Count > 0 ? ObjectList[0] : null;
            }
        }

        /// <summary>
        /// Convenience method if you want to update our list by overriting it with the contents of the passed in list
        /// </summary>
        /// <param name="list">List to use</param>
        public void UpdateList(ObservableCollection<T> list)
        {
            lock (ObjectList)
            {
                ObjectList.Clear();
                if (list != null)
                    list.ToList().ForEach(ObjectList.Add);
            }
            // Called after the lock is released, so an override that wakes a worker doesn't hold
            // ObjectList's lock.
            OnUpdateList();
        }

        protected virtual void OnUpdateList()
        {
        }

        /// <summary>
        /// Add an object to the queue for page generation
        /// </summary>
        /// <param name="data">Any object (used for TilePage)</param>
        public void AddQueue(T data)
        {
            lock (QueuedObjects)
            {
                // A duplicate is not queued a second time, but OnAddQueue still runs for it,
                // inside the queue lock.
                if (!QueuedObjects.Contains(data))
                    QueuedObjects.Enqueue(data);

                OnAddQueue(data);
            }
        }

        protected virtual void OnAddQueue(T data)
        {
        }
    }
}
