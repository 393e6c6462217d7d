using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace IXVEVO.PelnoRex.Library
{
    /// <summary>
    /// Helper bound to one desktop window in a touch shell. It hooks the window's message loop,
    /// follows a shared theme file, derives a layout state from window size, and writes outgoing
    /// messages and requests as XML files for the shell to pick up.
    /// </summary>
    public class SmartCenter : DependencyObject
    {
        /// <summary>
        /// Verbose level logs every window message and Info level logs session-end details. The
        /// default "0" turns tracing off.
        /// </summary>
        static TraceSwitch traceSwitch = new TraceSwitch("SC", "SmartCenter tracing", "0");

        Window window;
        /// <summary>
        /// These flags pick which default handlers get attached in Window_SourceInitialized. Events
        /// are still raised for flags that are not set, but nothing writes window resources for
        /// them.
        /// </summary>
        SCHelpers.ResourceEvents flags;
        IntPtr windowHandle;
        FileSystemWatcher watcher;

        XmlSerializer themeserializer;
        XmlSerializer messageserializer;
        XmlSerializer requestserializer;

        uint registeredMessageLButtonDown;
        uint registeredMessageLButtonUp;
        uint registeredMessageMouseMove;
        /// <summary>
        /// These cached values are the last touch, theme and layout raised. Each OnPre* method
        /// compares new data against them and raises its event only on a change, so repeated
        /// identical messages do not fire handlers again.
        /// </summary>
        SCHelpers.TouchClass touchmessage;
        SCHelpers.ThemeClass thememessage;
        SCHelpers.LayoutClass layoutmessage;

        uint registeredMessageAppAttached;
        uint registeredMessageAppVisualOffScreen;
        uint registeredMessageAppVisualOnScreen;
        uint registeredMessageSmartCenterHomeView;
        uint registeredMessageSmartCenterLargeView;
        uint registeredMessageTsMinimizedState;
        uint registeredMessageAppInteractiveState;

        public event EventHandler<SCHelpers.TouchEventArgs> TouchEvent;
        public event EventHandler<SCHelpers.AppEventArgs> AppEvent;
        public event EventHandler<SCHelpers.LayoutChangedArgs> LayoutChanged;
        public event EventHandler<SCHelpers.ThemeChangedArgs> ThemeChanged;
        public event EventHandler<SCHelpers.ThemeChangedArgs> DictionaryChanged;

        /// <summary>
        /// Medium is the default, so consumers reading Layout before the first size calculation see
        /// Medium.
        /// </summary>
        public readonly static DependencyProperty LayoutProperty =
        DependencyProperty.Register(
            "Layout",
            typeof(SCHelpers.LayoutState),
            typeof(SmartCenter),
            new UIPropertyMetadata(SCHelpers.LayoutState.Medium));

        public readonly static DependencyProperty ThemeProperty =
        DependencyProperty.Register(
            "Theme",
            typeof(SCHelpers.ThemeClass),
            typeof(SmartCenter),
            new UIPropertyMetadata(new SCHelpers.ThemeClass()));

        public readonly static DependencyProperty TouchProperty =
        DependencyProperty.Register(
            "Touch",
            typeof(SCHelpers.TouchClass),
            typeof(SmartCenter),
            new UIPropertyMetadata(new SCHelpers.TouchClass()));

        public readonly static DependencyProperty BackgroundBrushProperty =
        DependencyProperty.Register(
            "BackgroundBrush",
            typeof(Brush),
            typeof(SmartCenter),
            new UIPropertyMetadata(null));

        public readonly static DependencyProperty NotificationProperty =
        DependencyProperty.Register(
            "Notification",
            typeof(SCHelpers.AppNotification),
            typeof(SmartCenter),
            new UIPropertyMetadata(SCHelpers.AppNotification.None));

        /// <summary>
        /// The private constructor blocks creation without a window. Every public constructor needs
        /// one to hook.
        /// </summary>
        private SmartCenter()
        { }

        public SCHelpers.LayoutState Layout
        {
            get { return (SCHelpers.LayoutState)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        public SCHelpers.ThemeClass Theme
        {
            get { return (SCHelpers.ThemeClass)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public SCHelpers.TouchClass Touch
        {
            get { return (SCHelpers.TouchClass)GetValue(TouchProperty); }
            set { SetValue(TouchProperty, value); }
        }

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public SCHelpers.AppNotification Notification
        {
            get { return (SCHelpers.AppNotification)GetValue(NotificationProperty); }
            set { SetValue(NotificationProperty, value); }
        }

        /**
* Constrcutor
* @param  System.Windows.Window
* This is a constructor for the SmartCenter Library that takes the main SmartCenter window as a parameter. This constructor automatically instantiates Themes and Touch event monitoring.
* @remarks Use this constructor if you wish to use all of the resources available in the SmartCenter Library.
**/
        public SmartCenter(Window window)
        {
            this.window = window;
            // All turns on every default handler: touch, theme, dictionary and layout resources.
            this.flags = SCHelpers.ResourceEvents.All;
            SmartCenterCreate();
            // Loaded fires after SourceInitialized, so the window handle already exists when it is
            // hidden from Alt+Tab.
            window.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        /**
* Constructor
* @param  System.Windows.Window
* @param  SCHelpers.ResourceEvents
* This is a constructor for the SmartCenter Library that takes the main SmartCenter window as the first parameter and one or more ResourceEvents flags as the second parameter.
* @remarks Use this constructor if you wish to use only a limited subset of the resources available in the SmartCenter Library.
**/
        public SmartCenter(Window window, SCHelpers.ResourceEvents flags)
        {
            this.window = window;
            this.flags = flags;
            SmartCenterCreate();
            window.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        private void SmartCenterCreate()
        {
            // The log file is opened here and closed only in Window_Closed.
            TRACE.InitializeLogFile(Assembly.GetExecutingAssembly().GetName().Name);
            bool re = false;
            // The process must be launched with a "chromeless" argument. The match is exact and
            // case-sensitive, so "Chromeless" or "-chromeless" fails the check.
            string[] args = Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                if (arg.CompareTo("chromeless") == 0)
                    re = true;
            }

            if (!re)
            {
                // Without the argument the application shuts down. The window's SourceInitialized
                // hook is then never attached, so no later setup runs.
                Application.Current.Shutdown();
                return;
            }

            // A failed load is ignored on purpose, and the result is not used here.
            try { Assembly assembly = Assembly.Load("WELTAVEX,Version=2.0.0.0,Culture=neutral,PublicKeyToken=5b744bac3e20de8f,processorArchitecture=MSIL"); }
            catch { }

            // RegisterWindowMessage returns the same id in every process for the same string. That
            // lets these ids match the messages the shell posts. The string values must stay
            // exactly as they are.
            registeredMessageLButtonDown = SCHelpers.TouchInfo.RegisterWindowMessage("98c417a0-2fef-11dc-a000-001a6b408264");
            registeredMessageLButtonUp = SCHelpers.TouchInfo.RegisterWindowMessage("98c417a1-2fef-11dc-a000-001a6b408264");
            registeredMessageMouseMove = SCHelpers.TouchInfo.RegisterWindowMessage("98c4179f-2fef-11dc-a000-001a6b408264");
            touchmessage = new SCHelpers.TouchClass();
            thememessage = new SCHelpers.ThemeClass();
            layoutmessage = new SCHelpers.LayoutClass();

            // Each string identifies one shell notification, and WndProc routes on the returned
            // ids.
            registeredMessageAppAttached = SCHelpers.AppNotifyMessages.RegisterWindowMessage("38EA258B-FC18-452B-9ACB-F9AFF559E90A");
            registeredMessageAppVisualOffScreen = SCHelpers.AppNotifyMessages.RegisterWindowMessage("A0D1CAA6-0D54-4d1e-B4E1-61770C166264");
            registeredMessageAppVisualOnScreen = SCHelpers.AppNotifyMessages.RegisterWindowMessage("BB3B073F-84B9-4dc5-A839-1A74E76BDD4C");
            registeredMessageSmartCenterHomeView = SCHelpers.AppNotifyMessages.RegisterWindowMessage("D3AA6DE7-4EB8-410D-B7C6-D19BD2F59032");
            registeredMessageSmartCenterLargeView = SCHelpers.AppNotifyMessages.RegisterWindowMessage("12B83DE1-AC57-4B7E-AB93-2AEC16E17DBE");
            registeredMessageTsMinimizedState = SCHelpers.AppNotifyMessages.RegisterWindowMessage("38E0AC82-08B8-4FEC-84A2-F6ABA2E89E82");
            registeredMessageAppInteractiveState = SCHelpers.AppNotifyMessages.RegisterWindowMessage("380AC88B-D300-451A-9397-26F89C2A44A4");

            // Message hooks, file watching and size tracking need a real HWND. That only exists
            // from SourceInitialized onward.
            window.SourceInitialized += new EventHandler(Window_SourceInitialized);
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            window.Closed += new EventHandler(Window_Closed);
            // This detaches the handler so setup runs once per window. Removing a freshly created
            // delegate works because delegate removal compares the target and method.
            window.SourceInitialized -= new EventHandler(Window_SourceInitialized);

            // The serializers are built once and reused, because building an XmlSerializer is
            // costly.
            themeserializer = new XmlSerializer(typeof(SCHelpers.Theme));
            messageserializer = new XmlSerializer(typeof(SCHelpers.Message));
            requestserializer = new XmlSerializer(typeof(SCHelpers.Request));

            windowHandle = new WindowInteropHelper(window).Handle;

            HwndSource source = HwndSource.FromHwnd(windowHandle);
            // The hook must be added before any shell message arrives. Otherwise touch and session
            // messages reach WPF unhandled.
            source.AddHook(new HwndSourceHook(WndProc));

            // This folder is shared with other shell applications, and a theme change written by
            // any of them is picked up here. The same base path is rebuilt in OnPreThemeChanged,
            // OnMessage and OnRequest, so all four must stay in sync.
            string path = Environment.GetFolderPath(
               Environment.SpecialFolder.LocalApplicationData) +
               Path.DirectorySeparatorChar +
               "MellaDor" +
               Path.DirectorySeparatorChar +
               "PelnoRex" +
               Path.DirectorySeparatorChar +
               "SmartCenter" +
               Path.DirectorySeparatorChar +
               "Themes";

            // CreateDirectory creates any missing parent folders too, so one call is normally
            // enough.
            while (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            // Watcher is used to notify the application of a theme change caused by another application.
            watcher = new FileSystemWatcher();
            watcher.Path = path;
            watcher.IncludeSubdirectories = false;
            watcher.Filter = "Theme.xml";
            // LastWrite alone is watched, so a Theme.xml created or renamed into place without a
            // later write is not seen. One save can raise several Changed events, but identical
            // reads are filtered out in OnPreThemeChanged.
            watcher.NotifyFilter = NotifyFilters.LastWrite;

            watcher.Changed += new FileSystemEventHandler(Watcher_Changed);
            watcher.EnableRaisingEvents = true;

            // A resolution change alters the primary screen size, which is the denominator of the
            // layout ratio.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            window.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);

            // The default handlers are subscribed as ordinary listeners. Consumer handlers run
            // alongside them in subscription order.
            if ((flags & SCHelpers.ResourceEvents.Touch) == SCHelpers.ResourceEvents.Touch)
                TouchEvent += new EventHandler<SCHelpers.TouchEventArgs>(SmartCenter_TouchEvent);
            if ((flags & SCHelpers.ResourceEvents.Theme) == SCHelpers.ResourceEvents.Theme)
                ThemeChanged += new EventHandler<SCHelpers.ThemeChangedArgs>(SmartCenter_ThemeChanged);
            if ((flags & SCHelpers.ResourceEvents.Dictionary) == SCHelpers.ResourceEvents.Dictionary)
                DictionaryChanged += new EventHandler<SCHelpers.ThemeChangedArgs>(SmartCenter_DictionaryChanged);
            if ((flags & SCHelpers.ResourceEvents.Layout) == SCHelpers.ResourceEvents.Layout)
                LayoutChanged += new EventHandler<SCHelpers.LayoutChangedArgs>(SmartCenter_LayoutChanged);

            // This primes the initial state. The theme file is read once and the layout is
            // computed from the current size, so resources exist before the first change. The
            // empty paths in the args are never read.
            OnPreThemeChanged(this, new FileSystemEventArgs(WatcherChangeTypes.Changed, string.Empty, string.Empty));
            OnPreLayoutChanged(this, new EventArgs());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            // Hiding the window keeps it out of task switching. The window is taken from the
            // sender, not the field, though both are the same window.
            SCHelpers.WindowManipulation.HideFromAltTab(window);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            window.Closed -= new EventHandler(Window_Closed);

            // Removing every handler lets consumers' objects be collected after close.
            // DictionaryChanged and AppEvent are not cleared here.
            if ((LayoutChanged != null) && (LayoutChanged.GetInvocationList().Length > 0))
            {
                foreach (Delegate d in LayoutChanged.GetInvocationList())
                {
                    EventHandler<SCHelpers.LayoutChangedArgs> template = (EventHandler<SCHelpers.LayoutChangedArgs>)d;
                    LayoutChanged -= template;
                }
            }

            if ((ThemeChanged != null) && (ThemeChanged.GetInvocationList().Length > 0))
            {
                foreach (Delegate d in ThemeChanged.GetInvocationList())
                {
                    EventHandler<SCHelpers.ThemeChangedArgs> template = (EventHandler<SCHelpers.ThemeChangedArgs>)d;
                    ThemeChanged -= template;
                }
            }

            if ((TouchEvent != null) && (TouchEvent.GetInvocationList().Length > 0))
            {
                foreach (Delegate d in TouchEvent.GetInvocationList())
                {
                    EventHandler<SCHelpers.TouchEventArgs> template = (EventHandler<SCHelpers.TouchEventArgs>)d;
                    TouchEvent -= template;
                }
            }

            window.SizeChanged -= new SizeChangedEventHandler(Window_SizeChanged);
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            // The watcher stays enabled after this and is never disposed. Only its handler is
            // removed.
            watcher.Changed -= new FileSystemEventHandler(Watcher_Changed);

            HwndSource source = HwndSource.FromHwnd(windowHandle);
            // A fresh delegate removes the earlier hook because hook removal compares the target
            // and method.
            source.RemoveHook(new HwndSourceHook(WndProc));

            TRACE.CloseLogFile();
        }

        private IntPtr WndProc(IntPtr windowHandle, int message, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            if (traceSwitch.TraceVerbose)
                Trace.WriteLine("WndProc msg: " + message);

            // Messages not listed stay unhandled and pass on to WPF's normal processing.
            handled = false;
            if (message == registeredMessageLButtonDown)
            {
                OnPreTouchEvent(this, new SCHelpers.TouchEventArgs(SCHelpers.TouchState.Down, wideParam, longParam));
                handled = true;
            }
            else if (message == registeredMessageLButtonUp)
            {
                OnPreTouchEvent(this, new SCHelpers.TouchEventArgs(SCHelpers.TouchState.Up, wideParam, longParam));
                handled = true;
            }
            else if (message == registeredMessageMouseMove)
            {
                OnPreTouchEvent(this, new SCHelpers.TouchEventArgs(SCHelpers.TouchState.Move, wideParam, longParam));
                handled = true;
            }
            else if (message == registeredMessageAppAttached)
            {
                OnPreAppEvent(this, new SCHelpers.AppEventArgs(SCHelpers.AppNotification.AppAttached));
                handled = true;
            }
            else if (message == registeredMessageAppVisualOffScreen)
            {
                OnPreAppEvent(this, new SCHelpers.AppEventArgs(SCHelpers.AppNotification.AppVisualOffScreen));
                handled = true;
            }
            else if (message == registeredMessageAppVisualOnScreen)
            {
                OnPreAppEvent(this, new SCHelpers.AppEventArgs(SCHelpers.AppNotification.AppVisualOnScreen));
                handled = true;
            }
            else if (message == registeredMessageSmartCenterHomeView)
            {
                OnPreAppEvent(this, new SCHelpers.AppEventArgs(SCHelpers.AppNotification.SmartCenterHomeView));
                handled = true;
            }
            else if (message == registeredMessageSmartCenterLargeView)
            {
                SCHelpers.AppEventArgs args = new SCHelpers.AppEventArgs(SCHelpers.AppNotification.SmartCenterLargeView);
                args.LargeWindow = longParam;
                // LargeMode is true only when the window the shell enlarged is this one. lParam
                // carries that window's handle.
                if (longParam.Equals(this.windowHandle))
                    args.LargeMode = true;
                else
                    args.LargeMode = false;
                OnPreAppEvent(this, args);
                handled = true;
            }
            else if (message == registeredMessageTsMinimizedState)
            {
                SCHelpers.AppEventArgs args = new SCHelpers.AppEventArgs(SCHelpers.AppNotification.TsMinimizedState);
                // lParam is truncated to 32 bits and read unsigned before the enum cast. Values
                // outside the enum still cast without error.
                args.TsMinimizeState = (SCHelpers.TsMinimizeStates) ((uint) ((Int32) longParam));
                OnPreAppEvent(this, args);
                handled = true;
            }
            else if (message == registeredMessageAppInteractiveState)
            {
                SCHelpers.AppEventArgs args = new SCHelpers.AppEventArgs(SCHelpers.AppNotification.AppInteractiveState);
                args.AppInteractiveState = (SCHelpers.AppInteractiveStates)((uint)((Int32)longParam));
                OnPreAppEvent(this, args);
                handled = true;
            }
            else if (message == NativeMethods.TabletConstants.WM_TABLET_QUERYSYSTEMGESTURESTATUS)
            {
                // Returning these flags in reply to the tablet query turns off flick gestures and
                // the touch UI for this window, so raw touch reaches the shell messages instead.
                IntPtr result = new IntPtr(NativeMethods.TabletConstants.TABLET_DISABLE_FLICKS | NativeMethods.TabletConstants.TABLET_DISABLE_TOUCHUIFORCEOFF);
                handled = true;
                return result;
            }
            else if (message == NativeMethods.RestartManagerConstants.WM_QUERYENDSESSION)
            {
                if (traceSwitch.TraceInfo)
                    Trace.WriteLine(string.Format("lParam: 0x{0:x}", longParam));
                // The ENDSESSION_CLOSEAPP bit means the shutdown asks this app to close, for
                // example for a restart. Returning 1 agrees to end. Other WM_QUERYENDSESSION cases
                // fall through to a zero return without setting handled.
                if ((((uint)((Int32)longParam)) & NativeMethods.RestartManagerConstants.ENDSESSION_CLOSEAPP) > 0)
                {
                    if (traceSwitch.TraceInfo)
                    {
                        string name = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                        Trace.WriteLine(name + ": WM_QUERYENDSESSION, ENDSESSION_CLOSEAPP");
                    }
                    IntPtr result = new IntPtr(1);
                    return result;
                }
            }
            else if (message == NativeMethods.RestartManagerConstants.WM_ENDSESSION)
            {
                if (traceSwitch.TraceInfo)
                    Trace.WriteLine(string.Format("lParam: 0x{0:x}", longParam));
                if ((((uint)((Int32)longParam)) & NativeMethods.RestartManagerConstants.ENDSESSION_CLOSEAPP) > 0)
                {
                    if (traceSwitch.TraceInfo)
                    {
                        string name = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                        Trace.WriteLine(name + ": WM_ENDSESSION, ENDSESSION_CLOSEAPP");
                    }

                    // Shutdown is done here, on the actual session end, rather than at the query.
                    // An ending session that was cancelled does not close the application.
                    Application.Current.Shutdown();
                }
            }
            return IntPtr.Zero;
        }

        private void OnPreAppEvent(object sender, SCHelpers.AppEventArgs e)
        {
            // Notification is always updated and the event always raised. Unlike touch, theme and
            // layout, repeated notifications are not filtered out.
            Notification = e.Notification;
            OnAppEvent(sender, e);
        }

        /**
         * OnAppEvent
         * @param object Instantiating object.
         * @param  SCHelpers.AppEventArgs A structure containing information about the app event.
         * 
         **/
        protected virtual void OnAppEvent(object sender, SCHelpers.AppEventArgs e)
        {
            // A local copy of the delegate keeps a concurrent unsubscribe from nulling the field
            // between the check and the call. The other On* methods do the same.
            EventHandler<SCHelpers.AppEventArgs> handler = AppEvent;

            if (handler != null)
                handler(sender, e);
        }

        private void OnPreTouchEvent(object sender, SCHelpers.TouchEventArgs e)
        {
            // Only touches that differ from the last one raised are forwarded, so duplicate move
            // messages with the same data are dropped.
            if (!e.Touch.Equals(touchmessage))
            {
                Touch = e.Touch;
                touchmessage = e.Touch;

                OnTouchEvent(sender, e);
            }
        }

        /**
         * OnTouchEvent
         * @param object Instantiating object.
         * @param  SCHelpers.TouchEventArgs A structure containing information about the touch event.
         * 
         **/
        protected virtual void OnTouchEvent(object sender, SCHelpers.TouchEventArgs e)
        {
            EventHandler<SCHelpers.TouchEventArgs> handler = TouchEvent;

            if (handler != null)
                handler(sender, e);
        }

        /**
         * SmartCenter_TouchEvent
         * The default handler of a TouchEvent. This function sets the dynamic resources for the touch visibility and touch points of the window.
         * 
         **/
        private void SmartCenter_TouchEvent(object sender, SCHelpers.TouchEventArgs e)
        {
            Visibility visibility = Visibility.Collapsed;
            Point point1 = default(Point);
            Point point2 = default(Point);

            // Invalid state collapses the touch visual. The points are still written whatever the
            // state.
            if (e.Touch.State != SCHelpers.TouchState.Invalid)
                visibility = Visibility.Visible;

            point1 = e.Touch.FirstPoint;
            point2 = e.Touch.SecondPoint;

            window.Resources["TouchVisibility"] = visibility;
            window.Resources["TouchPoint1"] = point1;
            window.Resources["TouchPoint2"] = point2;
        }

        //
        // File System Watcher change callback
        //
        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises events on a thread-pool thread. Invoke marshals
            // synchronously to the UI thread because DependencyProperty and resource writes need
            // the dispatcher thread.
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new EventHandler<FileSystemEventArgs>(OnPreThemeChanged), sender, e);
        }

        private void OnPreThemeChanged(object sender, FileSystemEventArgs e)
        {
            SCHelpers.ThemeChangedArgs args = new SCHelpers.ThemeChangedArgs();

            string path = Environment.GetFolderPath(
                      Environment.SpecialFolder.LocalApplicationData) +
                      Path.DirectorySeparatorChar +
                      "MellaDor" +
                      Path.DirectorySeparatorChar +
                      "PelnoRex" +
                      Path.DirectorySeparatorChar +
                      "SmartCenter" +
                      Path.DirectorySeparatorChar +
                      "Themes" +
                      Path.DirectorySeparatorChar +
                      "Theme.xml";

            try
            {
                // FileShare.ReadWrite lets the file be read while another process still holds it
                // open for writing. A mid-write read can still fail or give partial XML, and that
                // is caught below.
                using (StreamReader reader = new StreamReader(System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    try
                    {
                        // A missing file raises IOException (FileNotFoundException and
                        // DirectoryNotFoundException derive from it), and malformed XML raises
                        // InvalidOperationException. In both cases args.Theme stays in its default
                        // state.
                        SCHelpers.Theme theme = (SCHelpers.Theme)themeserializer.Deserialize(reader);

                        try
                        {
                            // A bad colour string raises FormatException partway through, leaving
                            // earlier colours set but Valid false.
                            args.Theme.PrimaryForegroundColor = (Color)ColorConverter.ConvertFromString(theme.PrimaryForegroundColor);
                            args.Theme.PrimaryBackgroundColor = (Color)ColorConverter.ConvertFromString(theme.PrimaryBackgroundColor);
                            args.Theme.SecondaryForegroundColor = (Color)ColorConverter.ConvertFromString(theme.SecondaryForegroundColor);
                            args.Theme.SecondaryBackgroundColor = (Color)ColorConverter.ConvertFromString(theme.SecondaryBackgroundColor);
                            // Null becomes empty because BackgroundBrushFactory treats the empty
                            // string as "no picture".
                            if (theme.BackgroundPicture == null)
                                args.Theme.BackgroundPicturePath = string.Empty;
                            else
                                args.Theme.BackgroundPicturePath = theme.BackgroundPicture;
                            args.Theme.Valid = true;
                        }
                        catch (FormatException)
                        {
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            catch (IOException)
            {
            }

            // A failed read gives the default theme. That still counts as a change when the cache
            // holds a valid theme, so handlers receive Valid false.
            if (!args.Theme.Equals(thememessage))
            {
                Theme = args.Theme;
                thememessage = args.Theme;

                OnThemeChanged(sender, args);
                // ThemeChanged runs before DictionaryChanged, so the window colour resources are
                // updated before the merged dictionary is replaced.
                OnDictionaryChanged(sender, args);
            }
        }

        /**
         * OnThemeChanged
         * Call this method to raise the ThemeChanged event.
         * @param  object  Instantiating Object
         * @param  SCHelpers.ThemeChangedArgs Arguments to the new theme.
         * @returns null 
         * @remarks Called when the theme file has been read and differs from the previous theme.
         * This is a standard, protected event dispatcher.
         **/
        protected virtual void OnThemeChanged(object sender, SCHelpers.ThemeChangedArgs e)
        {
            EventHandler<SCHelpers.ThemeChangedArgs> handler = ThemeChanged;

            if (handler != null)
                handler(sender, e);
        }

        /**
         * OnDictionaryChanged
         * Call this method to raise the DictionaryChanged event.
         * @param  object  Instantiating Object
         * @param  SCHelpers.ThemeChangedArgs Arguments to the new theme.
         * @returns null 
         * @remarks Called when the theme file has been read and differs from the previous theme.
         * This is a standard, protected event dispatcher.
         **/
        protected virtual void OnDictionaryChanged(object sender, SCHelpers.ThemeChangedArgs e)
        {
            EventHandler<SCHelpers.ThemeChangedArgs> handler = DictionaryChanged;

            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// The default is a radial gradient from a shade of the two primary colours to the
        /// background colour. A non-empty picture path replaces it with an image brush. If building
        /// the image fails, the gradient is kept.
        /// </summary>
        private Brush BackgroundBrushFactory(string backgroundPicturePath, Color primaryBackgroundColor, Color primaryForegroundColor)
        {
            Brush brush = new RadialGradientBrush(SCHelpers.ColorUtilities.Shade(primaryBackgroundColor, primaryForegroundColor, 117), //118 to 117 to make the color look more like the prototype
                                                  primaryBackgroundColor);
            if (backgroundPicturePath != string.Empty)
            {
                try
                {
                    // The path is taken as a relative URI. BitmapImage may load lazily, so a bad
                    // file can fail after this point and not be caught here.
                    brush = new ImageBrush() { ImageSource = new BitmapImage(new Uri(backgroundPicturePath, UriKind.Relative)) };
                }
                catch
                {
                }
            }

            return brush;
        }

        private void SmartCenter_ThemeChanged(object sender, SCHelpers.ThemeChangedArgs e)
        {
            window.Resources["PrimaryForegroundColor"] = e.Theme.PrimaryForegroundColor;
            window.Resources["PrimaryBackgroundColor"] = e.Theme.PrimaryBackgroundColor;
            window.Resources["SecondaryForegroundColor"] = e.Theme.SecondaryForegroundColor;
            window.Resources["SecondaryBackgroundColor"] = e.Theme.SecondaryBackgroundColor;
            window.Resources["BackgroundPicture"] = e.Theme.BackgroundPicturePath;
            Brush brush = BackgroundBrushFactory(e.Theme.BackgroundPicturePath, e.Theme.PrimaryBackgroundColor, e.Theme.PrimaryForegroundColor);
            window.Resources["BackgroundBrush"] = brush;
            BackgroundBrush = brush;
        }

        private void SmartCenter_DictionaryChanged(object sender, SCHelpers.ThemeChangedArgs e)
        {
            // The result is not used afterwards, and the dictionary added is empty.
            SCHelpers.ColorUtilities.HSLColor hsl = SCHelpers.ColorUtilities.ToHSL(e.Theme.SecondaryBackgroundColor);
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            resourceDictionary.BeginInit();
            resourceDictionary.EndInit();
            /* Replace an old dictionary if it was found */
            int index = -1;
            // The first merged dictionary with this key is replaced in place, so repeated theme
            // changes do not stack dictionaries.
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Contains("ThemeDictionaryMerged"))
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                // The new empty dictionary lacks the key, so the next change finds no match and
                // appends another one.
                Application.Current.Resources.MergedDictionaries[index] = resourceDictionary;
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        /// <summary>
        /// Window resizes and display changes both feed the same layout calculation.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnPreLayoutChanged(sender, e);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            OnPreLayoutChanged(sender, e);
        }

        private void OnPreLayoutChanged(object sender, EventArgs e)
        {
            SCHelpers.LayoutChangedArgs args = new SCHelpers.LayoutChangedArgs();

            // Ratio of the larger window dimension to the larger primary screen dimension.
            double pow2Size = Math.Max(window.ActualWidth, window.ActualHeight) / Math.Max(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            // Large above 0.9, small up to 0.3, medium in (0.3..0.68295], else wide interactive.
            if (pow2Size > 0.90)
            {
                args.Layout.State = SCHelpers.LayoutState.Large;
                args.Layout.Valid = true;
            }
            else if (pow2Size <= 0.30)
            {
                args.Layout.State = SCHelpers.LayoutState.Small;
                args.Layout.Valid = true;
            }
            else if (pow2Size > 0.30 && pow2Size <= 0.68295)
            {
                args.Layout.State = SCHelpers.LayoutState.Medium;
                args.Layout.Valid = true;
            }
            else
            {
                args.Layout.State = SCHelpers.LayoutState.WideInteractive;
                args.Layout.Valid = true;
            }

            // Tiny windows mark the idle and minimum states.
            if (e.GetType() == typeof(SizeChangedEventArgs))
            {
                SizeChangedEventArgs sizeevent = e as SizeChangedEventArgs;
                if ((sizeevent.NewSize.Height < 3.0) && (sizeevent.NewSize.Width < 3.0))
                {
                    args.Layout.State = SCHelpers.LayoutState.Idle;
                    args.Layout.Valid = true;
                }
                else if ((sizeevent.NewSize.Width >= 3.0) && (sizeevent.NewSize.Height >= 3.0) && (sizeevent.NewSize.Width <= 10.0) && (sizeevent.NewSize.Height <= 10.0))
                {
                    args.Layout.State = SCHelpers.LayoutState.Minimum;
                    args.Layout.Valid = true;
                }
            }

            // Handlers run only when the state or validity differs from the last raised layout.
            if (!args.Layout.Equals(layoutmessage))
            {
                Layout = args.Layout.State;
                layoutmessage = args.Layout;

                OnLayoutChanged(sender, args);
            }
        }

        /**
         * OnLayoutChanged
         * @param object Instantiating object.
         * @param  SCHelpers.LayoutChangedArgs A structure containing information about the layout change event.
         * 
         **/
        protected virtual void OnLayoutChanged(object sender, SCHelpers.LayoutChangedArgs e)
        {
            EventHandler<SCHelpers.LayoutChangedArgs> handler = LayoutChanged;

            if (handler != null)
                handler(sender, e);
        }

        private void SmartCenter_LayoutChanged(object sender, SCHelpers.LayoutChangedArgs e)
        {
            Visibility s = Visibility.Collapsed;
            // Medium is the default. Idle, Minimum and Medium leave only the medium visibility
            // visible, and idle and minimum are flagged separately below.
            Visibility m = Visibility.Visible;
            Visibility i = Visibility.Collapsed;
            Visibility l = Visibility.Collapsed;

            if (e.Layout.State == SCHelpers.LayoutState.Small)
            {
                s = Visibility.Visible;
                m = Visibility.Collapsed;
            }
            else if (e.Layout.State == SCHelpers.LayoutState.Large)
            {
                m = Visibility.Collapsed;
                l = Visibility.Visible;
            }
            else if (e.Layout.State == SCHelpers.LayoutState.WideInteractive)
            {
                m = Visibility.Collapsed;
                i = Visibility.Visible;
            }

            window.Resources["LayoutVisibilitySmall"] = s;
            window.Resources["LayoutVisibilityMedium"] = m;
            window.Resources["LayoutVisibilityWideInteractive"] = i;
            window.Resources["LayoutVisibilityLarge"] = l;

            bool idlemode = false;
            bool minimummode = false;

            if (e.Layout.State == SCHelpers.LayoutState.Idle)
                idlemode = true;

            if (e.Layout.State == SCHelpers.LayoutState.Minimum)
                minimummode = true;

            window.Resources["IdleMode"] = idlemode;
            window.Resources["MinimumMode"] = minimummode;
        }
        
        private void OnMessage(object sender, SCHelpers.MessageEventArgs e)
        {
            string writepath = Environment.GetFolderPath(
                      Environment.SpecialFolder.LocalApplicationData) +
                      Path.DirectorySeparatorChar +
                      "MellaDor" +
                      Path.DirectorySeparatorChar +
                      "PelnoRex" +
                      Path.DirectorySeparatorChar +
                      "SmartCenter" +
                      Path.DirectorySeparatorChar +
                      "Messages";

            while (!System.IO.Directory.Exists(writepath))
                System.IO.Directory.CreateDirectory(writepath);

            string messagepath = writepath + Path.DirectorySeparatorChar;
            // GetRandomFileName gives a name with a random extension. That extension is dropped
            // and ".xml" added, and the loop retries until the name is unused. Another writer
            // could still claim the name between the check and the create.
            string temppath = messagepath + Path.GetRandomFileName();

            string writefullpath = messagepath + Path.GetFileNameWithoutExtension(temppath) + ".xml";
            while (System.IO.File.Exists(writefullpath))
            {
                temppath = messagepath + Path.GetRandomFileName();
                writefullpath = messagepath + Path.GetFileNameWithoutExtension(temppath) + ".xml";
            }

            try
            {
                // The file is opened before the null check, so a null message leaves an empty file
                // behind. UTF-16 is used to match the declared encoding of the serialized XML.
                using (StreamWriter writer = new StreamWriter(writefullpath, false, Encoding.Unicode))
                {
                    SCHelpers.Message message = e.Message;
                    if (message == null) return;

                    try
                    {
                        messageserializer.Serialize(writer, message);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        /**
        * Message
        * @param  object
        * @param  SCHelpers.MessageEventArgs  An object containing the message arguments.
        * @returns null
        * @remarks This function can be called from an object independent of a SmartCenter object to send a message to the SmartCenter.
        * The internal object that executes the request is called OnMessage
        **/
        public void Message(object sender, SCHelpers.MessageEventArgs e)
        {
            // BeginInvoke runs OnMessage on a thread-pool thread, so the caller never waits on
            // disk I/O. This asynchronous delegate call is supported only on .NET Framework, not
            // on .NET Core.
            EventHandler<SCHelpers.MessageEventArgs> messagedelegate =
                  new EventHandler<SCHelpers.MessageEventArgs>(OnMessage);
            messagedelegate.BeginInvoke(sender, e,
                new AsyncCallback(MessageCallback), messagedelegate);
        }

       private static void MessageCallback(IAsyncResult ar)
        {
            EventHandler<SCHelpers.MessageEventArgs> messagedelegate =
                (EventHandler<SCHelpers.MessageEventArgs>)ar.AsyncState;
            // EndInvoke releases the asynchronous call and rethrows any exception from OnMessage.
            // Unhandled exceptions there would end the process on the pool thread.
            messagedelegate.EndInvoke(ar);
        }
        
        
        private void OnRequest(object sender, SCHelpers.RequestEventArgs e)
        {
            string writepath = Environment.GetFolderPath(
                      Environment.SpecialFolder.LocalApplicationData) +
                      Path.DirectorySeparatorChar +
                      "MellaDor" +
                      Path.DirectorySeparatorChar +
                      "PelnoRex" +
                      Path.DirectorySeparatorChar +
                      "SmartCenter" +
                      Path.DirectorySeparatorChar +
                      "Requests";

            while (!System.IO.Directory.Exists(writepath))
                System.IO.Directory.CreateDirectory(writepath);

            string requestpath = writepath + Path.DirectorySeparatorChar;
            string temppath = requestpath + Path.GetRandomFileName();

            string writefullpath = requestpath + Path.GetFileNameWithoutExtension(temppath) + ".xml";
            while (System.IO.File.Exists(writefullpath))
            {
                temppath = requestpath + Path.GetRandomFileName();
                writefullpath = requestpath + Path.GetFileNameWithoutExtension(temppath) + ".xml";
            }

            try
            {
                using (StreamWriter writer = new StreamWriter(writefullpath, false, Encoding.Unicode))
                {
                    // Only the action is copied into the request file. Any other fields of the
                    // argument are ignored.
                    SCHelpers.Request request = new SCHelpers.Request();
                    request.Action = e.Message.Action;

                    try
                    {
                        requestserializer.Serialize(writer, request);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        /**
        * Requests
        * @param  object
        * @param  SCHelpers.RequestEventArgs An object containing the request arguments, note that the function parameter is also called "Message."
        * @returns null
        * @remarks This function can be called from an object independent of a SmartCenter object to request a window show/minimize/restore from the SmartCenter.
        * The internal object that executes the request is called OnRequest
        **/
        public void Request(object sender, SCHelpers.RequestEventArgs e)
        {
            // This is the same pattern as Message: the file is written on a pool thread and
            // finished in RequestCallback.
            EventHandler<SCHelpers.RequestEventArgs> requestdelegate =
                  new EventHandler<SCHelpers.RequestEventArgs>(OnRequest);
            requestdelegate.BeginInvoke(sender, e,
                new AsyncCallback(RequestCallback), requestdelegate);
        }

        private static void RequestCallback(IAsyncResult ar)
        {
            EventHandler<SCHelpers.RequestEventArgs> requestdelegate =
                (EventHandler<SCHelpers.RequestEventArgs>)ar.AsyncState;
            requestdelegate.EndInvoke(ar);
        }
    }
}
