using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixvevo.PelnoRex.UI.Commands;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using Ixvevo.PelnoRex.UI.Model;

namespace Ixvevo.PelnoRex.UI.Controls
{
	///<summary>
	/// ContentItemsControl Item container control
	/// </summary>
	public class FilteredItemContainer : TouchCanvasItemBase
	{
		/// <summary>
		/// ControlTemplate, REQUIRED, part for a ToggleButton
		/// </summary>
		private const string SmartletSelectorString = "PART_SmartletSelector";

		/// <summary>
		/// True if the mouse has been pressed down on this container, false otherwise.
		/// </summary>
		bool _mouseIsDown = false;

		/// <summary>
		/// Gets a Button (shaped like the Smartlet icon 
		/// </summary>
		Button _selectorButton;

		/// <summary>
		/// Icon used when a smartlet is a normal smartlet.
		/// </summary>
		static BitmapImage _defaultCloseIcon
			= new BitmapImage(new Uri("pack://application:,,,/Ixvevo.PelnoRex.UI;component/Resources/Images/LifeCenterChrome/FilterControl/close_x.png"));

		/// <summary>
		/// Icon used for graffiti.
		/// </summary>
		static BitmapImage _graffitiCloseIcon
			= new BitmapImage(new Uri("pack://application:,,,/Ixvevo.PelnoRex.UI;component/Resources/Images/LifeCenterChrome/FilterControl/close_trashcan.png"));

		/// <summary>
		/// Dependency property that allow the icon to be set by CSS.
		/// </summary>
		public static readonly DependencyProperty CloseIconSourceProperty
			= DependencyProperty.Register("CloseIconSource", typeof(ImageSource), typeof(FilteredItemContainer), new PropertyMetadata(_defaultCloseIcon));
		
		/// <summary>
		/// static ctor to lazy load the default style
		/// </summary>
		
		static FilteredItemContainer()
		{
			// Runs once per type, before the first instance is created.
			UiResources.ApplyDefaultStyle<FilteredItemContainer>();
		}
    
		/// <summary>
		/// ctor
		/// </summary>
		public FilteredItemContainer()
		{
			// The tunneling Preview events reach this container before child elements such as the
			// selector button, which can mark the bubbling events handled.
			PreviewMouseLeftButtonDown += FilteredItemContainer_PreviewMouseLeftButtonDown;
			PreviewMouseMove += FilteredItemContainer_PreviewMouseMove;
		}

		/// <summary>
		/// Records that the mouse has been pressed down on this container.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Event args for a mouse down event.</param>
		void FilteredItemContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((!this._mouseIsDown))
			{
				this._mouseIsDown = true;
			}
		}

		/// <summary>
		/// Handles mouse movement over this container.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Event args for a mouse move event.</param>
		void FilteredItemContainer_PreviewMouseMove(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// If we have an actual SmartletContent, perform the close (remove from the filter)
		/// </summary>
		protected override void CloseButtonClicked()
		{
			// Content that is not SmartletContent makes the close a no-op.
			var smartletContent = Content as SmartletContent;
			if (smartletContent != null)
				LifeCenterCommands.RemoveFromFilter.Execute(smartletContent, null);
		}

		/// <summary>
		/// OnApplyTemplate
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A template without this part only loses the select command. The close icon logic
			// below still runs.
			_selectorButton = GetTemplateChild(SmartletSelectorString) as Button;

			if (_selectorButton != null)
			{
				_selectorButton.Command = LifeCenterCommands.SelectFromFilter;
				// The parameter is taken from Content when the template is applied. If Content
				// changes later, the button keeps the old value until the template is applied
				// again.
				_selectorButton.CommandParameter = Content;
			}

            SmartletContent smartletContent = Content as SmartletContent;
            // The category match is on the exact, case-sensitive name. Other categories leave
            // CloseIconSource as it is rather than restoring the default. The local value set here
            // overrides any style setter.
            if (smartletContent != null && smartletContent.Category.Name == "Graffiti")
            {
                CloseIconSource = _graffitiCloseIcon;
            }
		}

        /// <summary>
        /// Gets or sets the icon displayed by the button.
        /// </summary>
        public ImageSource CloseIconSource
        {
            get { return (ImageSource)GetValue(CloseIconSourceProperty);}
            set { SetValue(CloseIconSourceProperty, value); }
        }
	}
}
