using System.Collections.Generic;
using ixvevo.SmartCenter.UIControls.UserControls.BatteryGadget;
using Xunit;

namespace SmartCenter.Tests
{
    /// <summary>
    /// Rules of the shell's screens and gadgets that run without PresentationCore. The backgrounds
    /// list holds WPF bitmaps and alignments, and Mono names no Favorites folder, so those two are
    /// followed through the code only.
    /// </summary>
    public class ScreensTests
    {
        [Fact]
        public void BatteryGadgetHearsOfPresenceAndPlugOnlyWhenTheyChangeButOfEveryCharge()
        {
            var status = new BatteryStatus();
            var raised = new List<string>();
            status.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // Two polls that read the same full battery on line power, then the plug is pulled.
            for (int poll = 0; poll < 2; poll++)
            {
                status.BatteryPresent = true;
                status.Plug = true;
                status.PercentCharge = 1f;
            }
            status.Plug = false;

            Assert.Equal(new[] { "BatteryPresent", "Plug", "PercentCharge", "PercentCharge", "Plug" }, raised);
        }
    }
}
