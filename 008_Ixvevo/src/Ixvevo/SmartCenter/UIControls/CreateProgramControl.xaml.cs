/*
 * Lets the user pick a shortcut to turn into a program tile. The constructor starts a
 * BackgroundWorker that reads all shortcuts and sorts them by name away from the UI thread. On
 * completion the result replaces ShortcutList, the dependency property the selector reaches
 * through its DataContext. A key press jumps to the first shortcut whose name starts with that
 * key. Selection changes copy the target and parameters into two text blocks, which appear only if
 * Ctrl is held when the control is shown. CreateAms turns the selected shortcut into a new
 * AppManagementSetting.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Lib;
using System.Collections.ObjectModel;
using ixvevo.SmartCenter.AppManagement;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// Interaction logic for CreateProgramControl.xaml
    /// </summary>
    public partial class CreateProgramControl : UserControl
    {
        /// <summary>
        /// Created in InitializeBackgroundWorker and run once from the constructor; it is not run
        /// again, so the list holds the shortcuts found when the control was built.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        public CreateProgramControl()
        {
            InitializeComponent();
            InitializeBackgroundWorker();
            // An empty collection is bound first, so the selector has a source until the worker
            // finishes and swaps in the loaded list.
            ShortcutList = new ObservableCollection<ShortcutWrapper>();
            ShortcutListItemSelector.DataContext = this;
            IsVisibleChanged += CreateProgramControl_IsVisibleChanged;
            Loaded += CreateProgramControl_Loaded;
            Unloaded += CreateProgramControl_Unloaded;
            KeyDown += CreateProgramControl_KeyDown;
            ShortcutListItemSelector.SelectionChanged += ShortcutListItemSelector_SelectionChanged;
            // Started after all handlers are wired. BackgroundWorker raises RunWorkerCompleted on
            // the thread that started it when that thread has a synchronization context, here the
            // UI thread, so ShortcutList can be set there directly.
            backgroundWorker.RunWorkerAsync();
        }

        public ObservableCollection<ShortcutWrapper> ShortcutList
        {
            get { return (ObservableCollection<ShortcutWrapper>)GetValue(ShortcutListProperty); }
            set { SetValue(ShortcutListProperty, value); }
        }
        public static readonly DependencyProperty ShortcutListProperty = DependencyProperty.Register("ShortcutList", typeof(ObservableCollection<ShortcutWrapper>), typeof(CreateProgramControl), new UIPropertyMetadata(null));

        void ShortcutListItemSelector_SelectionChanged(object sender, ixvevo.SmartCenter.Controls.SelectionChangedEventArgs e)
        {
            // Fires on every selection change, including the resets to 0 and -1 made by the
            // visibility handler.
            var selected = ShortcutListItemSelector.SelectedItem as ShortcutWrapper;
            TextBlockPath.Text = selected != null ? selected.Target : string.Empty;
            TextBlockParam.Text = selected != null ? selected.Param : string.Empty;
        }

        void CreateProgramControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = true;
            ShortcutListItemSelector.Focusable = true;
        }

        /// <summary>
        /// Key.ToString gives the enum name, for example "M", which is compared case-insensitively
        /// with each Name in the list's name-sorted order, so the alphabetically first match is
        /// selected.
        /// </summary>
        void CreateProgramControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                var curr = ShortcutListItemSelector.ItemsSource as ObservableCollection<ShortcutWrapper>;
                if (curr != null)
                {
                    for (int i = 0; i < curr.Count; i++)
                    {
                        if (curr[i].Name.StartsWith(e.Key.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            ShortcutListItemSelector.SelectedIndex = i;
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }
        }

        private void CreateProgramControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Ctrl is checked only at the moment of showing; pressing it later does not reveal
                // the path and parameter text.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    TextBlockPath.Visibility = Visibility.Visible;
                    TextBlockParam.Visibility = Visibility.Visible;
                }
                this.Focus();

                // because of binding, control needs to be loaded before setting selectedindex
                if (ShortcutListItemSelector != null && ShortcutListItemSelector.Items.Count > 0)
                {
                    ShortcutListItemSelector.SelectedIndex = 0;
                }
            }
            else
            {

                // Hidden rather than Collapsed, so the text blocks keep their layout space while
                // invisible.
                TextBlockPath.Visibility = Visibility.Hidden;
                TextBlockParam.Visibility = Visibility.Hidden;

                if (ShortcutListItemSelector != null && ShortcutListItemSelector.Items.Count > 0)
                {
                    ShortcutListItemSelector.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Empties the list and detaches Loaded and Unloaded; the worker is not run again from
        /// here.
        /// </summary>
        void CreateProgramControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= CreateProgramControl_Loaded;
            Unloaded -= CreateProgramControl_Unloaded;
            if (ShortcutList != null)
            {
                ShortcutList.Clear();
            }
        }


        private void InitializeBackgroundWorker()
        {
            // Creates the worker only if none exists yet.
            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
            }
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Static, so every instance shares one lock, and shortcut reading runs in at most one
        /// worker at a time across all these controls.
        /// </summary>
        private static readonly object oneThread = new object();
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (oneThread)
            {
                // OrderBy on Name gives the alphabetical order that the key-jump handler relies
                // on. The list is fully built inside the lock, so enumeration finishes before the
                // lock is released.
                var filteredShortcuts = Shortcuts.GetAllShortcuts().ToList().OrderBy(sct => sct.Name).ToList();
                e.Result = new ObservableCollection<ShortcutWrapper>(filteredShortcuts.ToList());
            }
        }





        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Assigning a new collection updates the dependency property, so the bound selector
            // picks up the full list. If DoWork threw, reading e.Result rethrows that error on
            // this thread.
            ShortcutList = e.Result as ObservableCollection<ShortcutWrapper>;
        }

        /// <summary>
        /// Returns null when nothing is selected and also when anything while building throws,
        /// because the catch swallows every exception; the caller treats null as adding nothing.
        /// </summary>
        public AppManagementSetting CreateAms()
        {
            try
            {
                var sct = ShortcutListItemSelector.SelectedItem as ShortcutWrapper;
                if (sct != null)
                {
                    // A fresh Guid gives each tile its own id, even when the same shortcut is
                    // added twice.
                    var ams = new AppManagementSetting
                    {
                        AppId = Guid.NewGuid(),
                        DisplayName = sct.Name,
                        AppPath = sct.Target,
                        AppParameters = sct.Param,
                        IsVisible = true,
                        UserEditable = true,
                        AmsType = AppType.ShortcutToExe,
                    };
                    // Icon is read only after InitializeInfoView has run, and the same image is
                    // reused as InfoviewBitmapSource.
                    ams.InitializeInfoView();
                    ams.InfoviewBitmapSource = ams.Icon;
                    return ams;
                }
            }
            catch (Exception) { }
            return null;
        }
    }
}
