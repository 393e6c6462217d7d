using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixvevo.SmartCenter;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.AmsRuntime;
using ixvevo.SmartCenter.Controls;


namespace ixvevo.SmartCenter
{
    public partial class RestoreDeletedAppControl : UserControl
    {
        private ControlWindow _controlWindowDataContext;
        /// <summary>
        /// Cached on first read. It stays null, and is looked up again on the next read, while the
        /// main window is not a ControlWindow.
        /// </summary>
        public ControlWindow ControlWindowDataContext
        {
            get
            {
                if (_controlWindowDataContext == null)
                {
                    _controlWindowDataContext = Application.Current.MainWindow as ControlWindow;
                }
                return _controlWindowDataContext;
            }
        }

        /// <summary>
        /// Set only by OK when an item was picked and the runtime manager exists. Nothing after the
        /// constructor resets it, so it can still hold an earlier restore.
        /// </summary>
        public HostedApplicationInfo RestoredHostedApp
        {
            get;
            private set;
        } 


        public ObservableCollection<AppManagementSetting> AmsColl
        {
            get { return (ObservableCollection<AppManagementSetting>)GetValue(AmsCollProperty); }
            set { SetValue(AmsCollProperty, value); }
        }
        // Using a DependencyProperty as the backing store for AmsColl.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AmsCollProperty =
            DependencyProperty.Register("AmsColl", typeof(ObservableCollection<AppManagementSetting>), typeof(RestoreDeletedAppControl), new UIPropertyMetadata(null));


        public RestoreDeletedAppControl()
        {
            InitializeComponent();         

            // The selector binds AmsColl on this control, so its DataContext must be this control.
            // The control's own DataContext is later set to the collection itself.
            PelnoRexAppListItemSelector.DataContext = this;

            this.Loaded += RestoreDeletedAppControlLoaded;
            IsVisibleChanged += RestoreDeletedAppControlIsVisibleChanged;
            KeyDown += RestoreDeletedAppControlKeyDown;
            this.Unloaded += new RoutedEventHandler(RestoreDeletedAppControl_Unloaded);

            this.RestoredHostedApp = null;
        }

        private void RestoreDeletedAppControl_Unloaded(object sender, RoutedEventArgs e)
        {
          IsVisibleChanged -= RestoreDeletedAppControlIsVisibleChanged;
          KeyDown -= RestoreDeletedAppControlKeyDown;
          
          // Drops the binding so the selector no longer holds the collection after unload.
          this.PelnoRexAppListItemSelector.ItemsSource = null;
          this.PelnoRexAppListItemSelector.DataContext = null;              
        }

        private void RestoreDeletedAppControlKeyDown(object sender, KeyEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                var pelnoRexAppList = PelnoRexAppListItemSelector.ItemsSource as ObservableCollection<AppManagementSetting>;
                if (pelnoRexAppList != null)
                {
                    for (int i = 0; i < pelnoRexAppList.Count; ++i)
                    {
                        // "" + e.Key gives the enum name, so pressing A selects the first name
                        // starting with "A". The 1 key gives "D1", which only matches names
                        // starting with "D1".
                        if (pelnoRexAppList[i].DisplayName.StartsWith("" + e.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            PelnoRexAppListItemSelector.SelectedIndex = i;
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }
        }

        private void RestoreDeletedAppControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            
            if (isVisible)
            {
                // give keyboard focus to the control so we can use it
                this.Focus();

                // The list is rebuilt each time the dialog opens, before the first item is
                // selected.
                RefreshColl();
                DataContext = AmsColl;

                if (PelnoRexAppListItemSelector != null && PelnoRexAppListItemSelector.Items.Count > 0)
                { 
                    PelnoRexAppListItemSelector.SelectedIndex = 0;
                }
            }
            else
            {
                PelnoRexAppListItemSelector.SelectedIndex = -1;
                // Emptied on hide; the next show replaces it with a fresh collection anyway.
                AmsColl.Clear();
            }
        }

        private void RestoreDeletedAppControlLoaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = true;
            PelnoRexAppListItemSelector.Focusable = true;
            // Unloaded dropped these and the selector's binding; a reload brings them back.
            IsVisibleChanged -= RestoreDeletedAppControlIsVisibleChanged;
            IsVisibleChanged += RestoreDeletedAppControlIsVisibleChanged;
            KeyDown -= RestoreDeletedAppControlKeyDown;
            KeyDown += RestoreDeletedAppControlKeyDown;
            PelnoRexAppListItemSelector.DataContext = this;
            PelnoRexAppListItemSelector.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("AmsColl"));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            var ams = PelnoRexAppListItemSelector.SelectedItem as AppManagementSetting;
            if (ams != null)
            {
                // The flag is cleared before the tile is placed and registered. The list is
                // rebuilt afterwards so it reflects the changed flag.
                ams.UserDeleted = false;
                ControlWindowDataContext.SetTilePosition(ams);

                if (ControlWindowDataContext.AmsRuntimeMgr != null)
                {
                    ControlWindowDataContext.AmsRuntimeMgr.AddToHostedAppInfo(ams);
                    RestoredHostedApp = ControlWindowDataContext.AmsRuntimeMgr.FindHostedApplicationInfo(ams);
                }

                RefreshColl();
            }

            // Closes even when nothing was selected.
            Visibility = Visibility.Collapsed;
        }

        public void RefreshColl()
        {
            // Needs the main window and its runtime manager; both are dereferenced without checks.
            AmsColl = ControlWindowDataContext.AmsRuntimeMgr.StoreManager.GetSortedUserDeletedItems();
        }

    }//end of class RestoreDeletedAppControl
}//end of namespace ixvevo.SmartCenter
