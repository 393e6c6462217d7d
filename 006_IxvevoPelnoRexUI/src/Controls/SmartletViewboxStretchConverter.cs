using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
namespace Ixvevo.PelnoRex.UI.Controls
{
	/// <summary>
	/// Expects four doubles in this order: smartlet width, smartlet height, viewbox width, viewbox
	/// height.
	/// </summary>
	public class SmartletViewboxStretchConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		/// <summary>
		/// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
		/// </summary>
		/// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding"/> produces.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty"/>.<see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> if it is available, or else will use the default value.A return value of <see cref="T:System.Windows.Data.Binding"/>.<see cref="F:System.Windows.Data.Binding.DoNothing"/> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> or the default value.
		/// </returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Each value is unboxed directly to double. An UnsetValue, a null or an int in values
			// throws InvalidCastException, so the MultiBinding must supply all four as doubles.
			Size sizeOfSmartlet = new Size((double)values[0], (double)values[1]);
			Size sizeOfViewbox = new Size((double)values[2], (double)values[3]);
			Stretch result;
			if(sizeOfSmartlet.Width > sizeOfViewbox.Width || sizeOfSmartlet.Height > sizeOfViewbox.Height)
			{
				result = Stretch.Uniform;
			}
			else
			{
				result = Stretch.None;
			}
			return result;
		}

		/// <summary>
		/// Converts a binding target value to the source binding values.
		/// </summary>
		/// <param name="value">The value that the binding target produces.</param>
		/// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// An array of values that have been converted from the target value back to the source values.
		/// </returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Only one-way use is supported. A TwoWay or OneWayToSource MultiBinding throws here
			// when it tries to write back.
			throw new NotSupportedException();
		}

		#endregion
	}
}
