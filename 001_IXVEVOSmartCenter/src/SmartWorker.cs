using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// SmartWorker manages a separate BackgroundWorker queue (called on thread) that allows different operations
    /// to happen in parallel, when they have no dependancy
    /// </summary>
    public class SmartWorker
    {
        private readonly TraceSwitch _traceSmartWorker = new TraceSwitch("SmartWorker", "SmartWorker tracing");
        private readonly WaitHandle _addEvent;
        private readonly Object _cancelObj;
        private readonly WaitHandle _endEvent;
        private readonly WaitHandle[] _waitHandles;
        private bool _bStarted;
        private bool _cancelProcessing;
        /// <summary>
        /// Set by the OnPerformTask handler. While true, the loop calls PerformTask again without
        /// waiting for a signal.
        /// </summary>
        internal bool HasPendingTasks;

        public SmartWorker()
        {
            _cancelObj = new object();
            _addEvent = new AutoResetEvent(false);
            _endEvent = new AutoResetEvent(false);
            _waitHandles = new WaitHandle[] {_addEvent, _endEvent};

            // The worker starts before the constructor returns. The first PerformTask may run
            // before any handler is attached; it then does nothing and the loop waits.
            var bw = new BackgroundWorker();
            bw.DoWork += (o, args) => RunLoop();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
        }

        public Boolean CancelProcessing
        {
            get {lock (_cancelObj)return _cancelProcessing;}
            set {lock (_cancelObj) _cancelProcessing = value;}
        }

        /// <summary>
        /// The flag is set before signalling, so the loop stops either at the flag check or because
        /// WaitAny returns index 1.
        /// </summary>
        internal void EndThread()
        {
            CancelProcessing = true;
            ((AutoResetEvent)_endEvent).Set();
        }

        internal void RunLoop()
        {
            try
            {
                // Starts at any value other than 1 so the loop survives until the first wait. 1 is
                // the index of _endEvent in _waitHandles.
                var waitOn = 258;
                _bStarted = true;
                do
                {
                
                    if (CancelProcessing)
                        break;

                    try
                    {
                        PerformTask();
                    }
                    catch (Exception e)
                    {
                        // A failing task is dropped, and the loop goes on with the next one.
                        if (_traceSmartWorker.TraceError)
                            Trace.WriteLine("SmartWorker task failed: " + e.Message);
                    }
                    if (!HasPendingTasks)
                        waitOn = WaitHandle.WaitAny(_waitHandles, -1, false);
                } while (waitOn != 1); //start the cycle:
            }
            catch
            {
            }
            finally
            {
                if (_traceSmartWorker.TraceInfo)
                    Trace.WriteLine("Leaving the background worker thread from SmartWorker");
            }
        }

        private void PerformTask()
        {
            if (OnPerformTask != null)
                OnPerformTask();
        }

        public event Action OnPerformTask;

        /// <summary>
        /// A signal sent before RunLoop starts is dropped, but the loop's first pass runs
        /// PerformTask anyway. Several Sets before one wait collapse into a single wake-up.
        /// </summary>
        public void TaskAdded()
        {
            if (_bStarted) ((AutoResetEvent)_addEvent).Set();
        }
    }
}
