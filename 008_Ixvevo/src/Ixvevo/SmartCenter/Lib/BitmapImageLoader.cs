using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ixvevo.SmartCenter.Lib
{
    public static class BitmapImageLoader
    {
        /// <summary>
        /// A picture file decoded at the given pixel width (height in proportion) and frozen, so a
        /// worker thread can hand it to the screen; its UriSource is the file's. Null when the file
        /// cannot be read as a picture.
        /// </summary>
        public static ImageSource LoadDecodedThumbnail(string path, int decodePixelWidth)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.DecodePixelWidth = decodePixelWidth;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
