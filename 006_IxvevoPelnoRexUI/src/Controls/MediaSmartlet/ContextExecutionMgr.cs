using System;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Routes actions to one of three dispatchers. Until Init runs, every dispatcher is null and
    /// both invoke methods drop the action without notice.
    /// </summary>
    public class ContextExecutionMgr
    {
        public enum DispatchType
        {
            Local,
            External,
            UI,
        }

        private Dispatcher LocalDispatcher;
        private Dispatcher ExternalDispatcher;
        private Dispatcher UIDispatcher;
		
		private TraceSwitch _traceContextExecutionManager = new TraceSwitch("ContextExecutionManager", "Tracing ContextExecutionManager calls");

        private Dispatcher GetDispatcher(DispatchType dtype)
        {
            Dispatcher dispatcher = null;
            switch(dtype)
            {
                case DispatchType.Local:
                    dispatcher = LocalDispatcher;
                    break;
                case DispatchType.External:
                    dispatcher = ExternalDispatcher;
                    break;
                case DispatchType.UI:
                    dispatcher = UIDispatcher;
                    break;
                default:
                    break;
                    
            }
            return dispatcher;
        }

        /// <summary>
        /// Blocks until the action has run. Dispatcher.Invoke runs the action directly when called
        /// on that dispatcher's own thread.
        /// </summary>
        public void SyncInvoke(DispatchType dtype, Action action)
        {
            Dispatcher dispatcher = GetDispatcher(dtype);
            if (null != dispatcher)
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Queues beginAction and returns at once. endAction runs on the same dispatcher after
        /// beginAction completes.
        /// </summary>
        public void AsyncInvoke(DispatchType dtype, Action beginAction, Action endAction = null)
        {
            Dispatcher dispatcher = GetDispatcher(dtype);
            if (null != dispatcher)
            {
                dispatcher.BeginInvoke((Action)(
                    ()=>
                        {
                            beginAction();
                            if (null != endAction)
                            {
                                endAction();
                            }
                            if (_traceContextExecutionManager.TraceInfo)
                            {
                                Trace.WriteLine(String.Format("Completed {0}", beginAction));
                            }
                        }));
            }
        }

        public void Init(Dispatcher uiDispatcher)
        {
            this.UIDispatcher = uiDispatcher;
            // Local and External share the application dispatcher, so library calls and library
            // callbacks run on the application thread. UI targets the smartlet's own dispatcher.
            this.LocalDispatcher = Application.Current.Dispatcher;
            this.ExternalDispatcher = this.LocalDispatcher;
        }

        public void Uninit()
        {
        }
    }
}
