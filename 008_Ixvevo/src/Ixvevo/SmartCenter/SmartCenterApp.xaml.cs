using System;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Lib;
using Ixvevo.PelnoRex.UI.Utility;
using StartupEventArgs = System.Windows.StartupEventArgs;

namespace ixvevo.SmartCenter
{
    /// <summary>
    /// The shell's application. SingleInstanceManager creates it, loads SmartCenterApp.xaml into
    /// it and runs it; at startup it builds the hosted-app runtime and the main window, which is
    /// the first window created and so the application's MainWindow.
    /// </summary>
    public partial class SmartCenterApp : Application
    {
        private ControlWindow _controlWindow;

        /// <summary>
        /// A method that takes and returns nothing, as the code hands such methods on to run.
        /// </summary>
        public delegate void MethodNoParameters();

        /// <summary>
        /// Entry point: a second launch is handed to the instance already running.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceManager().Run(args);
        }

        /// <summary>
        /// True to take the language from the UI culture, false (the "region" switch) to take it
        /// from the current culture.
        /// </summary>
        public bool UseUICulture { get; set; }

        /// <summary>
        /// The culture name the string dictionaries are chosen by, e.g. "en-us".
        /// </summary>
        public string SmartCenterLocalizationCulture
        {
            get
            {
                string lang;
                return StringResourceLoader.GetLangCountryInfo(out lang, UseUICulture);
            }
        }

        /// <summary>
        /// The tile settings of the store the hosted-app runtime was built over.
        /// </summary>
        public SmartCenterSettings SmartCenterSettings
        {
            get { return _controlWindow.AmsRuntimeMgr.StoreManager.AppStoreSettings; }
        }

        /// <summary>
        /// Layout units to device pixels across the width and the height: the display's DPI
        /// coefficients.
        /// </summary>
        public double ScaleWidth
        {
            get { return DpiCoefficient.X; }
        }

        public double ScaleHeight
        {
            get { return DpiCoefficient.Y; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AmsRuntimeManager amsRuntimeMgr = new AmsRuntimeManager(new AmsStoreManager(UseUICulture));
            _controlWindow = new ControlWindow();
            // Set before the window is shown: its Loaded handler starts from the runtime.
            _controlWindow.AmsRuntimeMgr = amsRuntimeMgr;
            _controlWindow.CreateAllWindows();
            _controlWindow.StartupNavigate(string.Join(" ", e.Args));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _controlWindow.PrepareToClose();
            base.OnExit(e);
        }

        /// <summary>
        /// A second launch of the shell brings the running one back.
        /// </summary>
        public void Activate(StartupNextInstanceEventArgs e)
        {
            Dispatcher.Invoke((Action)_controlWindow.Reactivate);
        }
    }
}
