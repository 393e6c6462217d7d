/*
 * Holds the string keys of the application's theme resources as constants, so code that looks up a
 * brush, color or visual by key can use a checked member instead of a typed string. Each
 * constant's name is the all-lowercase spelling of its value. Only the value takes part in a
 * lookup, and string keys in a ResourceDictionary match case-sensitively, so the value's casing
 * must agree with the key in the XAML.
 */
using System.Collections.Generic;

namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// Declared without an access modifier, so it is internal and only code in the same assembly
    /// can use it; because these are const, their values are copied into each caller when that
    /// caller compiles.
    /// </summary>
    class DictionaryInfo
    {
        //Dictionary names
        public const string themedictionarymerged = "ThemeDictionaryMerged";

        //Control
        public const string noirbuttonfocusbrush = "NoirButtonFocusBrush";
        /// <summary>
        /// Button keys come in groups: the focus brush, colors and visual, then a gradient with its
        /// start and end colors for mouse-down and again for mouse-over.
        /// </summary>
        public const string noirbuttonfocusendcolor = "NoirButtonFocusEndColor";
        public const string noirbuttonfocusstartcolor = "NoirButtonFocusStartColor";
        public const string noirbuttonfocusvisual = "NoirButtonFocusVisual";
        public const string noirbuttonmousedowngradient = "NoirButtonMouseDownGradient";
        public const string noirbuttonmousedowngradientendcolor = "NoirButtonMouseDownGradientEndColor";
        public const string noirbuttonmousedowngradientstartcolor = "NoirButtonMouseDownGradientStartColor";
        public const string noirbuttonmouseovergradient = "NoirButtonMouseOverGradient";
        public const string noirbuttonmouseovergradientendcolor = "NoirButtonMouseOverGradientEndColor";
        public const string noirbuttonmouseovergradientstartcolor = "NoirButtonMouseOverGradientStartColor";

        /// <summary>
        /// From here on, keys mostly pair a brush or gradient with the color or colors of the same
        /// prefix, for example noirhalobrush with noirhalocolor.
        /// </summary>
        public const string noircontrolcheckboxfillbrush = "NoirControlCheckboxFillBrush";
        public const string noircontrolcheckboxfillendcolor = "NoirControlCheckboxFillEndColor";
        public const string noircontrolcheckboxfillstartcolor = "NoirControlCheckboxFillStartColor";
        public const string noircontrolcheckboxstrokebrush = "NoirControlCheckboxStrokeBrush";
        public const string noircontrolcheckboxstrokecolor = "NoirControlCheckboxStrokeColor";
        public const string noirhalobrush = "NoirHaloBrush";
        public const string noirhalocolor = "NoirHaloColor";
        public const string noirinsertionhintbackgroundbrush = "NoirInsertionHintBackgroundBrush";
        public const string noirinsertionhintbackgroundcolor = "NoirInsertionHintBackgroundColor";
        public const string noirinsertionhintstrokebrush = "NoirInsertionHintStrokeBrush";
        public const string noirinsertionhintstrokecolor = "NoirInsertionHintStrokeColor";
        public const string noirlistboxselectedbackgroundendcolor = "NoirListBoxSelectedBackgroundEndColor";
        public const string noirlistboxselectedbackgroundgradient = "NoirListBoxSelectedBackgroundGradient";
        public const string noirlistboxselectedbackgroundstartcolor = "NoirListBoxSelectedBackgroundStartColor";
        public const string noirlistboxselectedstrokeendcolor = "NoirListBoxSelectedStrokeEndColor";
        public const string noirlistboxselectedstrokegradient = "NoirListBoxSelectedStrokeGradient";
        public const string noirlistboxselectedstrokestartcolor = "NoirListBoxSelectedStrokeStartColor";
        public const string noirmediaplatestatusbrush = "NoirMediaPlateStatusBrush";
        public const string noirmediaplatestatuscolor = "NoirMediaPlateStatusColor";
        public const string noirprogressfillbrush = "NoirProgressFillBrush";
        /// <summary>
        /// The progress fill colors are numbered 1 and 2 rather than named start and end.
        /// </summary>
        public const string noirprogressfillcolor1 = "NoirProgressFillColor1";
        public const string noirprogressfillcolor2 = "NoirProgressFillColor2";
        public const string noirradiomousedowngradient = "NoirRadioMouseDownGradient";
        public const string noirradiomousedowngradientendcolor = "NoirRadioMouseDownGradientEndColor";
        public const string noirradiomousedowngradientstartcolor = "NoirRadioMouseDownGradientStartColor";
        public const string noirtooltipforegroundbrush = "NoirToolTipForegroundBrush";
        public const string noirtooltipforegroundcolor = "NoirToolTipForegroundColor";
        public const string noirtransparent = "NoirTransparent";
        public const string noirvolumecontrolbuttonborderfillbrush = "NoirVolumeControlButtonBorderFillBrush";
        public const string noirvolumecontrolbuttonborderfillcolor = "NoirVolumeControlButtonBorderFillColor";
    }
}
