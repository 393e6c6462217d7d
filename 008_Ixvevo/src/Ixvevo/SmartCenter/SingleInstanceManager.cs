using System;
using Microsoft.VisualBasic.ApplicationServices;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter {
    public class SingleInstanceManager : WindowsFormsApplicationBase {
        private SmartCenterApp _smartCenterApp;

        public SingleInstanceManager() {
            // A second launch raises OnStartupNextInstance in the running process instead of
            // starting another instance.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs e) {
            this._smartCenterApp = new SmartCenterApp();
            System.Windows.Application.LoadComponent(this._smartCenterApp, new Uri("SmartCenterApp.xaml", UriKind.RelativeOrAbsolute));
            bool _isGarbledMode = false;
            bool _isEnglishMode = true;
            this._smartCenterApp.UseUICulture = true;

            // "garbled" and "region" are matched case-insensitively in either of the first two
            // arguments; later arguments are ignored.
            if (e.CommandLine.Count > 0) {
                if (e.CommandLine[0].ToLower().Equals("garbled") ||
                   (e.CommandLine.Count > 1 && e.CommandLine[1].ToLower().Equals("garbled"))) {

                    _isGarbledMode = true;
                }

                if (e.CommandLine[0].ToLower().Equals("region") ||
                   (e.CommandLine.Count > 1 && e.CommandLine[1].ToLower().Equals("region"))) {

                    _isEnglishMode = false;
                    this._smartCenterApp.UseUICulture = false;
                }
            }

            // Strings are loaded before Run so they exist before any window is created.
            StringResourceLoader.LoadStringDictionaries(_isGarbledMode, _isEnglishMode);
            this._smartCenterApp.Run();

            // Returning false stops the base class from starting its own main form once the WPF
            // application has exited.
            return false;
        }

        /// <summary>
        /// Forwards the later launch to the instance created in OnStartup.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs) {
            base.OnStartupNextInstance(eventArgs);
            this._smartCenterApp.Activate(eventArgs);
        }
    }
}
