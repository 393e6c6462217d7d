/*
 * Collects the resource key strings used by the theming code, so the code and the dictionaries
 * that define or consume these resources share one spelling.
 */
namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// Holds only const strings, whose values are copied into each use when compiled, so a changed
    /// value reaches only code rebuilt against it.
    /// </summary>
    internal class ResourcesInfo
    {
        /// <summary>
        /// Each value must match the key under which the resource is declared and looked up,
        /// character for character and including case. ChangeTheme assigns through the indexer, so
        /// a mismatched key quietly adds a new entry and the existing resource keeps its old
        /// colour.
        /// </summary>
        public const string colorbase00000000 = "ColorBase00000000";
        public const string colorbase00FFFFFF = "ColorBase00FFFFFF";
        public const string colorbase16FFFFFF = "ColorBase16FFFFFF";
        public const string colorbase260051A9 = "ColorBase260051A9";
        public const string colorbase26FFFFFF = "ColorBase26FFFFFF";
        public const string colorbase33000000 = "ColorBase33000000";
        public const string colorbase33FFFFFF = "ColorBase33FFFFFF";
        public const string colorbase44FFFFFF = "ColorBase44FFFFFF";
        public const string colorbase66FFFFFF = "ColorBase66FFFFFF";
        public const string colorbaseFF000000 = "ColorBaseFF000000";
        public const string colorbaseFF002446 = "ColorBaseFF002446";
        public const string colorbaseFF004190 = "ColorBaseFF004190";
        public const string colorbaseFF0049AD = "ColorBaseFF0049AD";
        public const string colorbaseFF004AAF = "ColorBaseFF004AAF";
        public const string colorbaseFF0051A9 = "ColorBaseFF0051A9";
        public const string colorbaseFF0072FF = "ColorBaseFF0072FF";
        public const string colorbaseFF032753 = "ColorBaseFF032753";
        public const string colorbaseFF041C36 = "ColorBaseFF041C36";
        public const string colorbaseFF0E2B4E = "ColorBaseFF0E2B4E";
        public const string colorbaseFF111111 = "ColorBaseFF111111";
        public const string colorbaseFF1A549B = "ColorBaseFF1A549B";
        public const string colorbaseFF222222 = "ColorBaseFF222222";
        public const string colorbaseFF333333 = "ColorBaseFF333333";
        public const string colorbaseFF3A444E = "ColorBaseFF3A444E";
        public const string colorbaseFF3A88D7 = "ColorBaseFF3A88D7";
        public const string colorbaseFF454545 = "ColorBaseFF454545";
        public const string colorbaseFF545454 = "ColorBaseFF545454";
        public const string colorbaseFF999999 = "ColorBaseFF999999";
        public const string colorbaseFF9DC9F7 = "ColorBaseFF9DC9F7";
        public const string colorbaseFFBFDEFF = "ColorBaseFFBFDEFF";
        public const string colorbaseFFC0D3E5 = "ColorBaseFFC0D3E5";
        public const string colorbaseFFE3ECF7 = "ColorBaseFFE3ECF7";        
        public const string colorbaseFFFFFFFF = "ColorBaseFFFFFFFF";

        /// <summary>
        /// Keys for layout-size and touch resources; they follow the same exact-match rule as the
        /// colour keys.
        /// </summary>
        public const string layoutvisibilitylarge = "LayoutVisibilityLarge";
        public const string layoutvisibilitymedium = "LayoutVisibilityMedium";
        public const string layoutvisibilitysmall = "LayoutVisibilitySmall";
        /// <summary>
        /// ChangeTheme stores the four ThemeClass colours under these keys as they are, without
        /// deriving anything.
        /// </summary>
        public const string primarybackgroundcolor = "PrimaryBackgroundColor";
        public const string primaryforegroundcolor = "PrimaryForegroundColor";
        public const string secondarybackgroundcolor = "SecondaryBackgroundColor";
        public const string secondaryforegroundcolor = "SecondaryForegroundColor";
        public const string touchpoint1 = "TouchPoint1";
        public const string touchpoint2 = "TouchPoint2";
        public const string touchvisibility = "TouchVisibility";
    }
}
