using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Shape of the playlist data file. The display attributes (collage, previous, current and next
    /// images, and the current title, artist and album) are rewritten by SmartMediaPlayer whenever
    /// the current track is prepared.
    /// </summary>
    [Serializable]
    [XmlRoot("PlayList")]
    public class PlayList<T>
    {
        public PlayList()
        {
            Collection = new List<T>();
        }

        [XmlArray]
        public List<T> Collection
        {
            get;
            set;
        }

        /// <summary>
        /// Overwritten with Count each time a track is prepared, so the value in the file is not
        /// used.
        /// </summary>
        [XmlAttribute]
        public int MediaCount
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Duration
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CollageImage0
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CollageImage1
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CollageImage2
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CollageImage3
        {
            get;
            set;
        }

        [XmlAttribute]
        public string PreviousMediaImage
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CurrentMediaImage
        {
            get;
            set;
        }

        [XmlAttribute]
        public string NextMediaImage
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CurrentMediaTitle
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CurrentMediaArtist
        {
            get;
            set;
        }

        [XmlAttribute]
        public string CurrentMediaAlbum
        {
            get;
            set;
        }

        /// <summary>
        /// Persisted, so a reload resumes at the same track. A value outside 0..Count-1 is reset to
        /// 0 when the list is prepared.
        /// </summary>
        [XmlAttribute]
        public int CurrentMediaIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Used for every image slot when the collection is empty.
        /// </summary>
        [XmlAttribute]
        public string DefaultImage
        {
            get;
            set;
        }

        /// <summary>
        /// Returns 0 when Collection is null.
        /// </summary>
        public int Count
        {
            get
            {
                if( Collection != null )
                {
                    return Collection.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Throws for an index outside the list. Returns null when an element is not a SmartMedia.
        /// </summary>
        public SmartMedia this[int index]
        {
            get
            {
                if( Collection != null )
                {
                    return (Collection[index] as SmartMedia);
                }
                return null;
            }
        }
    }
        
    
    [Serializable]
    public class SmartMedia
    {
        /// <summary>
        /// May be relative. It is resolved against the smartlet directory when the track is loaded.
        /// </summary>
        [XmlAttribute]
        public string Path
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Title
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Album
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Artist
        {
            get;
            set;
        }

        /// <summary>
        /// Image shown for this track in the collage and in the previous, current and next slots.
        /// </summary>
        [XmlAttribute]
        public string Cover
        {
            get;
            set;
        }

    }
 
}
