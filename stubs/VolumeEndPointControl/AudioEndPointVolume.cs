// Stand-in for the Core Audio endpoint-volume wrapper (the system's master volume): no such library
// is available, so this keeps the level and mute state itself and reports each change the way the
// endpoint does. Compiled into Ixvevo.PelnoRex.UI by path.
namespace VolumeEndPointControl
{
    public delegate void AudioEndpointVolumeNotificationDelegate(AudioVolumeNotificationData data);

    /// <summary>
    /// Data of a volume change notification.
    /// </summary>
    public class AudioVolumeNotificationData
    {
    }

    /// <summary>
    /// Master volume (0 to 1) and mute of the default audio output.
    /// </summary>
    public class AudioEndPointVolume
    {
        private float _masterVolumeLevelScalar = 1f;
        private bool _mute;

        public event AudioEndpointVolumeNotificationDelegate OnVolumeNotification;

        public float MasterVolumeLevelScalar
        {
            get { return _masterVolumeLevelScalar; }
            set
            {
                _masterVolumeLevelScalar = value;
                Notify();
            }
        }

        public bool Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                Notify();
            }
        }

        /// <summary>
        /// Stops the notifications.
        /// </summary>
        public void CleanUp()
        {
            OnVolumeNotification = null;
        }

        private void Notify()
        {
            if (OnVolumeNotification != null)
            {
                OnVolumeNotification(new AudioVolumeNotificationData());
            }
        }
    }
}
