/*
 * Hosts another application's window inside a borderless WPF window that is kept almost entirely
 * off screen. When its native source is created, it stores its handle and moves itself left and
 * up. The move leaves only about one pixel of the window on screen; for example, Width 800 at
 * ScaleWidth 1.25 gives xPos -999. After a delay, it adds extended styles that let the mouse pass
 * through and keep the window from being activated. It then resizes itself to its scaled size,
 * sets IsChromeWindowReady, and raises ChromeWindowReady. OnLocationChanged pushes the window back
 * off screen whenever it reappears, and the template's two borders report themselves through their
 * Loaded handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.AmsConfig;
using dw = System.Windows;
using Utility = Ixvevo.PelnoRex.SmartletShared.TsUtility;

namespace ixvevo.SmartCenter.Windows
{
	using Win32=ixvevo.SmartCenter.Win32.Win32;

	/// <summary>
	/// Control for displaing the window of the targeted application.
	/// </summary>
	public partial class Chrome
	{
		private readonly SmartCenterApp _smartCenterApp;

		#region DependencyProperties & Events

		/// <summary>
		/// Attached property that carries the setting of the hosted application.
		/// </summary>
		public static readonly DependencyProperty AmsProperty = DependencyProperty.RegisterAttached("Ams", typeof (AppManagementSetting), typeof (Chrome));
		/// <summary>
		/// Direct routing, so only handlers attached to this Chrome instance receive the event.
		/// </summary>
		public static readonly RoutedEvent ChromeWindowReadyEvent = EventManager.RegisterRoutedEvent("ChromeWindowReady", RoutingStrategy.Direct, typeof (RoutedEventHandler), typeof (Chrome));

		public static readonly DependencyProperty HeaderColorProperty
			= DependencyProperty.Register("HeaderColor",
										  typeof (SolidColorBrush),
										  typeof (Chrome),
										  new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF))));

		public static readonly DependencyProperty IsChromeWindowReadyProperty
			= DependencyProperty.Register("IsChromeWindowReady",
										  typeof (bool),
										  typeof (Chrome),
										  new PropertyMetadata(false));

		public static readonly DependencyProperty IsPressedTileProperty
			= DependencyProperty.Register("IsPressedTile",
			                              typeof (bool),
			                              typeof (Chrome),
			                              new PropertyMetadata(false, (d, e) => { }));

		/// <summary>
		/// Gets or sets AMS
		/// </summary>
		public AppManagementSetting Ams
		{
			get { return (AppManagementSetting) GetValue(AmsProperty); }
			set { SetValue(AmsProperty, value); }
		}

		/// <summary>
		/// Gets or sets HeaderColor
		/// </summary>
		public SolidColorBrush HeaderColor
		{
			get { return (SolidColorBrush) GetValue(HeaderColorProperty); }
			set { SetValue(HeaderColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets IsChromeWindowReady
		/// </summary>
		public bool IsChromeWindowReady
		{
			get { return (bool) GetValue(IsChromeWindowReadyProperty); }
			set { SetValue(IsChromeWindowReadyProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the mouse is over tile.
		/// </summary>
		/// <value><c>true</c> the mouse is over tile; else, <c>false</c>.</value>
		public bool IsPressedTile
		{
			get { return (bool) GetValue(IsPressedTileProperty); }
			set { SetValue(IsPressedTileProperty, value); }
		}

		/// <summary>
		/// Occurs when the chrome window is ready to use.
		/// </summary>
		public event RoutedEventHandler ChromeWindowReady
		{
			add { AddHandler(ChromeWindowReadyEvent, value); }
			remove { RemoveHandler(ChromeWindowReadyEvent, value); }
		}
		#endregion

		#region Properties

		public IntPtr ChromeWindowHandle { get; private set; }
		public Size BordySize { get; set; }
		public Border Bordy { get; set; }

		public Border ChromeLiveInnerBorder { get; set; }

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Chrome"/> class.
		/// </summary>
		public Chrome()
		{
			ChromeWindowHandle = IntPtr.Zero;
			_smartCenterApp = System.Windows.Application.Current as SmartCenterApp;
			InitializeComponent();
			SourceInitialized += Chrome_SourceInitialized;
		}

		private void Chrome_SourceInitialized(object sender, EventArgs e)
		{
			UpdateChromeWindowSize();
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			// Any non-negative coordinate counts as on screen. The move back is deferred through
			// Utility.DelayExecute and, because of SWP_NOSIZE, keeps the current size.
			if (Left >= 0 || Top >= 0)
			{
				var xPos = -(Width*_smartCenterApp.ScaleWidth) + 1;
				var yPos = -(Height*_smartCenterApp.ScaleHeight) + 1;

				Utility.DelayExecute(1, () =>
											 {
												 Win32.SetWindowPos(ChromeWindowHandle,
																	System.IntPtr.Zero,
																	(int) xPos,
																	(int) yPos,
																	0,
																	0,
																	Win32.SWP_NOZORDER | Win32.SWP_NOSIZE |
																	Win32.SWP_NOACTIVATE);
											 });
			}
			base.OnLocationChanged(e);
		}
		/// <summary>
		/// Updates the size of the chrome window.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Argh")]
		public void UpdateChromeWindowSize()
		{
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            HwndSource source = HwndSource.FromHwnd(wndHelper.Handle);
		    // The handle is only replaced when an HwndSource exists for the window.
		    if (source != null)
				ChromeWindowHandle = source.Handle;

			// Read now so that the deferred update adds the two flags to the current style instead
			// of replacing it.
			var extendedStyle = Win32.GetWindowLong(wndHelper.Handle, Win32.GWL_EXSTYLE);

			var xPos = -(Width*_smartCenterApp.ScaleWidth) + 1;
			var yPos = -(Height*_smartCenterApp.ScaleHeight) + 1;

			Utility.DelayExecute(1,
				() => Win32.SetWindowPos(ChromeWindowHandle,
						System.IntPtr.Zero, 
						(int)xPos, 
						(int)yPos, 
						0, 0,
						(Win32.SWP_NOZORDER | Win32.SWP_NOSIZE | Win32.SWP_NOACTIVATE)));

			Utility.DelayExecute(15,
				() =>
					{
						// The ready flag is set before the style and size are applied, but the
						// event is raised only after both, so event handlers see the final window.
						IsChromeWindowReady = true;

						//http://blogs.msdn.com/b/oldnewthing/archive/2013/07/12/10433386.aspx
						Win32.SetWindowLongPtr(ChromeWindowHandle,
													  Win32.GWL_EXSTYLE,
													  new IntPtr(extendedStyle | 0x20L /* WS_EX_TRANSPARENT */
													  	| 0x08000000L /* WS_EX_NOACTIVATE */));

						// SWP_FRAMECHANGED makes Windows apply the changed extended style. The
						// size is the WPF size multiplied by the app's scale factors.
						Win32.SetWindowPos(ChromeWindowHandle,
						                   System.IntPtr.Zero,
						                   (int) xPos,
						                   (int) yPos,
						                   (int) (Width*_smartCenterApp.ScaleWidth),
						                   (int) (Height*_smartCenterApp.ScaleHeight),
						                   (Win32.SWP_NOZORDER | Win32.SWP_FRAMECHANGED | Win32.SWP_NOACTIVATE));
						RaiseEvent(new RoutedEventArgs(ChromeWindowReadyEvent, this));
					});
		}

		private void Bordy_Loaded(object sender, RoutedEventArgs e)
		{
			// BordySize is read only here, so it must be set before the template loads.
			Bordy = sender as Border;
			if (Bordy != null)
			{
				Bordy.Height = BordySize.Height;
				Bordy.Width = BordySize.Width;
			}
		}

		private void ChromeLiveInnerBorder_Loaded(object sender, RoutedEventArgs e)
		{
			ChromeLiveInnerBorder = sender as Border;
		}
	}
}
