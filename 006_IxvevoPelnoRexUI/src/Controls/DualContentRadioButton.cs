using System.Windows;
using System.Windows.Controls;


namespace Ixvevo.PelnoRex.UI.Controls
{
	/// <summary>
	/// Adds a means to describe content to be displayed with the particular state is checked or not
	/// </summary>
	public class DualContentRadioButton : RadioButton
	{	// DependencyProperties
		#region DependencyProperties

		/// <summary>
		/// Content to display when the RadionButton is Checked
		/// </summary>
		public static readonly DependencyProperty CheckedContentProperty =
			DependencyProperty.Register("CheckedContent", typeof (UIElement), typeof (DualContentRadioButton));

		/// <summary>
		/// Content to display when the Radio is not Checked
		/// </summary>
		public static readonly DependencyProperty UnCheckedContentProperty =
			DependencyProperty.Register("UnCheckedContent", typeof (UIElement), typeof (DualContentRadioButton));

		#endregion

		/// <summary>
		/// This class only stores the two contents. Choosing between them by IsChecked is left to
		/// the control template.
		/// </summary>
		public DualContentRadioButton()
		{
			// Without keyboard focus, tapping this button does not take focus away from the
			// element that already has it.
			this.Focusable = false;
		}

		/// <summary>
		/// Content to display when the RadionButton is Checked
		/// </summary>
		public UIElement CheckedContent
		{
			get { return (UIElement) GetValue(CheckedContentProperty); }
			set { SetValue(CheckedContentProperty, value); }
		}

		/// <summary>
		/// Content to display when the RadionButton is NOT Checked
		/// </summary>
		public UIElement UnCheckedContent
		{
			get { return (UIElement) GetValue(UnCheckedContentProperty); }
			set { SetValue(UnCheckedContentProperty, value); }
		}
	}
}
