using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Controls.MediaSmartlet;
using Ixvevo.PelnoRex.UI.Model;
using Ixvevo.PelnoRex.UI.Model.Messages;
using Ixvevo.PelnoRex.UI.Controls.TouchCanvas;
using System.Diagnostics;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Canvas item that hosts one smartlet. It keeps its own Left, Top and IsPinned with change
    /// notification, passes activation on to its strategy, and offers Close, Remove and Save hooks
    /// for the container to subscribe to.
    /// </summary>
    public class SmartletContent : Control, ICanvasItem, INotifyPropertyChanged
    {
        /// <summary>
        /// A level of "0" turns tracing off by default, so the Close, Remove and Save messages
        /// appear only when this switch is raised in configuration.
        /// </summary>
        private static readonly TraceSwitch _traceSmartletContent = new TraceSwitch(
            "SmartletContent",
            "SmartletContent Tracing",
            "0");

        /// <summary>
        /// Identifies the SmartletStrategy dependency property.
        /// </summary>
        public static readonly DependencyProperty SmartletStrategyProperty = DependencyProperty.Register(
            "SmartletStrategy",
            typeof(ISmartletStrategy),
            typeof(SmartletContent),
            new UIPropertyMetadata(new NullSmartletStrategy(), new PropertyChangedCallback(MediaSmartletModePropertyChanged)));

        /// <summary>
        /// Identifies the IsActive dependency property.
        /// </summary>
        public new static readonly DependencyProperty IsActiveProperty = TouchCanvasItemBase.IsActiveProperty.AddOwner(
            typeof(SmartletContent),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnIsActiveChanged));

        /// <summary>
        /// Identifies the Category dependency property.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register(
            "Category",
            typeof(SmartletCategory),
            typeof(SmartletContent),
            new FrameworkPropertyMetadata(SmartletCategory.Other));

        /// <summary>
        /// Left, Top and IsPinned are plain fields rather than dependency properties, so bindings
        /// only see their changes through PropertyChanged.
        /// </summary>
        private double _left;
        private double _top;
        private bool _isPinned;
        private TsActions actions;

        public SmartletContent()
        {
            // A bitmap cache lets the canvas move and transform the item by reusing the rendered
            // image instead of re-rendering its content.
            this.CacheMode = new BitmapCache();
            // The item cannot take keyboard focus, so touching it does not pull focus away from
            // other elements.
            this.Focusable = false;
            this.Loaded += new RoutedEventHandler(SmartletContent_Loaded);
            this.Unloaded += new RoutedEventHandler(SmartletContent_Unloaded);
        }

        private void SmartletContent_Loaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            if (_enablePositionEvent)
            {
                CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            }
        }

        private void SmartletContent_Unloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
        }

        public TsActions Actions
        {
            get { return this.actions; }
            set
            {
                if (this.actions == null)
                {
                    this.actions = new TsActions();
                }

                this.actions = value;

                // ActionType is derived from the count: null or empty gives None, one action gives
                // Single, and two or more give Sequence.
                if (value == null || value.Count == 0)
                {
                    this.ActionType = SmartletActionType.None;
                }
                else
                {
                    this.ActionType = value.Count == 1 ? SmartletActionType.Single : SmartletActionType.Sequence;
                }   
            }
        }

        public double Left
        {
            get
            {
                return _left;
            }
            set
            {
                // Comparison is exact, so setting the same value raises no notification.
                if (_left != value)
                {
                    _left = value;
                    NotifyPropertyChanged("Left");
                }
            }
        }
        public double Top
        {
            get
            {
                return _top;
            }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    NotifyPropertyChanged("Top");
                }
            }
        }

		public DateTime CreationTime { get;set; }

        public ISmartletStrategy SmartletStrategy
        {
            get
            {
                return (ISmartletStrategy)GetValue(SmartletStrategyProperty);
            }
            set
            {
                SetValue(SmartletStrategyProperty, value);
            }
        }

        /// <summary>
        /// The old strategy is disposed before the new one is initialized against this control. WPF
        /// does not raise this callback for the registered default, so the default strategy is
        /// never passed to Initialize here.
        /// </summary>
        private static void MediaSmartletModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SmartletContent control = (SmartletContent)d;
            ISmartletStrategy oldStrategy = (ISmartletStrategy)e.OldValue;
            ISmartletStrategy strategy = (ISmartletStrategy)e.NewValue;
            if (oldStrategy != null)
            {
                oldStrategy.Dispose();
            }
            if (strategy != null)
            {
                strategy.Initialize(control);
            }
        }

        public bool IsPinned
        {
            get
            {
                return _isPinned;
            }
            set
            {
                if (_isPinned != value)
                {
                    _isPinned = value;
                    NotifyPropertyChanged("IsPinned");
                }
            }
        }

        /// <summary>
        /// Get or sets a value indicating whether the CanvasItem is the active item.
        /// </summary>
        public bool IsActive
        {
            get { return (bool) GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Gets or sets the smartlet category.
        /// </summary>
        public SmartletCategory Category
        {
            get { return (SmartletCategory) GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

		/// <summary>
		/// Return the type of the action that this smartlet will execute
		/// </summary>
		public SmartletActionType ActionType
		{
			get;
			private set;
		}

        public bool ActivateAfterInitialized
        {
            get;
            set;
        }

 

        #region ICanvasItem Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        /// <summary>
        /// IsActive is registered as inherited, so this also runs when an ancestor's value flows
        /// down, not only when it is set directly.
        /// </summary>
        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmartletContent) d).OnIsActiveChanged(e);
        }

        /// <summary>
        /// Visual states are updated first, without transitions, and then the strategy is told.
        /// Only a change to true raises UserInteractedWithCanvasItem, with true as its argument.
        /// </summary>
        protected virtual void OnIsActiveChanged(DependencyPropertyChangedEventArgs e)
        {
            this.UpdateContentStates(false);
            this.SmartletStrategy.IsActive = (bool)e.NewValue;

            if ((bool)e.NewValue)
            {
                // if we are active after changing active for a smartlet then we can do a UserInteractedWithCanvasItem action.
                this.NotifyActionRequest(CanvasItemActionType.UserInteractedWithCanvasItem, true);
            }
        }

        protected virtual void UpdateContentStates(bool useTransitions)
        {
        }

#region Execution hooks
#region Close
        public event SimpleDelegate OnClose;

        /// <summary>
        /// Close, Remove and Save only raise their events; with no subscriber each call does
        /// nothing.
        /// </summary>
        public void Close()
        {
            if (this.OnClose != null)
            {
                Trace.WriteLineIf(_traceSmartletContent.TraceInfo, "+++ SmartletContent.Close() called, invoking linked events/delegates");
                this.OnClose();
            }
        }

#endregion

#region Remove
        public event SimpleDelegate OnRemove;

        public void Remove()
        {
            if (this.OnRemove != null)
            {
                Trace.WriteLineIf(_traceSmartletContent.TraceInfo, "+++ SmartletContent.Remove() called, invoking linked events/delegates");
                this.OnRemove();
            }
        }

        #endregion

#region Save
        public event SimpleDelegate OnSave;

        public void Save()
        {
            if (this.OnSave != null)
            {
                Trace.WriteLineIf(_traceSmartletContent.TraceInfo, "+++ SmartletContent.Save() called, invoking linked events/delegates");
                this.OnSave();
            }
        }
        #endregion
#endregion

        private bool _enablePositionEvent = false;
        /// <summary>
        /// While enabled, OnMeasureAndArrange fires on every rendered frame as well as on each
        /// measure and arrange pass.
        /// </summary>
        public bool EnablePositionEvent
        {
            get
            {
                return _enablePositionEvent;
            }
            set
            {
                CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
                if (value && this.IsLoaded)
                {
                    CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
                }
                _enablePositionEvent = value;
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (OnMeasureAndArrange != null)
            {
                OnMeasureAndArrange();
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The handler runs before the base layout pass, both here and in MeasureOverride.
            if (OnMeasureAndArrange != null)
            {
                OnMeasureAndArrange();
            }
            return base.ArrangeOverride(arrangeBounds);
        }
        protected override Size MeasureOverride(Size constraint)
        {
            if (OnMeasureAndArrange != null)
            {
                OnMeasureAndArrange();
            }
            return base.MeasureOverride(constraint);
        }
        public event SimpleDelegate OnMeasureAndArrange;

        public event CanvasItemActionRequest OnCanvasItemActionRequest;

        /// <summary>
        /// Fires the CanvasItem Request event.
        /// </summary>
        /// <param name="requestType">The <see cref="CanvasItemActionType"/> indicating the type of request.</param>
        protected void NotifyActionRequest(CanvasItemActionType requestType, object args)
        {
            // With no subscriber the request is dropped.
            if (this.OnCanvasItemActionRequest != null)
            {
                this.OnCanvasItemActionRequest(this, requestType, args);
            }
        }

        /// <summary>
        /// Called when the Carousel itemis unloaded from the carousel.
        /// </summary>
        /// <remarks>
        /// It notifies the container that the item is unloaded for
        /// unloaded some heavy resources by the container.
        /// </remarks>
        public void NotifyUnloaded()
        {
            this.NotifyActionRequest(CanvasItemActionType.Unload, null);
        }

        /// <summary>
        /// An action without a SmartletInstruction is ignored. An external library strategy sends
        /// every command to its single Execute handler; otherwise only commands found in the
        /// MediaSmartletCommands lookup run, and any other command is skipped. The argument array
        /// always holds the command first and then its argument.
        /// </summary>
        public void OnExecute(TsAction smartletAction)
        {
            if (smartletAction.SmartletInstruction != null)
            {
                try
                {
                    TsSmartletInstruction instruction = smartletAction.SmartletInstruction;
                    if (SmartletStrategy is ExternalLibrarySmartletStrategy)
                    {
                        ExternalLibrarySmartletStrategy.Execute.Execute(
                            new[]{instruction.SmartletCmd, instruction.Argument},
                            this);

                    }
                    else if (MediaSmartletCommands.CommandLookup.ContainsKey(instruction.SmartletCmd))
                    {
                        MediaSmartletCommands.CommandLookup[instruction.SmartletCmd].Execute(
                            new[] { instruction.SmartletCmd, instruction.Argument }, 
                            this);
                    }

                    // The visual state is applied even when no command matched. A failure in
                    // GoToState, or anywhere above, is discarded so that a failing action does not
                    // reach the caller.
                    if (!string.IsNullOrEmpty(instruction.VisualState))
                    {
                        try
                        {
                            VisualStateManager.GoToState(this, instruction.VisualState, true);
                        }
                        catch { }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public bool TopChromeOnly
        {
            get { return (bool) GetValue(TopChromeOnlyProperty); }
            set { SetValue(TopChromeOnlyProperty, value); }
        }
        public static readonly DependencyProperty TopChromeOnlyProperty =
            DependencyProperty.Register("TopChromeOnly", typeof(bool), typeof(SmartletContent), 
                                        new UIPropertyMetadata(false));
    }
}
