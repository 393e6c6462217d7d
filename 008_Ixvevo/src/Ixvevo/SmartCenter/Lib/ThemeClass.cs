/*
 * Holds one theme: four colours, a validity flag and a background picture path. Equality compares
 * the flag and the four colours, so two separately built themes with the same values are equal.
 */
using System.Windows.Media;

namespace ixvevo.SmartCenter.Lib
{
    public class ThemeClass
    {
        private Color _primarybackgroundcolor;
        private Color _primaryforegroundcolor;
        private Color _secondarybackgroundcolor;
        private Color _secondaryforegroundcolor;
        private bool _valid;


        /// <summary>
        /// new Color() is the all-zero struct, so a fresh theme starts with every colour zero, the
        /// same as the untouched secondary fields.
        /// </summary>
        public ThemeClass()
        {
            _primaryforegroundcolor = new Color();
            _primarybackgroundcolor = new Color();
        }

        public bool Valid
        {
            get { return _valid; }
            set { _valid = value; }
        }


        public Color PrimaryForegroundColor
        {
            get { return _primaryforegroundcolor; }
            set { _primaryforegroundcolor = value; }
        }

        public Color PrimaryBackgroundColor
        {
            get { return _primarybackgroundcolor; }
            set { _primarybackgroundcolor = value; }
        }

        public Color SecondaryForegroundColor
        {
            get { return _secondaryforegroundcolor; }
            set { _secondaryforegroundcolor = value; }
        }

        public Color SecondaryBackgroundColor
        {
            get { return _secondarybackgroundcolor; }
            set { _secondarybackgroundcolor = value; }
        }

        public string BackgroundPicture { get; set; }

        /// <summary>
        /// XOR keeps equal themes on equal hashes, but themes whose colours are merely swapped also
        /// collide; BackgroundPicture is left out here just as in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return _valid.GetHashCode()
                ^ _primaryforegroundcolor.GetHashCode()
                ^ _primarybackgroundcolor.GetHashCode()
                ^ _secondaryforegroundcolor.GetHashCode()
                ^ _secondarybackgroundcolor.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Because of the exact-type test, an instance of a derived class never equals a base
            // ThemeClass, even when its colours are identical.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var t = (ThemeClass)obj;

            return ((_valid == t.Valid) && (_primaryforegroundcolor == t.PrimaryForegroundColor) && (_primarybackgroundcolor == t.PrimaryBackgroundColor) && (_secondaryforegroundcolor == t.SecondaryForegroundColor) && (_secondarybackgroundcolor == t.SecondaryBackgroundColor));
        }
    }
}
