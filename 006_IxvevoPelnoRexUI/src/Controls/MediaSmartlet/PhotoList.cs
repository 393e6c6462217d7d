using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Shape of the photo list that PhotoSmartletStrategy reads from its XML node: the photos
    /// listed, and a folder whose files matching Filters are added to them. The display members
    /// (collage, previous, current and next images, the current title) are rewritten by the
    /// strategy whenever a photo is prepared, and raise PropertyChanged for the smartlet's bindings.
    /// </summary>
    [Serializable]
    [XmlRoot("PhotoList")]
    public class PhotoList<T> : INotifyPropertyChanged
    {
        private int _imageCount;
        private int _currentIndex = -1;
        private string _collageImage0;
        private string _collageImage1;
        private string _collageImage2;
        private string _collageImage3;
        private string _previousImage;
        private string _currentImage;
        private string _nextImage;
        private string _currentTitle;

        public PhotoList()
        {
            Collection = new List<T>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlArray]
        public List<T> Collection { get; set; }

        [XmlAttribute]
        public string DirectoryPath { get; set; }

        /// <summary>
        /// One search pattern for the files of DirectoryPath.
        /// </summary>
        [XmlAttribute]
        public string Filters { get; set; }

        /// <summary>
        /// Used for every image slot when the collection is empty.
        /// </summary>
        [XmlAttribute]
        public string DefaultImage { get; set; }

        /// <summary>
        /// -1 until a photo has been shown.
        /// </summary>
        [XmlAttribute]
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set { _currentIndex = value; OnPropertyChanged("CurrentIndex"); }
        }

        [XmlIgnore]
        public int ImageCount
        {
            get { return _imageCount; }
            set { _imageCount = value; OnPropertyChanged("ImageCount"); }
        }

        [XmlIgnore]
        public string CollageImage0
        {
            get { return _collageImage0; }
            set { _collageImage0 = value; OnPropertyChanged("CollageImage0"); }
        }

        [XmlIgnore]
        public string CollageImage1
        {
            get { return _collageImage1; }
            set { _collageImage1 = value; OnPropertyChanged("CollageImage1"); }
        }

        [XmlIgnore]
        public string CollageImage2
        {
            get { return _collageImage2; }
            set { _collageImage2 = value; OnPropertyChanged("CollageImage2"); }
        }

        [XmlIgnore]
        public string CollageImage3
        {
            get { return _collageImage3; }
            set { _collageImage3 = value; OnPropertyChanged("CollageImage3"); }
        }

        [XmlIgnore]
        public string PreviousImage
        {
            get { return _previousImage; }
            set { _previousImage = value; OnPropertyChanged("PreviousImage"); }
        }

        [XmlIgnore]
        public string CurrentImage
        {
            get { return _currentImage; }
            set { _currentImage = value; OnPropertyChanged("CurrentImage"); }
        }

        [XmlIgnore]
        public string NextImage
        {
            get { return _nextImage; }
            set { _nextImage = value; OnPropertyChanged("NextImage"); }
        }

        [XmlIgnore]
        public string CurrentTitle
        {
            get { return _currentTitle; }
            set { _currentTitle = value; OnPropertyChanged("CurrentTitle"); }
        }

        /// <summary>
        /// Returns 0 when Collection is null.
        /// </summary>
        public int Count
        {
            get { return Collection != null ? Collection.Count : 0; }
        }

        /// <summary>
        /// Throws for an index outside the list. Returns null when an element is not a Photo.
        /// </summary>
        public Photo this[int index]
        {
            get { return Collection != null ? Collection[index] as Photo : null; }
        }

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    [Serializable]
    public class Photo
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string Title { get; set; }
    }
}
