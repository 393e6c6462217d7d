/*
 * Splits one section's settings list into shown and hidden lists and moves entries between them by
 * reference. GetSubset runs twice over the same source. The first pass already rewrites IsVisible
 * on external apps, so both passes see the same flags. MakeVisible and MakeInvisible change only
 * list membership, never flags or the source list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ixvevo.SmartCenter.AppManagement;
using ixvevo.SmartCenter.AmsConfig;

namespace ixvevo.SmartCenter.AmsCollectionManager
{
    /// <summary>
    /// AmsSubsetManager manages collections that has ams entries i.e. an AmsCollection.
    /// It stores 2 subsets of an AmsCollection -- Visible and Invisible Subsets
    /// </summary>
    public class AmsSubsetManager
    {
        public ObservableCollection<AppManagementSetting> VisibleSettings { get; set; }

        public ObservableCollection<AppManagementSetting> InvisibleSettings { get; set; }

        public AmsSubsetManager(ObservableCollection<AppManagementSetting> coll)
        {
            VisibleSettings = GetSubset(coll, true);
            InvisibleSettings = GetSubset(coll, false);
        }

        /// <summary>
        /// Returns a subset i.e. either visible or invisible
        /// </summary>
        /// <param name="coll"></param>
        /// <param name="isVisible"></param>
        /// <returns></returns>
        private ObservableCollection<AppManagementSetting> GetSubset(ObservableCollection<AppManagementSetting> coll, bool isVisible)
        {
            ObservableCollection<AppManagementSetting> toReturn = new ObservableCollection<AppManagementSetting>();
           
            foreach (AppManagementSetting ams in coll)
            {
                // For external apps, a present file makes a hidden, not user-removed entry
                // visible, and a missing file hides it. For example, IsVisible false, file present
                // and UserDeleted false puts the entry in the shown list.
                if (ams.AmsType == AppType.ExternalApp)
                {
                    if (!ams.IsVisible && File.Exists(ams.AppPath) && !ams.UserDeleted)
                    {
                        ams.IsVisible = true;
                    }
                    else if(!File.Exists(ams.AppPath))
                    {
                        ams.IsVisible = false;
                    }
                }

                if (ams.IsVisible == isVisible)
                {
                    // A shown entry also needs its file to exist; otherwise it lands in neither
                    // list, which only a non-external app can reach.
                    if ((ams.IsVisible && File.Exists(ams.AppPath)) || (!ams.IsVisible))
                    {
                        toReturn.Add(ams);
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// index must lie between 0 and VisibleSettings.Count; an entry not in the hidden list
        /// stays put.
        /// </summary>
        public void MakeVisible(AppManagementSetting ams, int index)
        {
            if (InvisibleSettings.Contains(ams))
            {
                InvisibleSettings.Remove(ams);
                VisibleSettings.Insert(index, ams);
            }
        }

        public void MakeInvisible(AppManagementSetting ams)
        {
            if (VisibleSettings.Contains(ams))
            {
                VisibleSettings.Remove(ams);
                InvisibleSettings.Add(ams);
            }
        }
    }
}
