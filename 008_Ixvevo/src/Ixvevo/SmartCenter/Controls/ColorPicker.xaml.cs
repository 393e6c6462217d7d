using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter.Controls
{    
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl 
    {           
        # region "Constructors"
        
        public ColorPicker()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ColorPicker_Loaded);
            colorGamut.MouseUp += new System.Windows.Input.MouseButtonEventHandler(colorGamut_MouseUp);            
            // Six characters is exactly RRGGBB; the KeyUp handler parses only at that length.
            TextBoxRGBValue.MaxLength = 6;                  
        }

        #endregion

        #region "Properties"

        public static DependencyProperty CurrentColorProperty = DependencyProperty.RegisterAttached("CurrentColor", typeof(Color), typeof(ColorPicker), new PropertyMetadata());

        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set
            {
                SetValue(CurrentColorProperty, value);
                // The default, all-zero colour is shown as white in the text box; the stored value
                // stays unchanged.
                Color clr = CurrentColor;
                if (((clr.A == 0) && (clr.R == 0)) && ((clr.G == 0) && (clr.B == 0)))
                {
                    clr = Colors.White;
                }
                // Color.ToString gives "#AARRGGBB", and dropping the first three characters leaves
                // RRGGBB, e.g. "#FF1A2B3C" becomes "1A2B3C".
                this.TextBoxRGBValue.Text = clr.ToString().Substring(3);
                this.RaiseEvent(new RoutedEventArgs(ColorChangedEvent,this));
            }
        }

        
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble,
                                                        typeof(RoutedEventHandler), typeof(ColorPicker));

        public event RoutedEventHandler ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        
        private bool enableSerialize; 
        public bool EnableSerialize
        {
            get { return enableSerialize; }
            set { enableSerialize = value; }
        }

        #endregion

        #region "methods"

        public void Clear()
        {
            this.colorGamut.Source = null;
        }

        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.colorGamut.Source == null)
            {
                LoadBitmap( 127 );
            }
            TextBoxRGBValue.KeyUp-=new KeyEventHandler(TextBoxRGBValue_KeyUp);
            TextBoxRGBValue.KeyUp+=new KeyEventHandler(TextBoxRGBValue_KeyUp);
            TextBoxRGBValue.AcceptsTab = false;            
        }

        private void colorGamut_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point pnt = e.GetPosition(this.colorGamut);
            BitmapSource src = (BitmapSource)this.colorGamut.Source;
            // Reads the single pixel under the click. If the copy fails, data stays zero and the
            // result is transparent black, shown as white.
            CroppedBitmap cropped = new CroppedBitmap(src, new Int32Rect((int)pnt.X, (int)pnt.Y, 1, 1));
            byte[] data = new byte[4];
            try
            {
                cropped.CopyPixels(data, 4, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Pbgra32 stores bytes in B, G, R, A order, hence the reversed indices.
            Color clr1 = Color.FromArgb(data[3], data[2], data[1], data[0]);
            this.CurrentColor = clr1;

        }        

        void TextBoxRGBValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (TextBoxRGBValue.Text.Length == 6)
            {
                try
                {
                    // Alpha is forced to opaque. Text that is not valid hex is ignored.
                    this.CurrentColor = (Color)ColorConverter.ConvertFromString("#FF" + TextBoxRGBValue.Text);
                }
                catch { }
            }
        }

        /// <summary>
        /// A data file, when present, replaces the computed gamut, and the lightness argument is
        /// then unused. The gamut is computed only when bytes 2 to 5 are all zero, as in the
        /// freshly allocated buffer.
        /// </summary>
        private void LoadBitmap( byte lightness )
        {               
            int width = 256;
            int height = 256;
            byte[] pixels = new byte[height * width * 4 *4];
            string path = "Resources\\Data\\PixelData127.dat";
            if (File.Exists(path))
            {
                pixels = File.ReadAllBytes(path);
            }
            if (pixels[2] == 0 && pixels[3] == 0 && pixels[4] == 0 && pixels[5] == 0)
            {
                for (int i = 0; i < width; i++)
                {
                    // Rows are 256 * 4 = 1024 bytes. Row i sets saturation 255 - i and column j
                    // sets hue, e.g. row 2, column 3 starts at byte 2060.
                    int lineHeight = i * (height * 4);
                    for (int j = 0; j < height; j++)
                    {
                        Color clr = ColorUtilities.FromHSL(ColorUtilities.HSLColor.FromAhsl(255, (Byte)j, (Byte)(255 - i), lightness));
                        int stride = j * 4 + lineHeight;
                        pixels[stride] = clr.B;
                        pixels[stride + 1] = clr.G;
                        pixels[stride + 2] = clr.R;
                        pixels[stride + 3] = clr.A;
                    }
                }
            }
            int dpi = 96;
            BitmapSource img = BitmapSource.Create(height, width, dpi, dpi, PixelFormats.Pbgra32, null, pixels, 256 * 4);
            this.colorGamut.Source = img;
        }
        #endregion

    }
}
