/*
 * Reads and writes AppManagementSetting objects and string lists as XML files in two machine-wide
 * folders, one for defaults and one for updates. The static constructor builds both folder paths
 * under the common application-data folder and creates the folders once, before any member runs.
 * Every save goes to a freshly generated GUID file name, so no earlier file is ever overwritten.
 * CopyAndRenameAppManagementSettingFile returns that new path, but Serialize does not. Errors are
 * absorbed: saves report nothing, and loads return null or an empty string.
 */
using System.IO;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Windows;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter.AmsConfig
{
    public class AppConfigSettingSerializer
    {
        /// <summary>
        /// The serializer is built once and reused, because constructing an XmlSerializer generates
        /// serialization code and is costly.
        /// </summary>
        private static readonly XmlSerializer _appManagementSettingSerializer = new XmlSerializer(typeof(AppManagementSetting));
        private static readonly string _defaultAppSettingsPath;
        private static readonly string _defaultGuidListFile;
        private static readonly string _updateAppSettingsPath;
        private static readonly string _updateGuidListFile;
        /// <summary>
        /// Both folders use the same list file name; only the folder tells the default list from
        /// the update list.
        /// </summary>
        private static string guidlistfile = "AppList.xml";
        static AppConfigSettingSerializer()
        {
            string privateData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            privateData = System.IO.Path.Combine(privateData, ApplicationInfo.directory);
            _updateAppSettingsPath = System.IO.Path.Combine(privateData, "UpdateAppSettings");
            _defaultAppSettingsPath = System.IO.Path.Combine(privateData, "DefaultAppSettings");
            _defaultGuidListFile = System.IO.Path.Combine(_defaultAppSettingsPath, guidlistfile);
            _updateGuidListFile = System.IO.Path.Combine(_updateAppSettingsPath, guidlistfile);
            // Creation failures are swallowed. Later reads then find no files, and writes fail
            // inside their own IOException catches.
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
            catch
            {
            }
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
        /// Copies originalFile to a new GUID-named .xml file in the default or update folder and
        /// returns that path. Returns an empty string when the source is missing or an IOException
        /// occurs. Other exceptions, such as access denial, are not caught and reach the caller.
        /// </summary>
        public static string CopyAndRenameAppManagementSettingFile(string originalFile, bool isDefault, bool deleteOriginal)
        {
            if (System.IO.File.Exists(originalFile))
            {
                try
                {
                    string path = GetSerializedFilePath(isDefault);
                    // File.Copy without overwrite cannot collide here, because the target name is
                    // a fresh GUID.
                    File.Copy(originalFile, path);
                    if (deleteOriginal)
                    {
                        // The original is deleted only after the copy has succeeded, so a failed
                        // copy never loses the source.
                        try
                        {
                            File.Delete(originalFile);
                        }
                        catch (IOException)
                        {
                            // The source is still in place, so the new copy is removed again.
                            File.Delete(path);
                            throw;
                        }
                    }
                    return path;
                }
                catch (IOException)
                {
                }
            }
            return string.Empty;
        }
        public static void Serialize(AppManagementSetting setting, bool isDefault)
        {
            string path = GetSerializedFilePath(isDefault);
            try
            {
                // FileMode.Create truncates any existing file, FileShare.Read lets readers open it
                // during the write, and Encoding.Unicode writes UTF-16 with a byte-order mark.
                using (var fileWriter = new StreamWriter(File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read),
                                                         System.Text.Encoding.Unicode))
                {
                    try
                    {
                        // An InvalidOperationException means the object could not be serialized.
                        // It is ignored, and whatever was already written stays on disk.
                        _appManagementSettingSerializer.Serialize(fileWriter, setting);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Returns null for a missing file, an IO error, or XML that does not match
        /// AppManagementSetting, so callers must null-check the result.
        /// </summary>
        public static AppManagementSetting Deserialize(string filepath)
        {
            try
            {
                if (System.IO.File.Exists(filepath))
                {
                    // FileShare.ReadWrite allows the read while another stream holds the file open
                    // for writing. StreamReader detects the UTF-16 byte-order mark that Serialize
                    // writes.
                    using (var fileWriter = new StreamReader(File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        try
                        {
                            var rc = (AppManagementSetting)_appManagementSettingSerializer.Deserialize(fileWriter);
                            return rc;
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
        /// Reads an XML list of strings, such as the AppList.xml files. Returns null, not an empty
        /// list, when the file is missing or cannot be parsed.
        /// </summary>
        public static List<string> GetGuidApplicationList(string filePath)
        {
            List<string> applicationList = null;
            if (File.Exists(filePath))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(List<string>));
                    using (var fileWriter = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        if (serializer != null)
                        {
                            applicationList = (List<string>)serializer.Deserialize(fileWriter);
                        }
                    }
                }
                catch
                {
                }
            }
            return applicationList;
        }

        /// <summary>
        /// Every call produces a new random name of the form folder\guid.xml, so two calls never
        /// return the same path.
        /// </summary>
        private static string GetSerializedFilePath(bool isDefault)
        {
            Guid guid = Guid.NewGuid();
            string filePath = String.Empty;
            if (isDefault)
            {
                filePath = System.IO.Path.Combine(_defaultAppSettingsPath, guid.ToString());
            }
            else
            {
                filePath = System.IO.Path.Combine(_updateAppSettingsPath, guid.ToString());
            }
            filePath += ".xml";
            return filePath;
        }
    }
}
