/*
 * Converts WPF colors to and from an HSL form whose hue, saturation and lightness are each scaled
 * to a byte, and mixes colors. ToHSL reads hue, saturation and brightness from
 * System.Drawing.Color; FromHSL rebuilds red, green and blue from six 60° hue sectors; Blend
 * rescales saturation, swaps in a lightness and converts back through FromHSL. Fade and Shade work
 * on the RGB channels directly. Every step rounds to bytes, so a round trip need not return the
 * exact input.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Drawing;

namespace ixvevo.SmartCenter.Lib
{
    internal class ColorUtilities
    {
        /// <summary>
        /// A hue byte of 0–255 stands for 0–360°, and saturation and lightness bytes stand for 0–1.
        /// </summary>
        public class HSLColor
        {
            public HSLColor(System.Byte a, System.Byte h, System.Byte s, System.Byte l)
            {
                _A = a;
                _H = h;
                _S = s;
                _L = l;
            }

            private byte _A;
            public byte A
            {
                get { return _A; }
                set { _A = value; }
            }

            private byte _H;
            public byte H
            {
                get { return _H; }
                set { _H = value; }
            }

            private byte _S;
            public byte S
            {
                get { return _S; }
                set { _S = value; }
            }

            private byte _L;
            public byte L
            {
                get { return _L; }
                set { _L = value; }
            }

            public static HSLColor FromAhsl(System.Byte a, System.Byte h, System.Byte s, System.Byte l)
            {
                return new HSLColor(a, h, s, l);
            }

            public override string ToString()
            {
                // Each byte is written with "X" and no padding, so (255, 5, 128, 0) gives
                // "#FF5800" and the text length varies.
                return "#" + _A.ToString("X") + _H.ToString("X") + _S.ToString("X") + _L.ToString("X");
            }
        }

        /// <summary>
        /// Saturation is scaled, not replaced: S 200 with saturation 128 gives 200 × 128/255 ≈
        /// 100.4, rounded to 100; lightness is replaced outright.
        /// </summary>
        public static System.Windows.Media.Color Blend(HSLColor hsl, System.Byte saturation, System.Byte lightness)
        {
            // create a new color by injecting the new saturation and lightness
            HSLColor new_hsl = new HSLColor(hsl.A, hsl.H, System.Convert.ToByte(System.Convert.ToSingle(hsl.S) * (System.Convert.ToSingle(saturation) / System.Convert.ToSingle(255))), lightness);

            // return the newly blended color as an RGB color
            return FromHSL(new_hsl);
        }

        public static HSLColor ToHSL(System.Windows.Media.Color rgb)
        {
            // System.Drawing.Color supplies GetHue in degrees and GetSaturation and GetBrightness
            // in 0–1, which are then stretched to bytes.
            System.Drawing.Color convRgb = System.Drawing.Color.FromArgb(System.Convert.ToInt32(rgb.A), System.Convert.ToInt32(rgb.R), System.Convert.ToInt32(rgb.G), System.Convert.ToInt32(rgb.B));
            // Example: hue 180° becomes 180 / 360 × 255 = 127.5, which Convert.ToByte rounds to
            // even, giving 128.
            return HSLColor.FromAhsl(convRgb.A, System.Convert.ToByte(convRgb.GetHue() / 360f * 255f), System.Convert.ToByte(convRgb.GetSaturation() / 1f * 255f), System.Convert.ToByte(convRgb.GetBrightness() / 1f * 255f));
        }

        /// <summary>
        /// This implementation uses factors of our HSL color to create
        /// and return a new RGB color
        /// </summary>
        public static System.Windows.Media.Color FromHSL(HSLColor hsl)
        {
            System.Byte a = hsl.A;
            System.Single h = System.Convert.ToSingle(hsl.H) / 255.0f * 360.0f;
            System.Single s = System.Convert.ToSingle(hsl.S) / 255.0f;
            System.Single l = System.Convert.ToSingle(hsl.L) / 255.0f;

            if (0 > hsl.A || 255 < hsl.A || 0.0f > h || 360.0f < h || 0.0f > s || 1.0f < s || 0.0f > l || 1.0f < l)
                return System.Windows.Media.Color.FromArgb(0, 0, 0, 0);

            // No saturation means gray: L 128 gives red, green and blue all equal to 128.
            if (0.0f == s)
                return System.Windows.Media.Color.FromArgb(a, System.Convert.ToByte(l * 255.0f), System.Convert.ToByte(l * 255.0f), System.Convert.ToByte(l * 255.0f));

            System.Single q, p, t;

            // q is the brightest channel and t the dimmest; at l 0.5 and s 1 they are 1 and 0.
            if (0.5 < l)
            {
                q = l - (l * s) + s;
                t = l + (l * s) - (s);
            }
            else
            {
                q = l + (l * s);
                t = l - (l * s);
            }

            // h_section is the 60° sector 0–5. After the steps below, h runs from 0 to 1 in even
            // sectors and from −1 to 0 in odd ones, with the 300° shift giving sector 5 its
            // negative range. So p rises from t to q in even sectors and falls from q to t in odd
            // ones. Example: 90° is sector 1, h becomes −0.5 and p lands halfway between t and q.
            int h_section = (int)System.Math.Floor(h / 60.0f);
            if (300.0f <= h)
                h -= 360.0f;

            h /= 60.0f;
            h -= 2.0f * (float)System.Math.Floor((double)(((float)h_section + 1.0f) % 6.0f / 2.0f));

            if (h_section % 2 == 0)
                p = ((float)h) * (q - t) + t;
            else
                p = t - ((float)h) * (q - t);

            System.Byte bq = System.Convert.ToByte(q * 255.0f);
            System.Byte bp = System.Convert.ToByte(p * 255.0f);
            System.Byte bt = System.Convert.ToByte(t * 255.0f);
            switch (h_section)
            {
                case 1:
                    return System.Windows.Media.Color.FromArgb(a, bp, bq, bt);
                case 2:
                    return System.Windows.Media.Color.FromArgb(a, bt, bq, bp);
                case 3:
                    return System.Windows.Media.Color.FromArgb(a, bt, bp, bq);
                case 4:
                    return System.Windows.Media.Color.FromArgb(a, bp, bt, bq);
                case 5:
                    return System.Windows.Media.Color.FromArgb(a, bq, bt, bp);
                // Hue byte 255 is exactly 360°, which is sector 6 and lands here with p equal to
                // t: the same red as hue 0.
                default:
                    return System.Windows.Media.Color.FromArgb(a, bq, bp, bt);
            }
        }

        public static System.Windows.Media.Color Fade(System.Windows.Media.Color color, System.Byte alpha)
        {
            return System.Windows.Media.Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        /// <summary>
        /// by 0 returns from and 255 returns to; channels mix linearly and the cast truncates, so
        /// going from 0 to 200 at by 51 (ratio 0.2) gives 40.
        /// </summary>
        public static System.Windows.Media.Color Shade(System.Windows.Media.Color from, System.Windows.Media.Color to, System.Byte by)
        {
            System.Double ratioTo = System.Convert.ToDouble(by) / 255.0;
            System.Double ratioFrom = 1.0 - ratioTo;

            System.Byte colorA = (System.Byte)((ratioFrom * from.A) + (ratioTo * to.A));
            System.Byte colorR = (System.Byte)((ratioFrom * from.R) + (ratioTo * to.R));
            System.Byte colorG = (System.Byte)((ratioFrom * from.G) + (ratioTo * to.G));
            System.Byte colorB = (System.Byte)((ratioFrom * from.B) + (ratioTo * to.B));

            return System.Windows.Media.Color.FromArgb(colorA, colorR, colorG, colorB);
        }

    }
}
