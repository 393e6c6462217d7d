/*
 * Holds a shortcut's description, target executable, arguments and icon path as settable strings,
 * with no logic of its own.
 */
namespace ixvevo.SmartCenter.AppManagement
{
    public class ShortcutInfo
    {
        public string description { get; set; }
        public string exePath { get; set; }
        public string arguments { get; set; }
        public string iconPath { get; set; }
    }
}
