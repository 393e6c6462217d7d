/*
 * Saves and loads AppManagementSetting objects as XML files in two folders under the all-users
 * application data root, DefaultAppSettings and UpdateAppSettings, each with an AppList.xml of app
 * ID strings. The static constructor builds one shared XmlSerializer and all paths, and tries to
 * create both folders before any other member runs. Every save goes to a newly generated GUID file
 * name, so saved files are never overwritten. Reads return null instead of throwing when a file is
 * missing or unreadable.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using RegisterSmartCenterApp;

namespace ixvevo.SmartCenter.AppManagement
{
    public class AppConfigSettingSerializer
    {
        /// <summary>
        /// Built once because creating an XmlSerializer is costly; Serialize and Deserialize share
        /// it.
        /// </summary>
        private static readonly XmlSerializer _appManagementSettingSerializer;

        private static readonly string _defaultAppSettingsPath;

        private static readonly string _defaultGuidListFile;

        private static readonly string _updateAppSettingsPath;

        private static readonly string _updateGuidListFile;

        private static string guidlistfile = "AppList.xml";

        static AppConfigSettingSerializer()
        {
            _appManagementSettingSerializer = new XmlSerializer(typeof(AppManagementSetting));

            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            folderPath = Path.Combine(folderPath, ApplicationInfo.directory);

            _updateAppSettingsPath = Path.Combine(folderPath, "UpdateAppSettings");

            _defaultAppSettingsPath = Path.Combine(folderPath, "DefaultAppSettings");
            _defaultGuidListFile = Path.Combine(_defaultAppSettingsPath, guidlistfile);
            _updateGuidListFile = Path.Combine(_updateAppSettingsPath, guidlistfile);

            // Folder creation failures are swallowed so the type still initializes; later writes
            // into a missing folder throw DirectoryNotFoundException, an IOException the methods
            // below catch.
            try
            {
                if (!Directory.Exists(_updateAppSettingsPath))
                {
                    Directory.CreateDirectory(_updateAppSettingsPath);
                }

                if (!Directory.Exists(_defaultAppSettingsPath))
                {
                    Directory.CreateDirectory(_defaultAppSettingsPath);
                }
            }
            catch { }
        }

        public static string DefaultGuidListFile
        {
            get
            {
                return _defaultGuidListFile;
            }
        }

        public static string UpdateGuidListFile
        {
            get
            {
                return _updateGuidListFile;
            }
        }

        public static string DefaultAppSettingsPath
        {
            get
            {
                return _defaultAppSettingsPath;
            }
        }

        public static string UpdateAppSettingsPath
        {
            get
            {
                return _updateAppSettingsPath;
            }
        }

        /// <summary>
        /// 1. Get a new file name for the setting file using Guid.
        /// 2. Copy the original file to the new file.
        /// 3. Delete the original file if necessary.
        /// 4. Return the file name.
        /// </summary>
        /// <param name="originalFile"></param>
        /// <param name="isDefault"></param>
        /// <param name="deleteOriginal">true to delete the ordinal setting file if copy is successed.</param>
        /// <returns></returns>
        public static string CopyAndRenameAppManagementSettingFile(string originalFile, bool isDefault, bool deleteOriginal)
        {
            // Returns the new file's path, or String.Empty when originalFile is missing or an
            // IOException occurs. The GUID-based target does not exist yet, so File.Copy without
            // overwrite does not collide. If the delete fails after a good copy, the copy is removed
            // again and String.Empty is returned; UnauthorizedAccessException is not an IOException
            // and propagates.
            if (File.Exists(originalFile))
            {
                try
                {
                    string extFilePath = GetSerializedFilePath(isDefault);
                    File.Copy(originalFile, extFilePath);
                    if (deleteOriginal)
                    {
                        try
                        {
                            File.Delete(originalFile);
                        }
                        catch (IOException)
                        {
                            // The source is still in place, so the new copy is removed again.
                            File.Delete(extFilePath);
                            throw;
                        }
                    }
                    return extFilePath;
                }
                catch (IOException)
                {                    
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Writes the setting as UTF-16 text to a new GUID-named file in the default or update
        /// folder on every call. The path is not returned and I/O or serializer errors are
        /// swallowed, so the caller cannot tell where it went or whether it worked.
        /// </summary>
        public static void Serialize(AppManagementSetting setting, bool isDefault)
        {
            string settingFile = GetSerializedFilePath(isDefault);
            
            try
            {
                using (StreamWriter output = new StreamWriter(File.Open(settingFile,
                    FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.Unicode))
                {
                    try
                    {
                        _appManagementSettingSerializer.Serialize(output, setting);
                    }
                    catch (InvalidOperationException)
                    { }

                }
            }
            catch (IOException)
            { }
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be opened, or holds XML that does not
        /// match AppManagementSetting, which XmlSerializer reports as InvalidOperationException.
        /// FileShare.ReadWrite lets the read proceed while another writer has the file open, and
        /// StreamReader detects the UTF-16 byte order mark that Serialize writes.
        /// </summary>
        public static AppManagementSetting Deserialize(string filepath)
        {
            try
            {
                if (File.Exists(filepath))
                {
                    using (StreamReader input = new StreamReader(File.Open(filepath,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        try
                        {
                            AppManagementSetting setting
                                = (AppManagementSetting)_appManagementSettingSerializer.Deserialize(input);
                            return setting;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }
            catch (IOException)
            {
            }

            return null;
        }

        /// <summary>
        /// Reads the XmlSerializer form of a List&lt;string&gt;, an ArrayOfString root with string
        /// elements. Returns null, not an empty list, when the file is missing or any error occurs,
        /// so callers must check for null.
        /// </summary>
        public static List<string> GetGuidApplicationList(string filePath)
        {
            List<string> list = null;

            if (File.Exists(filePath))
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(List<string>));
                    using (StreamReader sr = new StreamReader(File.Open(filePath,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        if (ser != null)
                        {
                            list = (List<string>)ser.Deserialize(sr);
                        }
                    }

                }
                catch { }
            }

            return list;
        }

        /// <summary>
        /// Builds a path such as DefaultAppSettings\&lt;guid&gt;.xml or
        /// UpdateAppSettings\&lt;guid&gt;.xml from a new Guid in its 36-character hyphenated form,
        /// so two calls practically never give the same name.
        /// </summary>
        private static string GetSerializedFilePath(bool isDefault)
        {
            Guid guid = Guid.NewGuid();
            string fileName = string.Empty;
            if (isDefault)
            {
                fileName = Path.Combine(_defaultAppSettingsPath, guid.ToString());
            }
            else
            {
                fileName = Path.Combine(_updateAppSettingsPath, guid.ToString());
            }
            fileName += ".xml";
            return fileName;
        }
    }
}
