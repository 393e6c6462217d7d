/*
 * Holds the hub's per-user settings: last run version, language, background picture, shutdown
 * behaviour, info view size and the tile list. The tile list lives in three observable collections
 * (Top, Bottom, Free) wrapped in CollectionsWorkaround, so it can be stored as a single value. On
 * the first run of a version, the constructor either upgrades values from the previous version and
 * saves them, or fills in defaults. Any exception there, like one caught in TestConfigFile,
 * deletes the per-user config file so it is not read again. The other methods add, find, remove,
 * insert, sort and renumber tiles, and SetCollectionIndexes keeps each tile's CollectionIndex
 * equal to its list position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace ixvevo.SmartCenter.AmsConfig
{
  /// <summary>
  /// The SmartCenter settings object
  /// </summary>
  public partial class SmartCenterSettings : ApplicationSettingsBase
  {
    /// <summary>
    /// Trace Switch Config
    /// </summary>
    private static TraceSwitch traceConfig = new TraceSwitch("Config", "Config tracing", "0");

    #region Properties
    /// <summary>
    /// Gets or sets the last run version
    /// </summary>
    [UserScopedSetting]
    public string LastRunVersion
    {
      get
      {
        // Yields null when no value has been stored for this user; the constructor uses that to
        // detect a first run.
        return (string)this["LastRunVersion"];
      }
      set
      {
        this["LastRunVersion"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the application management settings collection
    /// </summary>
    [UserScopedSetting]
    public CollectionsWorkaround Coll
    {
      get
      {
        return (CollectionsWorkaround)this["Coll"];
      }
      set
      {
        this["Coll"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the informationview size in bigger presentation mode
    /// </summary>
    [UserScopedSetting]
    public Size MediumInfoViewSize
    {
      get
      {
        try
        {
          // The unboxing cast throws when the stored value is missing or is not a Size, and the
          // getter then reports Size.Empty.
          return (Size)this["MediumInfoViewSize"];  
        }
        catch
        {
          return Size.Empty;
        }
        
      }
      set
      {
        this["MediumInfoViewSize"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether if true, all associated apps are closed at Presentation Controller shutdown and if false, the apps are not closed  
    /// </summary>
    [UserScopedSetting]
    public bool CloseHostedAppsAtShutdown
    {
      get
      {
        // res starts as true but is always overwritten or bypassed. A readable value is returned
        // as stored, while a failed read or cast, such as unboxing a missing value, returns false.
        var res = true;
        try
        {
          res = (bool) this["CloseHostedAppsAtShutdown"];
        }
        catch
        {
          return false;
        }
        return res;
      }
      set
      {
        this["CloseHostedAppsAtShutdown"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the background picture
    /// </summary>
    [UserScopedSetting]
    public string BackgroundPicture
    {
      get
      {
        return (string)this["BackgroundPicture"];
      }
      set
      {
        this["BackgroundPicture"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the background picture's transform
    /// </summary>
    [UserScopedSetting]
    public string BackgroundPictureTransform
    {
      get
      {
        return (string)this["BackgroundPictureTransform"];
      }
      set
      {
        this["BackgroundPictureTransform"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the parallax background
    /// </summary>
    [UserScopedSetting]
    public string ParallaxBackgroundName
    {
      get
      {
        return (string)this["ParallaxBackgroundName"];
      }
      set
      {
        this["ParallaxBackgroundName"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the background collection file
    /// </summary>
    [UserScopedSetting]
    public string BackgroundCollectionFile
    {
      get
      {
        return (string)this["BackgroundCollectionFile"];
      }
      set
      {
        this["BackgroundCollectionFile"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the Last used language / country
    /// </summary>
    [UserScopedSetting]
    public string LastLanguageCountry
    {
      get
      {
        return (string)this["LastLanguageCountry"];
      }
      set
      {
        this["LastLanguageCountry"] = value;
      }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the SmartCenterSettings class
    /// </summary>
    public SmartCenterSettings()
      : base()
    {
      try
      {
        // handle first time reading the Settings file
        if (this.LastRunVersion == null)
        {
          Version v = Assembly.GetExecutingAssembly().GetName().Version;

          // if no config file exists yet, this must be the first run of this specific version
          Configuration conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
          // HasFile is false when no per-user config exists yet. That is the only case in which
          // values from an earlier version are looked for.
          if (!conf.HasFile)
          {
            // check if old data can be loaded
            object oldVersion = this.GetPreviousVersion("LastRunVersion");
            // This call runs on every first run, before it is decided whether old data exists.
            AMSUpdateListSerializer.DeleteAMSUpdateListFile();
            
            if (oldVersion != null)
            {
              // Upgrade copies the previous version's values into this one. LastRunVersion is then
              // overwritten with the running assembly version and saved, so the next start sees a
              // non-null value.
              this.Upgrade();
              // update the runversion since the settings class doesn't get this far yet
              this.LastRunVersion = v.ToString();
              this.Save();
            }
            else
            {
              // The defaults are assigned only in memory, and nothing is saved in this branch.
              // BackgroundPicture is null when appSettings has no such key.
              if (traceConfig.TraceInfo) Trace.WriteLine("Creating Settings objects");
              this.MediumInfoViewSize = Size.Empty;
              this.Coll = new CollectionsWorkaround();
              this.LastRunVersion = v.ToString();
              this.CloseHostedAppsAtShutdown = true;
              this.BackgroundPicture = System.Configuration.ConfigurationManager.AppSettings["BackgroundPicture"];
            }
          }
        }
      }
      catch (Exception e)
      {
        // Any failure above, typically a config file that cannot be parsed, removes that file
        // instead of passing the error on.
        DeleteConfig(e);
      }
    }

    /// <summary>
    /// Delete the config.
    /// </summary>
    /// <param name="ex">The runtime exception that occurred.</param>
    private static void DeleteConfig(Exception ex)
    {
      // Get filename of bad config file. 
      ConfigurationException cEx = ex as ConfigurationException;
      string path;
      // Settings load errors arrive as a ConfigurationException that carries the offending file
      // name. Any other exception type makes the code reopen the configuration just to learn the
      // file path.
      if (cEx != null)
      {
        path = cEx.Filename; // Coming from settings deserialization. 
      }
      else
      {
        // Coming from manual open of config file.
        Configuration conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
        path = conf.FilePath;
      }
      // An empty path, or a file that is already gone, means there is nothing to delete.
      if (path != string.Empty && File.Exists(path))
      {
        File.Delete(path);
      }
    }

    /// <summary>
    /// Adds an application to the settings
    /// </summary>
    /// <param name="ams">The AppManagementSetting to add</param>
    public void AddSetting(AppManagementSetting ams)
    {
      // A setting lands in the single collection chosen by its Section. Duplicates are not
      // checked, so adding the same object twice lists it twice.
      if (ams.Section == InfoViewSection.Top)
      {
        this.Coll.AppManagementSettingsTop.Add(ams);
      }

      if (ams.Section == InfoViewSection.Bottom)
      {
        this.Coll.AppManagementSettingsBottom.Add(ams);
      }

      if (ams.Section == InfoViewSection.Free)
      {
        this.Coll.AppManagementSettingsFree.Add(ams);
      }
    }

    /// <summary>
    /// Orders the collection
    /// </summary>
    /// <param name="collection">The collection to order</param>
    /// <returns>The ordered collection</returns>
    public ObservableCollection<AppManagementSetting> OrderCollection(ObservableCollection<AppManagementSetting> collection)
    {
      // Sorts by InitialCollectionIndex and uses DisplayName as the tie-break, so entries (1, B),
      // (0, Z), (1, A) come out as Z, A, B. The result is a new collection, and the argument keeps
      // its original order.
      var qu = from item in collection orderby item.InitialCollectionIndex, item.DisplayName select item;

      if (qu != null)
      {
        return new ObservableCollection<AppManagementSetting>(qu.ToList<AppManagementSetting>());
      }
      else
      {
        return collection;
      }
    }

    /// <summary>
    /// remove the specified application from settings
    /// </summary>
    /// <param name="ams">The AppManagementSetting to remove</param>
    public void RemoveSetting(AppManagementSetting ams)
    {
      // A null argument is ignored. Removal relies on ObservableCollection.Remove and its equality
      // test, so an object absent from its section's list causes no change.
      if (ams == null)
      {
        return;
      }

      if (ams.Section == InfoViewSection.Top)
      {
        this.Coll.AppManagementSettingsTop.Remove(ams);
      }

      if (ams.Section == InfoViewSection.Bottom)
      {
        this.Coll.AppManagementSettingsBottom.Remove(ams);
      }

      if (ams.Section == InfoViewSection.Free)
      {
        this.Coll.AppManagementSettingsFree.Remove(ams);
      }
    }

    /// <summary>
    /// Gets an AppManagementSetting by GUID
    /// </summary>
    /// <param name="guid">The GUID for the appmanagement setting</param>
    /// <returns>The AppManagementSetting if found else null</returns>
    public AppManagementSetting GetSettingByApplicationId(Guid guid)
    {
      // Only Top and Bottom are searched, Top first, and the first match wins. A setting held only
      // in Free is never found.
      foreach (AppManagementSetting ams in this.Coll.AppManagementSettingsTop)
      {
        if (ams.AppId.Equals(guid))
        {
          return ams;
        }
      }

      foreach (AppManagementSetting ams in this.Coll.AppManagementSettingsBottom)
      {
        if (ams.AppId.Equals(guid))
        {
          return ams;
        }
      }

      return null;
    }

    /// <summary>
    /// Gets an AppManagementSetting by hosted app path
    /// </summary>
    /// <param name="hostedAppPath">The filename or url for the hosted app</param>
    /// <returns>The AppManagementSetting if found else null</returns>
    public AppManagementSetting GetSettingByHostedAppPath(string hostedAppPath)
    {
      // Same scope and order as GetSettingByApplicationId. Paths are compared with ordinal,
      // case-sensitive string equality.
      foreach (AppManagementSetting ams in this.Coll.AppManagementSettingsTop)
      {
        if (ams.AppPath == hostedAppPath)
        {
          return ams;
        }
      }

      foreach (AppManagementSetting ams in this.Coll.AppManagementSettingsBottom)
      {
        if (ams.AppPath == hostedAppPath)
        {
          return ams;
        }
      }

      return null;
    }

    /// <summary>
    /// Finds AppManagementSetting by App path and parameter 
    /// </summary>
    /// <param name="appPath">The app path getting the settings from</param>
    /// <param name="appParameters">The app path parameter getting the settings from</param>
    /// <returns>The AppManagementSetting if found else null</returns>
    public AppManagementSetting GetSettingByAppPathAndParameter(string appPath, string appParameters)
    {
      // Path and parameters must both match exactly, and a null parameter matches only null, not
      // an empty string.
      foreach (AppManagementSetting ams in this.Coll.AppManagementSettingsTop)
      {
        if (ams.AppPath == appPath && ams.AppParameters == appParameters)
        {
          return ams;
        }
      }

      foreach (AppManagementSetting ams in this.Coll.AppManagementSettingsBottom)
      {
        if (ams.AppPath == appPath && ams.AppParameters == appParameters)
        {
          return ams;
        }
      }

      return null;
    }

    /// <summary>
    /// Moves invisible settings to end of list
    /// </summary>
    /// <param name="coll">The collection to correct the positions for invisible applications</param>
    public void MoveInvisibleSettingsToEnd(ObservableCollection<AppManagementSetting> coll)
    {
      // i counts the elements examined and ends the loop after Count of them, so entries already
      // moved to the end are not revisited; without it, an all-hidden list would cycle forever.
      // Example: for [A visible, B hidden, C visible], B moves to the end and j steps back, C is
      // examined next, i reaches 3, and the result is [A, C, B].
      int i = 0;

      for (int j = 0; j < coll.Count; j++)
      {
        AppManagementSetting temp = coll[j];
        if (!temp.IsVisible)
        {
          // Removing and then appending keeps the relative order of the visible entries and of the
          // moved hidden ones; stepping j back makes the element that shifted into slot j the next
          // one examined.
          coll.RemoveAt(j);
          coll.Insert(coll.Count, temp);
          --j;
        }

        ++i;
        if (i == coll.Count)
        {
          break;
        }
      }
    }

    /// <summary>
    /// Corrects the collection index
    /// </summary>
    /// <param name="coll">The collection to correct the indexes for settings</param>
    public void SetCollectionIndexes(ObservableCollection<AppManagementSetting> coll)
    {
      if (traceConfig.TraceInfo) Trace.WriteLine("->SetCollectionIndexes()");
      int i = 0;
      // Numbers the entries 0, 1, 2 ... in current list order, overwriting whatever
      // CollectionIndex they had. The index-based RemoveSetting overload relies on this to find
      // entries.
      foreach (AppManagementSetting ams in coll)
      {
        ams.CollectionIndex = i;
        ++i;
      }
      if (traceConfig.TraceInfo) Trace.WriteLine("<-SetCollectionIndexes()");
    }

    /// <summary>
    /// Reorders and reindexes the appmanagementsettings
    /// </summary>
    /// <param name="coll">Collection to reorder</param>
    public void ReOrderAndReIndexAppManagementSettings(ObservableCollection<AppManagementSetting> coll)
    {
      int i = 0;

      for (int j = 0; j < coll.Count; j++)
      {
        // Elements are read at position i, not j. Because i steps back after a hidden entry is
        // moved, the entry that shifted into that slot is read on the next pass.
        AppManagementSetting temp = coll[i];
        if (!temp.IsVisible)
        {
          // The hidden entry is taken by its CollectionIndex out of its own section's list and put
          // back at coll.Count through InsertSetting, which also renumbers Top and Bottom.
          AppManagementSetting ams = this.RemoveSetting(temp.Section, temp.CollectionIndex);
          if (ams != null)
          {
            this.InsertSetting(temp.Section, coll.Count, ams);
          }

          --i;
        }

        // Visible entries get their CollectionIndex set to the running position i.
        else if (temp.CollectionIndex != i)
        {
          temp.CollectionIndex = i;
        }

        ++i;
      }
    }

    /// <summary>
    /// Inserts a setting to collection
    /// </summary>
    /// <param name="section">The Informationview section</param>
    /// <param name="index">The index where the setting is to be inserted</param>
    /// <param name="setting">the setting to insert</param>
    public void InsertSetting(InfoViewSection section, int index, AppManagementSetting setting)
    {
      if (traceConfig.TraceInfo) Trace.WriteLine(string.Format("Inserting. New section {0}, New index {1}, Old section {2}, Old index {3}", section, index, setting.Section, setting.CollectionIndex));
      // Section and index are set first, but SetCollectionIndexes below rewrites every index from
      // list position anyway.
      setting.CollectionIndex = index;
      setting.Section = section;

      // Only Top and Bottom accept the insert. For Free, the setting's Section changes but it goes
      // into no list. Insert throws ArgumentOutOfRangeException when index is negative or greater
      // than the list's Count.
      if (section == InfoViewSection.Top)
      {
        this.Coll.AppManagementSettingsTop.Insert(index, setting);
      }

      if (section == InfoViewSection.Bottom)
      {
        this.Coll.AppManagementSettingsBottom.Insert(index, setting);
      }

      // Both sections are renumbered, so indexes in either list match positions again after a
      // setting moves between them.
      this.SetCollectionIndexes(this.Coll.AppManagementSettingsTop);
      this.SetCollectionIndexes(this.Coll.AppManagementSettingsBottom);
    }

    /// <summary>
    /// Removes a setting
    /// </summary>
    /// <param name="section">The Informationview section</param>
    /// <param name="index">the index of the setting to remove</param>
    /// <returns>The application settings object removed</returns>
    public AppManagementSetting RemoveSetting(InfoViewSection section, int index)
    {
      // Matches on the stored CollectionIndex rather than on list position, and removes only the
      // first match. The two agree only when SetCollectionIndexes has run since the last change.
      if (section == InfoViewSection.Top)
      {
        for (int i = 0; i < this.Coll.AppManagementSettingsTop.Count; i++)
        {
          if (index == this.Coll.AppManagementSettingsTop[i].CollectionIndex)
          {
            AppManagementSetting ams = this.Coll.AppManagementSettingsTop[i];
            this.Coll.AppManagementSettingsTop.RemoveAt(i);

            return ams;
          }
        }
      }

      if (section == InfoViewSection.Bottom)
      {
        for (int i = 0; i < this.Coll.AppManagementSettingsBottom.Count; i++)
        {
          if (index == this.Coll.AppManagementSettingsBottom[i].CollectionIndex)
          {
            AppManagementSetting ams = this.Coll.AppManagementSettingsBottom[i];
            this.Coll.AppManagementSettingsBottom.RemoveAt(i);

            return ams;
          }
        }
      }

      // Null means no entry in the section has that index, or the section is neither Top nor
      // Bottom.
      return null;
    }
  }

  /// <summary>
  /// Collection workaround for WPF Settings serialization bug
  /// </summary>
  [Serializable]
  public class CollectionsWorkaround
  {
    /// <summary>
    /// Initializes a new instance of the CollectionsWorkaround class
    /// </summary>
    public CollectionsWorkaround()
    {
      // Creates all three lists, so a new object never hands out a null collection. The setters
      // can still replace the lists later.
      if (this.appManagementSettingsBottom == null)
      {
        this.appManagementSettingsBottom = new ObservableCollection<AppManagementSetting>();
      }

      if (this.appManagementSettingsFree == null)
      {
        this.appManagementSettingsFree = new ObservableCollection<AppManagementSetting>();
      }

      if (this.appManagementSettingsTop == null)
      {
        this.appManagementSettingsTop = new ObservableCollection<AppManagementSetting>();
      }
    }

    /// <summary>
    /// Gets or sets the top collection
    /// </summary>
    public ObservableCollection<AppManagementSetting> AppManagementSettingsTop
    {
      get
      {
        return this.appManagementSettingsTop;
      }

      set
      {
        this.appManagementSettingsTop = value;
      }
    }

    /// <summary>
    /// Gets or sets the bottom collection
    /// </summary>
    public ObservableCollection<AppManagementSetting> AppManagementSettingsBottom
    {
      get
      {
        return this.appManagementSettingsBottom;
      }

      set
      {
        this.appManagementSettingsBottom = value;
      }
    }

    /// <summary>
    /// Gets or sets the free collection
    /// </summary>
    public ObservableCollection<AppManagementSetting> AppManagementSettingsFree
    {
      get
      {
        return this.appManagementSettingsFree;
      }

      set
      {
        this.appManagementSettingsFree = value;
      }
    }

    /// <summary>
    /// holds the top collection
    /// </summary>
    private ObservableCollection<AppManagementSetting> appManagementSettingsTop;

    /// <summary>
    /// holds the bottom collection
    /// </summary>
    private ObservableCollection<AppManagementSetting> appManagementSettingsBottom;

    /// <summary>
    /// holds the free collection
    /// </summary>
    private ObservableCollection<AppManagementSetting> appManagementSettingsFree;
   }
}
