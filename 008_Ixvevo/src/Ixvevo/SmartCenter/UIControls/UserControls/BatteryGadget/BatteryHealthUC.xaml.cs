/*
 * Draws a battery whose fill tracks a BatteryStatus. The constructor creates a BatteryMonitor,
 * which starts polling, and keeps that monitor's status object. OnInitialized makes this status
 * the grid's DataContext so the XAML bindings follow it. Loaded measures the fill area and, only
 * if the control is visible then, subscribes to status changes. Each PercentCharge change then
 * shifts the top ellipse and scales the fill rectangle on the UI thread.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media;
using System;

namespace ixvevo.SmartCenter.UIControls.UserControls.BatteryGadget
{
    /// <summary>
    /// Interaction logic for BatteryHealthUC.xaml
    /// </summary>
    public partial class BatteryHealthUC : UserControl
    {
        private readonly BatteryStatus _batteryStatus;
        private readonly BatteryMonitor m_BatteryMonitor;
        /// <summary>
        /// Ratio of the width of columns 1 to 5 to new_fill's actual width, computed in
        /// UserControl_Loaded. It is 1 when the rectangle fills those columns exactly.
        /// </summary>
        private double m_WidthPerMain;
        /// <summary>
        /// Total width of grid columns 1 to 5; with the XAML's 16-pixel columns this is 80.
        /// </summary>
        private double m_WidthTop;

        public BatteryHealthUC()
        {
            // Creating the monitor starts its timer and its power-event subscription, so status
            // updates begin as soon as this control exists.
            m_BatteryMonitor = new BatteryMonitor();
            _batteryStatus = m_BatteryMonitor.BatteryStatus;
            InitializeComponent();
        }

        private void Bind()
        {
            // somehow clear out the data binding reference
            // before trying to assign it to the new instance.
            Battery_Grid.DataContext = null;
            // Setting DataContext to the instance it already holds would not re-evaluate bindings,
            // so it is first cleared to force every binding to refresh.
            Battery_Grid.DataContext = _batteryStatus;
        }

        private void ReadyBinding()
        {
            Bind();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ReadyBinding();
        }

        private void ListenForBatteryStatusChanges(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PercentCharge":
                    // if battery fill is visible, change the width of it
                    if (this.Visibility == Visibility.Visible)
                    {
                        // BeginInvoke queues the update on this control's dispatcher, so the
                        // transforms are always changed on the UI thread, whichever thread raised
                        // the event.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                    (DispatcherOperationCallback)delegate
                                                    {
                                                        // A zero-length animation jumps straight to its
                                                        // target. At 50% charge with m_WidthTop = 80, the
                                                        // top ellipse moves 40 pixels right. A new transform
                                                        // replaces the old one each time.
                                                        DoubleAnimation da = new DoubleAnimation { Duration = new Duration(TimeSpan.FromSeconds(0)), To = m_WidthTop * System.Convert.ToDouble(_batteryStatus.PercentCharge) };
                                                        TranslateTransform trans = new TranslateTransform();
                                                        new_fill_top.RenderTransform = trans;
                                                        trans.BeginAnimation(TranslateTransform.XProperty, da);

                                                        DoubleAnimation da2 = new DoubleAnimation { Duration = new Duration(TimeSpan.FromSeconds(0)) };

                                                        // The scale is applied only if the ratio is a
                                                        // number; a 0/0 measurement at load gives NaN and is
                                                        // skipped. With a ratio of 1 and a charge of 0.5,
                                                        // ScaleX is 0.5, and RenderTransformOrigin 0,0.5
                                                        // keeps the left edge fixed.
                                                        if (!Double.IsNaN(m_WidthPerMain))
                                                        {
                                                            da2.To = m_WidthPerMain * (System.Convert.ToDouble(_batteryStatus.PercentCharge) / 1);
                                                            var st = new ScaleTransform();
                                                            new_fill.RenderTransform = st;
                                                            st.BeginAnimation(ScaleTransform.ScaleXProperty, da2);
                                                        }
                                                        return null;
                                                    });
                    }

                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // calculate width of the battery image
            m_WidthTop = 0;
            for (int c = 1; c <= 5; c++)
            {
                // Uses ActualWidth, so the value is only meaningful after layout, which is why
                // this runs in Loaded and not in the constructor.
                m_WidthTop += Battery_Grid.ColumnDefinitions[c].ActualWidth;
            }

            m_WidthPerMain = 0;
            for (int c = 1; c <= 5; c++)
            {
                m_WidthPerMain += Battery_Grid.ColumnDefinitions[c].ActualWidth;
            }
            // Dividing by new_fill's rendered width turns the column total into a scale factor for
            // ScaleTransform.
            m_WidthPerMain /= new_fill.ActualWidth;

            // A control that is not visible when it loads never subscribes, so its fill never
            // moves on later charge changes.
            if (this.Visibility == Visibility.Visible)
            {
                _batteryStatus.PropertyChanged -=
                    new PropertyChangedEventHandler(ListenForBatteryStatusChanges);
                _batteryStatus.PropertyChanged +=
                    new PropertyChangedEventHandler(ListenForBatteryStatusChanges);
            }
        }
    }
}
