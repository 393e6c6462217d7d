/*
 * Hosts a window inside the shell and talks to it in both directions. The constructor reads the
 * command line before it loads the string dictionaries, then attaches the shell events and button
 * handlers. Loaded adds a native message hook, and Closing detaches the shell events and arranges
 * for the hook to be removed on Unloaded. Button clicks build message or request arguments and
 * pass them to SmartCenterSupport. Window messages and app notifications are written newest-first
 * into two list boxes, and layout notifications switch between the compact grid and the
 * interactive grid.
 */
#pragma warning disable 1591

namespace IXVEVO.PelnoRex.HelloWorld
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics;
    using System.Windows.Interop;
    using System.Windows.Ink;
    using ixvevo.SmartCenter.Lib;
    using IXVEVO.PelnoRex.Library;
    using IXVEVO.PelnoRex.Library.SCHelpers;

    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : IXVEVO.PelnoRex.Library.InfoviewWindow
    {
        /// <summary>
        /// Win32 window message ids that the hook recognises; casting a message number back to WM
        /// lets ToString put the name into the log.
        /// </summary>
        private enum WM
        {
            WM_SIZE = 0x0005, // 5
            WM_SIZING = 0x0214, // 532
            WM_MOVE = 0x0003, // 3
            WM_MOVING = 0x0216, // 534
            WM_WINDOWPOSCHANGED = 0x0047, // 71
            WM_WINDOWPOSCHANGING = 0x0046, // 70
            WM_SHOWWINDOW = 0x0018, // 24
            WM_TABLET_DEFBASE = 0x02C0, //704
            WM_TABLET_FLICK = 0x02CB, //715
            // WM_TABLET_FLICK is by inspection; not in wisp.h
        }

        /// <summary>
        /// Index into Icons for the next alert; ButtonMessage_Click keeps it between 0 and
        /// Icons.Length - 1.
        /// </summary>
        int iconNumber = 0;
        /// <summary>
        /// Passed to LoadStringDictionaries, and ProcessCommandLine may set it to false, so the
        /// command line has to be read first.
        /// </summary>
        private bool useUICulture = true;
        /// <summary>
        /// Set in Window1_Loaded; it stays zero when no HwndSource was found, and then Unloaded
        /// removes no hook.
        /// </summary>
        IntPtr windowHandle = IntPtr.Zero;

        /// <summary>
        /// Icon names sent with alerts in turn; their order decides the rotation.
        /// </summary>
        private string[] Icons = new String[] {
           "CircleX",
           "CircleCheck",
           "Exclamation",
           "Clock",
           "None" };

        public Window1()
        {
            // The named controls exist only after this call, so every handler below has to be
            // attached after it.
            InitializeComponent();

            // Command-line Args are optional.
            ProcessCommandLine();

            // Cache the original string dictionary and any substituted ones for UI language switching.
            ixvevo.SmartCenter.Lib.StringResourceLoader.LoadStringDictionaries(false, useUICulture);

            // Also subscribes Loaded, which is where the message hook is added.
            HookEvents();

            // Hook-up UI
            Closing += Window1_Closing;
            ButtonMessage.Click += new RoutedEventHandler(ButtonMessage_Click);
            ButtonRequest.Click += new RoutedEventHandler(ButtonRequest_Click);
            ButtonAppRequest.Click += new RoutedEventHandler(ButtonAppRequest_Click);
            SizeChanged += Window1_SizeChanged;
            ButtonClearNotifications.Click += new RoutedEventHandler(ButtonClearNotifications_Click);
            ButtonClearWindowPosList.Click += new RoutedEventHandler(ButtonClearWindowPosList_Click);

            // Default value for the app request; it is sent as the request Action unchanged unless
            // the user edits it.
            TextBoxRequest.Text = "237FC915-B3E2-437d-B2E9-B6854BC63D05";
        }

        private void Window1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnhookEvents();
        }

        private void Window1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWindowSizeText();
        }

        private void UpdateWindowSizeText()
        {
            // For example, an 800 by 600 window shows "800 x 600 ( Aspect: 1.333... )"; with a
            // zero height the double division gives Infinity or NaN instead of throwing.
            TextBlockWindowSize.Text = string.Format("{0} x {1} ( Aspect: {2} )",
                this.ActualWidth, this.ActualHeight, this.ActualWidth / this.ActualHeight);
        }

        void ButtonAppRequest_Click(object sender, RoutedEventArgs e)
        {

            RequestEventArgs r = new RequestEventArgs();
            // Whatever the text box holds becomes the Action, including an empty string.
            r.Message.Action = TextBoxRequest.Text;
            // Valid marks the message as filled in, the same way as in ButtonMessage_Click.
            r.Message.Valid = true;
    
            SmartCenterSupport.Request(this, r);
        }
    
        void ButtonRequest_Click(object sender, RoutedEventArgs e)
        {
            RequestEventArgs r = new RequestEventArgs();
            // A fixed web address is the Action here, so the shell is asked to open that page.
            r.Message.Action = "http://www.vendor.example/go/product/";
            r.Message.Valid = true;
    
            SmartCenterSupport.Request(this, r);
        }

        void ButtonMessage_Click(object sender, RoutedEventArgs e)
        {
            MessageEventArgs m = new MessageEventArgs();

            // Expires two hours after the current UTC time, in the en-US form (M/d/yyyy h:mm:ss tt)
            // that the shell parses whatever its culture.
            m.Message.Expiration = DateTime.Now.ToUniversalTime().AddHours(2).ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            m.Message.Icon = Icons[iconNumber];
            m.Message.Text = String.Format("An alert from my hosted application (Icon: {0}).", Icons[iconNumber]);
            m.Message.Title = "Hello Hosted App!";
            m.Message.Valid = true; // all values have been set for the message

            SmartCenterSupport.Message(this, m);

            // Advance to the next icon for the next message
            iconNumber++;
            // Wraps the index: after "None" at index 4 the value reaches 5, which equals Length,
            // so it starts again at 0.
            if (iconNumber == Icons.Length)
            {
                iconNumber = 0;
            }
        }

        void ButtonClearNotifications_Click(object sender, RoutedEventArgs e)
        {
            ListBoxAppNotifications.Items.Clear();
        }


        void ButtonClearWindowPosList_Click(object sender, RoutedEventArgs e)
        {
            ListBoxWindowPos.Items.Clear();
        }

        private void HookEvents()
        {
            SmartCenterSupport.LayoutChanged += SmartCenterSupport_LayoutChanged;
            SmartCenterSupport.ThemeChanged += SmartCenterSupport_ThemeChanged;
            SmartCenterSupport.TouchEvent += SmartCenterSupport_TouchEvent;
            SmartCenterSupport.DictionaryChanged += SmartCenterSupport_DictionaryChanged;
            SmartCenterSupport.AppEvent += SmartCenterSupport_AppEvent;
            Loaded += Window1_Loaded;
        }

        void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            // Find window handle
            WindowInteropHelper wih = new WindowInteropHelper(this);
            // FromHwnd returns null when no HwndSource owns the handle, and in that case neither
            // the handle nor the hook is recorded.
            HwndSource h = HwndSource.FromHwnd(wih.Handle);
            if (h != null)
            {
                windowHandle = h.Handle;
                h.AddHook(WndProc);
            }
        }

        /// <summary>
        /// Only observes messages: handled stays false and zero is returned, so WPF still processes
        /// every message normally.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Assume the message is not handled
            handled = false;

            DateTime now = DateTime.Now;
            // Minute, second and millisecond, so minute 7, second 5 and 42 ms give "07:05.042";
            // the hour is left out, so entries an hour apart read the same.
            string timestamp = String.Format("{0}:{1}.{2}", now.Minute.ToString("00"), now.Second.ToString("00"), now.Millisecond.ToString("000"));

            switch (msg)
            {
                case (int)WM.WM_MOVE:
                case (int)WM.WM_WINDOWPOSCHANGING:
                case (int)WM.WM_WINDOWPOSCHANGED:
                case (int)WM.WM_SIZE:
                case (int)WM.WM_SIZING:
                case (int)WM.WM_MOVING:
                case (int)WM.WM_SHOWWINDOW:
                {
                    // Logs Top, then Left, then the actual size, for example "07:05.042 : WM_MOVE
                    // = 100, 200: 800 x 600".
                    string message = String.Format("{0} : {1} = {2}, {3}: {4} x {5}", timestamp, ((WM)msg).ToString(), this.Top, this.Left, this.ActualWidth, this.ActualHeight);
                    MessageToListBoxWindowPos(message);
                }
                    break;

                case (int)WM.WM_TABLET_FLICK:
                {
                    // A flick carries no position, so only the timestamp and the message name are
                    // logged.
                    string message = String.Format("{0} : {1}", timestamp, ((WM)msg).ToString());
                    MessageToListBoxWindowPos(message);
                }
                    break;
            }

            return IntPtr.Zero;
        }

        private void MessageToListBoxWindowPos(string message)
        {
            // Both branches put the entry at the top, which keeps the list in newest-first order.
            if (ListBoxWindowPos.Items.Count == 0)
            {
                ListBoxWindowPos.Items.Add(message);
            }
            else
            {
                ListBoxWindowPos.Items.Insert(0, message);
            }
        }

        private void UnhookEvents()
        {
            SmartCenterSupport.LayoutChanged -= SmartCenterSupport_LayoutChanged;
            SmartCenterSupport.ThemeChanged -= SmartCenterSupport_ThemeChanged;
            SmartCenterSupport.TouchEvent -= SmartCenterSupport_TouchEvent;
            SmartCenterSupport.DictionaryChanged -= SmartCenterSupport_DictionaryChanged;
            SmartCenterSupport.AppEvent -= SmartCenterSupport_AppEvent;
            // The WndProc hook is not removed here; this line, run during Closing, subscribes
            // Window1_Unloaded, which removes it.
            Unloaded += Window1_Unloaded;
        }

        void Window1_Unloaded(object sender, RoutedEventArgs e)
        {
            // The hook is removed only when Window1_Loaded recorded a handle.
            if (windowHandle != IntPtr.Zero)
            {
                HwndSource h = HwndSource.FromHwnd(windowHandle);
                if (h != null)
                {
                    h.RemoveHook(WndProc);
                }
            }
        }

        private void SmartCenterSupport_DictionaryChanged(object sender, ThemeChangedArgs e)
        {
            Trace.WriteLine("Dictionary changed");
        }

        void SmartCenterSupport_TouchEvent(object sender, TouchEventArgs e)
        {
            Trace.WriteLine(String.Format("Touch event: {0} {1} {2}", e.Touch.State, e.Touch.FirstPoint, e.Touch.SecondPoint));
        }

        void SmartCenterSupport_AppEvent(object sender, AppEventArgs e)
        {
            Trace.WriteLine(String.Format("App event: {0}", e.Notification));

            double top = this.Top;
            double left = this.Left;

            DateTime now = DateTime.Now;
            string timestamp = String.Format("{0}:{1}.{2}", now.Minute.ToString("00"), now.Second.ToString("00"), now.Millisecond.ToString("000"));
            // Records the window's Top and Left at the moment the notification arrives.
            string message = String.Format("{0} : {1} = {2}, {3}", timestamp, e.Notification, top, left);

            MessageToListBoxAppNotifications(message);

            // The large view gets a second line with the same timestamp; it is inserted at the top
            // after the first line, so it appears above it.
            if (e.Notification == AppNotification.SmartCenterLargeView)
            {
                string message2 = String.Format("{0} : LargeMode = {1}, LargeWindow = {2}", timestamp, e.LargeMode, e.LargeWindow);
                MessageToListBoxAppNotifications(message2);
            }
        }

        private void MessageToListBoxAppNotifications(string message)
        {
            if (ListBoxAppNotifications.Items.Count == 0)
            {
                ListBoxAppNotifications.Items.Add(message);
            }
            else
            {
                ListBoxAppNotifications.Items.Insert(0, message);
            }
        }

        void SmartCenterSupport_ThemeChanged(object sender, ThemeChangedArgs e)
        {

            Trace.WriteLine("Theme changed");

            // The theme values are traced only when the shell marks the theme as Valid.
            if (e.Theme.Valid)
            {
                Trace.WriteLine(e.Theme.BackgroundPicturePath);
                Trace.WriteLine(e.Theme.PrimaryForegroundColor);
                Trace.WriteLine(e.Theme.PrimaryBackgroundColor);
                Trace.WriteLine(e.Theme.SecondaryForegroundColor);
                Trace.WriteLine(e.Theme.SecondaryBackgroundColor);
            }
        }

        void SmartCenterSupport_LayoutChanged(object sender, LayoutChangedArgs e)
        {
            Trace.WriteLine(String.Format("New layout: {0}", SmartCenterSupport.Layout));

            // Small shows only the "Hello World" grid, and every other layout shows the
            // interactive controls; until the first event, the XAML default keeps the interactive
            // grid visible.
            if (SmartCenterSupport.Layout == LayoutState.Small)
            {
                WideInteractiveLayout.Visibility = Visibility.Collapsed;
                SmallLayout.Visibility = Visibility.Visible;
            }
            else
            {
                WideInteractiveLayout.Visibility = Visibility.Visible;
                SmallLayout.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Parse arguments passed by PelnoRex software to initialize class variables.
        /// </summary>
        public void ProcessCommandLine()
        {
            // Element 0 is the program path, so index 3 is the third argument passed, and the
            // length must be more than 3 before it is read.
            string[] arguments = Environment.GetCommandLineArgs();

            if (arguments.GetLength(0) > 3)
            {
                // A case-insensitive match of "region" turns off the UI culture for string
                // loading.
                if (arguments[3].Equals("region", StringComparison.InvariantCultureIgnoreCase))
                {
                    useUICulture = false;
                }
            }
        }
    }
}

#pragma warning restore 1591
