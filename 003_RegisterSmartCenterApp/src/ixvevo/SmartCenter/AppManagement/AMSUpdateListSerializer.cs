/*
 * Keeps a per-user list of pending update strings in updateList.xml under the local application
 * data root, with calls to save, load and delete it. Unlike the settings serializer, it creates
 * the folder only when saving and overwrites one fixed file each time. All I/O and serializer
 * errors are swallowed: saving and deleting fail silently and loading returns null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using RegisterSmartCenterApp;

namespace ixvevo.SmartCenter.AppManagement
{
    /// <summary>
    /// A named subclass, so XmlSerializer writes an AMSUpdateList root element instead of
    /// ArrayOfString.
    /// </summary>
    [Serializable]
    public class AMSUpdateList : List<string>
    {

    }

    public class AMSUpdateListSerializer
    {
        private static readonly string _amsUpdateListFilePath;

        private static readonly string _amsUpdateListFolderPath;

        private static readonly XmlSerializer _amsUpdateListSerializer;

        static AMSUpdateListSerializer()
        {
            _amsUpdateListSerializer = new XmlSerializer(typeof(AMSUpdateList));

            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            folderPath = Path.Combine(folderPath, ApplicationInfo.directory);

            _amsUpdateListFolderPath = Path.Combine(folderPath, "UpdateList");
            _amsUpdateListFilePath = Path.Combine(_amsUpdateListFolderPath, "updateList.xml");
        }

        /// <summary>
        /// Creates the folder on the first save; FileMode.Create replaces any earlier list, so the
        /// whole list must be passed each time.
        /// </summary>
        public static void Serialize(AMSUpdateList updateList)
        {
            try
            {
                if (!Directory.Exists(_amsUpdateListFolderPath))
                {
                    Directory.CreateDirectory(_amsUpdateListFolderPath);
                }

                using (StreamWriter output = new StreamWriter(File.Open(_amsUpdateListFilePath,
            FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.Unicode))
                {
                    try
                    {
                        _amsUpdateListSerializer.Serialize(output, updateList);
                    }
                    catch (InvalidOperationException)
                    { }

                }
            }
            catch 
            { }
        }

        /// <summary>
        /// Returns null both when no list was ever saved and when reading fails, so callers see the
        /// two cases alike.
        /// </summary>
        public static AMSUpdateList Deserialize()
        {
            try
            {
                if (File.Exists(_amsUpdateListFilePath))
                {
                    using (StreamReader input = new StreamReader(File.Open(_amsUpdateListFilePath,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        try
                        {
                            AMSUpdateList list
                                = (AMSUpdateList)_amsUpdateListSerializer.Deserialize(input);
                            return list;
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
        /// Does nothing when no file exists; a failed delete leaves the old list in place and
        /// reports no error.
        /// </summary>
        public static void DeleteAMSUpdateListFile()
        {
            try
            {
                if (File.Exists(_amsUpdateListFilePath))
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
