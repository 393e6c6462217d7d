/*
 * Enumerations for where a hosted card sits and what kind of entry an app is; XmlSerializer writes
 * them by member name, so renaming a member breaks saved files.
 */
namespace RegisterSmartCenterApp
{
    public enum InfoViewSection
    {
        /// <summary>
        /// The card is hosted at bottom section(BottomCard) or full screen(FullScreenCard)
        /// </summary>
        Bottom,

        /// <summary>
        /// The card is hosted at top section.
        /// </summary>
        Top,

        /// <summary>
        /// The card is hosted at free section.
        /// </summary>
        Free
    }

    public enum AppType
    {
        InfoView,

        ShortcutToExe,

        ShortcutToWeb,

        ShortcutToRss
    }
}
