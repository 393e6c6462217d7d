using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// A MediaPlayer that knows whether it is playing, so a sound can be started from the beginning
    /// or left alone while it still plays. Playing without an opened file does nothing.
    /// </summary>
    public class BetterMediaPlayer : MediaPlayer
    {
        private bool _isPlaying;

        public BetterMediaPlayer()
        {
            MediaEnded += (s, e) => _isPlaying = false;
            MediaFailed += (s, e) => _isPlaying = false;
        }

        /// <summary>
        /// Plays from the beginning, cutting off a sound still playing.
        /// </summary>
        public void ResetAndPlay()
        {
            // Stop also rewinds to the start.
            Stop();
            Play();
            _isPlaying = true;
        }

        public void PlayIfNotAlreadyPlaying()
        {
            if (!_isPlaying)
            {
                ResetAndPlay();
            }
        }
    }
}
