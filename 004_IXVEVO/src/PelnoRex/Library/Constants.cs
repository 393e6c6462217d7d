using System;
using System.Windows;



namespace IXVEVO.PelnoRex.Library
{
    namespace SCHelpers
    {
        internal class ApplicationInfo
        {
            public const string Directory = "MellaDor\\PelnoRex\\SmartCenter";

            public const string Chromeless = "chromeless";
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System.Windows.Media;

    public class ColorUtilities
    {
        /// <summary>
        /// Keeps alpha and hue, scales saturation by saturation/255 and replaces lightness. For
        /// example, S=200 with saturation=128 gives 200*128/255 ≈ 100.4, which rounds to 100.
        /// </summary>
        public static Color Blend(HSLColor hsl, byte saturation, byte lightness)
        {
            HSLColor blended = new HSLColor
                                   (
                                   hsl.A,
                                   hsl.H,
                                   Convert.ToByte(Convert.ToSingle(hsl.S) * (Convert.ToSingle(saturation) / Convert.ToSingle(255))),
                                   lightness
                                   );

            return FromHSL(blended);
        }

        /// <summary>
        /// Every channel is scaled to 0–255, hue included. For example, 120° becomes 120/360*255 =
        /// 85. Convert.ToByte rounds to the nearest value rather than truncating.
        /// </summary>
        public static HSLColor ToHSL(Color rgb)
        {
            System.Drawing.Color rgbSys = System.Drawing.Color.FromArgb(Convert.ToInt32(rgb.A), Convert.ToInt32(rgb.R), Convert.ToInt32(rgb.G), Convert.ToInt32(rgb.B));
            return HSLColor.FromAhsl(rgbSys.A, Convert.ToByte((rgbSys.GetHue()/360.0f)*255.0f), Convert.ToByte((rgbSys.GetSaturation()/1.0f)*255.0f), Convert.ToByte((rgbSys.GetBrightness()/1.0f)*255.0f));
        }
        public static Color FromHSL(HSLColor hsl)
        {
            byte alpha = hsl.A;
            // Inverse of ToHSL's scaling: a byte of 85 gives 120°, and 255 gives 360°.
            float hue = Convert.ToSingle(hsl.H) / 255f * 360;
            float saturation = Convert.ToSingle(hsl.S) / 255f;
            float luminterminance = Convert.ToSingle(hsl.L) / 255f;

            if (0 > alpha || 255 < alpha || 0f > hue || 360f < hue || 0f > saturation || 1f < saturation || 0f > luminterminance || 1f < luminterminance)
            {
                return (Color)ColorConverter.ConvertFromString("#00000000");
            }
            // With no saturation the result is a grey whose three channels all equal the
            // lightness.
            if (0f == saturation)
            {
                return Color.FromArgb
                (
                    alpha,
                    Convert.ToByte(luminterminance * 255),
                    Convert.ToByte(luminterminance * 255),
                    Convert.ToByte(luminterminance * 255)
                );
            }
            float max, mid, min;
            // These are the largest and smallest channel values. For L=0.75 and S=0.5, max =
            // 0.75-0.375+0.5 = 0.875 and min = 0.75+0.375-0.5 = 0.625.
            if (0.5 < luminterminance)
            {
                max = luminterminance - (luminterminance * saturation) + saturation;
                min = luminterminance + (luminterminance * saturation) - saturation;
            }
            else
            {
                max = luminterminance + (luminterminance * saturation);
                min = luminterminance - (luminterminance * saturation);
            }
            // Each 60° sector gives a sextant from 0 to 5. Hue exactly 360 gives 6, which reaches
            // the default case and produces the same colour as 0°.
            int sextant = (int)Math.Floor(hue / 60f);
            // Hues in [300,360) are shifted negative so that sextant 5 measures its distance from
            // 360° rather than 300°.
            if (300f <= hue)
            {
                hue -= 360f;
            }
            hue /= 60f;
            // Subtracts the nearest even-sextant boundary (0, 2 or 4), leaving hue in [0,1) for
            // even sextants and [-1,0) for odd ones. Hue byte 128 is 180.7°: sextant 3, offset 4,
            // so hue becomes about -0.99.
            hue -= 2f * (float)Math.Floor((sextant + 1f) % 6f / 2f);
            // Even sextants have a rising middle channel and odd ones a falling one, so both
            // branches stay between min and max.
            if (0 == sextant % 2)
            {
                mid = hue * (max - min) + min;
            }
            else
            {
                mid = min - hue * (max - min);
            }
            // All three values lie in [0,1], so scaling by 255 stays within byte range.
            byte iMax = Convert.ToByte(max * 255);
            byte iMid = Convert.ToByte(mid * 255);
            byte iMin = Convert.ToByte(min * 255);
            // Decides which of red, green and blue gets max, mid and min for each sextant.
            switch (sextant)
            {
                case 1:
                    return Color.FromArgb(alpha, iMid, iMax, iMin);
                case 2:
                    return Color.FromArgb(alpha, iMin, iMax, iMid);
                case 3:
                    return Color.FromArgb(alpha, iMin, iMid, iMax);
                case 4:
                    return Color.FromArgb(alpha, iMid, iMin, iMax);
                case 5:
                    return Color.FromArgb(alpha, iMax, iMin, iMid);
                default:
                    return Color.FromArgb(alpha, iMax, iMid, iMin);
            }
        }
        /// <summary>
        /// Replaces only alpha; red, green and blue are kept unchanged.
        /// </summary>
        public static Color Fade(Color color, byte alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }
        /// <summary>
        /// Linear blend in which by=0 returns from and by=255 returns to. With from R=200, to R=100
        /// and by=51, the weights are 0.8 and 0.2, giving 180. The cast truncates fractions.
        /// </summary>
        public static Color Shade(Color from, Color to, byte by)
        {
            double shadeFrom = by / 255.0;
            double shadeTo = 1.0 - shadeFrom;
            byte alpha = (byte)((shadeTo * from.A) + (shadeFrom * to.A));
            byte red = (byte)((shadeTo * from.R) + (shadeFrom * to.R));
            byte green = (byte)((shadeTo * from.G) + (shadeFrom * to.G));
            byte blue = (byte)((shadeTo * from.B) + (shadeFrom * to.B));
            return Color.FromArgb(alpha, red, green, blue);
        }
        /// <summary>
        /// All four channels use 0–255, with hue 255 standing for 360°.
        /// </summary>
        public class HSLColor
        {
            private byte a;
            private byte h;
            private byte s;
            private byte l;
            public byte A
            {
                get
                {
                    return a;
                }
                set
                {
                    a = value;
                }
            }
            public byte H
            {
                get
                {
                    return h;
                }
                set
                {
                    h = value;
                }
            }
            public byte S
            {
                get
                {
                    return s;
                }
                set
                {
                    s = value;
                }
            }
            public byte L
            {
                get
                {
                    return l;
                }
                set
                {
                    l = value;
                }
            }
            public HSLColor(byte a, byte h, byte s, byte l)
            {
                this.a = a;
                this.h = h;
                this.s = s;
                this.l = l;
            }
            public static HSLColor FromAhsl(byte a, byte h, byte s, byte l)
            {
                return new HSLColor(a, h, s, l);
            }
            public override string ToString()
            {
                // Hex digits are not zero-padded, so a channel below 16 prints as a single digit
                // and the string length varies.
                return "#" + a.ToString("X") + h.ToString("X") + s.ToString("X") + l.ToString("X");
            }
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    internal class DictionaryInfo
    {
        public const string ThemeDictionaryMerged = "ThemeDictionaryMerged";

        public const string BackgroundPicture = "BackgroundPicture";

        public const string BackgroundBrush = "BackgroundBrush";
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    public class LayoutClass
    {
        private bool valid;

        private LayoutState state;

        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }
        public LayoutState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
        public LayoutClass()
        {
            this.state = LayoutState.Idle;
        }
        /// <summary>
        /// Uses the same two fields as Equals, so equal layouts always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.valid.GetHashCode() ^ this.state.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so an instance of a subclass never equals a base
            // instance.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            LayoutClass layout = (LayoutClass)obj;
            return this.valid == layout.Valid && this.state == layout.State;
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    public class LayoutChangedArgs : EventArgs
    {
        private LayoutClass layout;
        public LayoutChangedArgs()
        {
            this.layout = new LayoutClass();
        }
        public LayoutClass Layout
        {
            get
            {
                return layout;
            }
            set
            {
                layout = value;
            }
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    internal class LayoutInfo
    {
        public const double MaximumSmall = 0.3;

        public const double MaximumMedium = 0.68295;

        public const double MaximumWideInteractive = 0.9;
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    using System.Xml.Serialization;
    using Ixvevo.PelnoRex.UI.Model.Messages;
    
    /// <summary>
    /// Public fields are written by XmlSerializer as child elements named after the fields.
    /// </summary>
    [Serializable()]
    public class Message
    {
        public string Text;

        public string Title;

        public string Icon;

        public string Expiration;

        public AlertPriority Priority;

        public TsAction Action;

        /// <summary>
        /// Set by the sender once every value is filled in; it is not written to the file.
        /// </summary>
        [XmlIgnore]
        public bool Valid;
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    public class MessageClass
    {
        private bool valid;

        private string expiration;

        private string icon;

        private string title;

        private string text;

        public MessageClass()
        {
            this.valid = false;
            this.expiration = string.Empty;

            this.icon = string.Empty;
            this.title = string.Empty;
            this.text = string.Empty;
        }
        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }
        public string Expiration
        {
            get
            {
                return expiration;
            }
            set
            {
                expiration = value;
            }
        }
        public string Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
            }
        }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        public override int GetHashCode()
        {
            // Every string field must be non-null. The constructor sets them to empty strings, but
            // the setters accept null, and a null field makes this throw.
            return this.valid.GetHashCode() ^ this.expiration.GetHashCode() ^ this.icon.GetHashCode() ^ this.title.GetHashCode() ^ this.text.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            MessageClass message = (MessageClass)obj;
            // String == is an ordinal, case-sensitive comparison.
            return this.valid == message.Valid && this.expiration == message.Expiration && this.icon == message.Icon && this.title == message.Title && this.text == message.Text;
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;

    public class MessageEventArgs : EventArgs
    {
        private Message message;
        public MessageEventArgs()
        {
            this.message = new Message();
        }
        public Message Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    internal class MessageInfo
    {
        public const string Subdirectory = "Messages";

        public const string Extension = ".xml";
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    using Ixvevo.PelnoRex.UI.Model.Messages;

    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(TsAction action)
        {
            this.TsAction = action;
        }

        public TsAction TsAction
        {
            get;
            private set;
        }
    }
    
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    using System.Xml.Serialization;

    [Serializable()]
    public class Request
    {
        public string Action;
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    public class RequestClass
    {
        private bool valid;

        private string action;

        public RequestClass()
        {
            this.action = string.Empty;
        }
        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }
        public string Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }
        public override int GetHashCode()
        {
            // Throws if Action has been set to null. The constructor starts it as an empty string.
            return this.valid.GetHashCode() ^ this.action.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            RequestClass request = (RequestClass)obj;
            return this.valid == request.Valid && this.action == request.Action;
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    public class RequestEventArgs : EventArgs
    {
        private RequestClass message;
        public RequestEventArgs()
        {
            this.message = new RequestClass();
        }
        public RequestClass Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    internal class RequestInfo
    {
        public const string Subdirectory = "Requests";

        public const string Extension = ".xml";
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    internal class ResourcesInfo
    {
        public const string TouchVisibility = "TouchVisibility";

        public const string TouchPoint1 = "TouchPoint1";

        public const string TouchPoint2 = "TouchPoint2";

        public const string PrimaryForegroundColor = "PrimaryForegroundColor";

        public const string PrimaryBackgroundColor = "PrimaryBackgroundColor";

        public const string SecondaryForegroundColor = "SecondaryForegroundColor";

        public const string SecondaryBackgroundColor = "SecondaryBackgroundColor";

        public const string BackgroundPicture = "BackgroundPicture";

        public const string BackgroundBrush = "BackgroundBrush";

        public const string LayoutVisibilitySmall = "LayoutVisibilitySmall";
        
        public const string LayoutVisibilityMedium = "LayoutVisibilityMedium";

        public const string LayoutVisibilityWideInteractive = "LayoutVisibilityWideInteractive";

        public const string LayoutVisibilityLarge = "LayoutVisibilityLarge";

        public const string IdleMode = "IdleMode";

        public const string MinimumMode = "MinimumMode";
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    internal class ThemeInfo
    {
        public const string Subdirectory = "Themes";

        public const string Filename = "Theme";

        public const string Extension = ".xml";

        public const string Fonts = "LUZHP,Version=2.0.0.0,Culture=neutral,PublicKeyToken=5b744bac3e20de8f,processorArchitecture=MSIL";
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    using System.Xml.Serialization;

    [Serializable()]
    public class Theme
    {
        public string PrimaryForegroundColor;

        public string PrimaryBackgroundColor;

        public string SecondaryForegroundColor;

        public string SecondaryBackgroundColor;

        public string BackgroundPicture;
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System.Windows.Media;
    public class ThemeClass
    {
        private bool valid;

        private Color primaryforegroundcolor;

        private Color primarybackgroundcolor;

        private Color secondaryforegroundcolor;

        private Color secondarybackgroundcolor;

        private string backgroundPicturePath;

        public ThemeClass()
        {
            this.primaryforegroundcolor = new Color();
            this.primarybackgroundcolor = new Color();
            this.secondaryforegroundcolor = new Color();
            this.secondarybackgroundcolor = new Color();
            this.backgroundPicturePath = string.Empty;
        }
        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }
        public Color PrimaryForegroundColor
        {
            get
            {
                return primaryforegroundcolor;
            }
            set
            {
                primaryforegroundcolor = value;
            }
        }
        public Color PrimaryBackgroundColor
        {
            get
            {
                return primarybackgroundcolor;
            }
            set
            {
                primarybackgroundcolor = value;
            }
        }
        public Color SecondaryForegroundColor
        {
            get
            {
                return secondaryforegroundcolor;
            }
            set
            {
                secondaryforegroundcolor = value;
            }
        }
        public Color SecondaryBackgroundColor
        {
            get
            {
                return secondarybackgroundcolor;
            }
            set
            {
                secondarybackgroundcolor = value;
            }
        }
        public string BackgroundPicturePath
        {
            get
            {
                return backgroundPicturePath;
            }
            set
            {
                backgroundPicturePath = value;
            }
        }
        public override int GetHashCode()
        {
            // Leaves out the background picture path that Equals compares. This stays consistent,
            // because equal themes always share their colours and so hash alike.
            return this.valid.GetHashCode() ^ this.primaryforegroundcolor.GetHashCode() ^ this.primarybackgroundcolor.GetHashCode() ^ this.secondaryforegroundcolor.GetHashCode() ^ this.secondarybackgroundcolor.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ThemeClass theme = (ThemeClass)obj;
            return this.valid == theme.Valid && this.primaryforegroundcolor == theme.PrimaryForegroundColor && this.primarybackgroundcolor == theme.PrimaryBackgroundColor && this.secondaryforegroundcolor == theme.SecondaryForegroundColor && this.secondarybackgroundcolor == theme.SecondaryBackgroundColor && this.backgroundPicturePath == theme.backgroundPicturePath;
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;

    public class ThemeChangedArgs : EventArgs
    {
        private ThemeClass theme;
        public ThemeChangedArgs()
        {
            this.theme = new ThemeClass();
        }
        public ThemeClass Theme
        {
            get
            {
                return theme;
            }
            set
            {
                theme = value;
            }
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System.Windows;

    public class TouchClass
    {
        private bool valid;

        private TouchState state;

        private Point firstpoint;

        private Point secondpoint;

        /// <summary>
        /// Valid stays false unless something sets it. Only the message-based TouchEventArgs
        /// constructor sets it to true.
        /// </summary>
        public TouchClass()
        {
            this.state = TouchState.Up;
            this.firstpoint = new Point();
            this.secondpoint = new Point();
        }
        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }
        public TouchState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
        public Point FirstPoint
        {
            get
            {
                return firstpoint;
            }
            set
            {
                firstpoint = value;
            }
        }
        public Point SecondPoint
        {
            get
            {
                return secondpoint;
            }
            set
            {
                secondpoint = value;
            }
        }
        public override int GetHashCode()
        {
            return this.valid.GetHashCode() ^ this.state.GetHashCode() ^ this.firstpoint.GetHashCode() ^ this.secondpoint.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            TouchClass touch = (TouchClass)obj;
            return this.valid == touch.Valid && this.state == touch.State && this.firstpoint == touch.FirstPoint && this.secondpoint == touch.SecondPoint;
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    public class TouchEventArgs : EventArgs
    {
        private TouchClass touch;
        public TouchEventArgs()
        {
            this.touch = new TouchClass();
        }
        public TouchEventArgs(TouchState msgtouch, IntPtr wparampoint, IntPtr lparampoint)
        {
            this.touch = new TouchClass();
            this.touch.State = msgtouch;
            // The low 16 bits are sign-extended as X and the high 16 bits become Y. For example,
            // 0x0064FFFE gives X = -2 and Y = 100. The IntPtr value must fit in an int, or the
            // cast throws.
            this.touch.FirstPoint = new System.Windows.Point((double)((int)(System.IntPtr)wparampoint << 16 >> 16), (double)((int)(System.IntPtr)wparampoint >> 16));
            this.touch.SecondPoint = new System.Windows.Point((double)((int)(System.IntPtr)lparampoint << 16 >> 16), (double)((int)(System.IntPtr)lparampoint >> 16));
            this.touch.Valid = true;
        }
        public TouchClass Touch
        {
            get
            {
                return touch;
            }
            set
            {
                touch = value;
            }
        }
    }
}
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    using System;
    using System.Runtime.InteropServices;
    internal class TouchInfo
    {
        /// <summary>
        /// Each string maps to a window message ID through RegisterWindowMessage, so it must match
        /// exactly the string the sender registers.
        /// </summary>
        public const string RegisterWindowMessageWMMouseMove = "98c4179f-2fef-11dc-a000-001a6b408264";

        public const string RegisterWindowMessageWMLButtonDown = "98c417a0-2fef-11dc-a000-001a6b408264";

        public const string RegisterWindowMessageWMLButtonUp = "98c417a1-2fef-11dc-a000-001a6b408264";

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(string messageString);
    }
}
