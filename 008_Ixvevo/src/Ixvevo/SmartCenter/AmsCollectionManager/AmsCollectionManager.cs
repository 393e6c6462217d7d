/*
 * Keeps a shown and a hidden list for each of the two sections in step with the application's
 * saved top and bottom settings lists. Every add or remove here changes both the subset list and
 * the matching saved list. A move between subsets is a remove followed by an add, so the entry
 * ends up last in both lists. The getters build new sorted collections of shown apps and of
 * user-removed apps. SyncWithMainColl rebuilds the saved lists from the subsets, and the reset
 * methods adjust only the shown subsets against files on disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.Lib;
using System.IO;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.AmsCollectionManager
{
    /// <summary>
    /// AmsCollectionManager manages ams entries in top and bottom section.
    /// every section can have two subsets: 
    /// a) visible --> ie displayed
    /// b) invisibleams --> ie hidden
    /// 
    /// working with ams-it would be good to set the variable containing and ams as readonly 
    /// to avoid bugs on wrong use of ams entries
    /// </summary>
    public class AmsCollectionManager
    {
        public AmsSubsetManager TopCollection { get; set; }

        public AmsSubsetManager BottomCollection { get; set; }

        private readonly SmartCenterApp smartCenterApp;

        /// <summary>
        /// The section lists are split into subsets here. The saved lists are reached through
        /// Application.Current, which must be a SmartCenterApp, or every method that touches them
        /// fails with a null reference.
        /// </summary>
        public AmsCollectionManager(ObservableCollection<AppManagementSetting> topColl, ObservableCollection<AppManagementSetting> bottomColl)
        {
            TopCollection = new AmsSubsetManager(topColl);
            BottomCollection = new AmsSubsetManager(bottomColl);
            smartCenterApp = Application.Current as SmartCenterApp;
        }

        #region AddVisible, AddInvisible, RemoveVisible, RemoveInvisible

        /// <summary>
        /// Adds ams to visible collection and main collection
        /// </summary>
        /// <param name="ams"></param>
        /// <param name="section">InfoViewSection that tells whether to add into top or bottom collection</param>
        public void AddVisible(AppManagementSetting ams, InfoViewSection section)
        {
            // No duplicate check is made, so calling this twice adds the entry twice to both
            // lists. Any section value other than Top or Bottom changes nothing.
            switch (section)
            {
                case InfoViewSection.Top:
                    TopCollection.VisibleSettings.Add(ams);
                    smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Add(ams);
                    break;
                case InfoViewSection.Bottom:
                    BottomCollection.VisibleSettings.Add(ams);
                    smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Add(ams);
                    break;
            }
        }

        /// <summary>
        /// Adds ams to invisible collection and main collection
        /// </summary>
        /// <param name="ams"></param>
        /// <param name="section">InfoViewSection that tells whether to add into top or bottom collection</param>
        public void AddInvisible(AppManagementSetting ams, InfoViewSection section)
        {
            // Only list membership changes here; the entry's IsVisible flag is left as it is.
            switch (section)
            {
                case InfoViewSection.Top:
                    TopCollection.InvisibleSettings.Add(ams);
                    smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Add(ams);
                    break;
                case InfoViewSection.Bottom:
                    BottomCollection.InvisibleSettings.Add(ams);
                    smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Add(ams);
                    break;
            }
        }

        /// <summary>
        /// Removes ams from visible collection and main collection
        /// </summary>
        /// <param name="ams"></param>
        /// <param name="section">InfoViewSection that tells whether to add into top or bottom collection</param>
        public void RemoveVisible(AppManagementSetting ams, InfoViewSection section)
        {
            // Each list is checked on its own, so an entry present in only one of them is still
            // removed from that one. Remove drops only the first occurrence of a duplicated entry.
            switch (section)
            {
                case InfoViewSection.Top:
                    if (TopCollection.VisibleSettings.Contains(ams)) 
                        TopCollection.VisibleSettings.Remove(ams);
                    
                    if (smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Contains(ams)) 
                        smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Remove(ams);
                    break;
                case InfoViewSection.Bottom:
                    if (BottomCollection.VisibleSettings.Contains(ams))
                        BottomCollection.VisibleSettings.Remove(ams);

                    if (smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Contains(ams)) 
                        smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Remove(ams);
                    break;
            }
        }

        /// <summary>
        /// Removes ams from invisible collection and main collection
        /// </summary>
        /// <param name="ams"></param>
        /// <param name="section">InfoViewSection that tells whether to add into top or bottom collection</param>
        public void RemoveInvisible(AppManagementSetting ams, InfoViewSection section)
        {
            switch (section)
            {
                case InfoViewSection.Top:
                    if (TopCollection.InvisibleSettings.Contains(ams)) 
                        TopCollection.InvisibleSettings.Remove(ams);
                    
                    if (smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Contains(ams))
                        smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Remove(ams);
                    break;

                case InfoViewSection.Bottom:
                    if (BottomCollection.InvisibleSettings.Contains(ams))
                        BottomCollection.InvisibleSettings.Remove(ams);
                    
                    if (smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Contains(ams))
                        smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Remove(ams);
                    break;
            }
        }

        /// <summary>
        /// Adds ams either in visible or invisible ams and into main collection
        /// </summary>
        /// <param name="ams"></param>
        /// <param name="section">InfoViewSection that tells whether to add into top or bottom collection</param>
        public void Add(AppManagementSetting ams, InfoViewSection section)
        {
            // The entry's current IsVisible flag picks the subset. The saved list receives the
            // entry either way, so a hidden entry is still stored and only kept out of the shown
            // list.
            switch (section)
            {
                case InfoViewSection.Top:
                    if(ams.IsVisible)
                        TopCollection.VisibleSettings.Add(ams);
                    else 
                        TopCollection.InvisibleSettings.Add(ams);

                    smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Add(ams);
                    break;
                case InfoViewSection.Bottom:
                    if (ams.IsVisible)
                        BottomCollection.VisibleSettings.Add(ams);
                    else 
                        BottomCollection.InvisibleSettings.Add(ams);

                    smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Add(ams);
                    break;
            }
        }

        /// <summary>
        /// Removes ams either from visible or invisible ams and into main collection
        /// </summary>
        /// <param name="ams"></param>
        /// <param name="section">InfoViewSection that tells whether to add into top or bottom collection</param>
        public void Remove(AppManagementSetting ams, InfoViewSection section)
        {
            // The shown list is checked first and the hidden list only when that fails, so one
            // call never removes from both subsets. The saved list is checked separately.
            switch (section)
            {
                case InfoViewSection.Top:
                    if (TopCollection.VisibleSettings.Contains(ams))
                        TopCollection.VisibleSettings.Remove(ams);
                    else if (TopCollection.InvisibleSettings.Contains(ams))
                        TopCollection.InvisibleSettings.Remove(ams);

                    if (smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Contains(ams))
                        smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Remove(ams);
                    break;

                case InfoViewSection.Bottom:
                    if (BottomCollection.VisibleSettings.Contains(ams))
                        BottomCollection.VisibleSettings.Remove(ams);
                    else if (BottomCollection.InvisibleSettings.Contains(ams))
                        BottomCollection.InvisibleSettings.Remove(ams);

                    if (smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Contains(ams))
                        smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Remove(ams);
                    break;
            }
        }

        /// <summary>
        /// Moves ams (that was earlier an invisible one) to make it visible and changes the position into correct collection and main collection
        /// </summary>
        /// <param name="ams"></param>
        public void MoveFromInvisibleToVisible(AppManagementSetting ams)
        {
            // Removing before adding keeps the entry from being held twice. Both steps use
            // ams.Section and leave IsVisible for the caller to set. For example, an entry at
            // index 2 of a four-item saved top list ends at index 3.
            RemoveInvisible(ams, ams.Section);
            AddVisible(ams, ams.Section);
        }

        /// <summary>
        /// Moves ams (that was earlier an visible one) to make it invisible and changes the position into correct collection and main collection
        /// </summary>
        /// <param name="ams"></param>
        public void MoveFromVisibleToInvisible(AppManagementSetting ams)
        {
            // The same remove-then-add sequence in the other direction appends the entry to the
            // hidden list and to the end of the saved list.
            RemoveVisible(ams, ams.Section);
            AddInvisible(ams, ams.Section);
        }

        /// <summary>
        /// Used in AppClass in SetCurrentLargeTileControls(); where the IsVisible flag is set to true initially-but while switching
        /// back from largeview to home view based upon resolution the IsVisible needs to be set flase in some cases.
        /// </summary>
        /// <param name="ams"></param>
        public void SetInvisibleAndCollMove(AppManagementSetting ams)
        {
            ams.IsVisible = false; //so that window position change is correct while moving it to invisible coll
            // The list changes match MoveFromVisibleToInvisible, with the flag already cleared.
            RemoveVisible(ams, ams.Section);
            AddInvisible(ams, ams.Section);
        }

        #endregion

        #region Getter Subsets

        /// <summary>
        /// Gets all instances sorted by Display name in combined top and bottom collection. Considering
        /// applications marked as user deleted are not to be considered
        /// </summary>
        /// <returns>Sorted collection</returns>
        public ObservableCollection<AppManagementSetting> GetSortedCombinedTopBottomNotUserDeleted()
        {
            ObservableCollection<AppManagementSetting> temp = new ObservableCollection<AppManagementSetting>();

            // Entries are taken when they are not user-removed, are shown, and have an existing
            // program file. File.Exists returns false for a null or empty path, so such entries
            // are skipped. Top entries are gathered before bottom ones, and because OrderBy is
            // stable, equal DisplayNames keep that top-first order.
            smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop
                .ToList().ForEach(ams => { if (!ams.UserDeleted && ams.IsVisible && File.Exists(ams.AppPath)) temp.Add(ams); });

            smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom
                .ToList().ForEach(ams => { if (!ams.UserDeleted && ams.IsVisible && File.Exists(ams.AppPath)) temp.Add(ams); });

            IEnumerable<AppManagementSetting> result = temp.ToList().OrderBy(ams => ams.DisplayName);
            // The result is a new collection holding the same entry objects, so adding to or
            // removing from it leaves the saved lists unchanged.
            ObservableCollection<AppManagementSetting> toReturn = new ObservableCollection<AppManagementSetting>(result);
            return toReturn;
        }

        /// <summary>
        /// Gets all instances sorted by SystemApp-->Displayname and visibility by visible instances first in combined 
        /// top and bottom collection. Considering only applications marked as user deleted i.e. removed by the user and 
        /// to be shown in the pcup window
        /// </summary>
        /// <returns>Sorted collection</returns>
        public ObservableCollection<AppManagementSetting> GetSortedCombinedTopBottomUserDeleted()
        {
            ObservableCollection<AppManagementSetting> temp = new ObservableCollection<AppManagementSetting>();

            // Only user-removed entries whose program file exists are taken, whether shown or
            // hidden.
            smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop
                .ToList().ForEach(ams => { if (ams.UserDeleted && File.Exists(ams.AppPath)) temp.Add(ams); });

            smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom
                .ToList().ForEach(ams => { if (ams.UserDeleted && File.Exists(ams.AppPath)) temp.Add(ams); });

            //saving the exact order for SystemApps which have IsVisible = false means not among pinned apps
            IEnumerable<AppManagementSetting> result = temp.ToList()
                                            .OrderBy(ams => ams.DisplayName).OrderBy(ams => ams.AmsType).OrderBy(ams => !ams.IsVisible);
            // Each OrderBy is a stable sort, so the last key is the primary one: shown entries
            // first (false sorts before true), then AmsType, then DisplayName. For example, hidden
            // A plus shown C and B of one type come out as B, C, A.
            ObservableCollection<AppManagementSetting> toReturn = new ObservableCollection<AppManagementSetting>(result);
            return toReturn;
        }

        #endregion

        #region SyncWithMainColl

        /// <summary>
        /// Syncs the current sub collection with the main collection for the class
        /// </summary>
        public void SyncWithMainColl()
        {
            // The saved top list is emptied and refilled with shown entries followed by hidden
            // ones. Any interleaved order is lost, and an entry held only in the saved list is
            // dropped. The bottom list is rebuilt the same way, and observers see a reset followed
            // by one add per entry.
            smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Clear();

            foreach (AppManagementSetting ams in TopCollection.VisibleSettings)
            {
                smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Add(ams);
            }

            foreach (AppManagementSetting ams in TopCollection.InvisibleSettings)
            {
                smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsTop.Add(ams);
            }

            smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Clear();

            foreach (AppManagementSetting ams in BottomCollection.VisibleSettings)
            {
                smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Add(ams);
            }

            foreach (AppManagementSetting ams in BottomCollection.InvisibleSettings)
            {
                smartCenterApp.SmartCenterSettings.Coll.AppManagementSettingsBottom.Add(ams);
            }
        }

        #endregion

        #region UndeleteAms

        /// <summary>
        /// For applications marked as user deleted and to be displayed in pcup window, if user clicks on the border and 
        /// chooses for unhide then those apps needs to be unhidden i.e. set Visible as true and Section as Bottom forcibly
        /// </summary>
        /// <param name="ams">Ams instance to unhide</param>
        public void UndeleteAms(AppManagementSetting ams)
        {
            // A null entry is ignored. The current IsVisible and Section choose the list to remove
            // from, so they are read before being overwritten. The entry then always lands at the
            // end of the bottom shown list, whichever section it came from.
            if (ams != null)
            {
                if (ams.IsVisible)
                {
                    RemoveVisible(ams, ams.Section);
                }
                else
                {
                    RemoveInvisible(ams, ams.Section);
                }

                ams.UserDeleted = false;
                ams.IsVisible = true;
                ams.Section = InfoViewSection.Bottom;
                AddVisible(ams, InfoViewSection.Bottom);
            }
        }

        #endregion

        #region Setter Subsets

        /// <summary>
        /// A public method to reset the top visible collection of the PCup dialog to reflect the actual thing present
        /// on screen
        /// </summary>
        /// <param name="coll"></param>
        public void ResetTopVisibleAmsCollection(ObservableCollection<AppManagementSetting> coll)
        {
            // Looping over a ToList snapshot lets coll be TopCollection.VisibleSettings itself,
            // since changing an ObservableCollection while enumerating it throws. A listed shown
            // entry whose file is gone is removed, and an unlisted shown entry whose file exists
            // is appended. Hidden entries, the hidden list and the saved top list are left alone.
            if (coll != null)
            {
                coll.ToList().ForEach(ams =>
                {
                    if (TopCollection.VisibleSettings.Contains(ams) && ams.IsVisible && !File.Exists(ams.AppPath))
                    {
                        TopCollection.VisibleSettings.Remove(ams);
                    }
                    else if (!TopCollection.VisibleSettings.Contains(ams) && ams.IsVisible && File.Exists(ams.AppPath))
                    {
                        TopCollection.VisibleSettings.Add(ams);
                    }
                });
            }
        }

        /// <summary>
        /// A public method to reset the bottom visible collection of the PCup dialog to reflect the actual thing present
        /// on screen
        /// </summary>
        /// <param name="coll"></param>
        public void ResetBottomVisibleAmsCollection(ObservableCollection<AppManagementSetting> coll)
        {
            // The same rules as the top version apply here to the bottom shown list.
            if (coll != null)
            {
                coll.ToList().ForEach(ams =>
                {
                    if (BottomCollection.VisibleSettings.Contains(ams) && ams.IsVisible && !File.Exists(ams.AppPath))
                    {
                        BottomCollection.VisibleSettings.Remove(ams);
                    }
                    else if (!BottomCollection.VisibleSettings.Contains(ams) && ams.IsVisible && File.Exists(ams.AppPath))
                    {
                        BottomCollection.VisibleSettings.Add(ams);
                    }
                });
            }
        }

        #endregion
    }
}
