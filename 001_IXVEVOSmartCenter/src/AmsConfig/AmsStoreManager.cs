using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using IXVEVO.PelnoRex.Library.SCHelpers;
using System.Diagnostics;

namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// Front end over AppConfigDefaultAndUpdateManager that adds UI culture choice, config deletion
    /// and the deleted-app list.
    /// </summary>
    public class AmsStoreManager
    {
        private AppConfigDefaultAndUpdateManager _amsUpdateManager;
        private bool UseUiCulture { get; set; }
        public SmartCenterSettings AppStoreSettings 
        { 
            get 
            {
                return _amsUpdateManager.AppStoreSettings;
            }
            set
            {
                _amsUpdateManager.AppStoreSettings = value;
            } 
        }

        public AmsStoreManager(bool useUiCulture)
        {
            _amsUpdateManager = new AppConfigDefaultAndUpdateManager();
            UseUiCulture = useUiCulture;

        }

        private static readonly TraceSwitch traceApp = new TraceSwitch("App", "Application tracing", "0");
        private static readonly TraceSwitch traceCmdLine = new TraceSwitch("CmdLine", "Command line tracing", "0");
        private static readonly TraceSwitch traceCreateHostedApp = new TraceSwitch("CreateHostedApp", "Create Hosted App tracing", "0");

        /// <summary>
        /// Loads the update list, merges update and default XML files into the settings and saves
        /// them if any app was added.
        /// </summary>
        public void Initialize()
        {
            _amsUpdateManager.CreateDefaultAppSettings(UseUiCulture);
        }

        /// <summary>
        /// Deletes the user.config file, then the folder two levels up, which holds every version
        /// folder of this exe's user settings.
        /// </summary>
        public void DeleteConfig()
        {
            // delete user.config settings file, Roaming and Local
            Configuration configRoaming = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (configRoaming.HasFile)
            {
                File.Delete(configRoaming.FilePath);
                var parentPath = Directory.GetParent(configRoaming.FilePath);
                if (parentPath != null && parentPath.Parent != null)
                {
                    var path = parentPath.Parent.FullName;
                    // Recursive delete; anything else inside that folder is removed as well.
                    Directory.Delete(path, true);
                }
            }
            // The update list is deleted too, so on the next run every update file counts as
            // unused and is read again.
            AMSUpdateListSerializer.DeleteAMSUpdateListFile();
        }

        /// <summary>
        /// Goes one level higher than DeleteConfig and removes every "SmartCenter.exe_*" folder
        /// there, clearing settings for all evidence hashes of the exe.
        /// </summary>
        public void DeepDeleteConfig()
        {
            // delete user.config settings file, Roaming and Local
            Configuration configRoaming = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (configRoaming.HasFile)
            {
                File.Delete(configRoaming.FilePath);
                var parentPath = Directory.GetParent(configRoaming.FilePath);
                if (parentPath != null && parentPath.Parent != null)
                {
                    var info = parentPath.Parent;
                    if (info.Parent != null)
                    {
                        var path = info.Parent.FullName;
                        string[] foldersToDelete =
                            Directory.GetDirectories(path, "SmartCenter.exe_*");
                        foreach (string folder in foldersToDelete)
                        {
                            Directory.Delete(folder, true);
                        }
                    }
                }
            }
            AMSUpdateListSerializer.DeleteAMSUpdateListFile();
        }

        /// <summary>
        /// Reads one settings file and always saves the settings, even when nothing was added.
        /// </summary>
        public AppManagementSetting ReadSettingsFile(string file, out bool bRet)
        {
            return _amsUpdateManager.CollectAMSfromFileAndSaveConfig(file, out bRet);
        }

        /// <summary>
        /// Throws FormatException if id is not a valid Guid string.
        /// </summary>
        public AppManagementSetting FindAmsInSettingsFromAppId(string id)
        {
            Guid appId = new Guid(id);
            return _amsUpdateManager.FindHostedAppSetting(appId);
        }

        public AppManagementSetting FindAmsInSettingsBySearchKey(string value, SearchKey key)
        {
            return _amsUpdateManager.FindHostedAppSettingBySearchKey(value, key);
        }

        /// <summary>
        /// Returns hosted apps from the bottom collection that the user deleted and whose
        /// executable still exists on disk.
        /// </summary>
        public ObservableCollection<AppManagementSetting> GetSortedUserDeletedItems()
        {
            ObservableCollection<AppManagementSetting> temp = new ObservableCollection<AppManagementSetting>();
            AppStoreSettings.Coll.AppManagementSettingsBottom.ToList().ForEach((ams) =>
            {
                if ((ams.UserDeleted == true) && (ams.AmsType == AppType.Hosted))
                {
                    if (File.Exists(ams.AppPath))
                    {
                        temp.Add(ams);
                    }
                }
            });

            // With separate orderby clauses the last one is the primary key: visible items first,
            // then by AmsType, then by DisplayName.
            List<AppManagementSetting> v =
                (from ams in temp.ToList()
                    orderby ams.DisplayName
                    orderby ams.AmsType
                    orderby !ams.IsVisible
                    select ams).ToList();

            ObservableCollection<AppManagementSetting> r = new ObservableCollection<AppManagementSetting>(v);
            return r;
        }
    }
}
