/*
 * Holds one launcher entry: its saved settings plus the runtime state of the control that hosts or
 * starts the application. XmlSerializer saves the public read/write members, while everything
 * marked XmlIgnore is rebuilt at run time, such as the icon, control, window handle and data
 * template. InitializeInfoView must run before the start, close, placement, priority and bitmap
 * methods do anything. Each of them delegates to the InfoViewControl it creates, and several
 * silently do nothing while that control is null. Changing IsVisible or Section recomputes the
 * data template and can close the application. All changes, including events relayed from the
 * control, reach listeners through PropertyChanged with the new value attached.
 */
using System;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Threading;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Win32;
using System.Windows.Media.Animation;
using System.Xml;
using System.ComponentModel;

namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// Serializable covers binary formatting of fields, where the NonSerialized fields below are
    /// skipped; XmlIgnore separately keeps members out of the XML settings.
    /// </summary>
    [Serializable]
    public partial class AppManagementSetting :  INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer calls this constructor before filling in saved values, so these are also
        /// the defaults for anything missing from the file.
        /// </summary>
        public AppManagementSetting()
        {
            isShowing = false;
            IconName = "";
            FilterInclude = new AMSFilter();
            FilterExclude = new AMSFilter();
            LocalizedDisplayNames = new SerializableDictionary<string, string>();
            InitialCollectionIndex = int.MaxValue; 
            UseDefaultAutoPlay = true;
        }

        /// <summary>
        /// Path, visibility, showing state and index go straight to the fields, so the IsVisible
        /// setter's close and notification never run here. Section and DisplayName do pass through
        /// their setters, but with no control or listener yet and IsVisible still false, they only
        /// store the values. FilterInclude, FilterExclude and LocalizedDisplayNames get their own
        /// instances copied from org's, so SetCustomDisplayName on one entry leaves the other's
        /// names alone. InitialCollectionIndex is reset to int.MaxValue rather than copied.
        /// </summary>
        public AppManagementSetting(AppManagementSetting org)
        {
            this.UserEditable = org.UserEditable;
            this.RunAtStartup = org.RunAtStartup;
            this.RemoveFromTaskbar = org.RemoveFromTaskbar;
            this.appPath = org._RawAppPath;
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
                this.LocalizedDisplayNames.HashTable = new System.Collections.Generic.Dictionary<string, string>(org.LocalizedDisplayNames.HashTable);
                this.LocalizedDisplayNames.Name = org.LocalizedDisplayNames.Name;
                this.LocalizedDisplayNames.Value = org.LocalizedDisplayNames.Value;
            }
            this.InitialCollectionIndex = int.MaxValue;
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

        #region Properties
    
    
        bool _userDefaultAutoPlay = true;
        public bool UseDefaultAutoPlay {
            get { return _userDefaultAutoPlay; }
            set { _userDefaultAutoPlay = value; }
        }
        public bool AllowAttach { get; set; }

        //store applications as instances of AppManagementSetting identified with guids
        public Guid AppId { get; set; }

        public string AppParameters { get; set; }

        /// <summary>
        /// Returns the stored, unexpanded path, the same text that _RawAppPath writes to the XML.
        /// </summary>
        public string GetRawAppPath()
        {
            return appPath;
        }

        /// <summary>
        /// Single backing field for both path properties; it holds whatever was assigned, so a path
        /// set through AppPath in already expanded form is saved expanded.
        /// </summary>
        string appPath;

        [XmlElement("AppPath")]
        //no else statement since the un-Expanded file system path shall be used by this ams item.
        //that is the path shall work under both x86 and x32-bit. in x64 os the ExpandProgramFilesAndProgramFilesx86 method will take care of the translation
        //so don't add that functionality here - expanding the path here will cause trouble if the path is relocated and so will be invalid on another os and with different conditions
        public string _RawAppPath
        {
            get { return appPath; }
            set { appPath = value; }
        }

        [XmlIgnore]
        public string AppPath
        {
            get
            {
                if (!string.IsNullOrEmpty(appPath))
                {
                    // Expanded on every read, Program Files variants first and then nested
                    // environment variables; a null or empty path comes back unchanged.
                    return FolderPathHelper.ExpandPathNestedEnvironmentVariables(FolderPathHelper.ExpandProgramFilesAndProgramFilesx86(appPath));
                }
                return appPath;
            }
            set
            {
                appPath = value;
            }
        }

        #region runtime - non serializable properties

        /// <summary>
        /// Runtime list position kept out of both serializers, though the copy constructor does
        /// carry it over.
        /// </summary>
        [NonSerialized]
        int collectionIndex;
        [XmlIgnore]
        public int CollectionIndex
        {
            get { return collectionIndex; }
            set { collectionIndex = value; }
        }

        [NonSerialized]
        bool crashed;
        /// <summary>
        /// Runtime flag only, never written to the settings.
        /// </summary>
        [XmlIgnore]
        public bool Crashed
        {
            get { return crashed; }
            set { crashed = value;}
        }
        #endregion

        string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                // Raises DisplayName only when the text actually changes.
                if (displayName != value)
                {
                    displayName = value;
                    NotifyPropertyChanged("DisplayName", displayName);
                }
            }
        }

        Color chromeColor;
        /// <summary>
        /// Saved to XML and notified on every assignment, even with an unchanged color;
        /// CustomChromeColor notifies the same way but is not saved.
        /// </summary>
        public Color ChromeColor
        {
            get { return chromeColor; }
            set
            {
                chromeColor = value;
                NotifyPropertyChanged("ChromeColor", chromeColor);
            }
        }

        Color customChromeColor;
        [XmlIgnore]
        public Color CustomChromeColor
        {
            get { return customChromeColor; }
            set
            {
                customChromeColor = value;
                NotifyPropertyChanged("CustomChromeColor", customChromeColor);
            }
        }

        BitmapSource icon;

        public AMSFilter FilterInclude { get; set; }
        public AMSFilter FilterExclude { get; set; }


        /// <summary>
        /// Keys read by GetDisplayName: "Custom", the language, country and language-country codes,
        /// and "Load".
        /// </summary>
        public SerializableDictionary<string, string> LocalizedDisplayNames { get; set; }

        public int InitialCollectionIndex { get; set; }

        /// <summary>
        /// The stored icon name itself, without the Icon refresh that the IconName setter raises.
        /// </summary>
        [XmlIgnore]
        public string _RawIconName
        {
            get { return iconName; }
            set { iconName = value; }
        }

        string iconName;
        public string IconName
        {
            get { return iconName; }
            set
            {
                // Clearing the cache and raising "Icon" with null makes bound views read Icon
                // again, which then loads from the new name.
                iconName = value;
                icon = null;
                NotifyPropertyChanged("Icon", icon);
            }
        }

        public bool InDefaultSet { get; set; }

        /// <summary>
        /// Carousel row of the tile and its place in that row; a new tile is Restored until the
        /// shell gives it a row.
        /// </summary>
        public MultiCarouselGroup CarouselAppGroup { get; set; }

        public int MultiCollectionIndex { get; set; }

        public bool SmartletCapable { get; set; }

        public bool IsHostedApp
        {
            // True for every AppType except ShortcutToExe; MoveAppWindowOffscreen acts only on
            // these.
            get { return this.AmsType != AppType.ShortcutToExe; }
        }

        [NonSerialized]
        bool isShowing;
        [XmlIgnore]
        public bool IsShowing
        {
            get { return isShowing; }
            set { isShowing = value; }
        }

        bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                // Assigning the same value returns early, so there is no close, template change or
                // notification.
                if (isVisible == value)
                {
                    return;
                }

                // Hiding closes with force before the flag changes, so the Jason check in
                // CloseApplication does not apply.
                if (!value)
                {
                    CloseApplication(true);
                }

                isVisible = value;
                // RuntimeVisible is reset together with IsVisible; afterward a process exit can
                // clear RuntimeVisible alone.
                runTimeVisible = value;

                // Must follow the assignment, since DetermineDataTemplate reads IsVisible.
                DetermineDataTemplate();
                NotifyPropertyChanged("IsVisible", isVisible);

            }
        }

        public bool RemoveFromTaskbar { get; set; }

        public bool RunAtStartup { get; set; }

        InfoViewSection section;
        public InfoViewSection Section
        {
            get { return section; }
            set
            {
                if (section != value)
                {
                    section = value;

                    // Recomputed before any close. A visible entry moved to a section other than
                    // Top or Off computes InvisibleTemplate, which keeps the previous template.
                    DetermineDataTemplate();

                    if (section == InfoViewSection.Off)
                    {
                        // A non-forced close, skipped when Jason is 13. A new Section does not
                        // change the control type already picked in InitializeInfoView.
                        CloseApplication(false);
                    }

                    NotifyPropertyChanged("Section", section);
                }
            }
        }

        /// <summary>
        /// Written as the "Type" element, not "AmsType".
        /// </summary>
        [XmlElement("Type")]
        public AppType AmsType { get; set; }

        /// <summary>
        /// Indicates whether the user deleted the application.
        /// Note that this application still may appear in the app list
        /// if it's part of the default set.
        /// </summary>
        public bool UserDeleted { get; set; }

        /// <summary>
        /// Indicates whether an application can be edited or
        /// removed by the user.
        ///  HINT: when an existing database gets updated, make sure to set all loadled ams
        ///  = non default to UserEditable = true...
        /// </summary>
        public bool UserEditable { get; set; }


        /// <summary>
        /// Runtime copy of IsVisible that a detected process exit can clear without touching the
        /// saved IsVisible or raising a notification.
        /// </summary>
        bool runTimeVisible;
        [XmlIgnore]
        public bool RuntimeVisible
        {
            get { return runTimeVisible; }
            set { runTimeVisible = value; }
        }


        #endregion

        #region Methods

        /// <summary>
        /// IsUseUICulture goes to StringResourceLoader.GetLangCountryInfo, which supplies the three
        /// codes checked below.
        /// </summary>
        internal string GetDisplayName( bool IsUseUICulture )
        {
            string langCode;
            string countryCode;
            string langCountryCode = StringResourceLoader.GetLangCountryInfo(out langCode, out countryCode, IsUseUICulture);

            string dispName = DisplayName;

            // A missing dictionary is created with "Custom" set to the current DisplayName, so
            // later calls with resolved codes keep returning that name.
            if (LocalizedDisplayNames == null)
            {
                LocalizedDisplayNames = new SerializableDictionary<string, string>();
                LocalizedDisplayNames["Custom"] = dispName;
            }

            // If any of the three codes is empty, the localized entries are ignored and
            // DisplayName is returned.
            if (!String.IsNullOrEmpty(langCode) && !String.IsNullOrEmpty(langCountryCode) && !String.IsNullOrEmpty(countryCode) && LocalizedDisplayNames != null)
            {
                // "Custom" overrides everything, including "Load".
                if (LocalizedDisplayNames.HashTable.ContainsKey("Custom"))
                {
                    dispName = LocalizedDisplayNames.HashTable["Custom"];
                    return dispName;
                }

                // Each later match overwrites the earlier one, so langCode beats countryCode,
                // which beats langCountryCode. With entries for both langCountryCode and langCode,
                // the langCode text is used.
                if (LocalizedDisplayNames.HashTable.ContainsKey(langCountryCode))
                {
                    dispName = LocalizedDisplayNames[langCountryCode];
                }
                if (LocalizedDisplayNames.HashTable.ContainsKey(countryCode))
                {
                    dispName = LocalizedDisplayNames[countryCode];
                }
                if (LocalizedDisplayNames.HashTable.ContainsKey(langCode))
                {
                    dispName = LocalizedDisplayNames[langCode];
                }

                // A "Load" entry that resolves to a non-empty system string overrides all the code
                // matches.
                if (LocalizedDisplayNames.HashTable.ContainsKey("Load"))
                {
                    string dispLoadName = LocalizedDisplayNames["Load"];
                    if (!string.IsNullOrEmpty(dispLoadName))
                    {
                        dispLoadName = System.Environment.ExpandEnvironmentVariables(dispLoadName);

                        // After environment expansion the entry reads "source,id". For example,
                        // "name,-42" gives source "name" and resource id 42, because leading and
                        // trailing '-' and spaces are trimmed from the id. Parts after the second
                        // are ignored.
                        string[] tmp = dispLoadName.Split(',');
                        if (tmp.Length > 1)
                        {
                            string name = tmp[0];
                            // An empty or non-numeric id skips the lookup, keeping the
                            // name chosen so far.
                            uint resid;
                            if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(tmp[1]) && uint.TryParse(tmp[1].Trim(new char[] { '-', ' ' }), out resid))
                            {
                                string localizedDisplayName = StringResourceLoader.GetSystemString(name, resid);
                                if (!string.IsNullOrEmpty(localizedDisplayName))
                                {
                                    dispName = localizedDisplayName;
                                }
                            }
                        }
                    }
                }

                // An empty result, such as a matching entry stored empty, falls back to
                // DisplayName.
                if (String.IsNullOrEmpty(dispName))
                {
                    dispName = DisplayName;
                }
            }
            return dispName;
        }

        /// <summary>
        /// this method is used to set a custom display name
        /// so that it will be NOT overridden with any
        /// auto translation!
        /// </summary>
        /// <param name="dispName"></param>
        internal void SetCustomDisplayName(string dispName)
        {
            // Null or empty names are ignored. Otherwise every other entry, including "Load" and
            // the language entries, is removed, leaving "Custom" as the only key.
            if (!String.IsNullOrEmpty(dispName))
            {
                LocalizedDisplayNames.HashTable.Clear();
                LocalizedDisplayNames["Custom"] = dispName;
                DisplayName = dispName;
            }
        }

        /// <summary>
        /// Saved with the settings; CloseApplication skips non-forced closes when it equals 13.
        /// </summary>
        public int Jason { get; set; }

        #endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// The Synchronized accessors lock on this instance while handlers are added or removed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { bp += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { bp -= value; }
        }

        private PropertyChangedEventHandler bp;

        /// <summary>
        /// The value goes along as AmsPropertyChangedEventArgs.Data, so listeners need not read the
        /// property back.
        /// </summary>
        private void NotifyPropertyChanged(string property, object args)
        {
            if (bp != null)
            {
                bp(this, new AmsPropertyChangedEventArgs(property, args));
            }
        }


        /// <summary>
        /// Implemented by the hosting part (AppManagementSetting.VersionB.cs), which stays out of
        /// the build; without it the IsVisible and Section setters only store their values.
        /// </summary>
        partial void CloseApplication(bool bForce);
        partial void DetermineDataTemplate();

        #endregion
    }
}
