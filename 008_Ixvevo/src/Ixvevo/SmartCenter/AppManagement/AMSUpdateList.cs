/*
 * Persists a list of update strings as a single XML file in a per-user local application-data
 * folder. AMSUpdateList derives from List<string>, so the XML root element is named after the
 * derived class. The static constructor only computes the paths. Serialize creates the folder on
 * demand, Deserialize returns null when nothing was saved or parsing fails, and
 * DeleteAMSUpdateListFile removes the file. All three methods swallow every error.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// The Serializable attribute affects only binary serialization; XmlSerializer does not need
    /// it.
    /// </summary>
    [Serializable]
    public class AMSUpdateList : List<string>
    {
    }

    public class AMSUpdateListSerializer
    {
        private static readonly string _amsUpdateListFilePath;
        private static readonly string _amsUpdateListFolderPath;
        private static readonly XmlSerializer _amsUpdateListSerializer = new XmlSerializer(typeof(AMSUpdateList));

        static AMSUpdateListSerializer()
        {
            string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localApplicationData = System.IO.Path.Combine(localApplicationData, ApplicationInfo.directory);
            _amsUpdateListFolderPath = System.IO.Path.Combine(localApplicationData, "UpdateList");
            // There is one fixed file, so each Serialize call replaces the previous list entirely.
            _amsUpdateListFilePath = System.IO.Path.Combine(_amsUpdateListFolderPath, "updateList.xml");
        }

        public static void Serialize(AMSUpdateList updateList)
        {
            try
            {
                // The folder is created here rather than in the static constructor, so it exists
                // only after something has been saved.
                if (!Directory.Exists(_amsUpdateListFolderPath))
                {
                    Directory.CreateDirectory(_amsUpdateListFolderPath);
                }
                // FileMode.Create truncates the old list before writing, and the text is written
                // as UTF-16.
                using (var fileWriter = new StreamWriter(File.Open(_amsUpdateListFilePath, FileMode.Create, FileAccess.Write, FileShare.Read),
                                                         System.Text.Encoding.Unicode))
                {
                    try
                    {
                        _amsUpdateListSerializer.Serialize(fileWriter, updateList);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null means there is no saved list or it is unreadable. A saved empty list comes back as
        /// an empty AMSUpdateList, not null.
        /// </summary>
        public static AMSUpdateList Deserialize()
        {
            try
            {
                if (System.IO.File.Exists(_amsUpdateListFilePath))
                {
                    using (var fileWriter = new StreamReader(File.Open(_amsUpdateListFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        try
                        {
                            var rc = (AMSUpdateList)_amsUpdateListSerializer.Deserialize(fileWriter);
                            return rc;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A missing file is not an error. After this call, Deserialize returns null until the next
        /// Serialize.
        /// </summary>
        public static void DeleteAMSUpdateListFile()
        {
            try
            {
                if (System.IO.File.Exists(_amsUpdateListFilePath))
                {
                    File.Delete(_amsUpdateListFilePath);
                }
            }
            catch
            {
            }
        }
    }
}
