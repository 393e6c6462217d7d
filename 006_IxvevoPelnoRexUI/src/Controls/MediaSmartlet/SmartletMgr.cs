using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using Ixvevo.PelnoRex.SmartletShared;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Utility;
using UserControl = System.Windows.Controls.UserControl;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Loads a tile for each .smartlet settings file in the smartlet folder, keeps one proxy per
    /// file keyed by its lower-cased full path, and raises the host events that add, remove and
    /// message tiles.
    /// </summary>
    public class SmartletMgr
    {
        private readonly FrameworkElement _mainContainer;
        private Dictionary<string, MainAppProxyImpl> _list = new Dictionary<string, MainAppProxyImpl>();
        private AppDomainSetup _ads;
        public bool AppIsClosing = false;
        private SmartletMessage SmartletMgrMessage;
        private AddSmartletEvent AddSmartletEvent;
        private RemoveSmartletEvent RemoveSmartletEvent;
        private AllSmartletsLoaded AllSmartletsLoaded;
        private TraceSwitch _traceSmartletMgr = new TraceSwitch("SmartletMgr", "SmartletMgr tracing", "0");
        private int numberOfSmartletsInSmartletPath;
        private int numberOfSmartletsLoaded;
        private bool allSmartletsLoadedNotificationDone = false;
        private bool _isDirty;
        private bool _isLoading;
        private DispatcherTimer _waitTimer;

        /// <summary>
        /// Loads or removes smartlets when smartlet files are created, deleted or renamed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            var load = false;
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    load = true;
                    break;
                case WatcherChangeTypes.Deleted:
                    // Keys in _list are lower-cased full paths, so every lookup must lower-case
                    // the path too.
                    if (_list.ContainsKey(e.FullPath.ToLower()))
                    {
                        RemoveSmartlet(e.FullPath);
                    }
                    break;
                case WatcherChangeTypes.Renamed:
                    var renamed = e as RenamedEventArgs;
                    if (renamed != null)
                    {
                        // A rename whose old name is the new name plus a trailing "x" (compared
                        // case-insensitively) is treated as a new file and loaded. For example,
                        // "clock.smartletx" renamed to "clock.smartlet" loads that tile. Any other
                        // rename removes the tile loaded under the old path.
                        if (string.Compare(renamed.OldName, e.Name + "x", true) == 0)
                        {
                            load = true;
                        }
                        else if (_list.ContainsKey(renamed.OldFullPath.ToLower()))
                        {
                            RemoveSmartlet(renamed.OldFullPath.ToLower());
                        }
                    }
                    break;
            }
            if (load)
            {
                try
                {
                    LoadSmartlet(e.FullPath);
                    numberOfSmartletsLoaded++;
                    CheckIfAllSmartletsLoadedAndNotify();
                }
                catch (Exception ex)
                {
                    // Only IO and invalid-operation failures schedule a retry. Any other exception
                    // from the load is dropped here without a retry or a trace.
                    if (ex is IOException || ex is InvalidOperationException)
                    {
                        if (_traceSmartletMgr.TraceWarning)
                        {
                            Trace.WriteLine(string.Format("LoadSmartlet({0}) Exception message: {1}",e.FullPath, ex.Message));
                        }
                        // Watcher events are raised on a worker thread, so the timer and flags are
                        // changed through the application dispatcher.
                        Application.Current.Dispatcher.Invoke((Action)(() => {
                            // If the timer is already running, its next tick rescans the whole
                            // folder and will pick up this file anyway.
                            if (!_waitTimer.IsEnabled)
                            {
                                _isDirty = true;
                                // While a scan is running, the timer is not started here. The scan
                                // sees _isDirty in its finally block and starts the timer itself.
                                if (!_isLoading && !_waitTimer.IsEnabled)
                                {
                                    _waitTimer.Start();
                                }
                            }
                        }));
                    }

                }
            }
        }

        /// <summary>
        /// Hands removal to the proxy, which asks the tile's content to remove itself instead of
        /// removing it from the list directly.
        /// </summary>
        private void RemoveSmartlet(string filePath)
        {
            if (_list.ContainsKey(filePath.ToLower()))
            {
                MainAppProxyImpl mAppProxy = _list[filePath.ToLower()];
                Application.Current.Dispatcher.Invoke((Action)(() => mAppProxy.IndirectDelete()));
            }
        }
        private FileSystemWatcher _watcher;

        public SmartletMgr(FrameworkElement container)
        {
            this._mainContainer = container;
        }

        /// <summary>
        /// Each event accessor retries the compare-exchange until no other thread has replaced the
        /// delegate in between, so concurrent subscribes and unsubscribes don't lose handlers.
        /// </summary>
        public event SmartletMessage OnSmartletMgrMessage
        {
            add
            {
                SmartletMessage comparand;
                SmartletMessage oldValue = this.SmartletMgrMessage;
                do
                {
                    comparand = oldValue;
                    SmartletMessage message3 = (SmartletMessage)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange<SmartletMessage>(ref this.SmartletMgrMessage, message3, comparand);
                }
                while (oldValue != comparand);
            }
            remove
            {
                SmartletMessage comparand;
                SmartletMessage oldValue = this.SmartletMgrMessage;
                do
                {
                    comparand = oldValue;
                    SmartletMessage message3 = (SmartletMessage)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange<SmartletMessage>(ref this.SmartletMgrMessage, message3, comparand);
                }
                while (oldValue != comparand);
            }
        } 
        public event AddSmartletEvent OnAddSmartlet
        {
            add
            {
                AddSmartletEvent comparand;
                AddSmartletEvent oldValue = this.AddSmartletEvent;
                do
                {
                    comparand = oldValue;
                    AddSmartletEvent event2 = (AddSmartletEvent)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange<AddSmartletEvent>(ref this.AddSmartletEvent, event2, comparand);
                }
                while (oldValue != comparand);
            }
            remove
            {
                AddSmartletEvent comparand;
                AddSmartletEvent oldValue = this.AddSmartletEvent;
                do
                {
                    comparand = oldValue;
                    AddSmartletEvent event2 = (AddSmartletEvent)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange<AddSmartletEvent>(ref this.AddSmartletEvent, event2, comparand);
                }
                while (oldValue != comparand);
            }
        } 
        public event RemoveSmartletEvent OnRemoveSmartlet
        {
            add
            {
                RemoveSmartletEvent comparand;
                RemoveSmartletEvent oldValue = this.RemoveSmartletEvent;
                do
                {
                    comparand = oldValue;
                    RemoveSmartletEvent event2 = (RemoveSmartletEvent)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange<RemoveSmartletEvent>(ref this.RemoveSmartletEvent, event2, comparand);
                }
                while (oldValue != comparand);
            }
            remove
            {
                RemoveSmartletEvent comparand;
                RemoveSmartletEvent oldValue = this.RemoveSmartletEvent;
                do
                {
                    comparand = oldValue;
                    RemoveSmartletEvent event2 = (RemoveSmartletEvent)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange<RemoveSmartletEvent>(ref this.RemoveSmartletEvent, event2, comparand);
                }
                while (oldValue != comparand);
            }
        } 
        public event AllSmartletsLoaded OnAllSmartletsLoaded
        {
            add
            {
                AllSmartletsLoaded comparand;
                AllSmartletsLoaded oldValue = this.AllSmartletsLoaded;
                do
                {
                    comparand = oldValue;
                    AllSmartletsLoaded loaded2 = (AllSmartletsLoaded)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange<AllSmartletsLoaded>(ref this.AllSmartletsLoaded, loaded2, comparand);
                }
                while (oldValue != comparand);
            }
            remove
            {
                AllSmartletsLoaded comparand;
                AllSmartletsLoaded oldValue = this.AllSmartletsLoaded;
                do
                {
                    comparand = oldValue;
                    AllSmartletsLoaded loaded2 = (AllSmartletsLoaded)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange<AllSmartletsLoaded>(ref this.AllSmartletsLoaded, loaded2, comparand);
                }
                while (oldValue != comparand);
            }
        } 
        private void CheckIfAllSmartletsLoadedAndNotify()
        {
            // Fires at most once, and only once the load count equals the file count taken at
            // startup. For example, with 3 files at start, the third load that does not throw
            // fires it. If nobody has subscribed yet, the flag stays false and a later load can
            // still fire it.
            if (!allSmartletsLoadedNotificationDone && (numberOfSmartletsLoaded == numberOfSmartletsInSmartletPath))
            {
                if (AllSmartletsLoaded != null)
                {
                    AllSmartletsLoaded();
                    allSmartletsLoadedNotificationDone = true;
                }
            }
        }

        public void InitSmartletComponents()
        {
            // This count is the target for the "all loaded" notification.
            numberOfSmartletsInSmartletPath = Directory.GetFiles(TsUtility.SmartletPath(), "*.smartlet").GetLength(0);
            // With no files, no load will ever reach the count, so notify right away. Handlers
            // must be attached before this call to receive it.
            if (numberOfSmartletsInSmartletPath == 0)
            {
                CheckIfAllSmartletsLoadedAndNotify();
            }
            _watcher = new FileSystemWatcher
            {
                Path = TsUtility.SmartletPath(),
                Filter = "*.smartlet",
                EnableRaisingEvents = true
            };
            _watcher.Created += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.Renamed += OnChanged;

            // The timer is created once, so calling this method again does not add a second Tick
            // handler.
            if (_waitTimer == null)
            {
                _waitTimer = new DispatcherTimer();
                _waitTimer.Tick += WaitTimerTick;
                // The delay before a folder rescan after a failed or missed load.
                _waitTimer.Interval = TimeSpan.FromSeconds(2);
            }

            // AppDomains created for smartlet libraries use this application's base directory.
            _ads = new AppDomainSetup {ApplicationBase =  AppDomain.CurrentDomain.BaseDirectory};

            // The first full scan runs off the UI thread. Any UI work in LoadSmartlet is
            // marshalled to the dispatcher.
            var worker = new BackgroundWorker();
            worker.DoWork += OnBackgroundWorkerThreadWork;
            worker.RunWorkerAsync();
        }

        private void WaitTimerTick(object sender, EventArgs e)
        {
            LoadMissedSmartletFiles();
        }

        private void OnBackgroundWorkerThreadWork(object o, DoWorkEventArgs args)
        {
            // Marks a scan as running and stops any pending retry before scanning, on the
            // dispatcher that owns the timer.
            Application.Current.Dispatcher.Invoke((Action)(() => { _isDirty = false; _isLoading = true; if (_waitTimer.IsEnabled){ _waitTimer.Stop();} }));
            LoadMissedSmartletFiles();
        }

        /// <summary>
        /// Rescans the whole folder. Files that are already loaded return early in LoadSmartlet, so
        /// this is safe to repeat. It runs from the background worker and from timer ticks.
        /// </summary>
        private void LoadMissedSmartletFiles()
        {
            var requeued = false;

            _isDirty = false;
            _isLoading = true;

            if (_waitTimer.IsEnabled)
            {
                _waitTimer.Stop();
            }

            try
            {
                var fileEnumerator = Directory.EnumerateFiles(TsUtility.SmartletPath(), "*.Smartlet", SearchOption.TopDirectoryOnly);
                List<string> smartletConfigFiles = new List<string>(fileEnumerator);
                foreach (var filePath in fileEnumerator)
                {
                    try
                    {
                        LoadSmartlet(filePath);
                        // Counts every call that did not throw. This includes calls that returned
                        // early for an already-loaded file or a file whose XAML failed to load.
                        numberOfSmartletsLoaded++;
                        CheckIfAllSmartletsLoadedAndNotify();
                    }
                    catch (Exception ex)
                    {
                        if (_traceSmartletMgr.TraceError)
                        {
                            Trace.WriteLine("LoadMissedSmartletFiles: " + ex + Environment.NewLine +
                                            "Error loading " + filePath + " " + Environment.NewLine + ex.StackTrace);
                        }
                        // An IOException, such as a file still being written, requeues the file
                        // for the next timer tick. A missing folder ends the pass, but the finally
                        // block still runs.
                        if (ex is IOException)
                        {
                            if (ex is DirectoryNotFoundException)
                            {
                                return;
                            }
                            requeued = true;
                        }
                    }
                }
            }
            finally
            {
                // Starts a rescan if a file failed with an IO error or a watcher event arrived
                // during this pass.
                if (requeued || _isDirty)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (!_waitTimer.IsEnabled)
                        {
                            _waitTimer.Start();
                        }
                    }));
                }
                // Cleared last, so a watcher event that arrives during the pass sets _isDirty
                // instead of starting the timer.
                _isLoading = false;
            }
        }

        /// <summary>
        /// Loads a smartlet from its settings file in the smartlet path.
        /// </summary>
        public void LoadSmartlet(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                // Duplicate loads are ignored. The entry is only added after the host has accepted
                // the tile, so a tile the host rejected can be loaded again by a later scan.
                if (_list.ContainsKey(filePath.ToLower()))
                {
                    if (_traceSmartletMgr.TraceInfo)
                    {
                        Trace.WriteLine(string.Format("LoadSmartlet({0}): already loaded", filePath));
                    }
                    return;
                }

                SmartletSetting config = null;
                if (_traceSmartletMgr.TraceInfo)
                {
                    Trace.WriteLine(string.Format("Start loading {0}", filePath));
                }
                var serializer = new XmlSerializer(typeof(SmartletSetting));
                // ReadWrite sharing allows reading while another process still has the file open.
                // An IOException here is rethrown below so that callers can retry.
                using (TextReader reader = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    config = serializer.Deserialize(reader) as SmartletSetting;
                }
                SmartletContent smartletContent = null;
                ISmartletStrategy strategy = null;
                if (config != null)
                {
                    config.FilePath = filePath;
                    string installPath = TsUtility.SmartletPath();
                    // Paths in the settings file may be relative to the smartlet folder. Save
                    // converts them back to relative paths.
                    config.XamlFile = TsUtility.ConvertToFullPath(installPath, config.XamlFile, ReturnType.Legacy);
                    config.LibFile = TsUtility.ConvertToFullPath(installPath, config.LibFile, ReturnType.Legacy);
                    config.ResFile = TsUtility.ConvertToFullPath(installPath, config.ResFile, ReturnType.Legacy);

                    if (!String.IsNullOrEmpty(config.XamlFile))
                    {
                        // The reader is created here but consumed on the dispatcher, because WPF
                        // elements built from XAML belong to the UI thread.
                        using (XmlReader reader = XmlReader.Create(config.XamlFile))
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            try
                            {
                                smartletContent = XamlReader.Load(reader) as SmartletContent;
                                if (smartletContent != null)
                                {
                                    // Kept invisible until the host has placed the tile. It is set
                                    // back to 1 after registration.
                                    smartletContent.Opacity = 0;
                                    // If a resource file is named but missing, the content is
                                    // abandoned. strategy stays null, so nothing is registered.
                                    if (!string.IsNullOrEmpty(config.ResFile) && !File.Exists(config.ResFile))
                                    {
                                        return;
                                    }
                                    smartletContent.ApplyTemplate();
                                    LoadExternalResource(config, smartletContent);
                                    strategy = smartletContent.SmartletStrategy;

                                    if (!string.IsNullOrEmpty(config.Category))
                                    {
                                        smartletContent.Category = SmartletCategory.FromString(config.Category);
                                    }
                                    smartletContent.Actions = config.Actions;
                                    // A creation time stored in the settings file wins and is
                                    // converted to UTC. Otherwise the settings file's own creation
                                    // time is used.
                                    smartletContent.CreationTime =
                                        config.CreationTime.HasValue
                                            ? config.CreationTime.GetValueOrDefault().ToUniversalTime()
                                            : File.GetCreationTimeUtc(filePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                // XAML errors are only traced. LoadSmartlet then returns normally
                                // with no tile added, and the caller still counts the file as
                                // loaded.
                                if (_traceSmartletMgr.TraceError)
                                {
                                    Trace.WriteLine("Error loading Smartlet XAML: " + ex + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }));
                    } 

                    if (strategy != null)
                    {
                        var controller = strategy as IController;
                        if (controller != null)
                        {
                            Action loadIt = null;
                            {
                                var mAppProxy = new MainAppProxyImpl();
                                // Strategies that implement IExternLib get their own AppDomain for
                                // this AppId before the controller registers.
                                if (strategy is IExternLib)
                                {
                                    config.Domain = ListProcessAppDomains.CreateDomain(config.AppId, _ads);
                                }

                                var adaptor = controller.Register(mAppProxy, config);
                                // A null adaptor means the controller declined, and no tile is
                                // added.
                                if (adaptor != null)
                                {
                                    loadIt = (Action)(() =>
                                    {
                                        try
                                        {
                                            bool isScreen = false;
                                            var configLocation = config.Location;
                                            // A screen location is used once and then cleared, so
                                            // the next save keeps only the container-relative
                                            // Location. isScreen tells the host which coordinate
                                            // space the point is in.
                                            if (config.ScreenLocation != null)
                                            {
                                                var loc = config.ScreenLocation.Value;
                                                configLocation = loc;
                                                isScreen = true;
                                                config.ScreenLocation = null;
                                            }

                                            // Returns false when there is no host handler or the
                                            // host refuses the tile. In that case the tile is not
                                            // registered, is not tracked, and stays invisible.
                                            if (AddSmartlet(smartletContent, configLocation, isScreen))
                                            {
                                                smartletContent.IsPinned = config.IsPinned;
                                                mAppProxy.Register(adaptor, smartletContent);
                                                mAppProxy.OnSmartletMessage += MainAppProxyOnSmartletMessage;
                                                mAppProxy.OnDeleteSmartlet += MainAppProxyOnDeleteSmartlet;
                                                // Uses the same lower-cased key as every lookup and
                                                // removal.
                                                _list[config.FilePath.ToLower()] = mAppProxy;
                                                smartletContent.Opacity = 1;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (_traceSmartletMgr.TraceError)
                                            {
                                                Trace.WriteLine("Error adding Smartlet: " + ex + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    });
                                    Application.Current.Dispatcher.Invoke(loadIt);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_traceSmartletMgr.TraceError)
                {
                    Trace.WriteLine(string.Format("Error loading {0} {1}", filePath, ex.Message));
                }
                // Rethrown so that OnChanged and LoadMissedSmartletFiles can decide whether to
                // retry.
                throw;
            }
            finally
            {
                if (_traceSmartletMgr.TraceInfo)
                {
                    Trace.WriteLine(string.Format("Finished loading {0}", filePath));
                }
            }
        }

        private static void LoadExternalResource(SmartletSetting config, SmartletContent smartletContent)
        {
            // If we have an external resource file, apply its elements to the smartlet content.
            if (!string.IsNullOrEmpty(config.ResFile))
            {
                var res = ExternalResource.Load(config.ResFile);
                if (res != null)
                {
                    foreach (var element in res)
                    {
                        element.Update(smartletContent);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the tile off screen and out of the list first, then unregisters its controller on
        /// the UI thread. Errors from Unregister are only traced.
        /// </summary>
        private void MainAppProxyOnDeleteSmartlet(object sender, SmartletContent element)
        {
            RemoveSmartlet(sender, element);
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    var controller = element.SmartletStrategy as IController;
                    if (controller != null)
                    {
                        controller.Unregister();
                    }

                }
                catch (Exception ex)
                {

                    if (_traceSmartletMgr.TraceError)
                    {
                        Trace.WriteLine("Error unregistering Smartlet: " + ex + Environment.NewLine + ex.StackTrace);
                    }
                }

            }));

        }

        public void MainAppProxyOnSmartletMessage(MainAppProxyImpl sender, string cmdId, string cmdArgs)
        {
            if (SmartletMgrMessage != null)
            {
                SmartletMgrMessage(sender, cmdId, cmdArgs);
            }
        }

        /// <summary>
        /// Fades the enclosing Smartlet out over 250 ms and then tells the host to remove it. While
        /// the app is closing, or when there is no enclosing Smartlet, removal happens at once. The
        /// list entry is removed right away in either case, without waiting for the fade.
        /// </summary>
        private void RemoveSmartlet(object sender, SmartletContent element)
        {
            if (RemoveSmartletEvent != null && element != null)
            {
                var smartlet = element.TryFindParent<Smartlet>();
                if (!AppIsClosing && smartlet != null)
                {
                    var da2 = new DoubleAnimation
                    {
                        To = 0.0,
                        Duration = TimeSpan.FromMilliseconds(250.0)
                    };
                    da2.SetValue(Storyboard.TargetProperty, smartlet);
                    da2.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath(UserControl.OpacityProperty));
                    var storyboard = new Storyboard();
                    storyboard.Children.Add(da2);
                    storyboard.Completed +=
                        (s, e1) => RemoveSmartletEvent(this, element);
                    storyboard.Begin();
                }
                else
                {
                    RemoveSmartletEvent(this, element);
                }
            }
            var mAppProxy = sender as MainAppProxyImpl;
            if (mAppProxy != null)
            {
                mAppProxy.OnSmartletMessage -= MainAppProxyOnSmartletMessage;
                mAppProxy.OnDeleteSmartlet -= MainAppProxyOnDeleteSmartlet;
                if (mAppProxy.Adaptor != null &&
                    mAppProxy.Adaptor.Config != null &&
                    !String.IsNullOrEmpty(mAppProxy.Adaptor.Config.FilePath) &&
                    _list.ContainsKey(mAppProxy.Adaptor.Config.FilePath.ToLower()))
                {
                    _list.Remove(mAppProxy.Adaptor.Config.FilePath.ToLower());
                }
            }
        }

        /// <summary>
        /// Returns false when no host handler is attached.
        /// </summary>
        public bool AddSmartlet(SmartletContent smartletContent, Point location, bool pointIsScreen)
        {
            return AddSmartletEvent != null && AddSmartletEvent(smartletContent, location, pointIsScreen);
        }

        public void UnInitialize()
        {
        }
    }
   
    /// <summary>
    /// Reference count of loaded tiles per AppId. For example, Add twice gives 2. Remove then
    /// returns 1, and the next Remove returns 0 and drops the key. Remove returns 0 for an unknown
    /// AppId.
    /// </summary>
    static class SmartletDomainAppReference
    {
        public static Dictionary<string, int> CountMap = new Dictionary<string, int>();

        public static void Add(string appId)
        {
            lock (CountMap)
            {
                if (!CountMap.ContainsKey(appId))
                {
                    CountMap[appId] = 1;
                }
                else
                {
                    CountMap[appId] = CountMap[appId] + 1;
                }
            }
        }

        public static int Remove(string appId)
        {
            lock (CountMap)
            {
                if (CountMap.ContainsKey(appId))
                {
                    var oldCount = CountMap[appId];
                    CountMap[appId] = oldCount - 1;
                    if (oldCount == 1)
                    {
                        CountMap.Remove(appId);
                    }
                    return oldCount - 1;
                }
                return 0;
            }
        }
    }
    /// <summary>
    /// Links one loaded tile to the manager. It forwards the tile's messages, writes its settings
    /// on save, and deletes its files on removal.
    /// </summary>
    public class MainAppProxyImpl : IMainAppProxy
    {
        private TraceSwitch _traceMainAppProxyImpl = new TraceSwitch("MainAppProxyImpl", "MainAppProxyImpl tracing", "0");
        private SmartletContent _smartletContent;
        internal IAdaptor Adaptor;
        public void Execute(string cmdId, string cmdArgs)
        {
            if (SmartletMessage != null)
            {
                SmartletMessage(this, cmdId, cmdArgs);
            }
        }

        internal event RemoveSmartletEvent OnDeleteSmartlet
        {
            add
            {
                RemoveSmartletEvent comparand;
                RemoveSmartletEvent oldValue = this.RemoveSmartletEvent;
                do
                {
                    comparand = oldValue;
                    RemoveSmartletEvent event2 = (RemoveSmartletEvent)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange<RemoveSmartletEvent>(ref this.RemoveSmartletEvent, event2, comparand);
                }
                while (oldValue != comparand);
            }
            remove
            {
                RemoveSmartletEvent comparand;
                RemoveSmartletEvent oldValue = this.RemoveSmartletEvent;
                do
                {
                    comparand = oldValue;
                    RemoveSmartletEvent event2 = (RemoveSmartletEvent)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange<RemoveSmartletEvent>(ref this.RemoveSmartletEvent, event2, comparand);
                }
                while (oldValue != comparand);
            }
        } 
        internal event SmartletMessage OnSmartletMessage
        {
            add
            {
                SmartletMessage comparand;
                SmartletMessage oldValue = this.SmartletMessage;
                do
                {
                    comparand = oldValue;
                    SmartletMessage message3 = (SmartletMessage)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange<SmartletMessage>(ref this.SmartletMessage, message3, comparand);
                }
                while (oldValue != comparand);
            }
            remove
            {
                SmartletMessage comparand;
                SmartletMessage oldValue = this.SmartletMessage;
                do
                {
                    comparand = oldValue;
                    SmartletMessage message3 = (SmartletMessage)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange<SmartletMessage>(ref this.SmartletMessage, message3, comparand);
                }
                while (oldValue != comparand);
            }
        }
        private RemoveSmartletEvent RemoveSmartletEvent;
        private SmartletMessage SmartletMessage;

        public void SendMessageToSmartlet(SmartletContent chrome, string cmdId, string cmdArgs)
        {
            IController controller = Adaptor != null ? Adaptor.Controller : null;
        }

        internal void Register(IAdaptor adaptor, SmartletContent smartletContent)
        {
            Adaptor = adaptor;
            _smartletContent = smartletContent;
            _smartletContent.OnClose += SmartletContentOnClose;
            _smartletContent.OnRemove += SmartletContentOnRemove;
            _smartletContent.OnSave += SmartletContentOnSave;
        }

        private void SmartletContentOnRemove()
        {
            Delete();
        }

        /// <summary>
        /// Unhooks close and remove first, so a second Remove from the content does not come back
        /// in here.
        /// </summary>
        internal void Delete()
        {
            _smartletContent.OnClose -= SmartletContentOnClose;
            _smartletContent.OnRemove -= SmartletContentOnRemove;
            // Fired before the settings file is deleted. The list entry is therefore already gone
            // when the watcher reports the deletion, and OnChanged finds nothing left to remove.
            FireDeleteSmartletEvent();

            if (Adaptor != null)
            {
                if (Adaptor.Config.DeleteFiles != null)
                {
                    foreach (var file in Adaptor.Config.DeleteFiles)
                    {
                        TsUtility.DeleteFile(file);
                    }
                }
                TsUtility.DeleteFile(Adaptor.Config.ResFile);
                TsUtility.DeleteFile(Adaptor.Config.FilePath);
                TsUtility.DeleteFolder(Adaptor.Config.DeleteFolder);
            }
        }


        private void FireDeleteSmartletEvent()
        {
            if (RemoveSmartletEvent != null)
            {
                RemoveSmartletEvent(this, _smartletContent);
            }
        }
        private void SmartletContentOnClose()
        {
        }

        private void SmartletContentOnSave()
        {
            Save();
        }

        private void Save()
        {
            // Settings are rebuilt from the adaptor's config, so a one-time ScreenLocation is
            // never written back.
            var creationTime = Adaptor.Config.CreationTime.HasValue ? Adaptor.Config.CreationTime : _smartletContent.CreationTime;

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Paths inside the smartlet folder are saved relative to it. For example, with the
                // folder C:\S, the file C:\S\a.xaml is saved as a.xaml. Paths outside the folder
                // stay absolute.
                var baseProfilePath = new Uri(TsUtility.SmartletPath());
                var config = new SmartletSetting
                {
                    AppId = Adaptor.Config.AppId,
                    DeleteFiles = Adaptor.Config.DeleteFiles,
                    DeleteFolder = Adaptor.Config.DeleteFolder,
                    LibFile = GetRelativePath(Adaptor.Config.LibFile, baseProfilePath),
                    ResFile = GetRelativePath(Adaptor.Config.ResFile, baseProfilePath),
                    XamlFile = GetRelativePath(Adaptor.Config.XamlFile, baseProfilePath),
                    Location = new Point((int) _smartletContent.Left, (int) _smartletContent.Top),
                    IsPinned = _smartletContent.IsPinned,
                    Category = Adaptor.Config.Category,
                    Actions = Adaptor.Config.Actions,
                    CreationTime = Adaptor.Config.CreationTime.HasValue
                                        ? Adaptor.Config.CreationTime
                                        : _smartletContent.CreationTime
                };

                try
                {
                    using (var sw = new StringWriter())
                    {
                        var serializerSettings = new XmlSerializer(typeof (SmartletSetting));
                        // An empty namespace set keeps the default xsi and xsd declarations off
                        // the root element.
                        serializerSettings.Serialize(sw, config, new XmlSerializerNamespaces());
                        string newFileText = sw.ToString();

                        // Overwrites the existing file as UTF-16. The watcher only listens for
                        // created, deleted and renamed files, so this save does not trigger a
                        // reload.
                        using (var outFile = new StreamWriter(Adaptor.Config.FilePath, false, System.Text.Encoding.Unicode))
                        {
                            outFile.Write(newFileText);
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Write failures are only traced, so the tile keeps running with its previous
                    // settings on disk.
                    if (_traceMainAppProxyImpl.TraceError)
                    {
                        Trace.WriteLine(string.Format("Error serializing Smartlet {0}: {1}", Adaptor.Config.FilePath, ex.Message));
                    }
                }
            }));
        }

        private static string GetRelativePath(string filePath, Uri RelativeUri)
        {
            return !string.IsNullOrEmpty(filePath) ? new Uri(filePath).OriginalString.Replace(RelativeUri.OriginalString + "\\", "") : string.Empty;
        }

        /// <summary>
        /// Does nothing before Register has attached content.
        /// </summary>
        internal void IndirectDelete()
        {
            if (_smartletContent != null)
            {
                _smartletContent.Remove();
            }
        }
    }
}
