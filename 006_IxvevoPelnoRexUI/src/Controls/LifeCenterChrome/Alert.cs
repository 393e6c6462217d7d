using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Ixvevo.PelnoRex.UI.Commands;
using Ixvevo.PelnoRex.UI.Model.Messages;
using System.Windows.Media.Animation;

namespace Ixvevo.PelnoRex.UI.Controls.LifeCenterChrome
{
    [TemplateVisualState(Name = ZeroAlertString, GroupName = CommonStatesString)]
    [TemplateVisualState(Name = OneAlertString, GroupName = CommonStatesString)]
    [TemplateVisualState(Name = MultiAlertsString, GroupName = CommonStatesString)]
    [TemplateVisualState(Name = FirstAlertString, GroupName = EndStatesString)]
    [TemplateVisualState(Name = LastAlertString, GroupName = EndStatesString)]
    [TemplateVisualState(Name = MiddleAlertString, GroupName = EndStatesString)]
    [TemplateVisualState(Name = LowPriorityString, GroupName = PriorityStatesString)]
    [TemplateVisualState(Name = MediumPriorityString, GroupName = PriorityStatesString)]
    [TemplateVisualState(Name = HighPriorityString, GroupName = PriorityStatesString)]
    public partial class Alert : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These names must match the VisualState x:Name values in the XAML. GoToState returns
        /// false instead of throwing when a name is missing.
        /// </summary>
        private const string CommonStatesString = "CommonStates";
        private const string EndStatesString = "EndStates";
        private const string PriorityStatesString = "PriorityStates";
        private const string ZeroAlertString = "ZeroAlert";
        private const string OneAlertString = "OneAlert";
        private const string MultiAlertsString = "MultiAlerts";
        private const string FirstAlertString = "FirstAlert";
        private const string LastAlertString = "LastAlert";
        private const string MiddleAlertString = "MiddleAlert";
        private const string LowPriorityString = "LowPriority";
        private const string MediumPriorityString = "MediumPriority";
        private const string HighPriorityString = "HighPriority";

        private Storyboard _sb_high_flash = null;
        private Storyboard _sb_medium_flash = null;
        private Storyboard _sb_low_flash = null;

        /// <summary>
        /// Set whenever code other than the self-dismiss tick stops that timer, so the tick does
        /// not restart it. Cleared whenever the timer is started again.
        /// </summary>
        private bool _isDismissTimerManuallyStopped = false;
        /// <summary>
        /// True for UserInteractionTimeout seconds after the user pages or an alert is removed.
        /// While true, arriving alerts join the list without becoming current or flashing.
        /// </summary>
        private bool _isUserInteracting = false;

        private AlertManager _alertManager = null;
        private IList<AlertMessage> _alerts = null;

        private AlertMessage _currentAlert = null;

        /// <summary>
        /// This is the number of seconds between self-dismissals of low-priority alerts, with a
        /// default of 15. DispatcherTimer rejects a negative interval, so a negative value throws.
        /// </summary>
        public static readonly DependencyProperty SelfDismissTimeoutProperty = DependencyProperty.Register("SelfDismissTimeout", typeof(int), typeof(Alert), new FrameworkPropertyMetadata(15, OnSelfDismissTimeoutChanged));

        public int SelfDismissTimeout
        {
            get { return (int)GetValue(SelfDismissTimeoutProperty); }
            set { SetValue(SelfDismissTimeoutProperty, value); }
        }

        static private void OnSelfDismissTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Alert).OnSelfDismissTimeoutChanged(e);
        }

        protected virtual void OnSelfDismissTimeoutChanged(DependencyPropertyChangedEventArgs e)
        {
            int num = (int)e.NewValue;
            // This callback can run before InitializeTimers creates the timer. InitializeTimers
            // reads the current value, so the change is not lost.
            if (_selfDismissTimer != null)
            {
                _selfDismissTimer.Interval = TimeSpan.FromSeconds((double)num);
            }
        }

        /// <summary>
        /// This is the number of seconds the user counts as busy after paging or removing an alert,
        /// with a default of 5.
        /// </summary>
        public static readonly DependencyProperty UserInteractionTimeoutProperty = DependencyProperty.Register("UserInteractionTimeout", typeof(int), typeof(Alert), new FrameworkPropertyMetadata(5, OnUserInteractionTimeoutChanged));

        public int UserInteractionTimeout
        {
            get { return (int)GetValue(UserInteractionTimeoutProperty); }
            set { SetValue(UserInteractionTimeoutProperty, value); }
        }

        static private void OnUserInteractionTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Alert).OnUserInteractionTimeoutChanged(e);
        }

        protected virtual void OnUserInteractionTimeoutChanged(DependencyPropertyChangedEventArgs e)
        {
            int num = (int)e.NewValue;
            if (_userInteractionTimer != null)
            {
                _userInteractionTimer.Interval = TimeSpan.FromSeconds((double)num);
            }
        }

        public static readonly RoutedEvent AlertActionEvent =
            EventManager.RegisterRoutedEvent("AlertAction", RoutingStrategy.Bubble, typeof(AlertActionHandler),
                                             typeof(Alert));

        public event AlertActionHandler AlertAction
        {
            add { AddHandler(AlertActionEvent, value); }
            remove { RemoveHandler(AlertActionEvent, value); }
        }

        private void RaiseAlertActionLaunchEvent(TsAction action)
        {
            AlertActionEventArgs aevent;
            aevent = new AlertActionEventArgs(AlertActionEvent, action);
            RaiseEvent(aevent);
        }

        private DispatcherTimer _selfDismissTimer;
        private DispatcherTimer _userInteractionTimer;


        public IList<AlertMessage> Alerts
        {
            get
            {
                return _alerts ?? (_alerts = new List<AlertMessage>());
            }
        }

        public AlertMessage CurrentAlert 
        {
            get
            {
                // This never returns null. With no current alert, each read returns a fresh empty
                // AlertMessage, so callers and bindings need no null checks.
                return _currentAlert ?? new AlertMessage();
            }
            private set
            {
                _currentAlert = value;
                OnPropertyChanged("CurrentAlert");
                
                // Every change of the current alert refreshes the arrow, count and colour states.
                UpdateStates(false);
            }
        }

        public Alert()
        {
            Loaded += Alert_Loaded;
            InitializeComponent();
            // InitializeComponent runs OnInitialized, which creates the timers. AddAlert uses
            // _selfDismissTimer, so alerts must not arrive before that.
            InitializeAlertManager();
        }

        private void InitializeAlertManager()
        {
            _alertManager = new AlertManager(alertManager_AlertArrivalRemovalEvent);
        }

        private void alertManager_AlertArrivalRemovalEvent(object sender, AlertEventArgs e)
        {
            if (e.Flag == AlertEventFlag.Add)
            {
                SoundManager.PlaySound(SoundEvent.Alert);
                AddAlert(e.Alert);
            }
            else
            {
                if (e.Alert == _currentAlert)
                {
                    CurrentAlert = RemoveAlert(e.Alert);
                }
                else
                {
                    RemoveAlert(e.Alert);
                    // RemoveAlert leaves CurrentAlert alone, so the states are refreshed here for the
                    // shorter list.
                    UpdateStates(false);
                }
            }
            
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            CommandBinding nextAlertBinding = new CommandBinding(LifeCenterCommands.NextAlert,
                                                                 GoToNextAlert,
                                                                 CanGoToNextAlert);
            CommandBindings.Add(nextAlertBinding);

            CommandBinding previousAlertBinding= new CommandBinding(LifeCenterCommands.PreviousAlert,
                                                                 GoToPreviousAlert,
                                                                 CanGoToPreviousAlert);
            CommandBindings.Add(previousAlertBinding);

            CommandBinding removeAlertBinding = new CommandBinding(LifeCenterCommands.RemoveAlert,
                                                                 DoRemoveAlert);
            CommandBindings.Add(removeAlertBinding);

            CommandBinding smartletLaunchBinding = new CommandBinding(LifeCenterCommands.DoAlertAction,
                                                                 DoAlertAction);
            CommandBindings.Add(smartletLaunchBinding);

            InitializeTimers();
        }

        private void Alert_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateStates(false);
        }

        private void InitializeTimers()
        {
            _selfDismissTimer = new DispatcherTimer();
            _selfDismissTimer.Interval = TimeSpan.FromSeconds((double)SelfDismissTimeout);
            _selfDismissTimer.Tick += _selfDismissTimer_Tick;

            _userInteractionTimer = new DispatcherTimer();
            _userInteractionTimer.Interval = TimeSpan.FromSeconds((double)UserInteractionTimeout);
            _userInteractionTimer.Tick += _userInteractionTimer_Tick;
        }

        private void _selfDismissTimer_Tick(object sender, EventArgs e)
        {
            // Each tick removes at most one low-priority alert. With the default 15 s, three low
            // alerts take three ticks, 45 s, if nothing stops the timer.
            for (int i = 0; i < Alerts.Count; i++)
			{
                var alert = Alerts[i];
                if (alert != null && alert.Priority == AlertPriority.Low)
                {
                    if (alert == CurrentAlert)
                    {
                        // Removing through RemoveCurrentAlert makes a neighbour current. It also
                        // stops this timer and opens the interaction window, so the next removal
                        // waits until that window ends.
                        RemoveCurrentAlert();
                    }
                    else
                    {
                        RemoveAlert(alert);
                        UpdateStates(false);
                    }
                    break;
                }
			}

            // The timer stays stopped if code stopped it during this tick or earlier.
            if (!_isDismissTimerManuallyStopped)
            {
                _selfDismissTimer.Start();
            }
        }

        private void _userInteractionTimer_Tick(object sender, EventArgs e)
        {
            // This timer fires only once: the busy window ends on the first tick.
            _userInteractionTimer.Stop();
            _isUserInteracting = false;

            // Self-dismissal resumes only while a low-priority alert remains.
            if (HasLowPriorityAlert())
            {
                _selfDismissTimer.Start();
                _isDismissTimerManuallyStopped = false;
            }
        }

        /// <summary>
        /// Matching is by FullName, so a different alert with the same FullName counts as already
        /// queued.
        /// </summary>
        private bool ContainsSmartletAlert(AlertMessage alertToCheck)
        {
            foreach (var alert in Alerts)
            {
                if (alert.FullName == alertToCheck.FullName)
                    return true;
            }
            return false;
        }

        public void AddAlert(AlertMessage alert)
        {
            // A rejected alert does not flash, change the current alert or start any timer.
            if (Alerts.Contains(alert))
                return;

            if (ContainsSmartletAlert(alert))
                return;

            Alerts.Add(alert);

            // While the user is busy, the shown alert and the flash stay as they are.
            if (!_isUserInteracting)
            {
                CurrentAlert = alert;
                ColorFlash(CurrentAlert.Priority);
            }
            else
            {
                UpdateStates(false);                
            }

            // The timer starts only when idle, so new arrivals do not push back the next
            // dismissal.
            if (HasLowPriorityAlert() && !_selfDismissTimer.IsEnabled)
            {
                _selfDismissTimer.Start();
                _isDismissTimerManuallyStopped = false;
            }
        }

        public void RemoveCurrentAlert()
        {
            // The timer is stopped and flagged so its tick does not resume it. The interaction
            // timer restarts it later if low-priority alerts remain.
            if (_selfDismissTimer.IsEnabled)
            {
                _selfDismissTimer.Stop();
                _isDismissTimerManuallyStopped = true;
            }

            // RemoveAlert returns the neighbour to show next, or null once the list is empty.
            CurrentAlert = RemoveAlert(CurrentAlert);
            // Stop then Start restarts the full interaction window instead of keeping time already
            // elapsed.
            _userInteractionTimer.Stop();
            if (Alerts.Count > 0)
            {
                _userInteractionTimer.Start();
                _isUserInteracting = true;
            }
            else
                _isUserInteracting = false;
        }

        public void PreviousAlert()
        {
            if (CanGoPrevious(CurrentAlert))
            {
                StopSelfDimissTimer();
                CurrentAlert = GetPreviousAlert(CurrentAlert);
            }
        }

        public void NextAlert()
        {
            if (CanGoNext(CurrentAlert))
            {
                StopSelfDimissTimer();
                CurrentAlert = GetNextAlert(CurrentAlert);
            }
        }

        /// <summary>
        /// Storyboards are looked up once and cached. Any priority other than High or Medium uses
        /// the low flash. A full run takes 1.8 s for high (0.3 s up and down, three times), 1.6 s
        /// for medium (0.4 s × 2 × 2) and 1.0 s for low.
        /// </summary>
        private void ColorFlash(AlertPriority priority)
        {
            switch (priority)
            {
                case AlertPriority.High:
                    if (null == _sb_high_flash)
                    {
                        _sb_high_flash = (Storyboard)Resources["HighPriorityFlash"];
                    }
                    _sb_high_flash.Begin();
                    break;
                case AlertPriority.Medium:
                    if (null == _sb_medium_flash)
                    {
                        _sb_medium_flash = (Storyboard)Resources["MediumPriorityFlash"];
                    }
                    _sb_medium_flash.Begin();
                    break;
                default:
                    if (null == _sb_low_flash)
                    {
                        _sb_low_flash = (Storyboard)Resources["LowPriorityFlash"];
                    }
                    _sb_low_flash.Begin();
                    break;
            }

        }

        /// <summary>
        /// This runs on every page step: it pauses self-dismissal and restarts the interaction
        /// window. With the default of 5 s, the strip stays busy until 5 s after the last step.
        /// </summary>
        private void StopSelfDimissTimer()
        {
            if (_selfDismissTimer.IsEnabled)
            {
                _selfDismissTimer.Stop();
                _isDismissTimerManuallyStopped = true;
            }

            _userInteractionTimer.Stop();
            _userInteractionTimer.Start();
            _isUserInteracting = true;
        }

        void DoAlertAction(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteAlertAction();
        }

        private void ExecuteAlertAction()
        {
            if (CurrentAlert.AlertAction != null)
            {
                CurrentAlert.AlertAction.Response = UserResponse.UserLaunched;
            }

            // The event is raised even when the action is null, so AlertAction handlers must
            // accept null.
            RaiseAlertActionLaunchEvent(CurrentAlert.AlertAction);
        }

        void DoRemoveAlert(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveAlertAction();
        }

        private void RemoveAlertAction()
        {
            if (CurrentAlert.AlertAction != null)
            {
                CurrentAlert.AlertAction.Response = UserResponse.UserDismissed;
            }

            // Order matters here. The response and cleanup use the alert being dismissed, and
            // RemoveCurrentAlert then replaces CurrentAlert.
            MessageResponseManager.OnWritingMessage(CurrentAlert.AlertAction);
            _alertManager.CleanupAlert(CurrentAlert);
            RemoveCurrentAlert();
        }

        private void CanGoToPreviousAlert(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanGoPrevious(CurrentAlert);
        }

        /// <summary>
        /// True only when the alert is in the list and is not the first one.
        /// </summary>
        private bool CanGoPrevious(AlertMessage alert)
        {
            var index = Alerts.IndexOf(alert);
            return Alerts.Count > 1 && (index <= Alerts.Count - 1) && index > 0;
        }

        private void GoToPreviousAlert(object sender, ExecutedRoutedEventArgs e)
        {
            PreviousAlert();
        }

        private void CanGoToNextAlert(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanGoNext(CurrentAlert);
        }

        /// <summary>
        /// True only when the alert is in the list and is not the last one.
        /// </summary>
        private bool CanGoNext(AlertMessage alert)
        {
            var index = Alerts.IndexOf(alert);
            return Alerts.Count > 1 && (index < Alerts.Count - 1) && !(index < 0);
        }

        private void GoToNextAlert(object sender, ExecutedRoutedEventArgs e)
        {
            NextAlert();
        }


        private bool HasLowPriorityAlert()
        {
            AlertMessage alert = Alerts.FirstOrDefault(alertMessage => alertMessage.Priority == AlertPriority.Low);
            bool hasLowPriorityAlert = (alert != null);
            return hasLowPriorityAlert;
        }

        /// <summary>
        /// The neighbour is chosen before removal because indices shift afterwards, and the
        /// previous one is preferred. From [A, B, C], removing B gives A and removing A gives B.
        /// The result is null when the list ends up empty or the alert is not in it.
        /// </summary>
        private AlertMessage RemoveAlert(AlertMessage alert)
        {
            if (Alerts.Count <= 0)
            {
                return null;
            }

            AlertMessage nextAlert = null;
            if (Alerts.Count == 1)
            {
                Alerts.Remove(alert);
                nextAlert = null;
            }
            else
            {
                if (CanGoPrevious(alert))
                {
                    nextAlert = GetPreviousAlert(alert);
                }
                else if (CanGoNext(alert))
                {
                    nextAlert = GetNextAlert(alert);
                }

                Alerts.Remove(alert);
            }

            // With no low-priority alert left, the timer is stopped and flagged so its tick does
            // not restart it.
            if (!HasLowPriorityAlert() && _selfDismissTimer.IsEnabled)
            {
                _selfDismissTimer.Stop();
                _isDismissTimerManuallyStopped = true;
            }

            return nextAlert;
        }

        /// <summary>
        /// Callers check CanGoPrevious or CanGoNext first, because ElementAt throws for an index
        /// outside the list.
        /// </summary>
        private AlertMessage GetPreviousAlert(AlertMessage alert)
        {
            int index = Alerts.IndexOf(alert);

            return Alerts.ElementAt(--index);
        }

        private AlertMessage GetNextAlert(AlertMessage alert)
        {
            int index = Alerts.IndexOf(alert);

            return Alerts.ElementAt(++index);
        }

        private void UpdateStates(bool useTransitions)
        {
            try
            {
                var atIndex = Alerts.IndexOf(CurrentAlert);
                // Index 0 has no previous alert, so this state hides the left (previous) arrow.
                // The last index hides the right (next) arrow. A current alert that is not in the
                // list sets no end state.
                if (atIndex == 0)
                {
                    VisualStateManager.GoToState(this, LastAlertString, useTransitions);
                }
                else if (atIndex == Alerts.Count - 1)
                {
                    VisualStateManager.GoToState(this, FirstAlertString, useTransitions);
                }
                else if (atIndex > 0 && atIndex < Alerts.Count - 1)
                {
                    VisualStateManager.GoToState(this, MiddleAlertString, useTransitions);
                }

                switch (Alerts.Count)
                {
                    case 0:
                        VisualStateManager.GoToState(this, ZeroAlertString, useTransitions);
                        break;
                    case 1:
                        VisualStateManager.GoToState(this, OneAlertString, useTransitions);
                        break;
                    default:
                        VisualStateManager.GoToState(this, MultiAlertsString, useTransitions);
                        break;
                }

                // Any priority other than Low or Medium shows the high (red) state.
                switch (CurrentAlert.Priority)
                {
                    case AlertPriority.Low:
                        VisualStateManager.GoToState(this, LowPriorityString, useTransitions);
                        break;
                    case AlertPriority.Medium:
                        VisualStateManager.GoToState(this, MediumPriorityString, useTransitions);
                        break;
                    default:
                        VisualStateManager.GoToState(this, HighPriorityString, useTransitions);
                        break;
                }

                
                
            }
            catch
            {
                // Ingore any problem with states
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            // The local copy means a handler removed on another thread between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
