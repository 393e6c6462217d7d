/*
 * Drives a two-pane tile settings screen: the list on the left picks a tile, and the right side
 * edits a private buffer copy of it that is written back to the real tile only when the selection
 * moves away or the control unloads. Changing the selection first commits the buffer to the
 * previously selected tile by index, then reloads the buffer and a cancel snapshot from the new
 * tile. Edit, create and delete dialogs are overlaid on a cover rectangle while the host window's
 * Done button is disabled, and closing any of them restores both. Adding or deleting tiles
 * rebuilds or shrinks the list and then reselects by index with the pending-commit index cleared,
 * so edits are never written onto a tile that has shifted into the old position.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Controls;
using System.Windows.Input;
using ixvevo.SmartCenter.InfoViews;
using ixvevo.SmartCenter.Windows;
using AmsCollection = System.Collections.ObjectModel.ObservableCollection<ixvevo.SmartCenter.AppManagement.AppManagementSetting>;
using ColorPickerControl;

namespace ixvevo.SmartCenter.UIControls
{
    public partial class PersonalizeUIControl : UserControl
    {
        /// <summary>
        /// Taken from Application.Current in the constructor, so the control assumes it runs inside
        /// SmartCenterApp and that its ControlWindow exists by the time tiles are shown or changed.
        /// </summary>
        private SmartCenterApp smartCenterApp;
        /// <summary>
        /// Edit buffer bound as the DataContext; every field change lands here first and reaches
        /// the real tile only through ApplyChanges.
        /// </summary>
        private AMSForEdit amsForEdit;
        /// <summary>
        /// Snapshot of the selected tile taken on each selection, used to restore the buffer when
        /// the edit dialog is cancelled.
        /// </summary>
        private AMSForEdit amsForCancel;
        /// <summary>
        /// Must be set by the hosting window before any key or button handler runs, because they
        /// read and toggle its Done button.
        /// </summary>
        public PersonalizeWindow Personalize { set; get; }
        /// <summary>
        /// Index of the tile whose edits are still pending in the buffer; -1 means there is nothing
        /// to commit.
        /// </summary>
        private int previousSelectedIndex = -1;
        /// <summary>
        /// Colours of the preset swatches, used to decide whether a tile's chrome colour counts as
        /// custom.
        /// </summary>
        private List<Color> standardColors;

        public PersonalizeUIControl()
        {
            InitializeComponent();
            Loaded += PersonalizeUIControl_Loaded;
            Unloaded += PersonalizeUIControl_Unloaded;
            KeyDown += PersonalizeUIControl_KeyDown;
            smartCenterApp = Application.Current as SmartCenterApp;
            standardColors = new List<Color>();
            amsForEdit = new AMSForEdit();
            amsForCancel = new AMSForEdit();
        }

        /// <summary>
        /// Jumps to the first tile whose name starts with the pressed key, e.g. Key.A selects the
        /// first name beginning with "a" or "A"; keys such as D1 give "D1" and rarely match.
        /// </summary>
        private void PersonalizeUIControl_KeyDown(object sender, KeyEventArgs e)
        {
            IInputElement tb = Keyboard.FocusedElement;
            TextBox textBox = tb as TextBox;
            // Typing inside a text box must edit that text, not move the selection.
            if (textBox != null) return;
            // The Done button is disabled while a dialog is open, so this keeps the jump from
            // changing the tile under an open dialog.
            if (Personalize.ButtonDone.IsEnabled)
            {
                ObservableCollection<AppManagementSetting> spl = PersonalizeListItemSelector.ItemsSource
                    as ObservableCollection<AppManagementSetting>;
                if (spl != null)
                {
                    for (int lp = 0; lp < spl.Count; lp++)
                    {
                        if (spl[lp].DisplayName.StartsWith(e.Key.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            PersonalizeListItemSelector.SelectedIndex = lp;
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are attached here rather than in the constructor so Unloaded can detach them,
        /// keeping the control from being held by child controls after it leaves the tree.
        /// </summary>
        private void PersonalizeUIControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
            PersonalizeListItemSelector.SelectionChanged += PersonalizeListItemSelector_SelectionChanged;
            PersonalizeListItemSelector.Loaded += PersonalizeListItemSelector_Loaded;
            // The list source has to be set before the selector's own Loaded handler picks index
            // 0.
            SetListItemsSource();
            // Class-level routed handlers catch Checked and ColorChanged bubbling from any
            // descendant, so one method serves every swatch radio button.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(RadioButtonColor_Checked));
            AddHandler(ColorPicker.ColorChangedEvent, new RoutedEventHandler(cp_ColorChanged));
            TileDetailControl.ButtonChange.Click += ButtonChange_Click;
            CreateNewTileControl.CreateProgram.ButtonAdvancedTileCreation.Click += ButtonAdvancedTileCreation_Click;
            ButtonCreateNewTile.Click += ButtonCreateNewTile_Click;
            EditTileControl.ButtonCancel.Click += EditTileControlDismissed;
            EditTileControl.ButtonOK.Click += EditTileControlDismissed;
            CreateNewTileControl.ButtonCancel.Click += CreateNewTileControlDismissed;
            CreateNewTileControl.ButtonOK.Click += CreateNewTileControlDismissed;
            DeleteConfirmationControl.ButtonYes.Click += ButtonYes_Click;
            DeleteConfirmationControl.ButtonNo.Click += ButtonNo_Click;
            // Runs on every Loaded, so the colours are appended again each time; duplicates do not
            // change the match test in SetItemContext.
            CollectColorsInPanel(TileDetailControl.PanelColors);
            RectangleCover.IsVisibleChanged += RectangleCover_IsVisibleChanged;
        }

        /// <summary>
        /// When the cover hides after a dialog closes, focus returns here so the letter-key jump
        /// works again.
        /// </summary>
        void RectangleCover_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool visibel = (bool)e.NewValue;
            if (!visibel && this.IsVisible)
            {
                this.Focus();
            }
        }

        private void PersonalizeUIControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PersonalizeListItemSelector.SelectionChanged -= PersonalizeListItemSelector_SelectionChanged;
            PersonalizeListItemSelector.Loaded -= PersonalizeListItemSelector_Loaded;
            // A new delegate for the same method and target compares equal, so this does remove
            // the handler added in Loaded.
            RemoveHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(RadioButtonColor_Checked));
            RemoveHandler(ColorPicker.ColorChangedEvent, new RoutedEventHandler(cp_ColorChanged));
            // Commits the buffer to the last selected tile, otherwise edits made since the last
            // selection change would be lost.
            if (previousSelectedIndex >= 0)
            {
                ApplyChanges(previousSelectedIndex);
            }
            TileDetailControl.ButtonChange.Click -= ButtonChange_Click;
            CreateNewTileControl.CreateProgram.ButtonAdvancedTileCreation.Click -= ButtonAdvancedTileCreation_Click;
            ButtonCreateNewTile.Click -= ButtonCreateNewTile_Click;
            EditTileControl.ButtonCancel.Click -= EditTileControlDismissed;
            EditTileControl.ButtonOK.Click -= EditTileControlDismissed;
            CreateNewTileControl.ButtonCancel.Click -= CreateNewTileControlDismissed;
            CreateNewTileControl.ButtonOK.Click -= CreateNewTileControlDismissed;
            DeleteConfirmationControl.ButtonYes.Click -= ButtonYes_Click;
            DeleteConfirmationControl.ButtonNo.Click -= ButtonNo_Click;
        }

        #region set and retrieve data methods

        /// <summary>
        /// Only radio buttons with a solid background contribute a colour; any other child is
        /// skipped.
        /// </summary>
        private void CollectColorsInPanel(Panel panel)
        {
            foreach (UIElement element in panel.Children)
            {
                RadioButton rb = element as RadioButton;
                if (rb != null)
                {
                    SolidColorBrush scb = rb.Background as SolidColorBrush;
                    if (scb != null)
                    {
                        standardColors.Add(scb.Color);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the tile is currently visible, moving it to the manager's invisible
        /// collection; the message is refreshed either way.
        /// </summary>
        private void RadioButtonHide_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.OriginalSource as RadioButton;
            if (rb != null)
            {
                AppManagementSetting ams = GetSelectedAms();
                if (ams != null && ams.IsVisible)
                {
                    ams.IsVisible = false;
                    // The buffer is updated too, so the later ApplyChanges copy does not put the
                    // old visibility back.
                    amsForEdit.IsVisible = false;
                    smartCenterApp.ControlWindow.AmsCollectionManager.MoveFromVisibleToInvisible(ams);
                }
                if (ams != null)
                {
                    SetShowHideMessageTextBox(ams);
                }
            }
        }

        /// <summary>
        /// Mirror of the hide handler: moves a hidden tile back to the visible collection and keeps
        /// the buffer in step.
        /// </summary>
        private void RadioButtonShow_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.OriginalSource as RadioButton;
            if (rb != null)
            {
                AppManagementSetting ams = GetSelectedAms();
                if (ams != null)
                {
                    if (!ams.IsVisible)
                    {
                        ams.IsVisible = true;
                        amsForEdit.IsVisible = true;
                        smartCenterApp.ControlWindow.AmsCollectionManager.MoveFromInvisibleToVisible(ams);
                    }
                    SetShowHideMessageTextBox(ams);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the list source is not an ObservableCollection
        /// of tiles.
        /// </summary>
        private AppManagementSetting GetSelectedAms()
        {
            int ind = PersonalizeListItemSelector.SelectedIndex;
            if (ind >= 0)
            {
                ObservableCollection<AppManagementSetting> spl = PersonalizeListItemSelector.ItemsSource
                    as ObservableCollection<AppManagementSetting>;
                if (spl != null)
                {
                    AppManagementSetting ams = spl[ind];
                    return ams;
                }
            }
            return null;
        }

        /// <summary>
        /// A colour chosen in the picker takes effect at once as the chrome colour and marks the
        /// selection as custom.
        /// </summary>
        private void cp_ColorChanged(object sender, RoutedEventArgs e)
        {
            amsForEdit.CustomColorSelected = true;
            amsForEdit.ChromeColor = amsForEdit.CustomChromeColor;
        }

        /// <summary>
        /// Only radio buttons whose parent panel is named PanelColors or PanelCustomColor change
        /// the colour; Checked events from any other toggle fall through.
        /// </summary>
        private void RadioButtonColor_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.OriginalSource as RadioButton;
            if (rb != null)
            {
                Panel panel = rb.Parent as Panel;
                if (panel.Name.Equals("PanelColors"))
                {
                    SolidColorBrush scb = rb.Background as SolidColorBrush;
                    if (scb != null)
                    {
                        amsForEdit.ChromeColor = scb.Color;
                        amsForEdit.CustomColorSelected = false;
                    }
                }
                else if (panel.Name.Equals("PanelCustomColor"))
                {
                    // Clears the preset swatch so only the custom option appears chosen, then
                    // applies the custom colour.
                    TileDetailControl.UnCheckPreSelectedColor();
                    amsForEdit.ChromeColor = amsForEdit.CustomChromeColor;
                }
            }
        }
        #endregion
        #region List handling

        /// <summary>
        /// Selects the first tile when the list has items; previousSelectedIndex is set to 0 so
        /// that tile's edits are committed on the next change.
        /// </summary>
        private void PersonalizeListItemSelector_Loaded(object sender, RoutedEventArgs e)
        {
            PersonalizeListItemSelector.Focusable = true;
            PersonalizeListItemSelector.Focus();
            if (PersonalizeListItemSelector.Items.Count > 0)
            {
                PersonalizeListItemSelector.SelectedIndex = 0;
                previousSelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loads the selected tile into both the edit buffer and the cancel snapshot, then
        /// configures the detail pane from the buffer.
        /// </summary>
        private void SetItemContext()
        {
            if (PersonalizeListItemSelector.SelectedItem != null)
            {
                AppManagementSetting ams = PersonalizeListItemSelector.SelectedItem as
                    AppManagementSetting;
                if (ams != null)
                {
                    amsForEdit.CopyFromAms(ams);
                    amsForCancel.CopyFromAms(ams);
                    DataContext = amsForEdit;
                    EditTileControl.CurrentAms = ams;
                    Visibility visibility = Visibility.Hidden;
                    // The Change button is shown only for user-editable shortcuts to a program or
                    // web address.
                    if (ams.AmsType == AppType.ShortcutToExe || ams.AmsType == AppType.ShortcutToWeb)
                    {
                        if (ams.UserEditable)
                        {
                            visibility = Visibility.Visible;
                        }
                    }
                    // Holding left Ctrl and left Shift while the selection changes shows Change
                    // for any tile type.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        visibility = Visibility.Visible;
                    }
                    TileDetailControl.ButtonChange.Visibility = visibility;
                    bool standardColorMatched = false;
                    // A chrome colour equal to a preset swatch counts as standard; anything else
                    // is treated as custom.
                    foreach (Color color in standardColors)
                    {
                        Color ch = amsForEdit.ChromeColor;
                        if (ch.Equals(color))
                        {
                            standardColorMatched = true;
                            break;
                        }
                    }
                    // Custom color setting
                    amsForEdit.CustomColorSelected = !standardColorMatched;
                    // A custom colour with all four channels zero is the default Color value, so
                    // it is seeded from the chrome colour and, if that is also all zero, from
                    // white, keeping the picker off transparent black.
                    if (amsForEdit.CustomChromeColor.A == 0 &&
                        amsForEdit.CustomChromeColor.R == 0 &&
                        amsForEdit.CustomChromeColor.G == 0 &&
                        amsForEdit.CustomChromeColor.B == 0)
                    {
                        amsForEdit.CustomChromeColor = amsForEdit.ChromeColor;
                        if (amsForEdit.CustomChromeColor.A == 0 &&
                            amsForEdit.CustomChromeColor.R == 0 &&
                            amsForEdit.CustomChromeColor.G == 0 &&
                            amsForEdit.CustomChromeColor.B == 0)
                        {
                            amsForEdit.CustomChromeColor = Colors.White;
                        }
                    }
                    // Color.ToString gives "#AARRGGBB"; Substring(3) drops the "#" and alpha, so
                    // #FF3366CC shows as "3366CC".
                    TileDetailControl.ColorPicker.TextBoxRGBValue.Text =
                        amsForEdit.CustomChromeColor.ToString().Substring(3);
                    TileDetailControl.CheckColor(amsForEdit.ChromeColor);
                    // Show/ Hide message
                    SetShowHideMessageTextBox(ams);
                }
            }
        }

        /// <summary>
        /// A visible tile in neither the top nor the bottom section leaves the previous message
        /// text in place.
        /// </summary>
        private void SetShowHideMessageTextBox(AppManagementSetting ams)
        {
            if (ams.IsVisible)
            {
                if (ams.Section == InfoViewSection.Top)
                {
                    TextBlockShowHiddenMessage.Text = (string)
                        smartCenterApp.Resources["str_shownMessageTopRow"];
                }
                else if (ams.Section == InfoViewSection.Bottom)
                {
                    TextBlockShowHiddenMessage.Text = (string)
                        smartCenterApp.Resources["str_shownMessageBottomRow"];
                }
            }
            else if (!ams.IsVisible)
            {
                TextBlockShowHiddenMessage.Text = (string)
                    smartCenterApp.Resources["str_hiddenMessage"];
            }
        }

        /// <summary>
        /// Writes the buffer back to the tile at the given index; the index must still point at the
        /// tile the buffer was loaded from.
        /// </summary>
        private void ApplyChanges(int index)
        {
            AmsCollection spl = PersonalizeListItemSelector.ItemsSource as AmsCollection;
            if (spl != null)
            {
                AppManagementSetting ams = spl[index];
                // !ams.IsVisible means the current AMS's IsVisible property was True
                // and the application was launched in WPF window form, and most probably
                // the application window is still open. Now the user wants to close it.
                // WindowHandle == zero means that the window has been retired.
                // amsForEdit.IsVisible != ams.IsVisible means that the user has 
                // changed the display visibility. If all the conditions are met, the 
                // application for the AMS will be launched again.
                bool ApplicationWindowRelaunchCondition = ams.IsHostedApp &&
                                         !ams.IsVisible &&
                                         ams.WindowHandle == IntPtr.Zero &&
                                         amsForEdit.IsVisible;
                // Hosted apps keep their name, path, parameters, icon and visibility; only the
                // colours below are copied to them.
                if (!ams.IsHostedApp)
                {
                    ams.DisplayName = amsForEdit.DisplayName;
                    ams.AppPath = amsForEdit.AppPath;
                    ams.AppParameters = amsForEdit.AppParameters;
                    ams.IconName = amsForEdit.IconName;
                    ams.IsVisible = amsForEdit.IsVisible;
                }
                ams.ChromeColor = amsForEdit.ChromeColor;
                ams.CustomChromeColor = amsForEdit.CustomChromeColor;

                // The relaunch condition was evaluated from the tile's state before any field was
                // copied above; GetAppLauncher must return a launcher before the tile is queued.
                if (ApplicationWindowRelaunchCondition && smartCenterApp.GetAppLauncher(true) != null)
                {
                    smartCenterApp.Launcher.AddQueue(ams);
                }
            }
        }

        /// <summary>
        /// Order matters: the old tile is committed before SetItemContext overwrites the buffer
        /// with the new tile.
        /// </summary>
        private void PersonalizeListItemSelector_SelectionChanged(object sender, ixvevo.SmartCenter.Controls.SelectionChangedEventArgs e)
        {
            if (previousSelectedIndex >= 0)
            {
                ApplyChanges(previousSelectedIndex);
            }
            SetItemContext();
            previousSelectedIndex = PersonalizeListItemSelector.SelectedIndex;
            // save the current tile in case the edit is cancelled
            AmsCollection spl = PersonalizeListItemSelector.ItemsSource as AmsCollection;
            if (spl != null && previousSelectedIndex >= 0)
            {
                // Uses the index just stored, so the edit dialog always points at the newly
                // selected tile.
                EditTileControl.CurrentAms = spl[previousSelectedIndex];
                EditTileControl.SetDataContext(EditTileControl.CurrentAms);
            }
        }

        /// <summary>
        /// Replaces the list source with a fresh collection from the manager, so any index held
        /// before the call may no longer match the same tile.
        /// </summary>
        private void SetListItemsSource()
        {
            if (smartCenterApp.ControlWindow != null)
            {
                PersonalizeListItemSelector.ItemsSource = 
                    smartCenterApp.ControlWindow.AmsCollectionManager.GetSortedCombinedTopBottomNotUserDeleted();
            }
        }

        #endregion

        #region Child tiles button handling
        /// <summary>
        /// Switches from the create dialog to the edit dialog in New mode; the cover and disabled
        /// Done button stay in place from the create dialog.
        /// </summary>
        private void ButtonAdvancedTileCreation_Click(object sender, RoutedEventArgs e)
        {
            EditTileControl.TextBlockEditTileTitle.Text = (string)Application.Current.Resources["str_Advanced_dots"];
            EditTileControl.CreateNewTile();
            EditTileControl.Action = EditTileControlAction.New;
            CreateNewTileControl.Visibility = Visibility.Hidden;
            EditTileControl.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Opens the edit dialog in Change mode over the cover, bound to the buffer rather than the
        /// real tile.
        /// </summary>
        private void ButtonChange_Click(object sender, RoutedEventArgs e)
        {
            Personalize.ButtonDone.IsEnabled = false;
            RectangleCover.Visibility = Visibility.Visible;
            EditTileControl.TextBlockEditTileTitle.Text = (string)Application.Current.Resources["str_change"];
            EditTileControl.Action = EditTileControlAction.Change;
            EditTileControl.Visibility = Visibility.Visible;
            if (amsForEdit.AmsType == AppType.ShortcutToWeb)
            {
                EditTileControl.StackPanelProgramLocation.Visibility = Visibility.Collapsed;
                // Strips the "chromeless " parameter for editing; because the buffer is changed,
                // ApplyChanges later writes the stripped value to non-hosted tiles.
                amsForEdit.AppParameters =
                    amsForEdit.AppParameters.Replace("chromeless ", string.Empty);
                // Setting DataContext to null before reassigning the same object forces the
                // bindings to read the changed parameters again.
                EditTileControl.DataContext = null;
                EditTileControl.DataContext = amsForEdit;
            }
            else
            {
                EditTileControl.StackPanelProgramLocation.Visibility = Visibility.Visible;
            }
            EditTileControl.SetIcons();
        }

        /// <summary>
        /// Selects a tile by reference after the list was rebuilt and indices may have shifted.
        /// </summary>
        private void SelectItemBasedOnAms(AppManagementSetting ams)
        {
            AmsCollection spl = PersonalizeListItemSelector.ItemsSource as AmsCollection;
            if (spl != null)
            {
                int index = spl.IndexOf(ams);
                // Going through -1 makes the next assignment a real change, and clearing
                // previousSelectedIndex keeps ApplyChanges from writing the buffer onto whatever
                // tile now sits at the old index.
                previousSelectedIndex = -1;
                PersonalizeListItemSelector.SelectedIndex = -1;
                PersonalizeListItemSelector.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Shared by OK and Cancel; OK with invalid data leaves the dialog and cover in place,
        /// everything else closes them.
        /// </summary>
        private void EditTileControlDismissed(object sender, RoutedEventArgs e)
        {
            bool toDismiss = true;
            Button button = sender as Button;
            if (button != null)
            {
                if (button.Name.Equals("ButtonOK"))
                {
                    if (EditTileControl.IsTileDataValid)
                    {
                        toDismiss = true;
                        // There are two cases to handle OK
                        // 1. it is New
                        // 2. it is Change
                        if (EditTileControl.Action == EditTileControlAction.New)
                        {
                            // attach the item to the AmsManager
                            smartCenterApp.ControlWindow.AmsCollectionManager.AddVisible(
                                EditTileControl.CurrentAms, InfoViewSection.Bottom);
                            // The rebuilt list and UpdateLayout let the new tile be found and
                            // selected right away.
                            SetListItemsSource();
                            PersonalizeListItemSelector.UpdateLayout();
                            // select the new ams in the list
                            if (EditTileControl.CurrentAms != null)
                            {
                                SelectItemBasedOnAms(EditTileControl.CurrentAms);
                            }
                        }
                        else if (EditTileControl.Action == EditTileControlAction.Change)
                        {

                            AppManagementSetting ams = PersonalizeListItemSelector.SelectedItem as AppManagementSetting;
                            if (ams != null)
                            {
                                // A changed address on a web shortcut closes its running window
                                // and queues it to be launched again with the new address.
                                if (EditTileControl.UrlParameterChanged &&
                                    ams.AmsType == AppType.ShortcutToWeb)
                                {
                                    ams.CloseApplication(true);
                                    if (smartCenterApp.GetAppLauncher(true) != null)
                                    {
                                        smartCenterApp.Launcher.AddQueue(ams);
                                    }
                                }
                            }
                            EditTileControl.UrlParameterChanged = false;
                        }
                        // Reloads the buffer from the edited tile so the detail pane shows what
                        // the dialog saved.
                        amsForEdit.CopyFromAms(EditTileControl.CurrentAms);
                        DataContext = amsForEdit;
                    }
                    else
                    {
                        toDismiss = false;
                    }
                }
                else
                {
                    // Cancel swaps in the snapshot taken at selection time and rebinds both panes
                    // to it before SetItemContext reloads from the tile.
                    amsForEdit = amsForCancel;
                    TileDetailControl.DataContext = amsForEdit;
                    EditTileControl.DataContext = amsForEdit;
                    SetItemContext();
                }
            }
            if (toDismiss)
            {
                Personalize.ButtonDone.IsEnabled = true;
                RectangleCover.Visibility = Visibility.Hidden;
            }
        }
        
        #endregion
        #region Create new tile button handling

        /// <summary>
        /// Shows the create dialog modally: cover visible and Done disabled until
        /// CreateNewTileControlDismissed runs.
        /// </summary>
        private void ButtonCreateNewTile_Click(object sender, RoutedEventArgs e)
        {
            Personalize.ButtonDone.IsEnabled = false;
            CreateNewTileControl.Visibility = Visibility.Visible;
            RectangleCover.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Both OK and Cancel close the dialog; only OK rebuilds the list and selects the new tile.
        /// </summary>
        private void CreateNewTileControlDismissed(object sender, RoutedEventArgs e)
        {
            Personalize.ButtonDone.IsEnabled = true;
            CreateNewTileControl.Visibility = Visibility.Hidden;
            RectangleCover.Visibility = Visibility.Hidden;
            Button button = sender as Button;
            if (button != null)
            {
                if (button.Equals(CreateNewTileControl.ButtonOK))
                {
                    SetListItemsSource();
                    PersonalizeListItemSelector.UpdateLayout();
                    // select the new ams in the list
                    if (CreateNewTileControl.Ams != null)
                    {
                        // The buffer is filled before selecting so it holds the new tile even if
                        // the selection change does not fire.
                        amsForEdit.CopyFromAms(CreateNewTileControl.Ams);
                        DataContext = amsForEdit;
                        SelectItemBasedOnAms(CreateNewTileControl.Ams);
                        int count = ItemsControl.GetItemsOwner(smartCenterApp.ControlWindow.BottomShortcutBar.
                            BottomScrollerItemsControl.vtp).Items.Count;
                        // Scrolls the bottom bar to its last item, e.g. with 12 items to index 11,
                        // where the new tile appears in the bottom bar.
                        if (count > 0)
                        {
                            smartCenterApp.ControlWindow.BottomShortcutBar.BottomScrollerItemsControl.vtp.ScrollIntoView(count - 1);
                        }                        
                    }
                }
            }
        }
        #endregion
        #region delete tile handling
        /// <summary>
        /// Shows a confirmation with the tile's name and icon; if nothing is selected the dialog
        /// still opens with its previous text.
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            AppManagementSetting ams = PersonalizeListItemSelector.SelectedItem as AppManagementSetting;
            if (ams != null)
            {
                // if shift key is down, delete without asking (on emulator)
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Holding either Shift deletes at once; ButtonYes_Click ignores its arguments,
                    // so nulls are passed.
                    ButtonYes_Click(null, null);
                    return;
                }
                DeleteConfirmationControl.TextBlockTileName.Text = ams.DisplayName;
                DeleteConfirmationControl.ImageTileIcon.Source = ams.Icon;
            }
            Personalize.ButtonDone.IsEnabled = false;
            DeleteConfirmationControl.Visibility = Visibility.Visible;
            RectangleCover.Visibility = Visibility.Visible;
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            Personalize.ButtonDone.IsEnabled = true;
            DeleteConfirmationControl.Visibility = Visibility.Hidden;
            RectangleCover.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the confirmation, marks the selected tile as user-deleted, removes it from the
        /// list and then from the manager.
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            Personalize.ButtonDone.IsEnabled = true;
            DeleteConfirmationControl.Visibility = Visibility.Hidden;
            RectangleCover.Visibility = Visibility.Hidden;
            int index = PersonalizeListItemSelector.SelectedIndex;
            if (index >= 0)
            {
                AmsCollection spl = PersonalizeListItemSelector.ItemsSource as
                    AmsCollection;
                if (spl != null)
                {
                    AppManagementSetting ams = spl[index];
                    ams.UserDeleted = true;
                    spl.RemoveAt(index);
                    // Managed apps are hidden and moved rather than removed, unless Shift is held,
                    // in which case they are removed from their section like other tiles.
                    if (ams.AmsType == AppType.ManagedApp)
                    {
                        // remove from the built-in ManagedApps section
                        // if shift key is pressed (on emulator), remove from the 
                        // list (on device).
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            smartCenterApp.ControlWindow.AmsCollectionManager.Remove(ams, 
                            ams.Section);
                        }
                        else
                        {
                            smartCenterApp.ControlWindow.AmsCollectionManager.
                                SetInvisibleAndCollMove(ams);
                        }
                    }
                    else
                    {
                        smartCenterApp.ControlWindow.AmsCollectionManager.Remove(ams, 
                            ams.Section);
                    }
                    // Selects the neighbour: deleting index 2 of 5 leaves index 2 on the next
                    // tile, while deleting index 4 of 5 gives count 4, so index drops to 3.
                    if (spl.Count > 0)
                    {
                        if (index == spl.Count)
                        {
                            index = index - 1;
                        }
                        ams = spl[index];
                        amsForEdit.CopyFromAms(ams);
                        // Cleared so the selection change does not commit the buffer onto the tile
                        // that moved into the deleted slot.
                        previousSelectedIndex = -1;
                        PersonalizeListItemSelector.SelectedIndex = -1;
                        PersonalizeListItemSelector.SelectedIndex = index;
                    }
                    else
                    {
                        previousSelectedIndex = -1;
                        PersonalizeListItemSelector.SelectedIndex = -1;
                    }
                }
            }
        }
        #endregion
    }
}
