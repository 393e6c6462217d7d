/*
 * Reads and sets the desktop's visual composition state through three Win32 calls. Each call is
 * wrapped in a try block that swallows every exception, so a failed or missing native call never
 * reaches the caller. Instead, the reads report false and the setter does nothing.
 */
using System;

namespace ixvevo.SmartCenter.Win32
{
    /// <summary>
    /// A helper class for handling Windows Desktop Window Manager (DWM)
    /// composition (e.g.: WPF Window transparency as well as aero glass)
    /// </summary>
    public class DwmCompositionHelper
    {
        /// <summary>
        /// Composition capability of the operating system and graphics hardware.
        /// </summary>
        public static bool Capable
        {
            get
            {
                return IsCompositionCapable();
            }
        }

        /// <summary>
        /// Determines if composition is enabled.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                return IsCompositionEnabled();
            }
            set
            {
                try
                {
                    // If the native call throws, the request is dropped silently, so reading
                    // Enabled afterwards is the only way to learn whether it took effect.
                    Win32.DwmEnableComposition(value);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// A helper method for determining capabilities on previous versions
        /// of the operating system.
        /// </summary>
        private static bool IsCompositionCapable()
        {
            // pfButtonDown is passed only because the native signature needs it, and its value is
            // ignored. Both flags start false, so a throwing call reports "not capable".
            bool pfButtonDown = false;
            bool pfIsCompositionCapable = false;
            try
            {
                Win32.DwmpIsCompositionCapable(ref pfButtonDown,
                                               ref pfIsCompositionCapable);
            }
            catch (Exception) { }

            return pfIsCompositionCapable;
        }

        /// <summary>
        /// Determines if the Desktop Window Manager (DWM) composition is
        /// enabled.
        /// </summary>
        private static bool IsCompositionEnabled()
        {
            // Stays false when the call throws, so Enabled reads false rather than failing.
            bool dwmEnabled = false;
            try
            {
                Win32.DwmIsCompositionEnabled(out dwmEnabled);
            }
            catch (Exception) { }
            return dwmEnabled;
        }
    }
}
