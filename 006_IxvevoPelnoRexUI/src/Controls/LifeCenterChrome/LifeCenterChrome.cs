namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using Ixvevo.PelnoRex.SmartletShared;
    using Ixvevo.PelnoRex.UI.Commands;
    using Ixvevo.PelnoRex.UI.Controls.MagicMenu;
    using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
    using Ixvevo.PelnoRex.UI.Model;
    using Ixvevo.PelnoRex.UI.Model.Messages;
    using Ixvevo.PelnoRex.UI.Utility;

    /// <summary>
    /// The template must supply the menu popup, calendar, volume control, alert, the three Smart
    /// Center buttons, PART_CloseButton, PART_MinimizeButton and PART_WideButton, or
    /// OnApplyTemplate throws InvalidOperationException. PART_AnchorBar is not checked, but both
    /// height properties at the end read it.
    /// </summary>
    [TemplatePart(Name = MainMenuPopupString, Type = typeof(MagicMenuPopup))]
    [TemplatePart(Name = CalendarString, Type = typeof(CalendarButton))]
    [TemplatePart(Name = VolumeString, Type = typeof(VolumeControl))]
    [TemplatePart(Name = AlertString, Type = typeof(Alert))]
    [TemplatePart(Name = AnchorBarString, Type = typeof(FrameworkElement))]
    public class LifeCenterChrome : ContentControl {
        #region  Constants

        private const string MainMenuPopupString = "PART_MainMenuPopup";
        private const string CalendarString = "PART_Calendar";
        private const string VolumeString = "PART_Volume";
        private const string AlertString = "PART_Alert";
        private const string AnchorBarString = "PART_AnchorBar";

        private const string ButtonCloseSmartCenterString = "PART_ButtonCloseSmartCenter";
        private const string ButtonMinimizeSmartCenterString = "PART_ButtonMinimizeSmartCenter";
        private const string ButtonPersonalizeString = "PART_ButtonPersonalize";

        private const int AlertAnimDuration = 100;

        #endregion

        #region  Fields

        private CalendarButton _calendar;

        private TouchCanvas myTouchCanvas;

        private VolumeControl _volume;

        private Alert _alert;

        /// <summary>
        /// Press position relative to this control. The release compares against it to tell a tap
        /// from a drag, and the menu uses it for placement.
        /// </summary>
        private Point _mousePosition;

        public FrameworkElement AnchorBar;

        private DoubleAnimation _closingAnim;

        private DoubleAnimation _openingAnim;

        /// <summary>
        /// Read when the control is constructed, so Application.Current.MainWindow must already be
        /// set; OnApplyTemplate subscribes to its Deactivated event.
        /// </summary>
        private Window _window = Application.Current.MainWindow;

        private DualContentButton _buttonClose;
        private DualContentButton _buttonMinimize;
        private DualContentButton _buttonPersonalize;

        #endregion

        #region  Dependency Property Fields

        public static readonly DependencyProperty IsInModalViewProperty = DependencyProperty.Register(
            "IsInModalView", typeof(bool), typeof(LifeCenterChrome), new FrameworkPropertyMetadata(default(bool)));

        public static readonly DependencyProperty FilterDictionaryProperty =
            DependencyProperty.Register(
                "FilterDictionary",
                typeof(IDictionary<SmartletCategory, IList<SmartletContent>>),
                typeof(LifeCenterChrome));

        public static readonly DependencyProperty AlertSelfDismissTimeoutProperty = DependencyProperty.Register(
            "AlertSelfDismissTimeout", typeof(int), typeof(LifeCenterChrome), new FrameworkPropertyMetadata(15));

        public static readonly DependencyProperty AlertUserInteractionTimeoutProperty =
            DependencyProperty.Register(
                "AlertUserInteractionTimeout", typeof(int), typeof(LifeCenterChrome), new FrameworkPropertyMetadata(5));

        public static readonly DependencyProperty CarouselLoadCompletedProperty = DependencyProperty.Register(
            "CarouselLoadCompleted", typeof(bool), typeof(LifeCenterChrome), new FrameworkPropertyMetadata(false));

        /// <summary>
        ///   Identifies the LargeViewChrome dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeViewChromeProperty =
            DependencyProperty.Register(
                "LargeViewChrome",
                typeof(ApplicationChrome),
                typeof(LifeCenterChrome),
                new UIPropertyMetadata(null));

        private TextBlock _textBlockC;
        private TextBlock _textBlockM;
        private TextBlock _textBlockAppCaption;
        private TextBlock _textBlockPelnoRex;
        private ImageRectangle _logo;

        #endregion

        #region  Properties

        public MagicMenuPopup MainMenuPopup { get; set; }

        public bool IsJustDismissed { get; set; }

        public bool IsJustActiveItem { get; set; }

        public bool IsCanvasItemJustClosed { get; set; }

        /// <summary>
        /// Static, so it applies to every chrome. When true, a release can open the menu even if a
        /// canvas item was active at the press.
        /// </summary>
        public static bool IsMagicMenuOnFirstClickActive { get; set; }

        /// <summary>
        /// Gets or sets whether the Smart Center menu can open (TS1-5272).
        /// We do not offer Smart Center for freemium warranty prompt to force registration.
        /// </summary>
        public bool AllowMenu {
            get { return _allowMenu; }
            set { _allowMenu = value; }
        }

        /// <summary>
        /// When false a release never toggles the menu, except right after a canvas item went to
        /// large view, because IsCanvasItemJustClosed is checked first.
        /// </summary>
        private bool _allowMenu = true;

        public bool IsInModalView {
            get 
            { 
                return (bool)GetValue(IsInModalViewProperty); 
            }
            set 
            { 
                SetValue(IsInModalViewProperty, value);
            }
        }


        public IDictionary<SmartletCategory, IList<SmartletContent>> FilterDictionary {
            get 
            { 
                return (IDictionary<SmartletCategory, IList<SmartletContent>>)GetValue(FilterDictionaryProperty); 
            }
            set 
            { 
                SetValue(FilterDictionaryProperty, value); 
            }
        }

        /// <summary>
        /// What is the timeout for the non-interactive alerts 
        /// </summary>
        public int AlertSelfDismissTimeout {
            get 
            { 
                return (int)GetValue(AlertSelfDismissTimeoutProperty); 
            }
            set 
            { 
                SetValue(AlertSelfDismissTimeoutProperty, value); 
            }
        }

        /// <summary>
        /// How long does the alert wait for users to respond to the alert message?
        /// </summary>
        public int AlertUserInteractionTimeout {
            get 
            { 
                return (int)GetValue(AlertUserInteractionTimeoutProperty); 
            }
            set 
            { 
                SetValue(AlertUserInteractionTimeoutProperty, value); 
            }
        }

        public bool CarouselLoadCompleted {
            get 
            { 
                return (bool)GetValue(CarouselLoadCompletedProperty); 
            }
            set 
            { 
                SetValue(CarouselLoadCompletedProperty, value); 
            }
        }

        #endregion

        #region Constructor

        static LifeCenterChrome() {
            UiResources.ApplyDefaultStyle<LifeCenterChrome>();
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            
            // globally command binding for SpawnAlert command 
            // we need this to spawn incoming local alerts 
            var cmdSpawnAlertBinding = new CommandBinding(LifeCenterCommands.SpawnAlert, SpawnAnAlert);
            // Bound on this control, so SpawnAlert is handled when its target is this chrome or an
            // element inside it. A parameter that isn't an AlertMessage makes the handler throw
            // InvalidCastException.
            this.CommandBindings.Add(cmdSpawnAlertBinding);
        }

        private void SpawnAnAlert(object sender, ExecutedRoutedEventArgs e) {
            var alert = (AlertMessage)e.Parameter;
            SpawnAnAlert(alert);
        }

        public void SpawnAnAlert(AlertMessage alert) {
            // _alert is assigned in OnApplyTemplate, so alerts can only be spawned after the
            // template is applied. One sound is played per alert.
            this._alert.AddAlert(alert);            
            SoundManager.PlaySound(SoundEvent.Alert);
        }

        #endregion

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            this.MainMenuPopup = this.GetTemplateChild(MainMenuPopupString) as MagicMenuPopup;
            this._calendar = this.GetTemplateChild(CalendarString) as CalendarButton;
            this._volume = this.GetTemplateChild(VolumeString) as VolumeControl;
            this._alert = this.GetTemplateChild(AlertString) as Alert;
            this.AnchorBar = this.GetTemplateChild(AnchorBarString) as FrameworkElement;

            _buttonClose = GetTemplateChild(ButtonCloseSmartCenterString) as DualContentButton;
            _buttonMinimize = GetTemplateChild(ButtonMinimizeSmartCenterString) as DualContentButton;
            _buttonPersonalize = GetTemplateChild(ButtonPersonalizeString) as DualContentButton;

            if (this.MainMenuPopup == null) {
                throw new InvalidOperationException(MainMenuPopupString + " is not found!");
            }

            if (this._calendar == null) {
                throw new InvalidOperationException(CalendarString + " is not found!");
            }

            if (this._volume == null) {
                throw new InvalidOperationException(VolumeString + " is not found!");
            }

            if (this._alert == null) {
                throw new InvalidOperationException(AlertString + " is not found!");
            }

            if (_buttonClose == null)
            {
                throw new InvalidOperationException(ButtonCloseSmartCenterString + " is not found!");
            }

            if (_buttonMinimize == null)
            {
                throw new InvalidOperationException(ButtonMinimizeSmartCenterString + " is not found!");
            }

            if (_buttonPersonalize == null)
            {
                throw new InvalidOperationException(ButtonPersonalizeString + " is not found!");
            }

            // Right press and release reuse the left handlers, so both buttons act alike. Presses
            // use the tunneling preview event and are seen before child elements; releases bubble,
            // so a child that marks the release handled keeps the menu from toggling.
            this.PreviewMouseLeftButtonDown += this.LifeCenterChrome_PreviewMouseLeftButtonDown;
            this.PreviewMouseRightButtonDown += this.LifeCenterChrome_PreviewMouseLeftButtonDown;
            this.MouseLeftButtonUp += this.LifeCenterChrome_MouseLeftButtonUp;
            this.MouseRightButtonUp += this.LifeCenterChrome_MouseLeftButtonUp;            

            this.MainMenuPopup.MagicMenuOpened += this._main_menu_popup_MagicMenuOpened;

            this._volume.VolumeControlOpening += this._volume_VolumeControlOpening;
            this._volume.VolumeControlClosing += this._volume_VolumeControlClosing;

            this.InitializeAppChromeButtons();

            this.AddHandler(ApplicationChrome.ApplicationModeChangedEvent, new ApplicationModeChangedEventHandler(this.ApplicationModeChanged));
            this.AddHandler(TouchCanvasItemBase.CanvasItemBaseActionEvent, new CanvasItemBaseActionEventHandler(this.OnCanvasItemBaseAction));

            _window.Deactivated += _window_Deactivated;
            
            /// Hide window control buttons when told to in UserInterfaceOverridesAndCustomizations.HideCloseButton / HideMinimizeButton
            try
            {
                // Both hidden gives Kiosk, only close hidden gives MinimizeOnly, only minimize
                // hidden gives CloseOnly; with neither hidden no state is set. Exceptions here are
                // swallowed so template setup continues.
                if (UserInterfaceOverridesAndCustomizations.HideCloseButton)
                {
                    if (UserInterfaceOverridesAndCustomizations.HideMinimizeButton)
                    {
                        VisualStateManager.GoToState(this, "Kiosk", false);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "MinimizeOnly", false);
                    }
                }
                else if (UserInterfaceOverridesAndCustomizations.HideMinimizeButton)
                {
                    VisualStateManager.GoToState(this, "CloseOnly", false);
                }
            }
            catch { }

            if (UserInterfaceOverridesAndCustomizations.HidePersonalizeButton)
            {
                _buttonPersonalize.Visibility = Visibility.Collapsed;
            }

            //set fields for headphone hack purposes 
            _logo = Template.FindName("ImageRectLogo", this) as ImageRectangle;
            _textBlockPelnoRex = Template.FindName("TextBlockPelnoRex", this) as TextBlock;
            _textBlockAppCaption = Template.FindName("TextBlockAppCaption", this) as TextBlock;
            _textBlockC = Template.FindName("TextBlockC", this) as TextBlock;
            _textBlockM = Template.FindName("TextBlockM", this) as TextBlock; 
        }

        /// <summary>
        /// Dismiss(null) has no source inside the volume control, so the volume panel is always
        /// closed here.
        /// </summary>
        private void _window_Deactivated(object sender, EventArgs e) {
            if (MainMenuPopup.IsOpened) {
                MainMenuPopup.Menu.DismissAnim(false);
                IsJustDismissed = true;
            }

            this.Dismiss(null);
        }

        #region LargeViewChrome

        /// <summary>
        ///   Gets or sets the application chrome that is shown in large view.
        /// </summary>
        public ApplicationChrome LargeViewChrome {
            get 
            { 
                return (ApplicationChrome)this.GetValue(LargeViewChromeProperty); 
            }
            set 
            { 
                this.SetValue(LargeViewChromeProperty, value); 
            }
        }

        /// <summary>
        /// Only a change from the chrome now in large view clears LargeViewChrome, matched by
        /// hosted window handle rather than by reference. Going to Large takes any source; a source
        /// that isn't an ApplicationChrome leaves LargeViewChrome null.
        /// </summary>
        private void ApplicationModeChanged(object sender, ApplicationModeChangedEventArgs args) {
            switch (args.CurrentState) {
                // address issue when special window is in close state, it should close window.
                case ApplicationChromeState.Close:
                    if (LargeViewChrome != null && args.OriginalSource is ApplicationChrome && LargeViewChrome.HostedApplicationInfo.Handle == ((ApplicationChrome)args.OriginalSource).HostedApplicationInfo.Handle) {
                        LargeViewChrome = null;

                        // Leave the large visual state only if the closed window was in it.
                        if (args.OldState == ApplicationChromeState.Large) {
                            try {
                                VisualStateManager.GoToState(this, "ToNotLarge", true);
                            }
                            catch {
                            }
                        }
                        
                        // Cleared so the next release is not treated as a press on an active item.
                        IsJustActiveItem = false;
                    }
                    break;
                case ApplicationChromeState.Passive:
                case ApplicationChromeState.Minimized:
                case ApplicationChromeState.Wide:

                    if (LargeViewChrome != null && args.OriginalSource is ApplicationChrome && LargeViewChrome.HostedApplicationInfo.Handle == ((ApplicationChrome)args.OriginalSource).HostedApplicationInfo.Handle) {
                        LargeViewChrome = null;

                        try {
                            VisualStateManager.GoToState(this, "ToNotLarge", true);
                        }
                        catch {
                        }
                    }
                    break;
                case ApplicationChromeState.Large:
                    LargeViewChrome = args.OriginalSource as ApplicationChrome;
                    try {
                        if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic) {
                            VisualStateManager.GoToState(this, "FadeToLarge", true);
                        }
                        else {
                            VisualStateManager.GoToState(this, "ToLarge", true);
                        }
                    }
                    catch {
                    }
                    break;
            }
            
        }
        #endregion

        /// <summary>
        /// When a canvas item goes to large view, set the flag IsCanvasItemJustClosed to "true" to allow the chrome to open again
        /// TS1-166
        /// </summary>
        private void OnCanvasItemBaseAction(object sender, CanvasItemBaseActionEventArgs args) {
            // Null arguments and every action but ToLargeView are ignored. The flag lets the next
            // release reach the menu regardless of AllowMenu and dismissal, and stays set until
            // the menu is toggled.
            if (args != null) {
                switch (args.ActionType) {
                    case CanvasItemActionType.ToLargeView:
                        break;
                    default:
                        return;
                }
                IsCanvasItemJustClosed = true;
            }
        }

        /// <summary>
        /// Initialize the PART_CloseButton and PART_MinimizeButton in order to trigger ApplicationModeChanged event
        /// We can't use VisualStateManager.GoToState method since it has message to deal with the visual control in there
        /// We'll need to trigger it in code behind to exit the Large Mode
        /// </summary>
        private void InitializeAppChromeButtons() {
            /// close button
            var _closeButton = GetTemplateChild("PART_CloseButton") as Button;
            if (_closeButton==null) {
                throw new InvalidOperationException("PART_CloseButton is not found!");
            }

            // The visual change goes through TsUtility.DelayExecute, while the chrome's state and
            // the reference are updated at once, so a repeated click finds LargeViewChrome null
            // and does nothing.
            _closeButton.Click += (s, e) => {
                if (LargeViewChrome != null) {
                    TsUtility.DelayExecute(10, () => {
                        VisualStateManager.GoToState(this, "ToNotLarge", true);
                    });
                    LargeViewChrome.CurrentState = ApplicationChromeState.Close;
                    LargeViewChrome = null;
                }
            };

            /// minimize button
            var _minimizeButton = GetTemplateChild("PART_MinimizeButton") as Button;
            if (_minimizeButton==null) {
                throw new InvalidOperationException(" PART_MinimizeButton is not found!");
            }

            _minimizeButton.Click += (s, e) => {
                if (LargeViewChrome != null) {
                    /// reset active state
                    LargeViewChrome.IsActive = false;
                    TsUtility.DelayExecute(10, () => {
                        try {
                            VisualStateManager.GoToState(this, "ToNotLarge", true);
                        }
                        catch {
                        }
                        
                    }); // fix for TS1-4158/4159/4190
                    
                    LargeViewChrome.CurrentState = ApplicationChromeState.Minimized;
                    LargeViewChrome = null;
                }
            };

            /// wide view button
            var _wideViewButton = GetTemplateChild("PART_WideButton") as Button;
            if (_wideViewButton==null) {
                throw new InvalidOperationException("PART_WideButton is not found!");
            }

            _wideViewButton.Click += (s, e) => {
                if (LargeViewChrome != null) {
                   // In PelnoRexBasic and PelnoRexPro this button returns the window to Large
                   // and keeps the large visual state; other modes switch to Wide and leave it.
                   if (UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexBasic || UserInterfaceOverridesAndCustomizations.UiMode == UiMode.PelnoRexPro)
                   {
                       LargeViewChrome.CurrentState = ApplicationChromeState.Large;
                   } else {  
                   TsUtility.DelayExecute(10, () => {
                       try {
                           VisualStateManager.GoToState(this, "ToNotLarge", true);
                       }
                       catch {
                       }
                       
                   }); // fix for TS1-4158/4159
                   LargeViewChrome.CurrentState = ApplicationChromeState.Wide;
                   }
                }
            };
        }

        #region Event handlers

        private void _volume_VolumeControlClosing(object sender, VolumeControlClosingEventArgs e) {
            if (this._closingAnim == null) {
                this._closingAnim = new DoubleAnimation();
                this._closingAnim.To = 1;
                this._closingAnim.Duration = TimeSpan.FromMilliseconds(AlertAnimDuration);
            }

            // The alert fades back to full opacity once the volume panel closes. Both animations
            // are created on first use and reused.
            this._alert.BeginAnimation(OpacityProperty, this._closingAnim);
            this._alert.Visibility = Visibility.Visible;
        }

        private void _volume_VolumeControlOpening(object sender, VolumeControlOpeningEventArgs e) {
            if (this._openingAnim == null) {
                this._openingAnim = new DoubleAnimation();
                this._openingAnim.To = 0;
                this._openingAnim.Duration = TimeSpan.FromMilliseconds(AlertAnimDuration);
            }

            this._alert.BeginAnimation(OpacityProperty, this._openingAnim);
            // The alert is hidden while the volume panel is open. The animation holds its end
            // value, so opacity stays 0 until the closing animation runs.
            this._alert.Visibility = Visibility.Hidden;
        }

        private void _main_menu_popup_MagicMenuOpened(object sender, MagicMenuOpenedEventArgs e) {
            var popup = (MagicMenuPopup)sender;
            // Centre the menu on the press when more than half its natural height fits below it.
            // With NatureHeight 400 and window height 1080, a press at Y 500 leaves 580, offset
            // -200; a press at Y 900 leaves 180, offset 0.
            var naturalHeight = 0.5*popup.NatureHeight;
            var wiggleRoom = Application.Current.MainWindow.ActualHeight - this._mousePosition.Y;
            if (wiggleRoom > naturalHeight) {
                popup.VerticalOffset = -naturalHeight;
            }
            else {
                popup.VerticalOffset = 0;
            }
        }

        private void LifeCenterChrome_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            const int MaxClickCount = 1;
            // Double and later clicks are ignored entirely: no new press position, no flag reset,
            // no dismissal.
            if (e.ClickCount > MaxClickCount) {
                return;
            }

            this._mousePosition = e.GetPosition(this);

            this.IsJustDismissed = false;
           
            // Taken from the first press whose source lies inside a TouchCanvas and kept; until
            // then no active item is detected.
            if (myTouchCanvas == null) {
                myTouchCanvas = ((UIElement)e.OriginalSource).TryFindParent<TouchCanvas>();
            }

            /// detects whether there is currently an item having focus. If this is the case then mark
            /// IsJustActiveItem true to prevent the magic menu being initiated in the lifeCenter_MouseLeftButtonUp
            /// method (which is essentially a second click detection).   Various bugs quoted in TS1-101
            var ai = (myTouchCanvas != null) 
                         ? TouchCanvasItemBase.GetActiveItem(myTouchCanvas) 
                         : null;

            this.IsJustActiveItem = ai != null;

            // A press while the menu is open closes it, and IsJustDismissed stops the same tap's
            // release from reopening it.
            if (MainMenuPopup.IsOpened) {
                MainMenuPopup.Menu.DismissAnim(false);
                IsJustDismissed = true;
            }

            Dismiss((UIElement)e.OriginalSource);
        }

        private void Dismiss(UIElement source) {
            if (this._calendar.IsOpened && !this._calendar.IsAnimatingCalendar) {
                this._calendar.Dismiss();
            }

            // The volume panel stays open only when the source is inside a VolumeControl; a null
            // source always closes it.
            var control = source == null ? null : source.TryFindParent<VolumeControl>();
            if (control == null && this._volume.IsOpen) {
                this._volume.IsOpen = false;
            }
        }        

        private void LifeCenterChrome_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // A release away from the press counts as a drag and deactivates the active smartlet
            // below.
            var mouseIsCloseTo = this._mousePosition.IsCloseTo(e.GetPosition(this));
            // The menu is considered when a canvas item just went to large view, or when this tap
            // did not dismiss the menu, the menu is allowed, and either no item was active at the
            // press or first-click opening is on.
            if (this.IsCanvasItemJustClosed || (!this.IsJustDismissed && (IsMagicMenuOnFirstClickActive || !this.IsJustActiveItem) && this._allowMenu)) {
                var activeItem = TouchCanvasItemBase.GetActiveItem(myTouchCanvas);

                var activeSmartlet = activeItem as Smartlet;
                if (activeSmartlet != null) {
                    if (!mouseIsCloseTo) {
                        activeSmartlet.IsActive = false;
                    }
                }
                
                // Only with no active item or a smartlet active, and no window in large view.
                // Releases in the top 90 units of this control or with the calendar open never
                // toggle the menu.
                if ((activeItem == null || activeSmartlet != null) && this.LargeViewChrome == null) {
                    if (e.GetPosition(this).Y > 90 && !this._calendar.IsOpened) {
                        this.MainMenuPopup.ToggleMenu(false);
                        this.IsCanvasItemJustClosed = false;                        
                    }
                }
            }

            this.Dismiss((UIElement)e.OriginalSource);
        }

        #endregion


        /// <summary>
        /// To get the actual height of anchor bar
        /// </summary>
        public double AnchorBarActualHeight {
            get {
                // Uses the declared Height, not ActualHeight, converted to screen pixels; an unset
                // Height is NaN and so is the result. PointToScreen throws
                // InvalidOperationException while the control has no PresentationSource.
                Point tempPoint = new Point(0, AnchorBar.Height);
                return this.PointToScreen(tempPoint).Y;
            }
        }

        /// <summary>
        /// To get the actual height of carousel
        /// </summary>
        public double CarouselActualHeight {
            get {
                return AnchorBar.ActualHeight;
            }
        }
    }
}
