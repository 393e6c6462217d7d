using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ixvevo.PelnoRex.UI.Model;
using System.ComponentModel;

namespace Ixvevo.PelnoRex.UI.Controls
{
	/// <summary>
	/// Slider Filter Button base class control
	/// 
	/// Also includes "Smartlet Category" specific stuff.
	/// </summary>
	public class FilterButton : RadioButton
	{
		/// <summary>
		/// Dependency property Icon
		/// </summary>
		public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register("Icon", typeof (BitmapImage), typeof (FilterButton), new PropertyMetadata());

		/// <summary>
		/// Gets or sets the Target Smartlet Category.
		/// </summary>
		public SmartletCategory Target { get; set; }

		/// <summary>
		/// Gets or sets the Filter's Text.
		/// </summary>
		public string Text { get; set; }
						
		/// <summary>
		/// This is a property to gets/set the Icon image source.
		/// </summary>
		public BitmapImage Icon
		{
			// Only Icon is a dependency property. Target and Text are plain properties, so they
			// cannot be binding targets and raise no change notification.
			get { return (BitmapImage) GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}		
	}
}
