namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// Settings that change how the shell looks and behaves, shared by the shell and the library.
    /// Each starts at its type's default until the shell sets it. The shell sets none, so UiMode
    /// starts as PelnoRexPro: the carousel of all tiles, with the smartlet manager started.
    /// </summary>
    public static class UserInterfaceOverridesAndCustomizations
    {
        public static UiMode UiMode { get; set; } = UiMode.PelnoRexPro;

        public static CarouselRowMode CarouselRowMode { get; set; }

        public static bool HideCloseButton { get; set; }

        public static bool HideMinimizeButton { get; set; }

        public static bool HidePersonalizeButton { get; set; }

        /// <summary>
        /// Name of the folder under ...\SmartCenter\Sounds that SoundManager plays from.
        /// </summary>
        public static string SoundFamily { get; set; }

        /// <summary>
        /// Name of the parallax background used while the store names none.
        /// </summary>
        public static string FactorySelectedParallaxBackground { get; set; }

        public static bool IgnoreExtendedMonitorSetting { get; set; }

        public static bool UseMaxInteractiveSize { get; set; }

        public static bool SuppressAutomation { get; set; }
    }
}
