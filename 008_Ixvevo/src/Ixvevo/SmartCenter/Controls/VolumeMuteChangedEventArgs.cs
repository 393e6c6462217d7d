/*
 * Routed event data telling whether the volume is now muted; like the volume event args, the
 * constructor sets the routed event and Source along with the flag.
 */
using System.Windows;

namespace ixvevo.SmartCenter.Controls
{
    public class VolumeMuteChangedEventArgs : RoutedEventArgs
    {
        #region Private Members
        private readonly bool _volumeIsMuted;
        #endregion

        #region Public API
        public VolumeMuteChangedEventArgs(RoutedEvent id, object source, bool volumeIsMuted)
        {
            RoutedEvent = id;
            Source = source;
            _volumeIsMuted = volumeIsMuted;
        }

        /// <summary>
        /// Gets whether the volume is now muted
        /// </summary>
        public bool VolumeIsMuted
        {
            get { return _volumeIsMuted; }
        }
        #endregion
    }
}
