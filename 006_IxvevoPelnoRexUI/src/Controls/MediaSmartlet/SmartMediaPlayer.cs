using System.Windows;
using System.Windows.Controls;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Ixvevo.PelnoRex.SmartletShared;
using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Plays a PlayList read from the data file through a MediaElement that is hosted in an
    /// external Decorator, not in this control's own tree.
    /// </summary>
    public class SmartMediaPlayer: Control
    {
        /// <summary>
        /// Kept here in step with every transport call and read by the strategy to pick the visual
        /// state.
        /// </summary>
        public MediaState mediaState;
        private PlayList<SmartMedia> _playList;
        private MediaElement _player;
        private string dataFile;
        private Decorator _decorator;

        TraceSwitch _traceSmartMediaPlayer = new TraceSwitch("SmartMediaPlayer", "SmartMediaPlayer tracing", "0");

        public SmartMediaPlayer(string dataFile)
        {
            this.dataFile = dataFile;
        }

        /// <summary>
        /// Does nothing when the file name is empty or the file is missing. _player and _playList
        /// then stay null and every command does nothing. Because _player is created before the
        /// list is read, a non-null _playList always has a player.
        /// </summary>
        internal void Initialize()
        {
            // read the play list and set the ui
            if (!string.IsNullOrEmpty(dataFile))
            {
                if (System.IO.File.Exists(dataFile))
                {
                    _player = new MediaElement();
                    // Manual is required for the Play, Pause and Stop calls to control playback.
                    _player.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                    _player.Stretch = Stretch.Uniform;

                    try
                    {
                        XmlSerializer s = new XmlSerializer(typeof(PlayList<SmartMedia>));
                        // ReadWrite sharing lets the file be read while another handle has it open
                        // for writing.
                        using (
                            StreamReader reader =
                                new StreamReader(File.Open(dataFile, FileMode.Open, FileAccess.Read,
                                                           FileShare.ReadWrite)))
                        {
                            _playList = s.Deserialize(reader) as PlayList<SmartMedia>;
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse or I/O error leaves no playlist.
                        _playList = null;
                    }

                    if (_playList != null)
                    {
                        PrepareNextMedia();
                        if (_playList.Count > 0)
                        {
                            // A failed track advances like a finished one, so one unplayable file
                            // does not halt the list.
                            _player.MediaEnded += (s, e) => OnMediaFinished();
                            _player.MediaFailed += (s, e) => OnMediaFinished();
                        }
                        // Writes the derived display fields back to the file for display.
                        SavePlayList();
                    }
                    else
                    {
                        if (_traceSmartMediaPlayer.TraceInfo)
                        { Trace.WriteLine("Initialize(): Playlist is empty"); }
                    }
                }
            }
        }

        internal void ExecuteCmd(string cmd)
        {
            // Matching is case-insensitive. "play" and "pause" both toggle, and unknown commands
            // are ignored.
            switch (cmd.ToLower())
            {
                case "play":
                case "pause":
                    TogglePlayPause();
                    break;
                case "stop":
                    Stop();
                    break;
                case "next":
                    Next();
                    break;
                case "previous":
                    Previous();
                    break;
            }
        }

        /// <summary>
        /// Adjusts the index if its out of range by performing a mod index range 
        /// </summary>
        /// <param name="mediaIndex">index to process(could be more than the number of tracks</param>
        /// <returns>properly adjusted and processed index</returns>
        private int AdjustIndex(int mediaIndex)
        {
            // Example with 3 tracks: 7 becomes 1 and -1 becomes 2. An empty list always gives 0.
            if (_playList.Count > 0)
            {
                if (mediaIndex != 0)
                {
                    while (mediaIndex > _playList.Count - 1)
                    {
                        mediaIndex -= _playList.Count;
                    }
                    while (mediaIndex < 0)
                    {
                        mediaIndex += _playList.Count;
                    }
                    return mediaIndex;
                }
                return mediaIndex;
            }
            return 0;
        }

        /// <summary>
        /// Makes CurrentMediaIndex the loaded track, fills in and saves the display fields, and
        /// returns that track. Returns null when there is nothing to play.
        /// </summary>
        private SmartMedia PrepareNextMedia()
        {
            if (_playList != null)
            {
                _playList.MediaCount = _playList.Count;

                var nextIndex = _playList.CurrentMediaIndex;
                // An index read from the file may be out of range, so it falls back to the first
                // track.
                if (nextIndex < 0 || nextIndex >= _playList.Count)
                {
                    nextIndex = 0;
                    _playList.CurrentMediaIndex = 0;
                }

                if (_playList.Count > 0)
                {
                    //process the previous, current and next media
                    var PreviousIndex = nextIndex - 1;
                    // Previous and next wrap around the ends. With 3 tracks and index 0, previous
                    // is 2 and next is 1.
                    if (nextIndex == 0) 
                        PreviousIndex = _playList.Count - 1;
                    if (PreviousIndex < 0)
                        PreviousIndex = 0;


                    var NextIndex = nextIndex + 1;
                    if (NextIndex >= _playList.Count)
                        NextIndex = 0;

                    // The collage shows the current track and the three after it, wrapping.
                    // Example with 3 tracks and index 2: tracks 2, 0, 1, 2.
                    var index = AdjustIndex(nextIndex);
                    _playList.CollageImage0 = (_playList.Count > index) ? _playList[index].Cover : _playList.DefaultImage;

                    index = AdjustIndex(nextIndex + 1);
                    _playList.CollageImage1 = (_playList.Count > index) ? _playList[index].Cover : _playList.DefaultImage;

                    index = AdjustIndex(nextIndex + 2);
                    _playList.CollageImage2 = (_playList.Count > index) ? _playList[index].Cover : _playList.DefaultImage;

                    index = AdjustIndex(nextIndex + 3);
                    _playList.CollageImage3 = (_playList.Count > index) ? _playList[index].Cover : _playList.DefaultImage;

                    var current = _playList[nextIndex];
                    if (current != null)
                    {
                        _playList.CurrentMediaArtist = current.Artist;
                        _playList.CurrentMediaImage = current.Cover;
                        _playList.CurrentMediaTitle = current.Title;
                        _playList.CurrentMediaAlbum = current.Album;

                        var previous = _playList[PreviousIndex];
                        var next = _playList[NextIndex];

                        if (previous != null)
                        {
                            _playList.PreviousMediaImage = previous.Cover;
                        }

                        if (next != null)
                        {
                            _playList.NextMediaImage = next.Cover;
                        }

                        // Saved before the source is set, so the file describes the new track even
                        // if loading it fails.
                        SavePlayList();

                        var path = current.Path;
                        if (!System.IO.Path.IsPathRooted(path))
                        {
                            path = TsUtility.ConvertToFullPath(TsUtility.SmartletPath(), path,
                                                               ReturnType.SmartletFilePath);
                        }
                        // If the resolved path is empty, the previous Source is kept.
                        if (!string.IsNullOrEmpty(path))
                        {
                            _player.Source = new Uri(path);
                        }
                        _player.Position = TimeSpan.FromMilliseconds(20);
                        return current;
                    }
                }
                else
                {    
                    // empty list.
                    _playList.CollageImage0 = _playList.DefaultImage;
                    _playList.CollageImage1 = _playList.DefaultImage;
                    _playList.CollageImage2 = _playList.DefaultImage;
                    _playList.CollageImage3 = _playList.DefaultImage;
                    _playList.PreviousMediaImage = _playList.DefaultImage;
                    _playList.NextMediaImage = _playList.DefaultImage;
                    _playList.CurrentMediaImage = _playList.DefaultImage;
                    SavePlayList();
                }
            }
            return null;
        }
        private void OnMediaFinished()
        {
            if (_traceSmartMediaPlayer.TraceInfo)
            { Trace.WriteLine("OnMediaFinished()"); }
            Next();
        }

        /// <summary>
        /// A failed write is only traced. Playback continues with the in-memory list.
        /// </summary>
        private void SavePlayList()
        {
            if (!string.IsNullOrEmpty(dataFile))
            {
                try
                {
                    TsUtility.SerializeObject(dataFile, _playList);
                }
                catch (Exception e)
                {
                    if (_traceSmartMediaPlayer.TraceError)
                    { Trace.WriteLine(string.Format("SavePlayList() error: {0}", e.Message)); }
                }
                if (_traceSmartMediaPlayer.TraceInfo)
                { Trace.WriteLine(string.Format("SavePlayList() Updated {0}", dataFile)); }
            }
        }

        /// <summary>
        /// Acts only from Play or Pause. The field starts at the enum's default value, so on a
        /// fresh player this does nothing.
        /// </summary>
        internal void Stop()
        {
            if (mediaState == MediaState.Play || mediaState == MediaState.Pause)
            {
                _player.Stop();
                mediaState = MediaState.Stop;
            }
        }

        internal void Play()
        {
            if (_playList == null)
                return;
            
            // A null Source means no track has been loaded yet, so playback starts from the first
            // track. Otherwise the loaded track resumes.
            if (_playList.CurrentMediaIndex == -1 || _player.Source == null)
            {
                if (_playList.Count > 0)
                {
                    _playList.CurrentMediaIndex = 0;
                    PlayItem();
                }
            }
            else
            {
                if (_playList.CurrentMediaIndex >= 0)
                {
                    _player.Play();
                    mediaState = MediaState.Play;
                }
                else
                {
                    _player.Stop();
                    _playList.CurrentMediaIndex = 0;
                    _player.Position = TimeSpan.Zero;
                    mediaState = MediaState.Stop;
                }
            }
        }

        /// <summary>
        /// Loads and plays the track at the current index. With an empty list nothing plays and
        /// mediaState is unchanged.
        /// </summary>
        internal void PlayItem()
        {
            var current = PrepareNextMedia();
            if (current != null)
            {
                _player.Play();
                mediaState = MediaState.Play;
            }
        }

        internal void Pause()
        {
            if (mediaState == MediaState.Play)
            {
                _player.Pause();
                mediaState = MediaState.Pause;
            }
        }

        internal void Next()
        {
            if (_playList == null)
                return;

            // Stopped before the source changes. Example with 3 tracks: index 2 wraps to 0. With
            // an empty list the index stays 0 and nothing plays.
            _player.Stop();
            if (++_playList.CurrentMediaIndex >= _playList.Count)
            {
                _playList.CurrentMediaIndex = 0;
            }
            PlayItem();
        }

        internal void Previous()
        {
            if (_playList == null)
                return;

            // Example with 3 tracks: index 0 wraps to 2.
            _player.Stop();
            if (--_playList.CurrentMediaIndex < 0)
            {
                _playList.CurrentMediaIndex = _playList.Count - 1;
            }
            PlayItem();
        }

        /// <summary>
        /// From Pause this resumes. From Stop it plays the loaded track again.
        /// </summary>
        internal void TogglePlayPause()
        {
            if (mediaState == MediaState.Play)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        /// <summary>
        /// A UIElement can have only one parent, so the element must be detached before it is
        /// attached to another Decorator.
        /// </summary>
        internal void AttachTo(Decorator element)
        {
            element.Child = _player;
            _decorator = element;
        }

        /// <summary>
        /// Stops playback before removing the element from its host.
        /// </summary>
        internal void Detatch()
        {
            Stop();
            if (_decorator != null)
            {
                _decorator.Child = null;
            }
        }
    }
}
