/*
 * Describes one app in the hub's app list and maps it to XML through XmlSerializer. The
 * parameterless constructor sets the defaults, then the serializer fills each public read/write
 * property that is not XmlIgnore from the file. Runtime-only state such as CollectionIndex,
 * Crashed, IsShowing, CustomChromeColor, Icon and RuntimeVisible stays out of the XML. The copy
 * constructor builds a working copy from another setting. XmlSerializer cannot write a Dictionary,
 * so localized names go through SerializableDictionary, which exposes its entries as an array of
 * key and value attributes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using ixvevo.SmartCenter.AppManagement;

namespace RegisterSmartCenterApp
{
    [Serializable]
    public class AppManagementSetting
    {
        /// <summary>
        /// XmlSerializer calls this before reading, so any element missing from a file keeps these
        /// values; InitialCollectionIndex starts at Int32.MaxValue and UseDefaultAutoPlay at true.
        /// </summary>
        public AppManagementSetting()
        {
            this.isShowing = false;
            this.IconName = "";
            this.FilterInclude = new AMSFilter();
            this.FilterExclude = new AMSFilter();
            this.LocalizedDisplayNames = new SerializableDictionary<string, string>();
            this.InitialCollectionIndex = Int32.MaxValue;
            this.UseDefaultAutoPlay = true;
        }
        
        /// <summary>
        /// Copies org's saved settings but leaves ChromeColor, CustomChromeColor and Crashed at
        /// their defaults, and resets InitialCollectionIndex to Int32.MaxValue. isVisible is set
        /// through its field, so the IsVisible setter does not run and RuntimeVisible stays false.
        /// A null org throws NullReferenceException on the first line.
        /// </summary>
        public AppManagementSetting(AppManagementSetting org)
        {
            this.UserEditable = org.UserEditable;
            this.RunAtStartup = org.RunAtStartup;
            this.RemoveFromTaskbar = org.RemoveFromTaskbar;
            this.AppPath = org.AppPath;
            this.AppParameters = org.AppParameters;
            this.AllowAttach = org.AllowAttach;
            this.Section = org.Section;
            this.AmsType = org.AmsType;
            this.DisplayName = org.DisplayName;
            this.isVisible = org.IsVisible;
            this.isShowing = org.IsShowing;
            this.collectionIndex = org.CollectionIndex;
            this.IconName = org.IconName;
            this.UserDeleted = org.UserDeleted;
            this.InDefaultSet = org.InDefaultSet;
            this.AppId = org.AppId;
            if (this.FilterInclude == null)
            {
                this.FilterInclude = new AMSFilter();
            }
            // FilterInclude, FilterExclude and LocalizedDisplayNames get their own instances copied
            // from org's, so a change made through one setting does not show in the other.
            this.FilterInclude = CloneFilter(org.FilterInclude);
            if (this.FilterExclude == null)
            {
                this.FilterExclude = new AMSFilter();
            }
            this.FilterExclude = CloneFilter(org.FilterExclude);
            if (this.LocalizedDisplayNames == null)
            {
                this.LocalizedDisplayNames = new SerializableDictionary<string, string>();
            }
            if (org.LocalizedDisplayNames != null && org.LocalizedDisplayNames.HashTable != null)
            {
                this.LocalizedDisplayNames.HashTable = new Dictionary<string, string>(org.LocalizedDisplayNames.HashTable);
                this.LocalizedDisplayNames.Name = org.LocalizedDisplayNames.Name;
                this.LocalizedDisplayNames.Value = org.LocalizedDisplayNames.Value;
            }
            this.InitialCollectionIndex = Int32.MaxValue;
            this.UseDefaultAutoPlay = org.UseDefaultAutoPlay;
        }

        private static AMSFilter CloneFilter(AMSFilter filter)
        {
            if (filter == null)
            {
                return new AMSFilter();
            }
            return new AMSFilter { FilterLG = filter.FilterLG, FilterCtry = filter.FilterCtry, FilterLGCtry = filter.FilterLGCtry, FilterMemory = filter.FilterMemory };
        }

        #region ctrl params

        private bool _userDefaultAutoPlay = true;

        public bool UseDefaultAutoPlay
        {
            get { return _userDefaultAutoPlay; }
            set { _userDefaultAutoPlay = value; }
        }

        /// <summary>
        /// Get or set whether the app allow attaching somethings.
        /// </summary>
        public bool AllowAttach { get; set; }

        /// <summary>
        /// Get or set the guid of the app.
        /// </summary>
        public Guid AppId { get; set; }

        /// <summary>
        /// Get or set the app execution parameters.
        /// </summary>
        public string AppParameters { get; set; }

        /// <summary>
        /// Get or set the app execution path.
        /// </summary>
        public string AppPath { get; set; }

        /// <summary>
        /// NonSerialized only affects runtime formatters such as BinaryFormatter; the XmlIgnore on
        /// the property is what keeps it out of the XML file.
        /// </summary>
        [NonSerialized]
        private int collectionIndex;

        /// <summary>
        /// Get or set the app's index in the whole app list.
        /// </summary>
        [XmlIgnore]
        public int CollectionIndex
        {
            get
            {
                return this.collectionIndex;
            }
            set
            {
                this.collectionIndex = value;
            }
        }

        [NonSerialized]
        private bool crashed;

        /// <summary>
        /// Get or set whether the app crashed for the last running.
        /// </summary>
        [XmlIgnore]
        public bool Crashed
        {
            get
            {
                return this.crashed;
            }
            set
            {
                this.crashed = value;
            }
        }

        private string displayName;

        /// <summary>
        /// Get or set the display name of the app.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                }
            }
        }

        private Color chromeColor;

        /// <summary>
        /// Get or set the chrome color of launcher.
        /// </summary>
        public Color ChromeColor
        {
            get
            {
                return this.chromeColor;
            }
            set
            {
                this.chromeColor = value;
            }
        }

        /// <summary>
        /// Has XmlIgnore but no NonSerialized, so it is left out of the XML file while runtime
        /// formatters would still include it.
        /// </summary>
        private Color customChromeColor;

        /// <summary>
        /// Get or set the custom chrome color of launcher.
        /// </summary>
        [XmlIgnore]
        public Color CustomChromeColor
        {
            get
            {
                return this.customChromeColor;
            }
            set
            {
                this.customChromeColor = value;
            }
        }

        private BitmapSource icon;

        /// <summary>
        /// Get the image source of app icon.
        /// </summary>
        [XmlIgnore]
        public BitmapSource Icon
        {
            // Get-only and XmlIgnore, so it never reaches the XML; it returns whatever bitmap the
            // icon field holds, or null.
            get
            {
                if (this.icon != null)
                {
                    return this.icon;
                }
                return null;
            }
        }

        /// <summary>
        /// You may define these filters as include filters. 
        /// There should be 3 sets of filters to show comcentric text.
        /// Language(OR), Country(OR) and Language AND Country
        /// (NEW)There is a set filter for memory description.
        /// </summary>
        public AMSFilter FilterInclude { get; set; }

        /// <summary>
        /// You may define these filters as exclude filters.
        /// There should be 3 sets of filters to show comcentric text.
        /// Language(OR), Country(OR) and Language AND Country
        /// </summary>
        public AMSFilter FilterExclude { get; set; }

        public SerializableDictionary<string, string> LocalizedDisplayNames { get; set; }

        /// <summary>
        /// Unlike CollectionIndex this is written to the XML, but the copy constructor resets it to
        /// Int32.MaxValue instead of carrying it over.
        /// </summary>
        public int InitialCollectionIndex { get; set; }

        private string iconName;

        /// <summary>
        /// Get the name of app icon. It's only the file name.
        /// </summary>
        public string IconName
        {
            get
            {
                return this.iconName;
            }
            // Clearing icon makes Icon return null after any name change, so an image that belongs
            // to an earlier name is not handed out.
            set
            {
                this.iconName = value;
                this.icon = null;
            }
        }

        public bool InDefaultSet { get; set; }

        /// <summary>
        /// True for every AppType except ShortcutToExe; InfoView, ShortcutToWeb and ShortcutToRss
        /// all count as hosted. Get-only, so XmlSerializer does not write it.
        /// </summary>
        public bool IsHostedApp
        {
            get
            {
                return this.AmsType != AppType.ShortcutToExe;                
            }
        }

        [NonSerialized]
        private bool isShowing;

        /// <summary>
        /// Get or set whether the app is showing.
        /// </summary>
        [XmlIgnore]
        public bool IsShowing
        {
            get
            {
                return this.isShowing;
            }
            set
            {
                this.isShowing = value;
            }
        }

        private bool isVisible;

        /// <summary>
        /// Get or set whether the app is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            // Each change of IsVisible also overwrites RuntimeVisible, so the two differ only
            // after RuntimeVisible is set on its own. Setting the current value returns early:
            // reading IsVisible true from XML sets both fields true, while false leaves both at
            // their default false.
            set
            {
                if (this.isVisible == value)
                {
                    return;
                }
                this.isVisible = value;
                this.runTimeVisible = value;
            }
        }

        public bool RemoveFromTaskbar { get; set; }

        /// <summary>
        /// Get or set whether the app is running when system startup.
        /// </summary>
        public bool RunAtStartup { get; set; }

        private InfoViewSection section;

        /// <summary>
        /// Get or set whether the app should be show in the top line or 
        /// above the pull down line. 
        /// </summary>
        public InfoViewSection Section
        {
            get
            {
                return this.section;
            }
            set
            {
                if (this.section != value)
                {
                    this.section = value;
                }
            }
        }

        /// <summary>
        /// Written as a Type element holding the enum member name, so renaming an AppType member
        /// breaks files already saved.
        /// </summary>
        [XmlElement("Type")]
        public AppType AmsType { get; set; }

        public bool UserDeleted { get; set; }

        public bool UserEditable { get; set; }

        private bool runTimeVisible;

        /// <summary>
        /// Get or set whether the app is temporally set visible to by 
        /// automatically successor applaction.
        /// </summary>
        [XmlIgnore]
        public bool RuntimeVisible
        {
            get
            {
                return this.runTimeVisible;
            }
            set
            {
                this.runTimeVisible = value;
            }
        }


        #endregion
    }

    /// <summary>
    /// Wraps a Dictionary so XmlSerializer can save it: HashTable holds the data at runtime and is
    /// ignored, while Entries is what appears in the XML.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
    {
        [Serializable]
        public class DictionaryKeyPair
        {
            /// <summary>
            /// XmlSerializer needs this parameterless constructor to create each entry when
            /// reading.
            /// </summary>
            public DictionaryKeyPair()
            {
            }


            public DictionaryKeyPair(TKey key, TValue value)
            {
                Key = key;
                Value = value;
            }

            /// <summary>
            /// As XML attributes, Key and Value must be simple types such as string that map to
            /// attribute text.
            /// </summary>
            [XmlAttribute]
            public TKey Key { get; set; }

            [XmlAttribute]
            public TValue Value { get; set; }
        }

        public TKey Name;
        public TValue Value;


        /// <summary>
        /// Hashtable for the Dictionary
        /// </summary>
        [XmlIgnore]
        public Dictionary<TKey, TValue> HashTable =
            new Dictionary<TKey, TValue>();

        /// <summary>
        /// Indexer to the Dictionary
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[TKey key]
        {
            // Throws KeyNotFoundException when the key is absent; the setter adds a new key or
            // replaces an existing value.
            get
            {
                return this.HashTable[key];
            }
            set
            {
                this.HashTable[key] = value;
            }
        }

        /// <summary>
        /// Array of Dictionary Items
        /// </summary>
        [XmlArrayItem("Entry")]
        public DictionaryKeyPair[] Entries
        {
            // Builds a new array on every read, in the dictionary's enumeration order, so editing
            // the returned array does not change HashTable; each pair is written as an Entry
            // element with Key and Value attributes.
            get
            {
                var items = new DictionaryKeyPair[this.HashTable.Count];
                int itemCounter = 0;
                foreach (var item in this.HashTable)
                {
                    items[itemCounter++] = new DictionaryKeyPair(item.Key, item.Value);
                }
                return items;
            }
            // Adds to what HashTable already holds instead of replacing it; a duplicate key throws
            // ArgumentException, a null key ArgumentNullException, and a null array
            // NullReferenceException.
            set
            {
                foreach (var p in value)
                {
                    this.HashTable.Add(p.Key, p.Value);
                }
            }
        }
    }

}
