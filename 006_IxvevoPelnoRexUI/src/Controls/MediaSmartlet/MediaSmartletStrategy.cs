using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvevo.PelnoRex.SmartletShared;


namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Connects a SmartMediaPlayer to a SmartletContent. It routes the five media commands to the
    /// player, hosts the player's MediaElement in a named Decorator from the template, and maps the
    /// player's state to visual states.
    /// </summary>
    public class MediaSmartletStrategy : ISmartletStrategy, IDisposable, IController
    {
        /// <summary>
        /// Name of the Decorator that receives the player's MediaElement. When empty, the player is
        /// never attached.
        /// </summary>
        public string AttachTo
        {
            get { return _attachTo; }
            set { _attachTo = value; }
        }

        /// <summary>
        /// When set, this names the resource entry for the playlist file in place of "xmlData".
        /// </summary>
        public string DataProviderName { get; set; }

        private void RemoveFromContainer()
        {
            if (_smartletMediaPlayer != null)
            {
                _smartletMediaPlayer.Detatch();
            }
        }

        /// <summary>
        /// Only a Decorator is accepted as the host. A missing element, or one of any other type,
        /// leaves the player unattached without error.
        /// </summary>
        private void AttachToContainer()
        {
            if (!string.IsNullOrEmpty(_attachTo))
            {
                var d = TryFindElementWithName(_attachTo) as Decorator;
                if (d != null && _smartletMediaPlayer != null)
                {
                    _smartletMediaPlayer.AttachTo(d);
                }
            }
        }

        private DependencyObject TryFindElementWithName(string elementName)
        {
            if (_smartlet != null)
            {
                // The template is applied first so that its parts exist before they are searched
                // for.
                _smartlet.ApplyTemplate();
                var ret = _smartlet.FindName(elementName) as DependencyObject;
                if (ret == null)
                {
                    try
                    {
                        // FindName on the control covers only its own name scope, so parts defined
                        // inside the ControlTemplate are looked up in the template's scope. Any
                        // exception is swallowed, and a missing part just yields null.
                        if (ret == null && _smartlet != null && _smartlet.Template != null)
                        {
                            ret = _smartlet.Template.FindName(elementName, _smartlet) as DependencyObject;
                        }
                    }
                    catch
                    {
                    }
                }
                if (ret == null && _traceMediaSmartletStrategy.TraceWarning)
                { Trace.WriteLine(string.Format("TryFindElementWithName() failed to find {0}", elementName)); }
                return ret;
            }
            return null;
        }

        System.Diagnostics.TraceSwitch _traceMediaSmartletStrategy = new TraceSwitch("MediaSmartletStrategy", "MediaSmartletStrategy tracing", "0");

        public MediaSmartletStrategy()
        {
            if (contextExeuctionMgr == null)
            {
                contextExeuctionMgr = new ContextExecutionMgr();
            }

            // Every command can always execute. SmartMediaPlayer checks its own state, so a
            // command that does not apply does nothing.
            _playCommandBinding = new CommandBinding(MediaSmartletCommands.Play, delegate { Execute("Play"); },
                                                     delegate(object s, CanExecuteRoutedEventArgs e)
                                                         {
                                                             e.CanExecute = true;
                                                         });

            _pauseCommandBinding = new CommandBinding(MediaSmartletCommands.Pause, delegate { Execute("Pause"); },
                                                      delegate(object s, CanExecuteRoutedEventArgs e)
                                                          {
                                                              e.CanExecute = true;
                                                          });
            _stopCommandBinding = new CommandBinding(MediaSmartletCommands.Stop, delegate { Execute("Stop"); },
                                                     delegate(object s, CanExecuteRoutedEventArgs e)
                                                         {
                                                             e.CanExecute = true;
                                                         });
            _previousCommandBinding = new CommandBinding(MediaSmartletCommands.Previous,
                                                         delegate { Execute("Previous"); },
                                                         delegate(object s, CanExecuteRoutedEventArgs e)
                                                             {
                                                                 e.CanExecute = true;
                                                             });
            _nextCommandBinding = new CommandBinding(MediaSmartletCommands.Next, delegate { Execute("Next"); },
                                                     delegate(object s, CanExecuteRoutedEventArgs e)
                                                         {
                                                             e.CanExecute = true;
                                                         });
        }

        private void Execute(string cmd)
        {
            if (_traceMediaSmartletStrategy.TraceInfo)
            {
                Trace.WriteLine(string.Format("Media Smartlet Execute({0}) ", cmd));
            }
            // The player and VisualStateManager must be used on the UI thread, so commands are
            // marshalled there. A command that arrives before Register has created the player is
            // ignored.
            contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, delegate
                                                                                    {
                                                                                        if (_smartletMediaPlayer != null)
                                                                                        {
                                                                                            _smartletMediaPlayer.
                                                                                                ExecuteCmd(cmd);
                                                                                            RefreshVisualState();
                                                                                        }
                                                                                    });
        }


        /// <summary>
        /// Must be called with a non-null smartlet before Register, which uses its Dispatcher. A
        /// null smartlet leaves the strategy uninitialized, so a later call can still succeed. A
        /// second successful call throws.
        /// </summary>
        public void Initialize(SmartletContent smartlet)
        {
            if (_initialized == false)
            {
                if (smartlet != null)
                {
                    _smartlet = smartlet;
                    _smartlet.CommandBindings.Add(_playCommandBinding);
                    _smartlet.CommandBindings.Add(_pauseCommandBinding);
                    _smartlet.CommandBindings.Add(_stopCommandBinding);
                    _smartlet.CommandBindings.Add(_previousCommandBinding);
                    _smartlet.CommandBindings.Add(_nextCommandBinding);

                    _initialized = true;
                }
            }
            else
            {
                throw new InvalidOperationException("Strategy already initialized!");
            }
        }

        private readonly CommandBinding _playCommandBinding;
        private readonly CommandBinding _pauseCommandBinding;
        private readonly CommandBinding _stopCommandBinding;
        private readonly CommandBinding _previousCommandBinding;
        private readonly CommandBinding _nextCommandBinding;

        private bool _initialized = false;

        private SmartletContent _smartlet;
        private IMainAppProxy _mainAppProxy;
        private SmartletSetting _config;
        private Adaptor _adaptor;

        private ContextExecutionMgr contextExeuctionMgr;
        private string _attachTo;
        private SmartMediaPlayer _smartletMediaPlayer;

        private bool _isActive;

        Ixvevo.PelnoRex.SmartletShared.ExternalResource ResEntries;

        /// <summary>
        /// Set this only after Register has created the player. The setter refreshes the visual
        /// state, and that reads the player's state.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RefreshVisualState();
            }
        }

        public bool IsHidden { get;set; }

        private void RefreshVisualState()
        {
            // The state name is "Active" or "Inactive" followed by "Play", "Pause" or nothing. For
            // example, "ActivePlay", or just "Inactive" when stopped.
            var state = IsActive ? "Active" : "Inactive";
            state += (_smartletMediaPlayer.mediaState == MediaState.Play ? "Play" : (_smartletMediaPlayer.mediaState == MediaState.Pause ? "Pause" : ""));
            // Exceptions from GoToState are swallowed, so a failed state change does not break
            // command handling.
            try
            {
                VisualStateManager.GoToState(_smartlet, state, true);
            }
            catch
            {
            }
        }

        

        public void Dispose()
        {
            // Bindings are added only when Initialize succeeds, and in that case _smartlet is
            // non-null.
            if (_initialized)
            {
                _smartlet.CommandBindings.Remove(_playCommandBinding);
                _smartlet.CommandBindings.Remove(_pauseCommandBinding);
                _smartlet.CommandBindings.Remove(_stopCommandBinding);
                _smartlet.CommandBindings.Remove(_previousCommandBinding);
                _smartlet.CommandBindings.Remove(_nextCommandBinding);
            }
            RemoveFromContainer();
        }

        /// <summary>
        /// Order matters here. The dispatcher must be set before any SyncInvoke, and the resource
        /// file must be loaded before the data file name is resolved from it.
        /// </summary>
        public IAdaptor Register(IMainAppProxy sender, SmartletSetting config)
        {
            _mainAppProxy = sender;
            contextExeuctionMgr.Init(_smartlet.Dispatcher);
            _config = config;
            _adaptor = new Adaptor
            {
                ExternLib = null,
                MainApp = sender,
                Controller = this,
                Config = config
            };
            ResEntries = Ixvevo.PelnoRex.SmartletShared.ExternalResource.Load(config.ResFile);

            var dataFile = GetDataFileName();

            // The player is a WPF Control that owns a MediaElement, so it is created on the UI
            // thread.
            contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, delegate
            {
                _smartletMediaPlayer = new SmartMediaPlayer(dataFile);
                _smartletMediaPlayer.Initialize();
                if (!string.IsNullOrEmpty(_attachTo))
                {
                    // Detatch stops playback and clears any earlier host before the element is
                    // placed into the named Decorator.
                    RemoveFromContainer();
                    AttachToContainer();
                }
            });

            return _adaptor;
        }

        /// <summary>
        /// Resolves the playlist path. A relative Uri is expanded through TsUtility, and a result
        /// that is still not rooted is combined with the smartlet directory. Returns String.Empty
        /// when the entry is missing, and the player then loads nothing.
        /// </summary>
        private string GetDataFileName()
        {
            var res = ResEntries["xmlData"];
            // DataProviderName replaces the default key entirely. If its entry does not exist, the
            // result is empty even when "xmlData" exists.
            if (!String.IsNullOrEmpty(DataProviderName))
            {
                res = ResEntries[DataProviderName];
            }
            if (res != null)
            {
                // The entry's Value is expected to be a Uri.
                string ret = (res.Value as System.Uri).OriginalString;
                ret = TsUtility.ConvertToFullPath(TsUtility.SmartletPath(), ret, Ixvevo.PelnoRex.SmartletShared.ReturnType.SmartletDirectoryPath);
                if (string.IsNullOrEmpty(ret) || !System.IO.File.Exists(ret))
                {
                    // No absolute path or the file doesnt exist there, so check 
                    // for it in the smartlet directory
                    if (!System.IO.Path.IsPathRooted(ret))
                    {
                        ret = System.IO.Path.Combine(TsUtility.SmartletPath(), ret);
                    }
                }

                // The resolved path is written back into the resource entry (compared
                // case-insensitively), so later readers of the entry get the expanded path.
                if (String.Compare(ret, (res.Value as System.Uri).OriginalString, true) != 0)
                {
                    res.Value = new System.Uri(ret);
                }
                return ret;
            }
            return String.Empty;
        }

        /// <summary>
        /// Detaches on the calling thread and again on the UI thread, then releases
        /// contextExeuctionMgr. Uninit comes last because the UI invoke still needs it.
        /// </summary>
        public void Unregister()
        {
            RemoveFromContainer();
            if (_smartletMediaPlayer != null)
            {
                if (contextExeuctionMgr != null)
                {
                    contextExeuctionMgr.SyncInvoke(ContextExecutionMgr.DispatchType.UI, RemoveFromContainer);
                    contextExeuctionMgr.Uninit();
                }
            }
        }
    }
}
