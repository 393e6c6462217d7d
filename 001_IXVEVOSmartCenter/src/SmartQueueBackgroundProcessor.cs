using System;
using System.Diagnostics;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Runs OnProcessTask on the SmartWorker thread for each item. Queued items go first, then
    /// ObjectList items from the front.
    /// </summary>
    public sealed class SmartQueueBackgroundProcessor<T> : SmartQueue<T> where T : class
    {
        private readonly TraceSwitch traceQueueProcessor = new TraceSwitch("QueueProcessor", "QueueProcessor tracing");
        private readonly SmartWorker _smartWorker;
        public bool Initialized;

        public SmartQueueBackgroundProcessor()
        {
            _smartWorker = new SmartWorker();
            _smartWorker.OnPerformTask += SmartWorkerOnPerformTask;
        }

        /// <summary>
        /// SmartWorkerOnPerformTask: Here we actually perform the work requested, based on our
        /// GetNextData object or making new ones
        /// </summary>
        private void SmartWorkerOnPerformTask()
        {
            var data = GetNextData();

            //We only remove this object since GetNextData looked at ObjectList[0]. If for some
            //reason our Queue object was used, we skip this and don't modify ObjectList
            lock (ObjectList)
                ObjectList.Remove(data);

            // A null item clears HasPendingTasks, so the worker sleeps until the next TaskAdded or
            // Terminate.
            _smartWorker.HasPendingTasks = (data != null);
            if (data != null)
            {
                var bTryAgain = false;
                try
                {
                    DoTask(data, out bTryAgain);
                }
                finally
                {
                    // The retried item goes to the end of ObjectList, so the other items are
                    // handled before it comes round again. Because this is in finally, the item is
                    // re-added even if the handler throws after setting bTryAgain.
                    if (bTryAgain)
                    {
                        //This TilePage is good, but there were no smartapps loaded in it, ie: it is a new page that we need
                        //to daisy chain paint. We can read these kids left to right in the Xaml because we will not allow window
                        //resizing. 
                        lock (ObjectList)
                            ObjectList.Add(data);
                    }
                }
            }
            else
            {
                // Raised on every pass that finds both the queue and the list empty.
                if (OnEndofTasks != null)
                    OnEndofTasks();
            }
        }

        protected override void OnAddQueue(T data)
        {
            if (traceQueueProcessor.TraceInfo)
                Trace.WriteLine(String.Format("{0}\t\tQueueing {1}", DateTime.Now.ToString("mm:ss:fff"), data));
            base.OnAddQueue(data);
            // Wakes the worker so the new item is processed without waiting for the next pass.
            _smartWorker.TaskAdded();
        }

        protected override void OnUpdateList()
        {
            base.OnUpdateList();
            _smartWorker.TaskAdded();
        }

        /// <summary>
        /// OnProcessTask: wraps our event "ProcessTask" rather than directly exposing (as usual) we use a temp variable
        /// in case other threads remove handlers in the middle of our code
        /// </summary>
        public event ProcessTask<T> OnProcessTask;

        /// <summary>
        /// Copying the event to a local keeps a handler removed on another thread from causing a
        /// NullReferenceException. With no handler, the item counts as done and is not re-added.
        /// </summary>
        private bool DoTask(T data, out bool bTryAgain)
        {
            var temp = OnProcessTask;
            if (temp != null)
                return temp(data, out bTryAgain);
            bTryAgain = false;
            return false;
        }


        /// <summary>
        /// OnEndofTasks: OnEndofTasks() called by Run loop when list is empty, this is called many times
        /// </summary>
        public event Action OnEndofTasks;

        /// <summary>
        /// Terminate: Called to end the background thread. After this you have to instantiate a new object.
        /// </summary>
        public void Terminate()
        {
            // Afterwards TaskAdded still signals, but nothing waits on the signal any more.
            _smartWorker.EndThread();
        }
    }
}
