using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Linq;
using IXVEVO.PelnoRex.Library.SCHelpers;

namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// Merges default and update XML application descriptions into the saved settings and keeps a
    /// list of update files already applied.
    /// </summary>
    public class AppConfigDefaultAndUpdateManager
    {
        public SmartCenterSettings AppStoreSettings { get; set; }
        private AMSUpdateList _acsUpdateList;
        public AMSUpdateList AcsUpdateList
        {
            get { return _acsUpdateList; }
            set { _acsUpdateList = value; }
        }

        public AppConfigDefaultAndUpdateManager()
        {
            AppStoreSettings = new SmartCenterSettings();
        }

        private static readonly TraceSwitch traceApp = new TraceSwitch("App", "Application tracing", "0");
        private static readonly TraceSwitch traceCmdLine = new TraceSwitch("CmdLine", "Command line tracing", "0");
        private static readonly TraceSwitch traceCreateHostedApp = new TraceSwitch("CreateHostedApp", "Create Hosted App tracing", "0");


        /// <summary>
        /// The update list is loaded first and saved last, so files applied in this run are
        /// recorded and skipped next time.
        /// </summary>
        public void CreateDefaultAppSettings(bool useUICulture)
        {
            if (traceApp.TraceInfo) Trace.WriteLine("->CreateDefaultAppSettings()");

            AcsUpdateList = AMSUpdateListSerializer.Deserialize();
            if (AcsUpdateList == null)
            {
                AcsUpdateList = new AMSUpdateList();
            }

            // An empty bottom collection is taken as a first run, so default files are read as
            // well as update files.
            if (AppStoreSettings.Coll.AppManagementSettingsBottom != null)
            {
                if (AppStoreSettings.Coll.AppManagementSettingsBottom.Count == 0)
                {
                    this.CreateSettingsFileWithHostedApps(true, useUICulture);
                }
                else
                {
                    this.CreateSettingsFileWithHostedApps(false, useUICulture);
                }
            }

            AMSUpdateListSerializer.Serialize(AcsUpdateList);
            if (traceApp.TraceInfo) Trace.WriteLine("<-CreateDefaultAppSettings()");
        }

        private void CreateSettingsFileWithHostedApps(bool isFirstRun, bool useUICulture)
        {
            if (traceCreateHostedApp.TraceInfo)
            {
                Trace.WriteLine(string.Format("{0} ", MethodBase.GetCurrentMethod()));
            }

            bool addedAtLeastOneApp1 = false;
            bool addedAtLeastOneApp2 = false;
            // Update files are read before defaults; an app found in both keeps the update merged
            // in, while the default file still adds or merges its own values after it.
            addedAtLeastOneApp1 = CollectAppManagementSettingsFromFolder(AppConfigSettingSerializer.UpdateAppSettingsPath);

            // Defaults are also read when both the top and bottom collections are empty after the
            // update pass.
            if ((isFirstRun) || ((AppStoreSettings.Coll.AppManagementSettingsBottom.Count == 0)  && (AppStoreSettings.Coll.AppManagementSettingsTop.Count == 0)))
            {
                addedAtLeastOneApp2 = CollectAppManagementSettingsFromFolder(AppConfigSettingSerializer.DefaultAppSettingsPath);
                // Sorting happens only after defaults are added, by InitialCollectionIndex, then
                // DisplayName.
                AppStoreSettings.Coll.AppManagementSettingsBottom = this.OrderCollection(AppStoreSettings.Coll.AppManagementSettingsBottom);
            }

            foreach (AppManagementSetting a in AppStoreSettings.Coll.AppManagementSettingsTop)
            {
                // Display names are refreshed on every run so they follow the current UI language.
                a.DisplayName = a.GetDisplayName(useUICulture);
            }

            foreach (AppManagementSetting a in AppStoreSettings.Coll.AppManagementSettingsBottom)
            {
                a.DisplayName = a.GetDisplayName(useUICulture);
            }

            // if we added at least 1 app after reading a new xml file, save the configs
            if (addedAtLeastOneApp1 || addedAtLeastOneApp2)
            {
                this.AppStoreSettings.Save();
            }
        }

        /// <summary>
        /// Returns true if any XML file in the folder passed its filters and named an existing
        /// executable; a missing or empty folder returns false.
        /// </summary>
        private bool CollectAppManagementSettingsFromFolder(string lookupPath)
        {
            bool addedAtLeastOneApp = false;
            if (Directory.Exists(lookupPath))
            {
                if (traceCreateHostedApp.TraceInfo)
                {
                    Trace.WriteLine(string.Format("{0} Folder Exists", lookupPath));
                }

                //Get all the XML files
                string[] allSettingsFiles = Directory.GetFiles(lookupPath, "*.xml");
                if (allSettingsFiles != null && allSettingsFiles.Length > 0)
                {
                    if (traceCreateHostedApp.TraceInfo)
                    {
                        Trace.WriteLine(string.Format("{0} XML Files Exists", lookupPath));
                    }

                    // for each settings file add it to the app list
                    bool addedAtLeastaSetting;
                    foreach (string file in allSettingsFiles)
                    {
                        CollectAMSfromFile(file, out addedAtLeastaSetting);
                        if (addedAtLeastaSetting)
                        {
                            addedAtLeastOneApp = true;
                        }
                    }
                }
            }
            return addedAtLeastOneApp;
        }

        // always save the settings, and the list of applied update files, after collecting from the file
        public AppManagementSetting CollectAMSfromFileAndSaveConfig(string file, out bool addedAtLeastOneApp)
        {
            AppManagementSetting returnValue = CollectAMSfromFile(file, out addedAtLeastOneApp);
            AppStoreSettings.Save();
            AMSUpdateListSerializer.Serialize(AcsUpdateList);
            return returnValue;
        }

        /// <summary>
        /// Returns the parsed setting when it passes the filters, even if its AppPath does not
        /// exist; returns null when the file is missing, already applied, unreadable or filtered
        /// out.
        /// </summary>
        public AppManagementSetting CollectAMSfromFile(string file, out bool addedAtLeastOneApp)
        {
            addedAtLeastOneApp = false;
            AppManagementSetting returnAms = null;
            if (File.Exists(file))
            {
                string fileName = Path.GetFileNameWithoutExtension(file).ToLower();
                // File names are lowercased so the already-applied check ignores case.
                if (!AcsUpdateList.Contains(fileName))
                {
                    // Deserialize and add to App Settings
                    var configSettings = AppConfigSettingSerializer.Deserialize(file);
                    if (configSettings != null)
                    {
                        var isFilterValid = CheckFilters(configSettings);
                        // A file whose executable is missing is not recorded in the update list,
                        // so it is tried again on later runs.
                        if (isFilterValid && File.Exists(configSettings.AppPath))
                        {
                            addedAtLeastOneApp = true;
                            // first find out if the app is already there and if it is just update it.
                            AppManagementSetting foundSetting = FindHostedAppSetting(configSettings.AppId);
                            // if it is there, merge in new settings
                            if (foundSetting != null)
                            {
                                if (traceCreateHostedApp.TraceInfo)
                                {
                                    Trace.WriteLine(string.Format("Settings already exits, merging in: {0} DisplayName: {1}",
                                           fileName,
                                           configSettings.DisplayName));
                                }


                                // An existing entry is overwritten field by field in place,
                                // keeping the object other code may hold.
                                MergeFirstSettingintoSecondSetting(configSettings, foundSetting);
                                AcsUpdateList.Add(fileName);
                            }
                            // else create a new setting
                            else
                            {
                                if (traceCreateHostedApp.TraceInfo)
                                {
                                    Trace.WriteLine(string.Format("File: {0}  Settings Display Name: {1}",
                                           fileName,
                                           configSettings.DisplayName));
                                }

                                this.AppStoreSettings.AddSetting(configSettings);

                                // Clear the filters
                                configSettings.FilterExclude = null;
                                configSettings.FilterInclude = null;
                                AcsUpdateList.Add(fileName);
                            }
                        }
                        if (!isFilterValid)
                        {
                            configSettings = null;
                        }
                        returnAms = configSettings;
                    }
                }
                else
                {
                    if (traceCreateHostedApp.TraceInfo)
                    {
                        Trace.WriteLine(string.Format("UpdateFile Has already been used: {0}",
                                              fileName));
                    }
                }
            }

            return returnAms;
        }

        /// <summary>
        /// Valid when no exclude filter matches and the include filter either matches or is absent.
        /// Example: exclude absent (null) and include "fr" with UI language "en" gives false.
        /// </summary>
        private bool CheckFilters(AppManagementSetting configSettings)
        {
            if (configSettings == null)
            {
                return false;
            }
            if (CompareFilter(configSettings.FilterExclude) != true)
            {
                if (CompareFilter(configSettings.FilterInclude) != false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when there is no filter, true on the first case-insensitive match, false
        /// otherwise. Entries are split on commas without trimming, so "en, fr" holds " fr", which
        /// never matches "fr".
        /// </summary>
        private static bool? CompareFilter(AMSFilter filterSet)
        {
            if (filterSet == null || (filterSet.FilterCtry == null && filterSet.FilterLG == null && filterSet.FilterLGCtry == null))
            {
                return null;
            }
            string UIlanguage;
            string UICountry;
            string UILanguageAndCountry = ixvevo.SmartCenter.Lib.StringResourceLoader.GetLangCountryInfo(out UIlanguage, out UICountry, true);
            if (filterSet.FilterLG != null)
            {
                string[] languagefilters = filterSet.FilterLG.Split(',');
                foreach (string filter in languagefilters)
                {
                    if (string.Compare(filter, UIlanguage, true) == 0)
                    {
                        return true;
                    }
                }
            }
            if (filterSet.FilterLGCtry != null)
            {
                string[] languagecountryfilters = filterSet.FilterLGCtry.Split(',');
                foreach (string filter in languagecountryfilters)
                {
                    if (string.Compare(filter, UILanguageAndCountry, true) == 0)
                    {
                        return true;
                    }
                }
            }
            if (filterSet.FilterCtry != null)
            {
                string[] countryfilters = filterSet.FilterCtry.Split(',');
                foreach (string filter in countryfilters)
                {
                    if (string.Compare(filter, UICountry, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Searches bottom, then top, then free; the first match wins if an id appears in more than
        /// one.
        /// </summary>
        public AppManagementSetting FindHostedAppSetting(Guid appId)
        {
            AppManagementSetting returnAppSetting = null;
            // Find Hosted Apps
            // try the bottom half first
            returnAppSetting = FindAppIdInCollection(appId, AppStoreSettings.Coll.AppManagementSettingsBottom);
            // next try the top half
            if (returnAppSetting == null)
            {
                returnAppSetting = FindAppIdInCollection(appId, AppStoreSettings.Coll.AppManagementSettingsTop);
            }
            // at last try the free collection
            if (returnAppSetting == null)
            {
                returnAppSetting = FindAppIdInCollection(appId, AppStoreSettings.Coll.AppManagementSettingsFree);
            }

            return returnAppSetting;
        }

        public AppManagementSetting FindHostedAppSettingBySearchKey(string value, SearchKey key)
        {
            AppManagementSetting returnAppSetting = null;
            // Find Hosted Apps
            // try the bottom half first
            returnAppSetting = FindAppInCollection(value, key, AppStoreSettings.Coll.AppManagementSettingsBottom);
            // next try the top half
            if (returnAppSetting == null)
            {
                returnAppSetting = FindAppInCollection(value, key, AppStoreSettings.Coll.AppManagementSettingsTop);
            }
            // at last try the free collection
            if (returnAppSetting == null)
            {
                returnAppSetting = FindAppInCollection(value, key, AppStoreSettings.Coll.AppManagementSettingsFree);
            }

            return returnAppSetting;
        }

        private AppManagementSetting FindAppIdInCollection(Guid appId, ObservableCollection<AppManagementSetting> observableCollection)
        {
            AppManagementSetting returnAms = observableCollection.FirstOrDefault(ars => ars.AppId == appId);
            return returnAms;
        }

        private AppManagementSetting FindAppInCollection(string value, SearchKey key, ObservableCollection<AppManagementSetting> observableCollection)
        {
            switch (key)
            {
                case SearchKey.Id:
                    // Throws FormatException for a value that is not a Guid.
                    var id = new Guid(value);
                    return observableCollection.FirstOrDefault(ars => ars.AppId == id);
                case SearchKey.DisplayName:
                    // Throws NullReferenceException if an item has a null DisplayName before a
                    // match is found.
                    return observableCollection.FirstOrDefault(ars => ars.DisplayName.Equals(value, StringComparison.InvariantCultureIgnoreCase));
            }
            return null;
        }

        private void MergeFirstSettingintoSecondSetting(AppManagementSetting configSetting, AppManagementSetting foundSetting)
        {
            foundSetting._RawAppPath = configSetting._RawAppPath;
            foundSetting.AllowAttach = configSetting.AllowAttach;
            foundSetting.AmsType = configSetting.AmsType;
            foundSetting.AppId = configSetting.AppId;
            foundSetting.AppParameters = configSetting.AppParameters;
            foundSetting.ChromeColor = configSetting.ChromeColor;
            foundSetting.CustomChromeColor = configSetting.CustomChromeColor;
            foundSetting.DisplayName = configSetting.DisplayName;
            foundSetting.FilterExclude = configSetting.FilterExclude;
            foundSetting.FilterInclude = configSetting.FilterInclude;
            foundSetting._RawIconName = configSetting._RawIconName;
            foundSetting.InDefaultSet = configSetting.InDefaultSet;
            foundSetting.InitialCollectionIndex = configSetting.InitialCollectionIndex;
            foundSetting.CarouselAppGroup = configSetting.CarouselAppGroup;
            foundSetting.IsVisible = configSetting.IsVisible;
            // A new dictionary is created but its HashTable is the one from configSetting, so both
            // settings share the same table.
            foundSetting.LocalizedDisplayNames = new SerializableDictionary<string, string>();
            foundSetting.LocalizedDisplayNames.HashTable = configSetting.LocalizedDisplayNames.HashTable;
            foundSetting.RemoveFromTaskbar = configSetting.RemoveFromTaskbar;
            foundSetting.RunAtStartup = configSetting.RunAtStartup;
            foundSetting.Section = configSetting.Section;
            foundSetting.UseDefaultAutoPlay = configSetting.UseDefaultAutoPlay;
            foundSetting.UserDeleted = configSetting.UserDeleted;
            foundSetting.UserEditable = configSetting.UserEditable;
            foundSetting.SmartletCapable = configSetting.SmartletCapable;
        }

        /// <summary>
        /// Ties on InitialCollectionIndex are broken by DisplayName; the result is a new
        /// collection, so the caller must assign it back.
        /// </summary>
        public ObservableCollection<AppManagementSetting> OrderCollection(ObservableCollection<AppManagementSetting> collection)
        {
            var sortedHostedAppsList =
                from item in collection
                orderby item.InitialCollectionIndex, item.DisplayName
                select item;

            if (sortedHostedAppsList != null)
                return new ObservableCollection<AppManagementSetting>(sortedHostedAppsList.ToList());
            return collection;
        }
    }
}
