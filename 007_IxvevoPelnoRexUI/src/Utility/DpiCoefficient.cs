using System.Windows;
using System.Windows.Interop;

namespace Ixvevo.PelnoRex.UI.Utility
{
    /// <summary>
    /// The scale comes from the main window's device transform. Until that window has a
    /// presentation source, or if reading it throws, X and Y return 0 and every read retries Init.
    /// </summary>
    public static class DpiCoefficient
    {
        static bool _initalized;
        static Point _scale;

        public static double X
        {
            get
            {
                if (!_initalized)
                {
                    Init();
                }

                return _scale.X;
            }
        }
        public static double Y
        {
            get
            {
                if (!_initalized)
                {
                    Init();
                }

                return _scale.Y;
            }
        }

        private static void Init()
        {
            try 
            {
                PresentationSource ps = PresentationSource.FromVisual(Application.Current.MainWindow);

                if (ps != null)
                {
                    _scale.X = ps.CompositionTarget.TransformToDevice.M11;
                    _scale.Y = ps.CompositionTarget.TransformToDevice.M22;

                    _initalized = true;
                }
            }
            catch
            {
            }
        }
    }
}
