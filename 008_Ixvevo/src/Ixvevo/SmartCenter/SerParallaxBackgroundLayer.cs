using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using Ixvevo.PelnoRex.UI.Controls;
using Ixvevo.PelnoRex.UI.Model;
using System.Windows.Controls;
using System.Windows.Threading;
using ixvevo.SmartCenter;
using ixvevo.SmartCenter.Controls;

namespace ixvevo.SmartCenter
{
    [Serializable]
    [XmlRoot("ParallaxBackgroundLayer")]
    public class SerParallaxBackgroundLayer
    {
        #region constructors
        public SerParallaxBackgroundLayer()
        {
        }
        /// <summary>
        /// Keeps only the file name of the layer image, so the folder must be supplied again when
        /// the layer is rebuilt. A null layer leaves every property at its default.
        /// </summary>
        public SerParallaxBackgroundLayer(ParallaxBackgroundLayer bg)
        {
            // Handles the case where 'bg' is null.
            if (bg != null)
            {
                ScrollCoefficient = bg.ScrollCoefficient;
                if (bg.ImageSource != null)
                {
                    // The directory is dropped here; GetParallaxBackgroundLayer joins the name
                    // with the background folder again.
                    ImageSource = Path.GetFileName(bg.ImageSource.OriginalString);
                }
                VerticalAlignment = bg.VerticalAlignment;
                Margin = bg.Margin.ToString();
            }
        }
        #endregion constructors

        #region instance methods
        #endregion instance methods

        #region Public Members
        [XmlAttribute]
        public string ImageSource { get; set; }

        [XmlAttribute]
        public double ScrollCoefficient { get; set; }

        [XmlAttribute]
        public VerticalAlignment VerticalAlignment { get; set; }

        [XmlAttribute]
        public string Margin { get; set; }

        public ParallaxBackgroundLayer GetParallaxBackgroundLayer(string backgroundFolderPath)
        {
            var thicknessConverter = new ThicknessConverter();
            // Parsed with a fixed en-US culture rather than the current one, so the stored margin
            // text is read the same way on every machine.
            Thickness margin = String.IsNullOrEmpty(Margin) ? new Thickness() : (Thickness)thicknessConverter.ConvertFromString(null, System.Globalization.CultureInfo.CreateSpecificCulture("en-us"), Margin);

            ParallaxBackgroundLayer layer = new ParallaxBackgroundLayer
            {
                ScrollCoefficient = ScrollCoefficient,
                // Handles the case when ImageSource is null or Empty.
                ImageSource = !String.IsNullOrEmpty(ImageSource) ? new Uri(Path.Combine(backgroundFolderPath, ImageSource), UriKind.RelativeOrAbsolute) : null,
                VerticalAlignment = VerticalAlignment,
                Margin = margin
            };
            return layer;
        }
        #endregion Public Members
    }

}
