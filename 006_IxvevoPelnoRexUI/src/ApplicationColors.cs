using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI
{
    /// <summary>
    /// Shared palette. Every colour has alpha 255, so all are fully opaque; for example, Blue is
    /// red 46, green 132, blue 249.
    /// </summary>
    public static class ApplicationColors
    {
        public static Color Blue = Color.FromArgb(255, 46, 132, 249);
        public static Color Yellow = Color.FromArgb(255, 255, 228, 0);
        public static Color Red = Color.FromArgb(255, 237, 28, 36);
        public static Color Orange = Color.FromArgb(255, 243, 125, 20);
        public static Color Teal = Color.FromArgb(255, 5, 186, 172);
        public static Color Purple = Color.FromArgb(255, 118, 27, 115);
        public static Color LightBlue = Color.FromArgb(255, 15, 176, 237);
        public static Color Green = Color.FromArgb(255, 10, 179, 33);
        public static Color DarkBlue = Color.FromArgb(255, 26, 63, 130);
        public static Color Pink = Color.FromArgb(255, 210, 42, 129);

    }
}
