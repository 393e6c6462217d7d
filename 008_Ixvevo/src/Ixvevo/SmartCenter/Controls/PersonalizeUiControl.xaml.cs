using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ixvevo.SmartCenter;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Properties;
using Microsoft.Win32;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Interaction logic for PersonalizeUiControl.xaml
    /// </summary>
    ///
    public partial class PersonalizeUiControl
    {
        #region Data

	   private AMSForEdit _amsForEdit;
	   private AMSForEdit _amsForCancel;
	    private List<Color> _standardColors;
	    private ControlWindow _controlWindowDataContext;
	    private PersonalizeContainer _lazyLoadedContainer;
        private SmartCenterApp _smartCenterApp = (SmartCenterApp)System.Windows.Application.Current;
	    private int _previousSelectedIndex = -1;

	    public ControlWindow ControlWindowDataContext
	    {
		   get
		   {
			  // Cached after the first call; stays null if the main window is not a ControlWindow.
			  return _controlWindowDataContext ?? (_controlWindowDataContext = System.Windows.Application.Current.MainWindow as ControlWindow);
		   }
	    }

	    public PersonalizeContainer LazyLoadedContainer
	    {
		   get { return _lazyLoadedContainer ?? (_lazyLoadedContainer = ControlWindowDataContext.LazyLoadedPersonalizeContainer.Content as PersonalizeContainer); }
	    }
        #endregion Data

        public PersonalizeUiControl()
        {
            InitializeComponent();

            InitializeData();
            InitializeEvents();
        }

        #region LoadData
        internal void InitializeData()
        {
            _standardColors = new List<Color>();

            _amsForEdit = new AMSForEdit();
            _amsForCancel = new AMSForEdit();
        }
        #endregion

        #region CreateEvents
        internal void InitializeEvents()
        {
            Loaded += PersonalizeUiControlLoaded;
            Unloaded += PersonalizeUiControlUnloaded;
            KeyDown += PersonalizeUiControlKeyDown;
        }

	   /// <summary>
	   /// PostFinalChanges must run before CleanUpData, because ApplyChanges reads _amsForEdit,
	   /// which CleanUpData sets to null.
	   /// </summary>
	   public void PersonalizeUiControl_Exit()
	   {
		  PostFinalChanges();

		  CleanUpData();

		  EditTileControl.CleanUpData();
		  TileDetailControl.CleanUpData();
		  CreateWebsiteControl.CleanupData();
	   }

	    public void PostFinalChanges()
	    {
		   // -1 means no row is selected, so there is nothing to save.
		   if (_previousSelectedIndex >= 0)
		   {
			  ApplyChanges(_previousSelectedIndex);
		   }
	    }

	   private void CleanUpData()
	   {
		  var hostedAppList = (System.Collections.ObjectModel.ObservableCollection<HostedApplicationInfo>)PersonalizeListItemSelector.ItemsSource;

		  if (hostedAppList != null)
		  {
			 hostedAppList.Clear();
		  }


		  if (_standardColors != null)
		  {
			 _standardColors.Clear();
		  }


		  // After this the control needs InitializeData again before any selection or colour
		  // event.
		  _amsForEdit = null;
		  _amsForCancel = null;
	   }

	   #endregion


        #region Event Detach
        private void PersonalizeUiControlUnloaded(object sender, RoutedEventArgs e)
	    {
		   PersonalizeListItemSelector.DirectSelectionChanged -= PersonalizeListItemSelector_SelectionChanged;
		   PersonalizeListItemSelector.Loaded -= PersonalizeListItemSelector_Loaded;

		   // A new delegate removes the handler added in Loaded, because delegates compare by
		   // target and method.
		   RemoveHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(RadioButtonColor_Checked));
		   RemoveHandler(ColorPicker.ColorChangedEvent, new RoutedEventHandler(CpColorChanged));

		   TileDetailControl.ButtonChange.Click -= ButtonChange_Click;
		   TileDetailControl.ButtonDelete.Click -= ButtonDelete_Click;

		   EditTileControl.ButtonCancel.Click -= EditTileControlDismissed;
		   EditTileControl.ButtonOK.Click -= EditTileControlDismissed;

		   DeleteConfirmationControl.ButtonYes.Click -= ButtonYes_Click;
		   DeleteConfirmationControl.ButtonNo.Click -= ButtonNo_Click;

		   RectangleCover.IsVisibleChanged -= RectangleCoverIsVisibleChanged;

		   RestoreDeletedAppControl.ButtonOK.Click -= RestoreDeletedAppControlButtonOkClick;
		   RestoreDeletedAppControl.ButtonCancel.Click -= ButtonCancel_Click;
		   CreateWebsiteControl.ButtonOK.Click -= CreateWebsiteButtonOkClick;
		   CreateWebsiteControl.ButtonCancel.Click -= ButtonCancel_Click;
	    }
        #endregion

        private void PersonalizeUiControlKeyDown(object sender, KeyEventArgs e)
        {
            // Typing into a text box must not move the list selection.
            IInputElement focusedElement = Keyboard.FocusedElement;
            TextBox textBox = focusedElement as TextBox;
            if (textBox != null)
                return;

		  if (LazyLoadedContainer != null && LazyLoadedContainer.GridDoneButton.IsEnabled)
		  {
			 var collection = PersonalizeListItemSelector.ItemsSource as System.Collections.ObjectModel.ObservableCollection<HostedApplicationInfo>;
			 if (collection != null)
			 {
				for (int i = 0; i < collection.Count; i++)
				{
				    // Jumps to the first alphabetical name starting with the key's enum name.
				    // Letters give "A" to "Z"; other keys compare by names such as "Space" or
				    // "D1".
				    if (!collection[i].Ams.DisplayName.StartsWith(e.Key.ToString(), StringComparison.OrdinalIgnoreCase)) continue;
				    PersonalizeListItemSelector.SelectedIndex = i;
				    e.Handled = true;
				    break;
				}
			 }
		  }
        }

        #region Event Attach
        private void PersonalizeUiControlLoaded(object sender, RoutedEventArgs e)
        {
	       Focusable = true;

	       // Website tiles come from browser favourites, so adding them is disabled without the
	       // browser.
	       if (!BrowserAppIsInstalled())
              ButtonAddWebsite.IsEnabled = false;

	       PersonalizeListItemSelector.DirectSelectionChanged += PersonalizeListItemSelector_SelectionChanged;
	       PersonalizeListItemSelector.Loaded += PersonalizeListItemSelector_Loaded;

              SetListItemsSource();

              // Takes care of showing the content.
              if (IsVisible)
                  ControlWindowDataContext.WaitIndicatorElement.StopAnimation();

              AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(RadioButtonColor_Checked));
    	         AddHandler(ColorPicker.ColorChangedEvent, new RoutedEventHandler(CpColorChanged));

          TileDetailControl.ButtonChange.Click += ButtonChange_Click;
	       TileDetailControl.ButtonDelete.Click += ButtonDelete_Click;

	       EditTileControl.ButtonCancel.Click += EditTileControlDismissed;
	       EditTileControl.ButtonOK.Click += EditTileControlDismissed;

	       DeleteConfirmationControl.ButtonYes.Click += ButtonYes_Click;
	       DeleteConfirmationControl.ButtonNo.Click += ButtonNo_Click;

              CollectColorsInPanel(TileDetailControl.PanelColors);

	       RectangleCover.IsVisibleChanged += RectangleCoverIsVisibleChanged;

	       RestoreDeletedAppControl.ButtonOK.Click += RestoreDeletedAppControlButtonOkClick;
	       RestoreDeletedAppControl.ButtonCancel.Click += ButtonCancel_Click;

	       CreateWebsiteControl.ButtonOK.Click += CreateWebsiteButtonOkClick;
	       CreateWebsiteControl.ButtonCancel.Click += ButtonCancel_Click;

        }

       #endregion

       public bool BrowserAppIsInstalled()
	  {
		 //use GUID and find the installed AMS and then try .Exists
		 var ams = (ControlWindowDataContext.AmsRuntimeMgr.StoreManager.FindAmsInSettingsBySearchKey("f1a457c4-42cc-434c-bb9e-4aaeb4521956", SearchKey.ClsId));
		 // Both a settings entry for this ClsId and an existing executable are required.
		 if (ams == null || !File.Exists(ams.AppPath))
		 {
			return false;
		 }


		 return true;
	  }

	   private void ButtonCancel_Click(object sender, RoutedEventArgs e)
	   {
		   RectangleCover.Visibility = Visibility.Hidden;
	   }

	   private void CreateWebsiteButtonOkClick(object sender, RoutedEventArgs e)
	   {
		   if (CreateWebsiteControl.RestoredHostedApp != null)
		   {
			   // Clearing the selection before rebuilding lets edits to the previous row go to the
			   // old list while its indexes are still valid. The new tile is then selected by its
			   // position in the sorted list.
			   PersonalizeListItemSelector.SelectedIndex = -1;

			   SetListItemsSource();
			   PersonalizeListItemSelector.UpdateLayout();

			   PersonalizeListItemSelector.SelectedIndex = PersonalizeListItemSelector.IndexOf(CreateWebsiteControl.RestoredHostedApp);
		   }

		   RectangleCover.Visibility = Visibility.Hidden;
	   }

	   private void RestoreDeletedAppControlButtonOkClick(object sender, RoutedEventArgs e)
	   {
		  if (RestoreDeletedAppControl.RestoredHostedApp != null)
		  {
			 PersonalizeListItemSelector.SelectedIndex = -1;

			 SetListItemsSource();

			 PersonalizeListItemSelector.SelectedIndex = PersonalizeListItemSelector.IndexOf(RestoreDeletedAppControl.RestoredHostedApp);
		  }

		  RectangleCover.Visibility = Visibility.Hidden;
	   }

	   /// <summary>
	   /// Focus returns here when the overlay hides, so letter jumps reach this control's KeyDown
	   /// again.
	   /// </summary>
	   private void RectangleCoverIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	   {
		   var val = (bool)e.NewValue;
		   if (val == false)
		   {
			   if (IsVisible)
			   {
				   Focus();
			   }
		   }
	   }

        private void CollectColorsInPanel(Panel panel)
        {
            // Swatches sit two levels down: each child of the panel must itself be a Panel of
            // radio buttons, or the cast throws. Only solid brushes are collected.
            foreach (Panel outerPanel in panel.Children)
                foreach (UIElement element in outerPanel.Children)
        {
		   var item = element as RadioButton;
		   if ((item != null) && item.Background is SolidColorBrush)
		   {
			   _standardColors.Add(((SolidColorBrush)item.Background).Color);
		   }
	    }
        }

        private AppManagementSetting GetSelectedAms()
        {
            // Returns null when nothing is selected or the source is not the expected collection.
            int selectedIndex = PersonalizeListItemSelector.SelectedIndex;
            if (selectedIndex >= 0)
            {
                var collection = PersonalizeListItemSelector.ItemsSource as ObservableCollection<HostedApplicationInfo>;
                if (collection != null)
                {
                    AppManagementSetting ams = collection[selectedIndex].Ams;
                    return ams;
                }
            }
            return null;
        }


        #region Event Handlers
        private void SetChromeColorOnCurrentHostedAppInfo(System.Windows.Media.Color color)
        {
            var hostedAppInfo = PersonalizeListItemSelector.SelectedItem as HostedApplicationInfo;
            if (hostedAppInfo != null) hostedAppInfo.SplashColor = color;
        }

        private void CpColorChanged(object sender, RoutedEventArgs e)
        {
            // A custom pick becomes the chrome colour at once and is previewed on the selected
            // row.
            _amsForEdit.CustomColorSelected = true;
			_amsForEdit.ChromeColor = _amsForEdit.CustomChromeColor;
            SetChromeColorOnCurrentHostedAppInfo(_amsForEdit.CustomChromeColor);
        }

        private void RadioButtonColor_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = e.OriginalSource as RadioButton;

	    if (radioButton == null)
		    return;

	    var radioParentPanel = radioButton.Parent as Panel;
	    if (radioParentPanel == null)
		    return;

	    var parentPanel = radioParentPanel.Parent as Panel;
	    // A standard swatch is two levels below PanelColors, matching the layout
	    // CollectColorsInPanel reads. The custom colour button sits directly in PanelCustomColor.
	    if (parentPanel != null && parentPanel.Name.Equals("PanelColors"))
	    {
		    var radioBrush = radioButton.Background as SolidColorBrush;
		    if (radioBrush != null)
		    {
			    _amsForEdit.ChromeColor = radioBrush.Color;
				SetChromeColorOnCurrentHostedAppInfo(radioBrush.Color);
			    _amsForEdit.CustomColorSelected = false;
		    }
	    }
	    else if (radioParentPanel.Name.Equals("PanelCustomColor"))
	    {
		   TileDetailControl.UnCheckPreSelectedColor();
		   _amsForEdit.ChromeColor = _amsForEdit.CustomChromeColor;
	    }
        }

        private void PersonalizeListItemSelector_Loaded(object sender, RoutedEventArgs e)
        {
	       PersonalizeListItemSelector.Focusable = true;
            PersonalizeListItemSelector.Focus();
		  // The first tile is selected when the list loads, and the previous index matches it so
		  // its edits are saved on the next change.
		  if (PersonalizeListItemSelector.Items.Count > 0)
		  {
			 PersonalizeListItemSelector.SelectedIndex = 0;
				_previousSelectedIndex = 0;
		  }

		  RestoreDeletedAppControl.RefreshColl();
        }

	    private void SetItemContext()
        {
            if (PersonalizeListItemSelector.SelectedItem == null)
                return;

            var hostedAppInfo = PersonalizeListItemSelector.SelectedItem as HostedApplicationInfo;
            var ams = hostedAppInfo == null ? null : hostedAppInfo.Ams;

            if (ams == null)
                return;

            _amsForEdit.CopyFromAms(ams);
            _amsForCancel.CopyFromAms(ams);
            DataContext = _amsForEdit;
            EditTileControl.CurrentHostedAppInfo = hostedAppInfo;

            Visibility buttonChangeVisibility = Visibility.Hidden;
            if ( (ams.AmsType == ixvevo.SmartCenter.AmsConfig.AppType.Web) && ams.UserEditable )
            {
                buttonChangeVisibility = Visibility.Visible;
            }

            // Holding Left Ctrl and Left Shift shows the Change button for any tile, not only
            // editable web tiles.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
                buttonChangeVisibility = Visibility.Visible;

            TileDetailControl.ButtonChange.Visibility = buttonChangeVisibility;


	       // A colour counts as custom when it matches none of the swatches, so _standardColors
	       // must already be filled or every colour looks custom.
	       var stdMatch = _standardColors.Any(stdColor => _amsForEdit.ChromeColor.Equals(stdColor));
	       _amsForEdit.CustomColorSelected = !stdMatch;

		  // An all-zero ARGB value counts as "no custom colour yet". It falls back to the chrome
		  // colour, and to white if that is also all zero.
		  if (_amsForEdit.CustomChromeColor.A == 0
			 && _amsForEdit.CustomChromeColor.R == 0
			 && _amsForEdit.CustomChromeColor.G == 0
			 && _amsForEdit.CustomChromeColor.B == 0)
		  {
			 _amsForEdit.CustomChromeColor = _amsForEdit.ChromeColor;

			 if (_amsForEdit.CustomChromeColor.A == 0
				&& _amsForEdit.CustomChromeColor.R == 0
				&& _amsForEdit.CustomChromeColor.G == 0
				&& _amsForEdit.CustomChromeColor.B == 0)
			 {
				_amsForEdit.CustomChromeColor = Colors.White;
			 }
		  }

		  // Color.ToString() gives "#AARRGGBB", and Substring(3) drops the '#' and the alpha.
		  // Example: "#FF1E90FF" becomes "1E90FF".
		  TileDetailControl.ColorPicker.TextBoxRGBValue.Text = _amsForEdit.CustomChromeColor.ToString().Substring(3);

		   TileDetailControl.CheckColor(_amsForEdit.ChromeColor);

		   TileDetailControl.iconApplication.Source = hostedAppInfo.Icon;
		   TileDetailControl.iconApplicationChrome.Source = hostedAppInfo.Icon;
        }

        public void ApplyChanges(int index)
	   {
		  var collection = PersonalizeListItemSelector.ItemsSource as ObservableCollection<HostedApplicationInfo>;
		  if (collection != null)
		  {
			 // index must be a valid position in the current list; an index from an older list can
			 // hit another tile.
			 AppManagementSetting ams = collection[index].Ams;

			 if (ams != null)
			 {
				ams.ChromeColor = _amsForEdit.ChromeColor;
				ams.CustomChromeColor = _amsForEdit.CustomChromeColor;
			 }
		  }
	   }

	    private void PersonalizeListItemSelector_SelectionChanged(object sender, DirectSelectionChangedEventArgs e)
        {

	       // Save the edit buffer into the row being left before SetItemContext overwrites the
	       // buffer with the new row's values. Reversing these steps would write the new row's
	       // colour back onto itself and lose the old edit.
	       if (_previousSelectedIndex >= 0)
	       {
		      ApplyChanges(_previousSelectedIndex);
	       }

	       SetItemContext();

	       _previousSelectedIndex = PersonalizeListItemSelector.SelectedIndex;

		   var hostedAppList = PersonalizeListItemSelector.ItemsSource as ObservableCollection<HostedApplicationInfo>;
		   if (hostedAppList != null && _previousSelectedIndex >= 0)
		   {
			  EditTileControl.CurrentHostedAppInfo = hostedAppList[_previousSelectedIndex];
			  EditTileControl.SetDataContext(EditTileControl.CurrentHostedAppInfo.Ams);



		   }

        }

	    private void SetListItemsSource()
	    {
		   // The old source is cleared before the new copy is assigned.
		   PersonalizeListItemSelector.ItemsSource = null;
		   // A sorted copy of HostedAppColl, so indexes refer to this copy. Removing a row here
		   // does not touch HostedAppColl, so deletes remove from both.
		   PersonalizeListItemSelector.ItemsSource =
			  new ObservableCollection<HostedApplicationInfo>(ControlWindowDataContext.AmsRuntimeMgr.HostedAppColl.OrderBy(hostAppInfo => hostAppInfo.Ams.DisplayName));
	    }

	    private void ButtonChange_Click(object sender, RoutedEventArgs e)
	    {
		    RectangleCover.Visibility = Visibility.Visible;
		    EditTileControl.Action = EditTileControlAction.Change;
		    EditTileControl.Visibility = Visibility.Visible;
		    if (_amsForEdit.AmsType == ixvevo.SmartCenter.AmsConfig.AppType.Web)
		    {
			    // Only the "chromeless " token, with its trailing space, is removed from the
			    // parameters the editor shows.
			    _amsForEdit.AppParameters = _amsForEdit.AppParameters.Replace("chromeless ", string.Empty);
			    // Setting DataContext to the same instance raises no change, so it is cleared
			    // first to make the bindings reread the edited parameters.
			    EditTileControl.DataContext = null;
			    EditTileControl.DataContext = _amsForEdit;
		    }
	    }

	    private void SelectItemBasedOnHostedApp(HostedApplicationInfo hostedApp)
	    {
		    var collection = PersonalizeListItemSelector.ItemsSource as ObservableCollection<HostedApplicationInfo>;
		    if (collection != null)
		    {
			    int index = collection.IndexOf(hostedApp);
			    // Clearing both values first makes the selection change fire even when the index
			    // stays the same. With the previous index at -1, the pending buffer is not written
			    // onto whatever row now sits at the old position.
			    PersonalizeListItemSelector.SelectedIndex = -1;
				_previousSelectedIndex = -1;
				PersonalizeListItemSelector.SelectedIndex = index;
		    }
	    }

	    private void EditTileControlDismissed(object sender, RoutedEventArgs e)
        {
            var updateUi = true; // Used to override styleslidingout if there is an error.
            Button button = sender as Button;
            if (button != null)
            {
                if (button.Name.Equals("ButtonOK"))
                {
                    if (EditTileControl.IsTileDataValid)
                    {
	                   if (EditTileControl.Action == EditTileControlAction.New)
	                   {
		                  SetListItemsSource();

		                  PersonalizeListItemSelector.UpdateLayout();
						  if (EditTileControl.CurrentHostedAppInfo != null)
						  {
						     SelectItemBasedOnHostedApp(EditTileControl.CurrentHostedAppInfo);
						  }

	                   }
	                   else if (EditTileControl.Action == EditTileControlAction.Change)
	                   {
		                  SetListItemsSource();
		                  PersonalizeListItemSelector.UpdateLayout();

		                  var collection = PersonalizeListItemSelector.ItemsSource as ObservableCollection<HostedApplicationInfo>;
		                  if (collection != null)
		                  {
			                 // The list was rebuilt, so the previous index may name another tile now.
			                 _previousSelectedIndex = -1;
			                 PersonalizeListItemSelector.SelectedIndex = -1;
			                 PersonalizeListItemSelector.SelectedIndex = collection.IndexOf(EditTileControl.CurrentHostedAppInfo);

		                  }

		                  var hostedAppInfo = PersonalizeListItemSelector.SelectedItem as HostedApplicationInfo;
		                  if (hostedAppInfo != null)
		                  {
			                 // The rebuilt list may hold the row the editor changed, so its
			                 // caption and icon are copied onto the selected row.
			                 hostedAppInfo.Caption = EditTileControl.CurrentHostedAppInfo.Caption;
			                 hostedAppInfo.Icon = EditTileControl.CurrentHostedAppInfo.Icon;
		                  }

		                  EditTileControl.UrlParameterChanged = false;
	                   }

                       //Update the data context so the right bar knows what is going on
                       if (EditTileControl.CurrentHostedAppInfo != null)
                       {
                          // The right-hand details are refreshed from the saved tile, including
                          // its icon.
                          _amsForEdit.CopyFromAms(EditTileControl.CurrentHostedAppInfo.Ams);
                          _amsForEdit.Icon = EditTileControl.CurrentHostedAppInfo.Icon;
                          DataContext = _amsForEdit;
                       }


                    }
                    else //if data is invalid...
                    {
                        // With invalid data the overlay stays up so the user can correct the
                        // entry.
                        updateUi = false; // This means that the user didn't provicd valid data, so the slide out animation is inhibitted.
                    }
                }
                else //must have claimed it was time to cancel...
                {
                    // Cancel goes back to the snapshot taken in SetItemContext.
                    _amsForEdit = _amsForCancel;
				TileDetailControl.DataContext = _amsForEdit;
				EditTileControl.DataContext = _amsForEdit;
				    SetItemContext();
                }
            }

            if (updateUi)
                RectangleCover.Visibility = Visibility.Collapsed;
        }




	   /// <summary>
	   /// Small utility routine that fires for the main website button to create a new website
	   /// Pulls down the favorites for an approximation and assumption of what the new site from now should be
	   /// </summary>
	   private void ButtonCreateNewTile_Click(object sender, RoutedEventArgs e)
	   {
		  ControlWindowDataContext.WaitIndicatorElement.StartAnimation();

		  CreateWebsiteControl.ReadFavorites();

		  CreateWebsiteControl.Visibility = Visibility.Visible;
		  RectangleCover.Visibility = Visibility.Visible;
	   }

	  private void ButtonRestoreDeletedApp_Click(object sender, RoutedEventArgs e)
	   {
		  RestoreDeletedAppControl.Visibility = Visibility.Visible;
		  RectangleCover.Visibility = Visibility.Visible;
	   }

	    private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            var hostedAppInfo = PersonalizeListItemSelector.SelectedItem as HostedApplicationInfo;
            if (hostedAppInfo != null)
            {
                // Shift skips the confirmation dialog and deletes at once.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    ButtonYes_Click(null, null);
                    DeleteConfirmationControl.Visibility = Visibility.Collapsed;
                    RectangleCover.Visibility = Visibility.Collapsed;
                    return;
                }

                DeleteConfirmationControl.TextBlockTileName.Text = hostedAppInfo.Ams.DisplayName;
                DeleteConfirmationControl.ImageTileIcon.Source = hostedAppInfo.Icon;
            }

            DeleteConfirmationControl.Visibility = Visibility.Visible;
            RectangleCover.Visibility = Visibility.Visible;
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            DeleteConfirmationControl.Visibility = Visibility.Collapsed;
            RectangleCover.Visibility = Visibility.Collapsed;
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            DeleteConfirmationControl.Visibility = Visibility.Collapsed;
	       RectangleCover.Visibility = Visibility.Collapsed;

		  var index = PersonalizeListItemSelector.SelectedIndex;

		  if (index >= 0)
		  {
			 var collection = PersonalizeListItemSelector.ItemsSource as ObservableCollection<HostedApplicationInfo>;
			 if (collection != null)
			 {
				AppManagementSetting ams = collection[index].Ams;
				// UserDeleted keeps the setting listed for restoring; RefreshColl below updates
				// that list.
				ams.UserDeleted = true;
				collection.RemoveAt(index);
				var hai =  ControlWindowDataContext.AmsRuntimeMgr.FindHostedApplicationInfo(ams);
				if (hai != null)
				{
				     if (hai.IsRunning)
				     {
					    // A running app is closed, with the configured wait before kill, before it
					    // leaves the hosted collection.
					    hai.Close(Settings.Default.CloseTimeBeforeKill);
				     }
					ControlWindowDataContext.AmsRuntimeMgr.HostedAppColl.Remove(hai);
				}



				// Shift is read again here, so a Shift-click on Delete skips the confirmation and
				// also removes the stored setting. Without Shift the setting stays, marked
				// UserDeleted, so it can be restored.
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					_controlWindowDataContext.AmsRuntimeMgr.StoreManager.AppStoreSettings.RemoveSetting(ams);
				}
				if (collection.Count > 0)
				{
					// Deleting the last row leaves index equal to Count, so step back. Example:
					// with 5 rows, deleting index 4 leaves Count 4, so index becomes 3.
					if (index == collection.Count)
					{
						index--;
					}
					ams = collection[index].Ams;
					_amsForEdit.CopyFromAms(ams);
					// After RemoveAt the old index points at the row that moved into the gap.
					// Resetting it stops ApplyChanges from copying the deleted tile's colours onto
					// its neighbour.
					_previousSelectedIndex = -1;
					PersonalizeListItemSelector.SelectedIndex = -1;
					PersonalizeListItemSelector.SelectedIndex = index;
				}
					
				else
				{
				    _previousSelectedIndex = -1;
				    PersonalizeListItemSelector.SelectedIndex = -1;
				    TileDetailControl.iconApplication.Source = null;
				    TileDetailControl.iconApplicationChrome.Source = null;
				    TileDetailControl.ColorPicker.CurrentColor = Colors.White;

				    TileDetailControl.DataContext = null;
				
				}

				RestoreDeletedAppControl.RefreshColl();
			 }
			
		  }
        }

        #endregion


        #region Test Controls
        private void StackPanel_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {

        }
        #endregion




    }
}
