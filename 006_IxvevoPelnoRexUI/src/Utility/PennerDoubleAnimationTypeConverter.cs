using System;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// Turns an equation name written as text into a PennerDoubleAnimation.Equations value, and
    /// that value back into its name.
    /// </summary>
    public class PennerDoubleAnimationTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(string) || destinationType == typeof(Enum));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            //find the equation whose name matches the given text
            foreach (int equation in Enum.GetValues(typeof(PennerDoubleAnimation.Equations)))
            {
                // The match is exact and case-sensitive. ToString is called on value, so null
                // input throws.
                if (Enum.GetName(typeof(PennerDoubleAnimation.Equations), equation) == value.ToString())
                {
                    //return forcing to expected object type of Enum
                    return (PennerDoubleAnimation.Equations)equation;
                }
            }

            // Text that names no equation gives null rather than an exception.
            return null;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {

            if (value != null)
            {
                // A value that is not an Equations throws InvalidCastException here.
                return ((PennerDoubleAnimation.Equations)value).ToString();
            }

            return null;
        }
    }
}
