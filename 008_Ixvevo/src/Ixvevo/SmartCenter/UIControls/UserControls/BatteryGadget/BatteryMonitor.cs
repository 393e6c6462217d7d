/*
 * Keeps one BatteryStatus in step with Windows power information. A DispatcherTimer, started in
 * the constructor with Settings.Default.BatteryPollInterval, and the system's power status-change
 * event both call UpdateBatteryStatus. That method reads SystemInformation.PowerStatus, writes the
 * status fields and then resets the timer's interval. Until the first tick or power event, the
 * status keeps its constructor defaults.
 */
using System;
using System.Windows.Threading;
using Microsoft.Win32;
using ixvevo.SmartCenter.Properties;
using System.Diagnostics;
using System.Windows.Forms;
namespace ixvevo.SmartCenter.UIControls.UserControls.BatteryGadget
{
	/// <summary>
	/// this class monitors the battery and does the checking for status updates.
	/// </summary>
	public class BatteryMonitor
	{
        /// <summary>
        /// Level "0" means off, so nothing is traced unless the "Battery" switch is raised to Info
        /// or higher in configuration.
        /// </summary>
        System.Diagnostics.TraceSwitch traceBattery = new System.Diagnostics.TraceSwitch("Battery", "Battery status tracing", "0");

		private readonly DispatcherTimer m_RefreshTimer;
		private BatteryStatus m_BatteryStatus;

		/// <summary>
		/// the constructor sets up the looping,
		/// </summary>
		public BatteryMonitor()
		{
			m_BatteryStatus = new BatteryStatus();
            m_RefreshTimer = new DispatcherTimer();
            m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(Settings.Default.BatteryPollInterval);
			m_RefreshTimer.Tick += CheckForBatteryStatus;
			// The first update comes one full interval later; the constructor does not read the
			// battery itself.
			m_RefreshTimer.IsEnabled = true;
			SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
		}

        /// <summary>
        ///  An event handler that refreshes the power status upon the various
        ///  events raised by the operating system.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only StatusChange triggers a refresh; resume and suspend events are ignored.
            if (e.Mode == PowerModes.StatusChange)
            {
               
                UpdateBatteryStatus();
            }
        }

		/// <summary>
		/// Battery status.
		/// </summary>
		public BatteryStatus BatteryStatus
		{
			get { return m_BatteryStatus; }
			// Replacing the instance does not affect readers that already took the earlier one,
			// such as BatteryHealthUC's constructor.
			set { m_BatteryStatus = value; }
		}

        /// <summary>
        /// Set interval of the m_RefreshTimer by percentage of power level
        /// </summary>
        private void SetRefreshTimerTick(PowerStatus ps)
        {
            TimeSpan interval = m_RefreshTimer.Interval;

            // Stopping the timer and starting it again at the end restarts the countdown, so the
            // next tick comes one full new interval after this update.
            m_RefreshTimer.Stop();

            if (ps.PowerLineStatus == PowerLineStatus.Online)
            {
                m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(Settings.Default.BatteryPollInterval);
            }
            else
            {
                TimeSpan delta = TimeSpan.FromMilliseconds(Settings.Default.BatteryPollInterval);
                // On battery the base interval is multiplied: 10x normally, 20x when Low, 40x
                // below 15%, 80x below 10% and 160x when Critical. Later checks override earlier
                // ones. With a 1000 ms base and Low at 12%, the interval becomes 40 s.
                m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(delta.TotalMilliseconds * 10);
                if ((ps.BatteryChargeStatus & BatteryChargeStatus.Low) == BatteryChargeStatus.Low)
                {
                    m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(delta.TotalMilliseconds * 20);
                    if (ps.BatteryLifePercent < 0.15)
                    {
                        m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(delta.TotalMilliseconds * 40);
                    }
                    // This check runs after the 15% check, so below 10% the 80x value wins.
                    if (ps.BatteryLifePercent < 0.10)
                    {
                        m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(delta.TotalMilliseconds * 80);
                    }
                }
                // Critical is tested outside the Low block, so it applies even when the Low flag
                // is not set.
                if ((ps.BatteryChargeStatus & BatteryChargeStatus.Critical) == BatteryChargeStatus.Critical)
                {
                    m_RefreshTimer.Interval = TimeSpan.FromMilliseconds(delta.TotalMilliseconds * 160);
                }
            }

            #region OutputDebug

            if (traceBattery.TraceInfo)
            {
                if (interval.TotalMilliseconds != m_RefreshTimer.Interval.TotalMilliseconds)
                {
                    if (traceBattery.TraceInfo)
                        Trace.WriteLine(string.Format(
                            "Timer interval changed to {0} s.", m_RefreshTimer.Interval.TotalSeconds));
                }
            }

            #endregion

            // The new interval applies from this restart, including when it is unchanged.
            m_RefreshTimer.Start();
        }

		/// <summary>
		/// event handler for ticks on the battery refresh timer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckForBatteryStatus(object sender, EventArgs e)
		{
			UpdateBatteryStatus();
		}
		
		private void UpdateBatteryStatus()
		{
            PowerStatus ps = SystemInformation.PowerStatus;

            if (traceBattery.TraceInfo)
            {
                Trace.WriteLine("Refresh battery status.");
            }

            // With no battery or an unknown state, every icon and the text are hidden and the
            // charge is zeroed. Charging is left as it was.
            if (ps.BatteryChargeStatus == BatteryChargeStatus.NoSystemBattery ||
                ps.BatteryChargeStatus == BatteryChargeStatus.Unknown)
            {
                m_BatteryStatus.PercentCharge = 0;
                m_BatteryStatus.Plug = false;
                m_BatteryStatus.BatteryPresent = false;
                m_BatteryStatus.LightingBolt = false;
            }
            else
            {
                m_BatteryStatus.BatteryPresent = true;
                // BatteryLifePercent is a fraction from 0 to 1, which matches PercentCharge. Its
                // setter always notifies, so every poll triggers the fill animation in
                // BatteryHealthUC.
                m_BatteryStatus.PercentCharge = ps.BatteryLifePercent;

                if (ps.PowerLineStatus == PowerLineStatus.Online)
                {
                    m_BatteryStatus.Charging = true;
                    // On line power, a full charge (1.0) shows the plug mark and anything less
                    // shows the lightning bolt; for example, 0.85 shows the bolt.
                    if (m_BatteryStatus.PercentCharge >= 1)
                    {
                        m_BatteryStatus.LightingBolt = false;
                        m_BatteryStatus.Plug = true;
                    }
                    else
                    {
                        m_BatteryStatus.LightingBolt = true;
                        m_BatteryStatus.Plug = false;
                    }
                }
                else
                {
                    m_BatteryStatus.Charging = false;
                    m_BatteryStatus.LightingBolt = false;
                    m_BatteryStatus.Plug = false;
                }
            }

            // Runs after every update, so each tick and each power event re-tunes the poll
            // interval to the latest power state.
            SetRefreshTimerTick(ps);
		}
	}
}
