using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI;
using Ixvevo.PelnoRex.UI.Utility;
using System;
using System.Reflection;
using Ixvevo.PelnoRex.UI.Controls.MediaSmartlet;
using Ixvevo.PelnoRex.SmartletShared;


namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// This smartlet wraps the model bindings to commands and properties
    /// exposed by this element
    /// </summary>
    public class ExternalLibrarySmartletStrategy : ISmartletStrategy, IController, IExternLib
    {
        /// <summary>
        /// Routed command that elements in the smartlet raise to pass their CommandParameter to the
        /// external library. It is handled by the binding that Initialize adds.
        /// </summary>
        public static readonly RoutedUICommand Execute = new RoutedUICommand("Execute", "Execute",
            typeof(ExternalLibrarySmartletStrategy));

        private readonly CommandBinding _executeCommandBinding;
        private ControllerImpl _controllerImpl;
        private bool _initialized;
        private bool _isActive;
        private SmartletContent _smartlet;
        private ContextExecutionMgr contextExecutionMgr = null;

	    private System.Diagnostics.TraceSwitch _traceExternalLibrary = new System.Diagnostics.TraceSwitch("ExternalLibrary", "Tracing ExternalLibrarySmartletStrategy calls");

        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalLibrarySmartletStrategy()
        {
            // CanExecute is always true, so the command never disables its sources. DoAction is
            // the only place that checks whether a library is attached.
            _executeCommandBinding = new CommandBinding(Execute, DoAction, 
                       (s, e) => e.CanExecute = true);
            if (null == contextExecutionMgr) // reuse object in case of smartlet reloading
            {
                contextExecutionMgr = new ContextExecutionMgr();
            }
        }

        /// <summary>
        /// Register this external library with the smartlet.
        /// </summary>
        /// <param name="sender">reference of this library</param>
        /// <param name="config">The configuration settings for this smartlet.</param>
        /// <returns>Returns a adaptor linking the main app and this external library.</returns>
        public IAdaptor Register(IMainAppProxy sender, SmartletSetting config)
        {
            // Initialize must have run first, because this reads the dispatcher of the content
            // passed there. Init must also come before the SyncInvoke below, which does nothing
            // while the dispatchers are unset.
            this.contextExecutionMgr.Init(this._smartlet.Dispatcher);
            IAdaptor ret = null;
            // SyncInvoke blocks until the action finishes, so ret is assigned before it is
            // returned.
            this.contextExecutionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
                {
                    // The controller is created once. Its OnExecute handler is detached before it
                    // is attached, so repeated Register calls never add a second handler.
                    if (null == _controllerImpl)
                    {
                        _controllerImpl = new ControllerImpl();
                    }
                    _controllerImpl.OnExecute -= ControllerImplOnExecute;
                    _controllerImpl.OnExecute += ControllerImplOnExecute;
                    ret = _controllerImpl.Register(sender, config);
                }
            );
            return ret;
        }



        public void Unregister()
        {
            contextExecutionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
                {
                    if (null != _controllerImpl)
                    {
                        _controllerImpl.Unregister();
                        _controllerImpl.OnExecute -= ControllerImplOnExecute;
                    }
                }
            );
            this.contextExecutionMgr.Uninit();
        }



        /// <summary>
        /// Pass the smartlet content to the strategy so that it can
        /// do whatever it needs to do to enhance the content.
        /// </summary>
        /// <param name="smartlet">this smartlet</param>
        public void Initialize(SmartletContent smartlet)
        {
            // Initialize works only once. A second call throws rather than adding the command
            // binding twice.
            if(!_initialized)
            {
                _smartlet = smartlet;
                _smartlet.CommandBindings.Add(_executeCommandBinding);
                _initialized = true;
            }
            else
            {
                throw new InvalidOperationException("Strategy already initialized!");
            }
        }

        /// <summary>
        /// Flag that indicates whether this smartlet is currently Active
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // The library is told only about real changes. Setting the same value again does
                // nothing.
                if (_isActive != value)
                {
                    // Stored before the dispatch so that the closure reads the new value.
                    _isActive = value;
                    contextExecutionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
                    {
                        if (_controllerImpl !=  null)
                        {
                            _controllerImpl.SetActiveState(this, _isActive);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Hidden flag that indicates whether this smartlet is Hidden.  Hidden XS smartlets dismiss themselves after a tap, where visible ones do not.
        /// </summary>
        public bool IsHidden
        {
            get;
            set;
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        public void Dispose()
        {
            // Only undoes what Initialize did. The controller is detached in Unregister, not here.
            if (_initialized && _executeCommandBinding != null && _smartlet !=null && _smartlet.CommandBindings != null)
            {
                _smartlet.CommandBindings.Remove(_executeCommandBinding);
            }
        }

        #endregion

        private void ControllerImplOnExecute(string cmdId, object cmdArgs)
        {
            // Queued rather than run inline, so a request raised by the library returns at once.
            // It is handled later, in queue order, on the local dispatcher.
            this.contextExecutionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.Local, () =>
            {
                ExternRequestProcess(cmdId, cmdArgs);
            });
        }

        private void ExternRequestProcess(string cmdId, object cmdArgs)
        {
            // Null or empty ids and unknown ids are ignored. Ids match without regard to case, so
            // "State" and "STATE" both select the state case.
            if (!String.IsNullOrEmpty(cmdId))
            {
                switch (cmdId.ToLower())
                {
                    case "state":
                        {
                            object[] args = cmdArgs as object[];
                            // Expects { ignored, state name, useTransitions }. Any other length
                            // drops the request, and a third item that is not a bool means no
                            // transitions.
                            if (args != null && args.Length == 3)                       
                            {
                                var newState = args[1] as string;
                                var useTransitions = args[2] is bool ? (bool)args[2] : false;                                                       
                                // Any exception from GoToState is swallowed, leaving the visual
                                // state as it was.
                                try
                                {
                                    VisualStateManager.GoToState(this._smartlet, newState, useTransitions);
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;
                    case "setvalue":
                        {
                            object[] args = cmdArgs as object[];
                            // Expects { element name, property name, value }. The value is passed
                            // to SetValue unconverted, so it must already have the property's
                            // type.
                            if (args != null && args.Length == 3)
                            {
                                string elementName = args[0] as string;
                                if (!String.IsNullOrEmpty(elementName))
                                {
                                    FrameworkElement element = TryFindElementWithName(elementName);
                                    if (element != null)
                                    {
                                        DependencyProperty property = GetDependencyProperty(element, args[1] as string);
                                        if (property != null)
                                        {
                                            element.SetValue(property, args[2]);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Tries three places in turn: the smartlet's own name scope, then the name scope of its
        /// first visual child, then the DataTemplate registered for SmartletContent. Returns null
        /// if none of them holds the name.
        /// </summary>
        private FrameworkElement TryFindElementWithName(string elementName)
        {
            // find element
            FrameworkElement ret = _smartlet.FindName(elementName) as System.Windows.FrameworkElement;
            if (null == ret)
            {
                FrameworkElement child = VisualTreeHelper.GetChildrenCount(_smartlet) > 0 ? VisualTreeHelper.GetChild(_smartlet, 0) as FrameworkElement : null;
                if (null != child)
                {
                    ret = child.FindName(elementName) as FrameworkElement;
                }
            }
            if (null == ret)
            {
                // FindResource throws when no such template is in scope, and the template lookup
                // can also throw. Both cases are traced as warnings and leave ret null.
                try
                {
                    DataTemplateKey templateKey = new DataTemplateKey(typeof(SmartletContent));
                    DataTemplate smartletTemplate = this._smartlet.FindResource(templateKey) as DataTemplate;
                    if (smartletTemplate != null)
                    {
                        ret = smartletTemplate.FindName(elementName, _smartlet) as FrameworkElement;
                    }
                }
                catch (Exception e)
                {
                    if (_traceExternalLibrary.TraceWarning)
                    {
                        Trace.WriteLine(String.Format("TryFindElementWithName({0}): Failed to find. Exception message: {1}", elementName, e.Message));
                    }
                }
            }
            return ret;
        }

        private static DependencyProperty GetDependencyProperty(object element, string propName)
        {
            // get properties
            PropertyFilterAttribute attribute = new PropertyFilterAttribute(PropertyFilterOptions.SetValues | PropertyFilterOptions.UnsetValues | PropertyFilterOptions.Valid);
            // The filter keeps valid properties whether or not they hold a set value, so a
            // property that is still at its default can be found.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(element, new Attribute[] { attribute });
            // The lookup uses the exact, case-sensitive name. Plain CLR properties have no
            // dependency descriptor and yield null, so requests for them are ignored.
            PropertyDescriptor prop = props[propName];
            if (null != prop)
            {
                DependencyPropertyDescriptor dependencyPropDesc = DependencyPropertyDescriptor.FromProperty(prop);
                if (null != dependencyPropDesc)
                {
                    return dependencyPropDesc.DependencyProperty;
                }
            }
            return null;
        }

        #region IExternLib Members

        public bool IsLib
        {
            get { return true; }
        }

        internal IExternalLibrary ExternalLibrary()
        {
            if (null != _controllerImpl)
            {
                return null;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Handler for the Execute binding. Nothing is sent when no library is registered or when
        /// the source is not a FrameworkElement; only the first case is traced.
        /// </summary>
        private void DoAction(object sender, ExecutedRoutedEventArgs e)
        {
            if (null != _controllerImpl)
            {
                // The try covers only the queuing. Exceptions thrown later inside ProcessDoAction
                // are not caught here.
                try
                {
                    if (e.OriginalSource is FrameworkElement)
                    {
                        this.contextExecutionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.UI, () =>
                        {
                            ProcessDoAction(sender, e);
                        });
                    }
                }
                catch (Exception ex)
                {
                    if (_traceExternalLibrary.TraceWarning)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("DoAction() - AsyncInvoke() exception message: {0}", ex.Message));
                    }
                }
            }
            else
            {
                if (_traceExternalLibrary.TraceWarning)
                {
                    Trace.WriteLine("External library not specified. " + e.Parameter);
                }
            }
        }

        /// <summary>
        /// Works in two hops. First ExecuteCmd runs on the external dispatcher; once it completes,
        /// the possibly replaced parameter is copied back to the source's CommandParameter on the
        /// UI dispatcher.
        /// </summary>
        private object ProcessDoAction(object sender, ExecutedRoutedEventArgs e)
        {
            // Copied into a local so that ExecuteCmd can replace it through ref and the completion
            // callback can read the result.
            object param =  e.Parameter;
            this.contextExecutionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.External, () =>
            {
                _controllerImpl.ExecuteCmd(sender,
                                           ref param);
            }, delegate ()
                    {
                        this.contextExecutionMgr.AsyncInvoke(ContextExecutionMgr.DispatchType.UI, () =>
                        {
                            try
                            {
                                if (null != e && e.OriginalSource != null)
                                {
                                    // Reflection finds a settable CommandParameter on whatever
                                    // type the source is, since ICommandSource exposes only a
                                    // getter.
                                    Type type = e.OriginalSource.GetType();
                                    if (type != null)
                                    {
                                        PropertyInfo prop = type.GetProperty("CommandParameter");
                                        if (null != prop)
                                        {
                                            prop.SetValue(e.OriginalSource, param, null);
                                            if (_traceExternalLibrary.TraceInfo)
                                            {
                                                Trace.WriteLine(String.Format("External library returned value copied: {0}", param));
                                            }
                                        }
                                    }
                                }
                            }
                            catch(Exception)
                            {
                                // Failures such as a read-only or ambiguous CommandParameter are
                                // traced, and the source keeps its old value.
                                if (_traceExternalLibrary.TraceWarning)
                                {
                                    Trace.WriteLine(String.Format("External library returned value failed to copy: {0}", param));
                                }
                            }
                        });
                    }
            );
            // AsyncInvoke returns before ExecuteCmd runs, so this is still the original parameter.
            // The library's result reaches the source only through CommandParameter.
            return param;
        }
        
    }
}
