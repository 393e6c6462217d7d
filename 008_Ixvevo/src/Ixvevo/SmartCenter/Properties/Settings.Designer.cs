namespace ixvevo.SmartCenter.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2500")]
        public int CloseTimeBeforeKill {
            get {
                return ((int)(this["CloseTimeBeforeKill"]));
            }
            set {
                this["CloseTimeBeforeKill"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int BatteryPollInterval {
            get {
                return ((int)(this["BatteryPollInterval"]));
            }
            set {
                this["BatteryPollInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int WindowHandleInitialWaitTime {
            get {
                return ((int)(this["WindowHandleInitialWaitTime"]));
            }
            set {
                this["WindowHandleInitialWaitTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15000")]
        public int ProcessLaunchKillTimeout {
            get {
                return ((int)(this["ProcessLaunchKillTimeout"]));
            }
            set {
                this["ProcessLaunchKillTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstClickShowsMagicMenu {
            get {
                return ((bool)(this["FirstClickShowsMagicMenu"]));
            }
            set {
                this["FirstClickShowsMagicMenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MagicMenuShowMiniApps {
            get {
                return ((bool)(this["MagicMenuShowMiniApps"]));
            }
            set {
                this["MagicMenuShowMiniApps"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool GestureSupportEnabled {
            get {
                return ((bool)(this["GestureSupportEnabled"]));
            }
            set {
                this["GestureSupportEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsManipulationEnabled {
            get {
                return ((bool)(this["IsManipulationEnabled"]));
            }
            set {
                this["IsManipulationEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowRotateControl {
            get {
                return ((bool)(this["ShowRotateControl"]));
            }
            set {
                this["ShowRotateControl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowZoomControl {
            get {
                return ((bool)(this["ShowZoomControl"]));
            }
            set {
                this["ShowZoomControl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsAutoPhotoEditEnabled {
            get {
                return ((bool)(this["IsAutoPhotoEditEnabled"]));
            }
            set {
                this["IsAutoPhotoEditEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowRunningWithoutAeroAndDwm {
            get {
                return ((bool)(this["AllowRunningWithoutAeroAndDwm"]));
            }
            set {
                this["AllowRunningWithoutAeroAndDwm"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MagicMenuShowCreateSubmenu {
            get {
                return ((bool)(this["MagicMenuShowCreateSubmenu"]));
            }
            set {
                this["MagicMenuShowCreateSubmenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SmartletAlertsEnabled {
            get {
                return ((bool)(this["SmartletAlertsEnabled"]));
            }
            set {
                this["SmartletAlertsEnabled"] = value;
            }
        }
    }
}
