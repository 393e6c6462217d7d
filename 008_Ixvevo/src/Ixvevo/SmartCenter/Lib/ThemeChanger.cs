/*
 * Turns a ThemeClass into WPF resources. ChangeTheme writes the four theme colours, plus a palette
 * derived from them with ColorUtilities, into a dictionary the caller supplies, under the keys in
 * ResourcesInfo. ChangeDictionary instead builds a whole new dictionary of colours, brushes and a
 * focus style from the secondary background colour alone. It marks that dictionary and swaps it
 * into the application's merged dictionaries in place of the one a previous call added. Both
 * methods are static and share no state; each call recomputes everything from the theme passed in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ixvevo.SmartCenter.Lib
{
    internal class ThemeChanger
    {
        /// <summary>
        /// Assigns through the indexer, so each key is added if missing and replaced if present,
        /// and a repeated call with the same theme leaves the same values. theme and dictionary
        /// must be non-null. Elements using DynamicResource on these keys pick up the new values,
        /// while StaticResource lookups keep what they resolved before.
        /// </summary>
        public static void ChangeTheme(ThemeClass theme, ResourceDictionary dictionary)
        {
            dictionary[ResourcesInfo.primaryforegroundcolor] = theme.PrimaryForegroundColor;
            dictionary[ResourcesInfo.primarybackgroundcolor] = theme.PrimaryBackgroundColor;
            dictionary[ResourcesInfo.secondaryforegroundcolor] = theme.SecondaryForegroundColor;
            dictionary[ResourcesInfo.secondarybackgroundcolor] = theme.SecondaryBackgroundColor;

            // Background-derived entries: two Fade results of the background, the background
            // itself, then six Shade results that all take background and foreground and differ
            // only in the third argument.
            dictionary[ResourcesInfo.colorbase00000000] = ColorUtilities.Fade(theme.PrimaryBackgroundColor, 0);
            dictionary[ResourcesInfo.colorbase33000000] = ColorUtilities.Fade(theme.PrimaryBackgroundColor, 51);
            dictionary[ResourcesInfo.colorbaseFF000000] = theme.PrimaryBackgroundColor;
            dictionary[ResourcesInfo.colorbaseFF111111] = ColorUtilities.Shade(theme.PrimaryBackgroundColor, theme.PrimaryForegroundColor, 17);
            dictionary[ResourcesInfo.colorbaseFF222222] = ColorUtilities.Shade(theme.PrimaryBackgroundColor, theme.PrimaryForegroundColor, 34);
            dictionary[ResourcesInfo.colorbaseFF333333] = ColorUtilities.Shade(theme.PrimaryBackgroundColor, theme.PrimaryForegroundColor, 51);
            dictionary[ResourcesInfo.colorbaseFF454545] = ColorUtilities.Shade(theme.PrimaryBackgroundColor, theme.PrimaryForegroundColor, 69);
            dictionary[ResourcesInfo.colorbaseFF545454] = ColorUtilities.Shade(theme.PrimaryBackgroundColor, theme.PrimaryForegroundColor, 84);
            dictionary[ResourcesInfo.colorbaseFF999999] = ColorUtilities.Shade(theme.PrimaryBackgroundColor, theme.PrimaryForegroundColor, 153);

            // Foreground-derived entries, built like the block above: the foreground itself plus
            // six Fade results of it.
            dictionary[ResourcesInfo.colorbaseFFFFFFFF] = theme.PrimaryForegroundColor;
            dictionary[ResourcesInfo.colorbase66FFFFFF] = ColorUtilities.Fade(theme.PrimaryForegroundColor, 102);
            dictionary[ResourcesInfo.colorbase44FFFFFF] = ColorUtilities.Fade(theme.PrimaryForegroundColor, 68);
            dictionary[ResourcesInfo.colorbase33FFFFFF] = ColorUtilities.Fade(theme.PrimaryForegroundColor, 51);
            dictionary[ResourcesInfo.colorbase26FFFFFF] = ColorUtilities.Fade(theme.PrimaryForegroundColor, 38);
            dictionary[ResourcesInfo.colorbase16FFFFFF] = ColorUtilities.Fade(theme.PrimaryForegroundColor, 22);
            dictionary[ResourcesInfo.colorbase00FFFFFF] = ColorUtilities.Fade(theme.PrimaryForegroundColor, 0);

            // Converted once and reused, so every Blend below starts from the same HSL form of the
            // secondary background; the secondary foreground is stored above but feeds none of the
            // derived entries.
            ColorUtilities.HSLColor hslsecbg = ColorUtilities.ToHSL(theme.SecondaryBackgroundColor);

            // Fades the same Blend result that the next line stores unfaded, so both entries come
            // from one base colour; keep their Blend arguments in step when changing either.
            dictionary[ResourcesInfo.colorbase260051A9] = ColorUtilities.Fade(ColorUtilities.Blend(hslsecbg, 255, 84), 38);
            dictionary[ResourcesInfo.colorbaseFF0051A9] = ColorUtilities.Blend(hslsecbg, 255, 84);
            dictionary[ResourcesInfo.colorbaseFF002446] = ColorUtilities.Blend(hslsecbg, 255, 35);
            dictionary[ResourcesInfo.colorbaseFF004190] = ColorUtilities.Blend(hslsecbg, 255, 72);
            dictionary[ResourcesInfo.colorbaseFF004AAF] = ColorUtilities.Blend(hslsecbg, 255, 88);
            dictionary[ResourcesInfo.colorbaseFF0072FF] = ColorUtilities.Blend(hslsecbg, 255, 128);
            dictionary[ResourcesInfo.colorbaseFF032753] = ColorUtilities.Blend(hslsecbg, 237, 43);
            dictionary[ResourcesInfo.colorbaseFF0E2B4E] = ColorUtilities.Blend(hslsecbg, 177, 46);
            dictionary[ResourcesInfo.colorbaseFF1A549B] = ColorUtilities.Blend(hslsecbg, 182, 90);
            dictionary[ResourcesInfo.colorbaseFF3A444E] = ColorUtilities.Blend(hslsecbg, 37, 68);
            dictionary[ResourcesInfo.colorbaseFF3A88D7] = ColorUtilities.Blend(hslsecbg, 169, 136);
            dictionary[ResourcesInfo.colorbaseFF9DC9F7] = ColorUtilities.Blend(hslsecbg, 217, 202);
            dictionary[ResourcesInfo.colorbaseFFC0D3E5] = ColorUtilities.Blend(hslsecbg, 106, 210);
            dictionary[ResourcesInfo.colorbaseFFE3ECF7] = ColorUtilities.Blend(hslsecbg, 142, 237);
            dictionary[ResourcesInfo.colorbaseFFBFDEFF] = ColorUtilities.Blend(hslsecbg, 255, 223);
            dictionary[ResourcesInfo.colorbaseFF0049AD] = ColorUtilities.Blend(hslsecbg, 255, 86);
            dictionary[ResourcesInfo.colorbaseFF041C36] = ColorUtilities.Blend(hslsecbg, 220, 29);
        }

        /// <summary>
        /// Needs Application.Current to be set and reads only SecondaryBackgroundColor from theme.
        /// Every call creates fresh colour, brush and style objects, so elements that look them up
        /// dynamically switch to the new objects.
        /// </summary>
        public static void ChangeDictionary(ThemeClass theme)
        {
            ColorUtilities.HSLColor hslsecbg = ColorUtilities.ToHSL(theme.SecondaryBackgroundColor);
            // These two colours are fixed and do not depend on the theme: the transparent one ends
            // the progress brush, and the other starts the mouse-over gradient.
            var NoirTransparent = (Color)ColorConverter.ConvertFromString("#00000000");
            var NoirButtonMouseOverGradientStartColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            // From here to NoirButtonMouseDownGradientEndColor the Blend arguments match those in
            // ChangeTheme, so one theme gives the same colours under both sets of keys.
            var NoirProgressFillColor2 = ColorUtilities.Fade(ColorUtilities.Blend(hslsecbg, 255, 84), 38);
            var NoirProgressFillColor1 = ColorUtilities.Blend(hslsecbg, 255, 84);
            var NoirButtonMouseOverGradientEndColor = ColorUtilities.Blend(hslsecbg, 255, 35);
            var NoirButtonFocusStartColor = ColorUtilities.Blend(hslsecbg, 255, 72);
            var NoirRadioMouseDownGradientStartColor = ColorUtilities.Blend(hslsecbg, 255, 88);
            var NoirInsertionHintBackgroundColor = ColorUtilities.Blend(hslsecbg, 255, 128);
            var NoirRadioMouseDownGradientEndColor = ColorUtilities.Blend(hslsecbg, 237, 43);
            var NoirInsertionHintStrokeColor = ColorUtilities.Blend(hslsecbg, 177, 46);
            var NoirButtonFocusEndColor = ColorUtilities.Blend(hslsecbg, 182, 90);
            var NoirHaloColor = ColorUtilities.Blend(hslsecbg, 37, 68);
            var NoirControlCheckboxStrokeColor = ColorUtilities.Blend(hslsecbg, 169, 136);
            var NoirControlCheckboxFillEndColor = ColorUtilities.Blend(hslsecbg, 217, 202);
            var NoirToolTipForegroundColor = ColorUtilities.Blend(hslsecbg, 106, 210);
            var NoirControlCheckboxFillStartColor = ColorUtilities.Blend(hslsecbg, 142, 237);
            var NoirMediaPlateStatusColor = ColorUtilities.Blend(hslsecbg, 255, 223);
            var NoirButtonMouseDownGradientStartColor = ColorUtilities.Blend(hslsecbg, 255, 86);
            var NoirButtonMouseDownGradientEndColor = ColorUtilities.Blend(hslsecbg, 220, 29);
            // These four have no counterpart in ChangeTheme, and
            // NoirListBoxSelectedBackgroundEndColor repeats the arguments of
            // NoirButtonMouseDownGradientStartColor, so it gets the same colour.
            var NoirVolumeControlButtonBorderFillColor = ColorUtilities.Blend(hslsecbg, 255, 59);
            var NoirListBoxSelectedStrokeStartColor = ColorUtilities.Blend(hslsecbg, 157, 70);
            var NoirListBoxSelectedStrokeEndColor = ColorUtilities.Blend(hslsecbg, 151, 118);
            var NoirListBoxSelectedBackgroundStartColor = ColorUtilities.Blend(hslsecbg, 250, 50);
            var NoirListBoxSelectedBackgroundEndColor = ColorUtilities.Blend(hslsecbg, 255, 86);

            var newdictionary = new ResourceDictionary();

            // BeginInit holds off initialisation until EndInit below, so every entry is in place
            // before the dictionary is completed.
            newdictionary.BeginInit();
            // Marker entry: the search at the end finds a dictionary from an earlier call by this
            // key. Without it each call would append another dictionary instead of replacing the
            // old one.
            newdictionary.Add("ThemeDictionaryMerged", true);
            // Add throws on a duplicate key, so any entry added here needs a key not already used
            // in this dictionary.
            newdictionary.Add("NoirTransparent", NoirTransparent);
            newdictionary.Add("NoirButtonMouseOverGradientStartColor", NoirButtonMouseOverGradientStartColor);
            newdictionary.Add("NoirProgressFillColor2", NoirProgressFillColor2);
            newdictionary.Add("NoirProgressFillColor1", NoirProgressFillColor1);
            newdictionary.Add("NoirButtonMouseOverGradientEndColor", NoirButtonMouseOverGradientEndColor);
            newdictionary.Add("NoirButtonFocusStartColor", NoirButtonFocusStartColor);
            newdictionary.Add("NoirRadioMouseDownGradientStartColor", NoirRadioMouseDownGradientStartColor);
            newdictionary.Add("NoirInsertionHintBackgroundColor", NoirInsertionHintBackgroundColor);
            newdictionary.Add("NoirRadioMouseDownGradientEndColor", NoirRadioMouseDownGradientEndColor);
            newdictionary.Add("NoirInsertionHintStrokeColor", NoirInsertionHintStrokeColor);
            newdictionary.Add("NoirButtonFocusEndColor", NoirButtonFocusEndColor);
            newdictionary.Add("NoirHaloColor", NoirHaloColor);
            newdictionary.Add("NoirControlCheckboxStrokeColor", NoirControlCheckboxStrokeColor);
            newdictionary.Add("NoirControlCheckboxFillEndColor", NoirControlCheckboxFillEndColor);
            newdictionary.Add("NoirToolTipForegroundColor", NoirToolTipForegroundColor);
            newdictionary.Add("NoirControlCheckboxFillStartColor", NoirControlCheckboxFillStartColor);
            newdictionary.Add("NoirMediaPlateStatusColor", NoirMediaPlateStatusColor);
            newdictionary.Add("NoirButtonMouseDownGradientStartColor", NoirButtonMouseDownGradientStartColor);
            newdictionary.Add("NoirButtonMouseDownGradientEndColor", NoirButtonMouseDownGradientEndColor);
            newdictionary.Add("NoirVolumeControlButtonBorderFillColor", NoirVolumeControlButtonBorderFillColor);
            newdictionary.Add("NoirListBoxSelectedStrokeStartColor", NoirListBoxSelectedStrokeStartColor);
            newdictionary.Add("NoirListBoxSelectedStrokeEndColor", NoirListBoxSelectedStrokeEndColor);
            newdictionary.Add("NoirListBoxSelectedBackgroundStartColor", NoirListBoxSelectedBackgroundStartColor);
            newdictionary.Add("NoirListBoxSelectedBackgroundEndColor", NoirListBoxSelectedBackgroundEndColor);

            //brushes

            newdictionary.Add("NoirHaloBrush", new SolidColorBrush(NoirHaloColor));
            newdictionary.Add("NoirMediaPlateStatusBrush", new SolidColorBrush(NoirMediaPlateStatusColor));
            newdictionary.Add("NoirToolTipForegroundBrush", new SolidColorBrush(NoirToolTipForegroundColor));
            newdictionary.Add("NoirControlCheckboxStrokeBrush", new SolidColorBrush(NoirControlCheckboxStrokeColor));
            newdictionary.Add("NoirInsertionHintStrokeBrush", new SolidColorBrush(NoirInsertionHintStrokeColor));
            newdictionary.Add("NoirInsertionHintBackgroundBrush", new SolidColorBrush(NoirInsertionHintBackgroundColor));
            newdictionary.Add("NoirVolumeControlButtonBorderFillBrush", new SolidColorBrush(NoirVolumeControlButtonBorderFillColor));

            // Stops at 0, 0.4, 0.6 and 1: the start colour fills the first 40%, the two colours
            // blend between 0.4 and 0.6, and the end colour fills the rest, along the diagonal
            // from (0,0) to (1,1).
            var NoirButtonFocusStartColorGradientStop = new GradientStop(NoirButtonFocusStartColor, 0);
            var NoirButtonFocusStartColorGradientStop1 = new GradientStop(NoirButtonFocusStartColor, 0.4);
            var NoirButtonFocusEndColorGradientStop = new GradientStop(NoirButtonFocusEndColor, 0.6);
            var NoirButtonFocusEndColorGradientStop1 = new GradientStop(NoirButtonFocusEndColor, 1);
            var NoirButtonFocusBrushGradientStopCollection = new GradientStopCollection();
            NoirButtonFocusBrushGradientStopCollection.Add(NoirButtonFocusStartColorGradientStop);
            NoirButtonFocusBrushGradientStopCollection.Add(NoirButtonFocusStartColorGradientStop1);
            NoirButtonFocusBrushGradientStopCollection.Add(NoirButtonFocusEndColorGradientStop);
            NoirButtonFocusBrushGradientStopCollection.Add(NoirButtonFocusEndColorGradientStop1);
            var NoirButtonFocusBrush = new LinearGradientBrush(NoirButtonFocusBrushGradientStopCollection, new Point(0, 0), new Point(1, 1));
            newdictionary.Add("NoirButtonFocusBrush", NoirButtonFocusBrush);

            // Two stops share offset 0.7, which gives a hard edge. The fill runs left to right
            // from NoirProgressFillColor1 to NoirProgressFillColor2 over the first 70%, then jumps
            // to NoirTransparent, which holds to the right end because no stop follows it.
            var NoirProgressFillColorGradientStop = new GradientStop(NoirProgressFillColor1, 0);
            var NoirProgressFillColorGradientStop1 = new GradientStop(NoirProgressFillColor2, 0.7);
            var NoirProgressFillColorGradientStop2 = new GradientStop(NoirTransparent, 0.7);
            var NoirProgressFillBrushGradientStopCollection = new GradientStopCollection();
            NoirProgressFillBrushGradientStopCollection.Add(NoirProgressFillColorGradientStop);
            NoirProgressFillBrushGradientStopCollection.Add(NoirProgressFillColorGradientStop1);
            NoirProgressFillBrushGradientStopCollection.Add(NoirProgressFillColorGradientStop2);
            var NoirProgressFillBrush = new LinearGradientBrush(NoirProgressFillBrushGradientStopCollection, new Point(0, 0), new Point(1, 0));
            newdictionary.Add("NoirProgressFillBrush", NoirProgressFillBrush);

            // The points (0,0) to (0,1) make this brush and the two button gradients below run top
            // to bottom.
            var NoirControlCheckboxFillStartColorGradientStop = new GradientStop(NoirControlCheckboxFillStartColor, 0);
            var NoirControlCheckboxFillEndColorGradientStop = new GradientStop(NoirControlCheckboxFillEndColor, 1);
            var NoirControlCheckboxFillBrushGradientStopCollection = new GradientStopCollection();
            NoirControlCheckboxFillBrushGradientStopCollection.Add(NoirControlCheckboxFillStartColorGradientStop);
            NoirControlCheckboxFillBrushGradientStopCollection.Add(NoirControlCheckboxFillEndColorGradientStop);
            var NoirControlCheckboxFillBrush = new LinearGradientBrush(NoirControlCheckboxFillBrushGradientStopCollection, new Point(0, 0), new Point(0, 1));
            newdictionary.Add("NoirControlCheckboxFillBrush", NoirControlCheckboxFillBrush);

            var NoirButtonMouseOverGradientStartColorGradientStop = new GradientStop(NoirButtonMouseOverGradientStartColor, 0);
            var NoirButtonMouseOverGradientEndColorGradientStop = new GradientStop(NoirButtonMouseOverGradientEndColor, 1);
            var NoirButtonMouseOverGradientBrushGradientStopCollection = new GradientStopCollection();
            NoirButtonMouseOverGradientBrushGradientStopCollection.Add(NoirButtonMouseOverGradientStartColorGradientStop);
            NoirButtonMouseOverGradientBrushGradientStopCollection.Add(NoirButtonMouseOverGradientEndColorGradientStop);
            var NoirButtonMouseOverGradientBrush = new LinearGradientBrush(NoirButtonMouseOverGradientBrushGradientStopCollection, new Point(0, 0), new Point(0, 1));
            newdictionary.Add("NoirButtonMouseOverGradient", NoirButtonMouseOverGradientBrush);

            var NoirButtonMouseDownGradientStartColorGradientStop = new GradientStop(NoirButtonMouseDownGradientStartColor, 0);
            var NoirButtonMouseDownGradientEndColorGradientStop = new GradientStop(NoirButtonMouseDownGradientEndColor, 1);
            var NoirButtonMouseDownGradientBrushGradientStopCollection = new GradientStopCollection();
            NoirButtonMouseDownGradientBrushGradientStopCollection.Add(NoirButtonMouseDownGradientStartColorGradientStop);
            NoirButtonMouseDownGradientBrushGradientStopCollection.Add(NoirButtonMouseDownGradientEndColorGradientStop);
            var NoirButtonMouseDownGradientBrush = new LinearGradientBrush(NoirButtonMouseDownGradientBrushGradientStopCollection, new Point(0, 0), new Point(0, 1));
            newdictionary.Add("NoirButtonMouseDownGradient", NoirButtonMouseDownGradientBrush);

            // The first stop sits at 0.5, so the inner half of the radius is solid start colour
            // and the blend to the end colour covers only the outer half; the default centre and
            // radius are used.
            var NoirRadioMouseDownGradientStartColorGradientStop = new GradientStop(NoirRadioMouseDownGradientStartColor, 0.5);
            var NoirRadioMouseDownGradientEndColorGradientStop = new GradientStop(NoirRadioMouseDownGradientEndColor, 1);
            var NoirRadioMouseDownGradientBrushGradientStopCollection = new GradientStopCollection();
            NoirRadioMouseDownGradientBrushGradientStopCollection.Add(NoirRadioMouseDownGradientStartColorGradientStop);
            NoirRadioMouseDownGradientBrushGradientStopCollection.Add(NoirRadioMouseDownGradientEndColorGradientStop);
            var NoirRadioMouseDownGradientBrush = new RadialGradientBrush(NoirRadioMouseDownGradientBrushGradientStopCollection);
            newdictionary.Add("NoirRadioMouseDownGradient", NoirRadioMouseDownGradientBrush);

            var NoirListBoxSelectedStrokeGradientStopGradientStop = new GradientStop(NoirListBoxSelectedStrokeStartColor, 0);
            var NoirListBoxSelectedStrokeEndColorGradientStop = new GradientStop(NoirListBoxSelectedStrokeEndColor, 1);
            var NoirListBoxSelectedStrokeGradientStopCollection = new GradientStopCollection();
            NoirListBoxSelectedStrokeGradientStopCollection.Add(NoirListBoxSelectedStrokeGradientStopGradientStop);
            NoirListBoxSelectedStrokeGradientStopCollection.Add(NoirListBoxSelectedStrokeEndColorGradientStop);
            // The start and end points lie just outside 0..1 vertically, so the gradient's two
            // ends fall beyond the element and only its middle part shows.
            var NoirListBoxSelectedStrokeGradientStop = new LinearGradientBrush(NoirListBoxSelectedStrokeGradientStopCollection, new Point(0.5, -0.065), new Point(0.5, 1.097));
            newdictionary.Add("NoirListBoxSelectedStrokeGradient", NoirListBoxSelectedStrokeGradientStop);

            var NoirListBoxSelectedBackgroundStartColorGradientStop = new GradientStop(NoirListBoxSelectedBackgroundStartColor, 0);
            var NoirListBoxSelectedBackgroundEndColorGradientStop = new GradientStop(NoirListBoxSelectedBackgroundEndColor, 1);
            var NoirListBoxSelectedBackgroundGradientStopCollection = new GradientStopCollection();
            NoirListBoxSelectedBackgroundGradientStopCollection.Add(NoirListBoxSelectedBackgroundStartColorGradientStop);
            NoirListBoxSelectedBackgroundGradientStopCollection.Add(NoirListBoxSelectedBackgroundEndColorGradientStop);
            var NoirListBoxSelectedBackgroundGradientStop = new LinearGradientBrush(NoirListBoxSelectedBackgroundGradientStopCollection, new Point(0.5, -0.065), new Point(0.5, 1.097));
            newdictionary.Add("NoirListBoxSelectedBackgroundGradient", NoirListBoxSelectedBackgroundGradientStop);

            // Template for a focus outline: one rounded rectangle stroked with
            // NoirButtonFocusBrush and pushed 2 units outside the control by the negative margin.
            var str = @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" ><Border><Rectangle Margin=""-2"" Stroke=""{DynamicResource NoirButtonFocusBrush}"" StrokeThickness=""2"" RadiusX=""7"" RadiusY=""7"" SnapsToDevicePixels=""True""/></Border></ControlTemplate>";
            // The DynamicResource reference in this XAML is resolved when the template is applied,
            // so it finds NoirButtonFocusBrush in whichever dictionary holds it then, including
            // this one once it is merged.
            var contTemp = (ControlTemplate)XamlReader.Load(new System.Xml.XmlTextReader(new System.IO.StringReader(str)));

            // The Style targets Control and sets only Template, so whatever uses the
            // NoirButtonFocusVisual key draws that outline in place of its own template.
            var setter = new Setter(Control.TemplateProperty, contTemp);
            var visual = new Style(typeof(Control));
            visual.Setters.Add(setter);
            newdictionary.Add("NoirButtonFocusVisual", visual);

            newdictionary.EndInit();

            // Finds the first merged dictionary that carries the marker key; index stays -1 when
            // none does, as on the first call.
            int index = -1;
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Contains("ThemeDictionaryMerged"))
                {
                    index = i;
                    break;
                }
            }

            // Replacing in place keeps the theme dictionary at its old position, so lookup order
            // among merged dictionaries stays the same and old and new never coexist. On first use
            // it is appended last, and since later merged dictionaries win on duplicate keys, its
            // entries override same-named keys in earlier ones.
            if (index >= 0)
            {
                Application.Current.Resources.MergedDictionaries[index] = newdictionary;
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(newdictionary);
            }
        }
    }
}
