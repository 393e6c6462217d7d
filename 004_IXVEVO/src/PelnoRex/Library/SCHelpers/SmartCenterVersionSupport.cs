using System;
using Microsoft.Win32;

namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    /// <summary>
    /// Reports the installed SmartCenter version and whether it supports Smartlet capabilities
    /// </summary>
    public class SmartCenterVersionSupport
    {
        static Version _installedVersion;

        static SmartCenterVersionSupport()
        {
            RegistryKey hpRkWinProduct = Registry.LocalMachine.OpenSubKey("Software\\MellaDor\\CPC\\SmartCenter");
            if (hpRkWinProduct != null)
            {
                string installedVersion;
                try
                {
                    installedVersion = GetStringValueFromStringEntry(hpRkWinProduct, "InstalledVersion");
                }
                finally
                {
                    hpRkWinProduct.Close();
                }
                if (!String.IsNullOrEmpty(installedVersion))
                {
                    _installedVersion = new Version(installedVersion);
                }
                else
                {
                    _installedVersion = new Version("0.0.0.0");
                }
            }
            else
            {
                // default to minimum viable version
                _installedVersion = new Version("0.0.0.0");
            }
        }

        /// <summary>
        /// Check Smartlet capability to enable launch controls from control menu and controller
        /// </summary>
        public static bool IsSmartletCapable
        {
            // versions < 4.(x) are not Smartlet capable
            get
            {
                // Only the major part counts: 3.9 gives false and 4.0 gives true.
                if (_installedVersion.Major >= 4) { return true; }
                return false;
            }
        }

        /// <summary>
        /// Get InstalledVersion  Registry value
        /// </summary>
        public static Version SmartCenterVersion
        {
            get { return _installedVersion; }
        }

        private static string GetStringValueFromStringEntry(RegistryKey regKey, string registryEntry)
        {
            // A value of any type other than string is treated the same as an absent value.
            object keyValue = regKey.GetValue(registryEntry);
            if (keyValue != null)
            {
                string retval = keyValue as string;
                if (retval != null)
                    return retval;
            }

            return String.Empty;
        }
    }
}
