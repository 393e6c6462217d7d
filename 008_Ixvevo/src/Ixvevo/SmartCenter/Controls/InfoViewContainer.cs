using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ixvevo.SmartCenter;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Carousel tile host. Tilt, type, placement, hints and launch state are dependency properties;
    /// name, icon, pointer X and index raise PropertyChanged instead.
    /// </summary>
    public class InfoViewContainer : ContentControl, INotifyPropertyChanged
    {
        public enum InfoViewTypes
        {
            Medium,
            Small,
            Dragger
        }

        public enum PushedLocations
        {
            CenteredFromLeft,
            CenteredFromRight,
            PushedLeft,
            PushedRight,
        }

        public enum LaunchStates
        {
            None,
            Launching,
            Launched,
            Receding,
            ReturnFromRecede,
            ReturnFromLaunch,
        }

        public static readonly DependencyProperty RotationValueProperty = DependencyProperty.Register("RotationValue", typeof(double), typeof(InfoViewContainer), new FrameworkPropertyMetadata(0.0));
        /// <summary>
        /// Default bound of 15 on tilt in either direction around the starting value of 0.
        /// </summary>
        public static readonly DependencyProperty MaxRotationValueProperty = DependencyProperty.Register("MaxRotationValue", typeof(double), typeof(InfoViewContainer), new FrameworkPropertyMetadata(15.0));
        public static readonly DependencyProperty AllowRotationProperty = DependencyProperty.Register("AllowRotation", typeof(bool), typeof(InfoViewContainer), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty InfoViewTypeProperty = DependencyProperty.Register("InfoViewType", typeof(InfoViewTypes), typeof(InfoViewContainer), new FrameworkPropertyMetadata(InfoViewTypes.Medium));
        public static readonly DependencyProperty PushedLocationProperty = DependencyProperty.Register("PushedLocation", typeof(PushedLocations), typeof(InfoViewContainer), new FrameworkPropertyMetadata(PushedLocations.CenteredFromLeft));
        public static readonly DependencyProperty ShowInsertionHintLeftProperty = DependencyProperty.Register("ShowInsertionHintLeft", typeof(bool), typeof(InfoViewContainer), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty ShowInsertionHintRightProperty = DependencyProperty.Register("ShowInsertionHintRight", typeof(bool), typeof(InfoViewContainer), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty LaunchStateProperty = DependencyProperty.Register("LaunchState", typeof(LaunchStates), typeof(InfoViewContainer), new FrameworkPropertyMetadata(LaunchStates.None));

        private string _displayName = "InfoView";
        private Uri _iconUri;
        private double _mouseXLocation;
        private int _originalIndex;
        private InfoViewBaseControl m_infoView;

        /// <summary>
        /// Null until the first pointer move on a Dragger tile, so that first move has no earlier
        /// position to compare against.
        /// </summary>
        private double? _lastMouseXLocation = null;

        public InfoViewContainer()
        {
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public Uri IconUri
        {
            get
            {
                return _iconUri;
            }
            set
            {
                if (_iconUri != value)
                {
                    _iconUri = value;
                    NotifyPropertyChanged("IconUri");
                }
            }
        }

        public double MouseXLocation
        {
            get
            {
                return _mouseXLocation;
            }
            set
            {
                // While AllowRotation is false the new location is dropped entirely: not stored
                // and not notified.
                if (AllowRotation && _mouseXLocation != value)
                {
                    _mouseXLocation = value;

                    // Only Dragger tiles tilt; other types just record the location.
                    if (InfoViewType == InfoViewTypes.Dragger)
                    {
                        // Seeding with the current position makes the first delta zero, so the
                        // first move never tilts.
                        if (!_lastMouseXLocation.HasValue)
                        {
                            _lastMouseXLocation = _mouseXLocation;
                        }

                        // Tilt changes by 0.04 per unit of horizontal travel, e.g. moving from 100
                        // to 50 lowers RotationValue by 2. The bound is tested before the step, so
                        // the value can pass the limit by up to one step.
                        if (_lastMouseXLocation.Value > _mouseXLocation && RotationValue > -MaxRotationValue)
                        {
                            RotationValue -= 0.2 * (Math.Abs(_lastMouseXLocation.Value - _mouseXLocation) * .2);
                        }
                        else if (_lastMouseXLocation.Value < _mouseXLocation && RotationValue < MaxRotationValue)
                        {
                            RotationValue += 0.2 * (Math.Abs(_lastMouseXLocation.Value - _mouseXLocation) * .2);
                        }

                        // Kept so the next move tilts by its own distance, not the distance from
                        // the drag start.
                        _lastMouseXLocation = _mouseXLocation;
                    }

                    NotifyPropertyChanged("MouseXLocation");
                }
            }
        }

        public int OriginalIndex
        {
            get
            {
                return _originalIndex;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _originalIndex = value;
                NotifyPropertyChanged("OriginalIndex");
            }
        }

        public InfoViewBaseControl CurrentInfoView
        {
            get
            {
                return m_infoView;
            }
            set
            {
                // Raises no PropertyChanged, so bindings to this property are not refreshed.
                m_infoView = value;
            }
        }

        public double RotationValue
        {
            get
            {
                return (double)GetValue(RotationValueProperty);
            }
            set
            {
                SetValue(RotationValueProperty, value);
            }
        }

        public double MaxRotationValue
        {
            get
            {
                return (double)GetValue(MaxRotationValueProperty);
            }
            set
            {
                SetValue(MaxRotationValueProperty, value);
            }
        }

        public bool AllowRotation
        {
            get
            {
                return (bool)GetValue(AllowRotationProperty);
            }
            set
            {
                SetValue(AllowRotationProperty, value);
            }
        }


        public InfoViewTypes InfoViewType
        {
            get { return (InfoViewTypes)GetValue(InfoViewTypeProperty); }
            set { SetValue(InfoViewTypeProperty, value); }
        }

        public PushedLocations PushedLocation
        {
            get { return (PushedLocations)GetValue(PushedLocationProperty); }
            set { SetValue(PushedLocationProperty, value); }
        }

        public Boolean ShowInsertionHintLeft
        {
            get { return (Boolean)GetValue(ShowInsertionHintLeftProperty); }
            set { SetValue(ShowInsertionHintLeftProperty, value); }
        }

        public Boolean ShowInsertionHintRight
        {
            get { return (Boolean)GetValue(ShowInsertionHintRightProperty); }
            set { SetValue(ShowInsertionHintRightProperty, value); }
        }

        public LaunchStates LaunchState
        {
            get { return (LaunchStates)GetValue(LaunchStateProperty); }
            set { SetValue(LaunchStateProperty, value); }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only by the plain CLR properties above; dependency properties here never go
        /// through it.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
