using System.Windows;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter.Controls {
    /// <summary>
    /// None is 0, so an unset value reads as None.
    /// </summary>
    public enum EditTileControlAction : uint {
        None = 0,
        Change,
        New
    }

    /// <summary>
    /// Undefined is first, so a default value is Undefined.
    /// </summary>
    public enum UserInputType {
        Undefined, MouseWheel, MouseLeftButtonUp, Keyboard
    }

    public enum SettingsTab {
        ManageTiles,
        Backgrounds,
        Preferences,
        Advanced,
        About
    }
}
