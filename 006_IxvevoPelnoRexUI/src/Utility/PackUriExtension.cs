using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace Ixvevo.PelnoRex.UI.Utility
{
    public class PackUriExtension : MarkupExtension
    {
        public PackUriExtension()
        { }

        public PackUriExtension(string relativePath)
        {
            this.Path = relativePath;
        }

        public string Path
        {
            get;
            set;
        }

        public Type Type
        {
            get;
            set;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Checked here rather than in the setter, because XAML may set Path after the
            // parameterless constructor runs.
            if (String.IsNullOrEmpty(this.Path))
            {
                throw new System.InvalidOperationException("Path cannot be null or empty!");
            }

            // Without Type, the path resolves inside the utility library.
            Uri packUri = this.Type == null ?
                UriHelper.MakePackUri(this.Path) : UriHelper.MakePackUri(this.Type, this.Path);

            return packUri;
        }
    }

    public class PackImageUriExtension : PackUriExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Uri packUri = (Uri)base.ProvideValue(serviceProvider);

            // Gives an image instead of a Uri, for places that expect an image source.
            return new BitmapImage(packUri);
        }
    }
}
