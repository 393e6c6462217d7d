/*
 * Routed event data holding a new volume value; unlike the selection event args, the constructor
 * also sets Source to the given object.
 */
using System.Windows;

namespace ixvevo.SmartCenter.Controls
{
    public class VolumeChangedEventArgs : RoutedEventArgs
    {
        #region Private Members
        private readonly double _volumeValue;
        #endregion

        #region Public API
        public VolumeChangedEventArgs(RoutedEvent id, object source, double volumeValue)
        {
            RoutedEvent = id;
            Source = source;
            _volumeValue = volumeValue;
        }

        /// <summary>
        /// Gets the new volume value
        /// </summary>
        public double VolumeValue
        {
            get { return _volumeValue; }
        }
        #endregion
    }
}
