/*
 * Bindable battery state: presence, a charge fraction from 0 to 1, whether line power is
 * connected, and which icon to show. LightingBolt, Charging and PercentCharge raise
 * PropertyChanged on every set. BatteryPresent and Plug raise it only when their value actually
 * changes. Raising an event with no subscribers does nothing.
 */
using System.ComponentModel;

namespace ixvevo.SmartCenter.UIControls.UserControls.BatteryGadget
{
	public class BatteryStatus : INotifyPropertyChanged
	{
		private bool batteryPresent;
		private bool charging;
		private bool lightingBolt;
		private float percentCharge;
		private bool plug;

		/// <summary>
		/// default constructor
		/// </summary>
		public BatteryStatus()
		{
			plug = false;
			percentCharge = 0;
			batteryPresent = false;
			lightingBolt = false;
			charging = false;
		}
		/// <summary>
		/// gets or sets whether we show the lightning bolt icon on the battery.
		/// </summary>
		public bool LightingBolt
		{
			get { return lightingBolt; }
			set { lightingBolt = value;NotifyPropertyChanged("LightingBolt"); }
		}
		/// <summary>
		/// gets or sets whether power is being supplied
		/// </summary>
		public bool Charging
		{
			get { return charging; }
			set { charging = value;NotifyPropertyChanged("Charging"); }
		}
		/// <summary>
		/// gets whether there is a battery detected.
		/// </summary>
		public bool BatteryPresent
		{
			get { return batteryPresent; }
			set
			{
				// The equality check means repeated polls with the same value cause no binding
				// updates.
				if (batteryPresent != value)
				{
					batteryPresent = value;
                    NotifyPropertyChanged("BatteryPresent");
				}
			}
		}
		/// <summary>
		/// gets or sets whether the battery is fully charged on line power.
		/// </summary>
		public bool Plug
		{
			get { return plug; }
			set
			{
				if (plug != value)
				{
					plug = value;
                    NotifyPropertyChanged("Plug");
				}
			}
		}
		/// <summary>
		/// how much charge we have left, 0-1
		/// </summary>
		public float PercentCharge
		{
			get { return percentCharge; }
			// A value of 0.42 is shown by PercentChargeConverter as "42%".
			set { percentCharge = value; NotifyPropertyChanged("PercentCharge"); }
		}

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
	}
}
