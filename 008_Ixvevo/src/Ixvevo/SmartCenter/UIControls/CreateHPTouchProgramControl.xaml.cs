/*
 * Lists deleted built-in programs so one can be picked for restoring, and a key press jumps to the
 * first entry whose name starts with that key. The collection lives in the AmsColl dependency
 * property. It is fetched from the control window's collection manager on Loaded and again every
 * time the control becomes visible, and it is cleared on hide. Selection is set to the first item
 * on show and to none on hide. The tile-creation control reads SelectedItem from the selector when
 * OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Controls;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for CreateHPTouchProgramControl.xaml
    /// </summary>
    public partial class CreateHPTouchProgramControl : UserControl
    {
        /// <summary>
        /// Taken from Application.Current so the handlers can reach the collection manager through
        /// ControlWindow.
        /// </summary>
        SmartCenterApp smartCenterApp;

        public CreateHPTouchProgramControl()
        {
            InitializeComponent();
            // Makes this control the source for the selector's bindings, so its properties such as
            // AmsColl can feed the list.
            HPTouchProgramListItemSelector.DataContext = this;
            smartCenterApp = Application.Current as SmartCenterApp;
            Loaded += CreateHPTouchProgramControl_Loaded;
            IsVisibleChanged += CreateHPTouchProgramControl_IsVisibleChanged;
            KeyDown += CreateHPTouchProgramControl_KeyDown;
        }

        private void CreateHPTouchProgramControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.ToString gives the enum name, so a letter key yields e.g. "C" and matches a
            // DisplayName prefix case-insensitively, while keys such as D1 or Space yield longer
            // names that match only names starting with that text. The first match in list order
            // wins and marks the key handled.
            if (this.Visibility == Visibility.Visible)
            {
                var curr = HPTouchProgramListItemSelector.ItemsSource as System.Collections.ObjectModel.ObservableCollection<AppManagementSetting>;
                if (curr != null)
                {
                    for (int i = 0; i < curr.Count; i++)
                    {
                        if (curr[i].DisplayName.StartsWith(e.Key.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            HPTouchProgramListItemSelector.SelectedIndex = i;
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }
        }

        private void CreateHPTouchProgramControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is true on show; the list is fetched again each time, so it reflects the
            // manager's state at that moment rather than at load.
            if ((bool)e.NewValue)
            {
                this.Focus();
                AmsColl = smartCenterApp.ControlWindow.AmsCollectionManager.GetSortedCombinedTopBottomUserDeleted();

                // because of binding, control needs to be loaded before setting selectedindex
                if (HPTouchProgramListItemSelector != null && HPTouchProgramListItemSelector.Items.Count > 0)
                {
                    // With index 0 preselected, pressing OK without choosing anything restores the
                    // first entry.
                    HPTouchProgramListItemSelector.SelectedIndex = 0;
                }
            }
            else
            {
                if (HPTouchProgramListItemSelector != null && HPTouchProgramListItemSelector.Items.Count > 0)
                {
                    // Resetting to -1 on hide means no entry stays selected between visits; the OK
                    // handler reads the selection before it hides this control, so that read is
                    // not affected.
                    HPTouchProgramListItemSelector.SelectedIndex = -1;
                }
                AmsColl.Clear();
            }
        }

        void CreateHPTouchProgramControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
            HPTouchProgramListItemSelector.Focusable = true;
            // Fetches the list on Loaded as well; the show handler then replaces it with a fresh
            // fetch each time the control appears.
            AmsColl = smartCenterApp.ControlWindow.AmsCollectionManager.GetSortedCombinedTopBottomUserDeleted();
        }

        /// <summary>
        /// Kept as a dependency property so that assigning a new collection notifies bindings,
        /// while Clear notifies through the ObservableCollection itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AppManagementSetting> AmsColl
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<AppManagementSetting>)GetValue(AmsCollProperty); }
            set { SetValue(AmsCollProperty, value); }
        }
        public static readonly DependencyProperty AmsCollProperty =
          DependencyProperty.Register("AmsColl", typeof(System.Collections.ObjectModel.ObservableCollection<AppManagementSetting>),
          typeof(CreateHPTouchProgramControl), new UIPropertyMetadata(null));
    }
}
