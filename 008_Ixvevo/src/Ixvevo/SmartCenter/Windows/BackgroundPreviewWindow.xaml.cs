/*
 * Shows a borderless picture preview laid over the application's control window, copying its size
 * and position. The window closes when the close button is clicked or when the keyboard hook
 * reports either Windows key.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.AppManagement;

namespace ixvevo.SmartCenter.Windows
{
    public partial class BackgroundPreviewWindow
    {
        SmartCenterApp _smartCenterApp;

		private KeyboardHook _keyboardHook;

        public BackgroundPreviewWindow()
        {
            this.InitializeComponent();

            Initialize();

            this.Loaded += BackgroundPreviewWindow_Loaded;
            this.Unloaded += BackgroundPreviewWindow_Unloaded;

			_keyboardHook = new KeyboardHook();

			_keyboardHook.KeyDown += _keyboardHook_KeyDown;

            this.Closed += BackgroundPreviewWindow_Closed;
        }

        private void BackgroundPreviewWindow_Closed(object sender, System.EventArgs e)
        {
            _keyboardHook.KeyDown -= _keyboardHook_KeyDown;
            var disposableHook = (object)_keyboardHook as System.IDisposable;
            if (disposableHook != null)
                disposableHook.Dispose();
        }

        private void _keyboardHook_KeyDown(object sender, KeyboardHookEventArgs e)
        {
            // The key comes from the KeyboardHook rather than from WPF key events.
            if (e.Key == System.Windows.Forms.Keys.LWin || e.Key == System.Windows.Forms.Keys.RWin)
                Close();
        }

        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void BackgroundPreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
			// The click handler is attached on Loaded and detached on Unloaded, so a repeated load
			// does not attach it twice.
			ButtonClose.Click += ButtonClose_Click;
        }

        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void BackgroundPreviewWindow_Unloaded(object sender, RoutedEventArgs e)
        {
			ButtonClose.Click -= ButtonClose_Click;
        }

        private void Initialize()
        {
            // When there is no ControlWindow, the window keeps its default size and position.
            _smartCenterApp = System.Windows.Application.Current as SmartCenterApp;

            if (_smartCenterApp.ControlWindow != null)
            {
                Height = _smartCenterApp.ControlWindow.Height;
                Width = _smartCenterApp.ControlWindow.Width;

                Top = _smartCenterApp.ControlWindow.Top;
                Left = _smartCenterApp.ControlWindow.Left;
            }
        }

		public void ApplyPicture(string picture)
		{
			var bi = BitmapImageLoader.LoadBitmapImageByUriSource(picture);
			if (bi != null)
			{
				// A wide picture, for example 1920x1080 with a ratio of 1.78, exceeds 1.6 and is
				// shown whole with Uniform. A picture of 1600x1200, with a ratio of 1.33, uses
				// UniformToFill and is cropped to fill the window. If loading fails and returns
				// null, the preview is left unchanged.
				double scale = bi.Width/bi.Height;
				if (scale > 1.6)
					ImagePreview.Stretch = System.Windows.Media.Stretch.Uniform;
				else
					ImagePreview.Stretch =System.Windows.Media.Stretch.UniformToFill;

				ImagePreview.Source = bi;
			}
		}
	}
}
