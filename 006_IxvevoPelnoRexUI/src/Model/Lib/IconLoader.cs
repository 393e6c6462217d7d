using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Model.Lib
{
    /// <summary>
    /// Loads tile and alert icons. Every loader returns null when there is no such image, so
    /// callers can try the next source.
    /// </summary>
    public static class IconLoader
    {
        /// <summary>
        /// Loads a PNG icon shipped in this library under Resources/Images/Icons, by name without
        /// the extension.
        /// </summary>
        public static ImageSource LoadInternalPngIcon(string iconName)
        {
            if (string.IsNullOrEmpty(iconName))
            {
                return null;
            }

            return LoadBitmap(UriHelper.MakePackUri("Resources/Images/Icons/" + iconName + ".png"));
        }

        /// <summary>
        /// Loads an image file. Text that names no existing file, or a file that is not an image,
        /// gives null.
        /// </summary>
        public static ImageSource LoadImageFromFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            return LoadBitmap(new Uri(Path.GetFullPath(fileName), UriKind.Absolute));
        }

        /// <summary>
        /// Takes the icon that Windows shows for a program file.
        /// </summary>
        public static ImageSource LoadIconFromExe(string exePath)
        {
            if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
            {
                return null;
            }

            using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath))
            {
                if (icon == null)
                {
                    return null;
                }
                BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
        }

        /// <summary>
        /// The image is decoded at once, so no file or stream stays open; a missing resource or
        /// data that is not an image gives null.
        /// </summary>
        private static ImageSource LoadBitmap(Uri uri)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
