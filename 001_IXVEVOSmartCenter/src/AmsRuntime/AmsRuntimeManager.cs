using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Properties;
using Ixvevo.PelnoRex.UI.Model;

namespace ixvevo.SmartCenter.AmsRuntime
{
    /// <summary>
    /// The hosted-app runtime of the shell: one HostedApplicationInfo for each tile of the store's
    /// bottom collection that the user has not deleted (HostedAppColl, the carousels' source), and
    /// one for each free app that runs at startup. Every item it creates reports its state changes
    /// and action requests through this manager's two events.
    /// </summary>
    public class AmsRuntimeManager
    {
        private readonly List<HostedApplicationInfo> _freeApps = new List<HostedApplicationInfo>();
        private UpdateAMSConfigFileHandler _updateAmsConfigFileHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="AmsRuntimeManager"/> class.
        /// </summary>
        /// <param name="storeManager">The tile store the runtime is built from.</param>
        public AmsRuntimeManager(AmsStoreManager storeManager)
        {
            StoreManager = storeManager;
            HostedAppColl = new ObservableCollection<HostedApplicationInfo>();
        }

        /// <summary>
        /// Gets the tile store.
        /// </summary>
        public AmsStoreManager StoreManager { get; private set; }

        /// <summary>
        /// Gets the hosted applications that have a tile.
        /// </summary>
        public ObservableCollection<HostedApplicationInfo> HostedAppColl { get; private set; }

        /// <summary>
        /// Occurs when the State of a hosted application of this runtime is assigned.
        /// </summary>
        public event HostedAppInfoStateChangedEvent OnHostedAppInfoStateChangedEvent;

        /// <summary>
        /// Occurs when a hosted application of this runtime asks the canvas for an action.
        /// </summary>
        public event CanvasItemActionRequest OnHostedAppInfoActionRequest;

        /// <summary>
        /// Merges the default and update tile files into the store.
        /// </summary>
        public void Initialize()
        {
            StoreManager.Initialize();
        }

        /// <summary>
        /// Builds HostedAppColl anew from the bottom collection, in its order; tiles the user
        /// deleted stay out until they are restored.
        /// </summary>
        public void CreateRuntimeCollection()
        {
            HostedAppColl.Clear();
            foreach (AppManagementSetting ams in StoreManager.AppStoreSettings.Coll.AppManagementSettingsBottom)
            {
                if (!ams.UserDeleted)
                {
                    AddToHostedAppInfo(ams);
                }
            }
        }

        /// <summary>
        /// Launches the free apps marked to run at startup, without activating them.
        /// </summary>
        public void StartFreeApps()
        {
            foreach (AppManagementSetting ams in StoreManager.AppStoreSettings.Coll.AppManagementSettingsFree)
            {
                if (ams.RunAtStartup)
                {
                    HostedApplicationInfo freeApp = CreateHostedApplicationInfo(ams);
                    _freeApps.Add(freeApp);
                    freeApp.Launch(false);
                }
            }
        }

        /// <summary>
        /// Closes the free apps started by StartFreeApps, each with the configured wait before it
        /// is killed.
        /// </summary>
        public void CloseFreeApps()
        {
            foreach (HostedApplicationInfo freeApp in _freeApps)
            {
                freeApp.Close(Settings.Default.CloseTimeBeforeKill);
            }
            _freeApps.Clear();
        }

        /// <summary>
        /// Opens a web address as a web tile opens: the shell's browser, hosted, given the address
        /// after "chromeless". The page has no tile; it is closed with the free apps.
        /// </summary>
        public void OpenWebPage(string url)
        {
            AppManagementSetting ams = new AppManagementSetting
            {
                AppId = Guid.NewGuid(),
                AmsType = AppType.Web,
                DisplayName = url,
                AppPath = FileNameInfo.BrowserApp,
                AppParameters = ApplicationInfo.chromeless + " " + url
            };
            HostedApplicationInfo page = CreateHostedApplicationInfo(ams);
            _freeApps.Add(page);
            page.Launch();
        }

        /// <summary>
        /// Finds the tile's hosted application by its app id; null when the id is no Guid or no
        /// tile has it.
        /// </summary>
        public HostedApplicationInfo FindHostedApplicationInfo(string appId)
        {
            Guid id;
            if (!Guid.TryParse(appId, out id))
            {
                return null;
            }
            return HostedAppColl.FirstOrDefault(hostedApp => hostedApp.Ams.AppId == id);
        }

        /// <summary>
        /// Finds the tile's hosted application for a setting, by the setting's app id.
        /// </summary>
        public HostedApplicationInfo FindHostedApplicationInfo(AppManagementSetting ams)
        {
            return HostedAppColl.FirstOrDefault(hostedApp => hostedApp.Ams.AppId == ams.AppId);
        }

        /// <summary>
        /// Adds a hosted application for the setting to HostedAppColl, unless one with its app id
        /// is already there.
        /// </summary>
        public void AddToHostedAppInfo(AppManagementSetting ams)
        {
            if (FindHostedApplicationInfo(ams) == null)
            {
                HostedAppColl.Add(CreateHostedApplicationInfo(ams));
            }
        }

        /// <summary>
        /// Reads a tile file from the update folder into the store; a tile it adds or merges
        /// into the bottom collection, not deleted by the user, gets its hosted application.
        /// </summary>
        public void GetSettingAndProcessIt(string file)
        {
            bool bAdded;
            AppManagementSetting ams = StoreManager.ReadSettingsFile(file, out bAdded);
            if (ams != null && bAdded)
            {
                // A merged file updates the stored setting in place, so the stored one is used.
                AppManagementSetting storedAms = StoreManager.FindAmsInSettingsFromAppId(ams.AppId.ToString());
                if (storedAms != null && storedAms.Section == InfoViewSection.Bottom && !storedAms.UserDeleted)
                {
                    AddToHostedAppInfo(storedAms);
                }
            }
        }

        /// <summary>
        /// Starts watching the update folder; each changed tile file is handed to the handler.
        /// </summary>
        public void SetAmsFileWatcher(UpdateAMSConfigFile updateHandler)
        {
            if (_updateAmsConfigFileHandler == null)
            {
                _updateAmsConfigFileHandler = new UpdateAMSConfigFileHandler();
            }
            _updateAmsConfigFileHandler.OnUpdateAMSConfigFile += updateHandler;
        }

        /// <summary>
        /// Creates the hosted application for a setting with the process timings of the shell's
        /// settings, and passes its events on.
        /// </summary>
        private HostedApplicationInfo CreateHostedApplicationInfo(AppManagementSetting ams)
        {
            ProcessManagementParameters procMgmtParams = new ProcessManagementParameters
            {
                WindowHandleInitialWaitTime = Settings.Default.WindowHandleInitialWaitTime,
                ProcessLaunchKillTimeout = Settings.Default.ProcessLaunchKillTimeout,
                CloseTimeBeforeKill = Settings.Default.CloseTimeBeforeKill
            };
            HostedApplicationInfo hostedApp = new HostedApplicationInfo(ams, procMgmtParams);
            hostedApp.OnHostedAppInfoStateChangedEvent += HostedAppInfoStateChanged;
            hostedApp.OnCanvasItemActionRequest += HostedAppInfoActionRequest;
            return hostedApp;
        }

        private void HostedAppInfoStateChanged(IHostedApplicationInfo sender)
        {
            if (OnHostedAppInfoStateChangedEvent != null)
            {
                OnHostedAppInfoStateChangedEvent(sender);
            }
        }

        private void HostedAppInfoActionRequest(ICanvasItem sender, CanvasItemActionType request, object args)
        {
            if (OnHostedAppInfoActionRequest != null)
            {
                OnHostedAppInfoActionRequest(sender, request, args);
            }
        }
    }
}
