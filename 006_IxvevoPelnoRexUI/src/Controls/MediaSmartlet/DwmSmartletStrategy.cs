using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using Ixvevo.PelnoRex.SmartletShared;
using Ixvevo.PelnoRex.UI.SmartCenter;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Collections.Generic;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Shows a DWM thumbnail of another application's window inside the smartlet and keeps the
    /// smartlet's aspect ratio in step with that window. It also relays commands and visual-state
    /// requests to and from the external library through ControllerImpl.
    /// </summary>
    public class DwmSmartletStrategy : ISmartletStrategy, IDisposable, IController, IExternLib
    {
        /// <summary>
        /// This is bound on the smartlet in Initialize. CanExecute is always true, and DoAction
        /// decides what actually runs.
        /// </summary>
        public static readonly RoutedUICommand Execute = new RoutedUICommand("Execute", "Execute", typeof(DwmSmartletStrategy));

        #region DllImport

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// This overload passes IntPtr.Zero as the class name, so only the window caption is
        /// matched.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(IntPtr zeroOnly, string lpWindowName);

        #endregion

        private readonly ContextExecutionMgr _contextExeuctionMgr;
        private readonly CommandBinding _executeCommandBinding;
        /// <summary>
        /// The host window's handle, captured in Initialize. While it is zero, AttachDwm never
        /// starts the thumbnail.
        /// </summary>
        private IntPtr _mainWindowHandle;
        private Decorator _dwmContainer;
        private ControllerImpl _controllerImpl;
        private DwmInfoviewControl _dwmInfoCtrl;
        private bool _dwmIntialized;
        private bool _initialized;
        private bool _isActive;
        private Win32.RECT _lastDwmRect;
        private SmartletContent _smartlet;

        private string _targetWindowCaption;
        private string _targetWindowClassName;
        private string _targetWindowProcesName;
        private IntPtr _targetWindowHandle;

        private bool _isHidden;
        /// <summary>
        /// Once TransformToAncestor has thrown, this stays true and MoveDwm stops repositioning the
        /// thumbnail.
        /// </summary>
        private bool _skipTransformToAncestor;


        public DwmSmartletStrategy()
        {
            _executeCommandBinding = new CommandBinding(Execute, DoAction, (s, e) => e.CanExecute = true);
            if (_contextExeuctionMgr == null)
            {
                _contextExeuctionMgr = new ContextExecutionMgr();
            }
        }

        public string DwmContainerName { get; set; }

        public string TargetWindowCaption
        {
            get { return _targetWindowCaption; }
            set
            {
                if (_targetWindowCaption != value)
                {
                    _targetWindowCaption = value;
                    // The caption and class name are searched only while no handle is held. Once a
                    // window is found, changing them does not switch to another window.
                    FindTargetWindow();
                }
            }
        }

        public string TargetWindowClassName
        {
            get { return _targetWindowClassName; }
            set
            {
                if (_targetWindowClassName != value)
                {
                    _targetWindowClassName = value;
                    FindTargetWindow();
                }
            }
        }

        public string TargetWindowProcesName
        {
            get { return _targetWindowProcesName; }
            set
            {
                if (_targetWindowProcesName != value)
                {
                    _targetWindowProcesName = value;
                    // Takes the main window of the first process with this name, then goes through
                    // the TargetWindowHandle setter. If no process matches, the current handle is
                    // kept.
                    Process[] prcss = Process.GetProcessesByName(value);
                    if (prcss.Length > 0)
                    {
                        TargetWindowHandle = prcss[0].MainWindowHandle.ToInt64();
                    }
                }
            }
        }

        /// <summary>
        /// Lookup order is: process name, then caption with class name, then caption alone, then
        /// class name alone. Any step after the process-name lookup runs only while the handle is
        /// still zero.
        /// </summary>
        private void FindTargetWindow()
        {
            if (!string.IsNullOrEmpty(TargetWindowProcesName))
            {
                Process[] prcss = Process.GetProcessesByName(TargetWindowProcesName);
                if (prcss.Length > 0)
                {
                    _targetWindowHandle = prcss[0].MainWindowHandle;
                }
            }

            if (_targetWindowHandle == IntPtr.Zero)
            {
                if (!string.IsNullOrEmpty(TargetWindowCaption))
                {
                    if (!string.IsNullOrEmpty(TargetWindowClassName))
                    {
                        _targetWindowHandle = FindWindow(TargetWindowClassName, TargetWindowCaption);
                    }
                    else
                    {
                        _targetWindowHandle = FindWindow(IntPtr.Zero, TargetWindowCaption);
                    }
                }
                else if (!string.IsNullOrEmpty(TargetWindowClassName))
                {
                    _targetWindowHandle = FindWindow(TargetWindowClassName, null);
                }
            }

            if (_targetWindowHandle != IntPtr.Zero)
            {
                // AttachDwm initializes only when the thumbnail is not already initialized. The
                // old thumbnail must be removed first, or the newly found window would not be
                // shown.
                DwmRemove();
                AttachDwm();
            }
        }

        public long TargetWindowHandle
        {
            get { return _targetWindowHandle.ToInt64(); }
            set
            {
                if (_targetWindowHandle != new IntPtr(value))
                {
                    // The thumbnail for the old handle is removed before the handle changes.
                    // Setting the same value does nothing.
                    DwmRemove();
                    _targetWindowHandle = new IntPtr(value);
                    AttachDwm();
                }
            }
        }

        #region IExternLib Members

        public IAdaptor Register(IMainAppProxy sender, SmartletSetting config)
        {
            // Initialize must have run first, because _smartlet is dereferenced here.
            _contextExeuctionMgr.Init(_smartlet.Dispatcher);

            IAdaptor adaptor = null;
            // adaptor is assigned inside the lambda and returned afterwards. This relies on
            // SyncInvoke having finished the lambda before it returns.
            _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
                                                                                           {
                                                                                               // The ControllerImpl and its OnExecute subscription
                                                                                               // are created once and kept across
                                                                                               // Register/Unregister cycles.
                                                                                               if (_controllerImpl == null)
                                                                                               {
                                                                                                   _controllerImpl = new ControllerImpl();
                                                                                                   _controllerImpl.OnExecute += ControllerImplOnExecute;
                                                                                               }
                                                                                               adaptor = _controllerImpl.Register(sender, config);
                                                                                               // Each Register adds one MoveDwm subscription and
                                                                                               // each Unregister removes one, so the calls must be
                                                                                               // paired.
                                                                                               _smartlet.OnMeasureAndArrange += MoveDwm;
                                                                                               _smartlet.EnablePositionEvent = true;
                                                                                               if (_targetWindowHandle != IntPtr.Zero)
                                                                                               {
                                                                                                   DwmRemove();
                                                                                                   FindTargetWindow();
                                                                                                   AttachDwm();
                                                                                               }
                                                                                           });
            return adaptor;
        }

        public void Unregister()
        {
            // The thumbnail is removed before the library is unregistered. Uninit comes last
            // because the SyncInvoke above still needs the manager.
            DwmRemove();

            _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
                                                                                           {
                                                                                               if (_controllerImpl != null)
                                                                                               {
                                                                                                   _controllerImpl.Unregister();
                                                                                               }
                                                                                               _smartlet.EnablePositionEvent = false;
                                                                                               _smartlet.OnMeasureAndArrange -= MoveDwm;
                                                                                           });

            _contextExeuctionMgr.Uninit();
        }

        public bool IsLib
        {
            get { return true; }
        }

        #endregion

        #region IExternLib members

        /// <summary>
        /// May run only once; a second call throws.
        /// </summary>
        public void Initialize(SmartletContent smartlet)
        {
            if (_initialized == false)
            {
                _smartlet = smartlet;
                _smartlet.CommandBindings.Add(_executeCommandBinding);
                // The main window's handle is read on the UI dispatcher. If there is no main
                // window yet, _mainWindowHandle stays zero.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                          {
                                                              if (Application.Current.MainWindow != null)
                                                              {
                                                                  WindowInteropHelper windowInteropHelper = new WindowInteropHelper(
                                                                      Application.Current.MainWindow);
                                                                  HwndSource source = HwndSource.FromHwnd(windowInteropHelper.Handle);
                                                                  if (source != null)
                                                                  {
                                                                      _mainWindowHandle = source.Handle;
                                                                  }
                                                              }
                                                          }));

                _initialized = true;
            }
            else
            {
                throw new InvalidOperationException("Strategy already initialized!");
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    // Only actual changes are forwarded to the library, synchronously on its own
                    // context.
                    _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
                                                                                                   {
                                                                                                       if (_controllerImpl != null)
                                                                                                       {
                                                                                                           _controllerImpl.SetActiveState(this, _isActive);
                                                                                                       }
                                                                                                   });
                }
            }
        }

        // Hiding removes the thumbnail, showing attaches it again
        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                // There is no change check here. Repeated hides are harmless because DwmRemove
                // does nothing when no thumbnail is initialized. Repeated shows go through
                // AttachDwm, which initializes only once.
                _isHidden = value;

                if (_isHidden)
                {

                    DwmRemove();

                }
                else
                {
                    AttachDwm();
                }
            }
        }

        public void Dispose()
        {
            if (_initialized && _executeCommandBinding != null && _smartlet != null)
            {
                _smartlet.CommandBindings.Remove(_executeCommandBinding);
            }
        }
        #endregion

        private void ControllerImplOnExecute(string cmdId, object cmdArgs)
        {
            // The callback is posted asynchronously to the local context, so the library's thread
            // is not blocked by UI work.
            _contextExeuctionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.Local,
                                             () => ExternRequestProcess(cmdId, cmdArgs));
        }

        private void ExternRequestProcess(string cmdId, object cmdArgs)
        {


            if (!string.IsNullOrEmpty(cmdId))
            {
                // Command ids are matched case-insensitively.
                switch (cmdId.ToLower())
                {
                    case "state":
                        {
                            object[] cmds = cmdArgs as object[];
                            // "state" args are [unused, stateName, useTransitions]. A third
                            // element that is not a bool counts as false, and failures from
                            // GoToState are ignored.
                            if (cmds != null && cmds.Length == 3)
                            {
                                string stateName = cmds[1] as string;
                                bool useTransitions = cmds[2] is bool && (bool)cmds[2];
                                try
                                {
                                    VisualStateManager.GoToState(_smartlet, stateName, useTransitions);
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;
                    case "setvalue":
                        {
                            object[] pars = cmdArgs as object[];
                            // "setvalue" args are [elementName, propertyName, value]. Only
                            // Decorator elements are changed, and an unknown name or property
                            // changes nothing.
                            if (pars != null && pars.Length == 3)
                            {
                                string elementName = pars[0] as string;
                                if (!string.IsNullOrEmpty(elementName))
                                {
                                    Decorator dec = TryFindElementWithName(elementName) as Decorator;
                                    if (dec != null)
                                    {
                                        DependencyProperty dp = GetDependencyProperty(dec, pars[1] as string);
                                        if (dp != null)
                                        {
                                            dec.SetValue(dp, pars[2]);
                                        }
                                    }
                                }
                            }
                        }
                        break;

                }
            }


        }

        /// <summary>
        /// Looks in the smartlet's name scope first, then in its template. Returns null when the
        /// smartlet is missing, the name is empty, or nothing matches.
        /// </summary>
        private DependencyObject TryFindElementWithName(string elementName)
        {
            if (_smartlet != null && !string.IsNullOrEmpty(elementName))
            {
                // Apply the template first so that named parts of it can be found
                _smartlet.ApplyTemplate();
                var depObj = _smartlet.FindName(elementName) as DependencyObject;

                if (depObj == null)
                {
                    try
                    {
                        if (_smartlet.Template != null)
                        {
                            depObj = _smartlet.Template.FindName(elementName, _smartlet) as DependencyObject;
                        }
                    }
                    catch
                    {
                    }
                }
                if (depObj == null)
                {
                    Console.Write("failed to find ");
                }

                return depObj;
            }
            return null;
        }

        /// <summary>
        /// Returns null for names that are plain CLR properties or do not exist. The name lookup is
        /// case-sensitive.
        /// </summary>
        private static DependencyProperty GetDependencyProperty(object element, string propName)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(element, new Attribute[]{new PropertyFilterAttribute(PropertyFilterOptions.SetValues |
                                                                                PropertyFilterOptions.UnsetValues |
                                                                                PropertyFilterOptions.Valid)});
            PropertyDescriptor pd = pdc[propName];
            if (pd != null)
            {
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(pd);
                if (dpd != null)
                {
                    return dpd.DependencyProperty;
                }
            }
            return null;
        }

        #region IExternLib Members

        internal IExternalLibrary ExternalLibrary()
        {
            if (_controllerImpl != null)
            {
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Only commands whose source is a FrameworkElement are handed on. Without a
        /// ControllerImpl, the parameter is only written to the console.
        /// </summary>
        private void DoAction(object sender, ExecutedRoutedEventArgs e)
        {
            if (_controllerImpl != null)
            {
                try
                {
                    if (e.OriginalSource is FrameworkElement)
                    {
                        _contextExeuctionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.Local, () => ProcessDoAction(sender, e));
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }
            else
            {
                Console.Write("External library not specified. " + e.Parameter);
            }
        }

        private object ProcessDoAction(object sender, ExecutedRoutedEventArgs e)
        {
            // The library gets result by ref on its own context. The completion callback then
            // writes the updated value back into the source's CommandParameter on the UI thread.
            var result = e.Parameter;
            _contextExeuctionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.External, () => _controllerImpl.ExecuteCmd(sender, ref result), () =>
                                                                                                                                                   {
                                                                                                                                                       _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, () =>
                                                                                                                                                                                                                             {
                                                                                                                                                                                                                                 // The value is written back only when the source type has
                                                                                                                                                                                                                                 // a public CommandParameter property with a setter.
                                                                                                                                                                                                                                 var commandParameterProperty = e.OriginalSource.GetType().GetProperty("CommandParameter");
                                                                                                                                                                                                                                 if (commandParameterProperty != null)
                                                                                                                                                                                                                                 {
                                                                                                                                                                                                                                     commandParameterProperty.SetValue(e.OriginalSource, result, null);
                                                                                                                                                                                                                                 }
                                                                                                                                                                                                                                 Console.Write("External library returned : " + result);
                                                                                                                                                                                                                             });
                                                                                                                                                   });
            // This is read right after posting, so it is whatever result holds at that moment, not
            // necessarily the library's answer.
            return result;
        }

        public void AttachDwm()
        {
            if (IsHidden)
            {
                return;
            }
            _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, () =>
                                                                                  {
                                                                                      // Everything here runs on the UI thread and does
                                                                                      // nothing before Initialize.
                                                                                      if (_smartlet != null && _initialized)
                                                                                      {
                                                                                          if (_targetWindowHandle == IntPtr.Zero)
                                                                                          {
                                                                                              FindTargetWindow();
                                                                                          }
                                                                                          if (_targetWindowHandle != IntPtr.Zero)
                                                                                          {
                                                                                              if (_dwmInfoCtrl == null)
                                                                                              {
                                                                                                  _dwmInfoCtrl = new DwmInfoviewControl();
                                                                                              }

                                                                                              if (_mainWindowHandle != IntPtr.Zero && _dwmIntialized == false)
                                                                                              {
                                                                                                  // keep the smartlet's height-width ratio the same as the target window's
                                                                                                  Win32.RECT rc;
                                                                                                  if (Win32.GetWindowRect(_targetWindowHandle, out rc))
                                                                                                  {
                                                                                                      // For example, an 800×600 target and a smartlet
                                                                                                      // Width of 400 give
                                                                                                      // Height = 600 / 800 × 400 = 300.
                                                                                                      _smartlet.Height = (double)rc.Height / (double)rc.Width * _smartlet.Width;
                                                                                                      if (_dwmContainer == null)
                                                                                                      {
                                                                                                          _dwmContainer = TryFindElementWithName(DwmContainerName) as Decorator;
                                                                                                      }
                                                                                                  }

                                                                                                  // If Initialize returns false, the flag stays false,
                                                                                                  // and the next AttachDwm or MoveDwm tries again.
                                                                                                  _dwmIntialized = _dwmInfoCtrl.Initialize(_mainWindowHandle, _targetWindowHandle);
                                                                                                  // DwmRemove sets this back to 1. It is also 1 when
                                                                                                  // no target window is found.
                                                                                                  if (_dwmIntialized)
                                                                                                  {
                                                                                                      _smartlet.Opacity = 0.1;
                                                                                                  }
                                                                                              }
                                                                                          }
                                                                                          else
                                                                                          {
                                                                                              _smartlet.Opacity = 1;
                                                                                          }
                                                                                      }
                                                                                  });
        }

        private void DwmRemove()
        {
            _contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, () =>
                                                                                  {
                                                                                      if (_dwmIntialized && _smartlet != null && _initialized)
                                                                                      {
                                                                                          _dwmInfoCtrl.Uninitialize();
                                                                                          _dwmIntialized = false;
                                                                                          _smartlet.Opacity = 1;
                                                                                      }
                                                                                  });
        }

        /// <summary>
        /// Called on every measure-and-arrange of the smartlet. If no thumbnail is running yet, it
        /// tries to attach one instead. All exceptions are swallowed.
        /// </summary>
        public void MoveDwm()
        {
            try
            {
                if (IsHidden)
                {
                    return;
                }

                if (_smartlet != null)
                {
                    if (_dwmInfoCtrl != null && _dwmIntialized && _mainWindowHandle != IntPtr.Zero)
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            if (_dwmContainer == null)
                            {
                                _dwmContainer = TryFindElementWithName(DwmContainerName) as Decorator;
                            }

                            if (_dwmContainer != null)
                            {
                                if (_dwmIntialized && !_skipTransformToAncestor)
                                {

                                    GeneralTransform fem;
                                    try
                                    {
                                        // This throws when the container is not a descendant of
                                        // the main window. After that, repositioning is turned off
                                        // for good.
                                        fem = _dwmContainer.TransformToAncestor(Application.Current.MainWindow);
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        _skipTransformToAncestor = true;
                                        return;
                                    }

                                    Point dwmPosInMainWnd = fem.Transform(new Point(0, 0));
                                    // WPF units are scaled to device pixels. For example, X = 100
                                    // with DpiCoefficient.X = 1.25 gives 125.
                                    var rcDwm = (Win32.RECT)new Rect(dwmPosInMainWnd.X * DpiCoefficient.X,
                                                               dwmPosInMainWnd.Y * DpiCoefficient.Y,
                                                               _dwmContainer.ActualWidth * DpiCoefficient.X,
                                                               _dwmContainer.ActualHeight * DpiCoefficient.Y);
                                    if (_lastDwmRect.Width != rcDwm.Width && _lastDwmRect.Height != rcDwm.Height)
                                    {
                                        _lastDwmRect = (Win32.RECT)new Rect(new Size(rcDwm.Width, rcDwm.Height));
                                    }
                                    _dwmInfoCtrl.SetThumbnailPosition(rcDwm.Left, rcDwm.Top, rcDwm.Width, rcDwm.Height, 255);
                                }
                            }
                        }
                    }
                    else
                    {
                        AttachDwm();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
