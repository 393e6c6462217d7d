using ixvevo.SmartCenter.AppManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace RegisterSmartCenterApp
{
    class Program
    {
        private static string _defaultAppSettingsPath;
        private static string _updateAppSettingsPath;

        static void Main(string[] args)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path = Path.Combine(path, ApplicationInfo.directory);

            _updateAppSettingsPath = System.IO.Path.Combine(path, "UpdateAppSettings");
            _defaultAppSettingsPath = System.IO.Path.Combine(path, "DefaultAppSettings");

            try
            {
                // Each store must be a directory; a stray file with the same name is deleted so
                // the directory can be created. Any failure here is ignored and surfaces later as
                // an IO error.
                if (!System.IO.Directory.Exists(_updateAppSettingsPath))
                {
                    if (System.IO.File.Exists(_updateAppSettingsPath))
                    {
                        System.IO.File.Delete(_updateAppSettingsPath);
                    }
                    System.IO.Directory.CreateDirectory(_updateAppSettingsPath);
                }
                if (!System.IO.Directory.Exists(_defaultAppSettingsPath))
                {
                    if (System.IO.File.Exists(_defaultAppSettingsPath))
                    {
                        System.IO.File.Delete(_defaultAppSettingsPath);
                    }
                    System.IO.Directory.CreateDirectory(_defaultAppSettingsPath);
                }
            }
            catch { /* don't worry about it */ }

            // RegisterSmartCenterApp.exe [updateconfig | defaultconfig] tiledefinitionfile.xml 

            if (args != null)
            {
                // Every command needs two arguments; with fewer, or when a command fails, control
                // falls through to the help check and then the failure exit.
                if (args.Length > 1)
                {
                    if (
                        (args[0].ToLower() == "updateconfig")
                        || (args[0].ToLower() == "defaultconfig")
                        )
                    {
                        // Safe only because the string was just checked against the two names; the
                        // case-insensitive parse maps "updateconfig" to UpdateConfig.
                        StoreKind store = (StoreKind)Enum.Parse(typeof(StoreKind), args[0], true);
                        string storeFile;
                        // An existing definition with the same AppId is removed before copying, so
                        // a store holds at most one file per AppId; the old GUID name is not
                        // reused and the replacement gets a new one.
                        if (DoesAppSettingAlreadyExist(args[1], store, out storeFile))
                        {
                            System.IO.File.Delete(storeFile);
                            RemoveAppGuidFromList(store, storeFile);
                            // On an update the old file is already deleted, so a failed copy here
                            // leaves the AppId unregistered and falls through to exit code 1.
                            if (CopyAndRenameAppManagementSettingFile(args[1], store, false) != string.Empty)
                            {
                                Environment.ExitCode = 0;
                                Console.WriteLine(String.Format("RegisterSmartCenterApp Successful!", Environment.NewLine));
                                return;
                            }
                        }
                        else if (CopyAndRenameAppManagementSettingFile(args[1], store, false) != string.Empty)
                        {
                            Environment.ExitCode = 0;
                            Console.WriteLine(String.Format("RegisterSmartCenterApp Successful!", Environment.NewLine));
                            return;
                        }
                    }
                    else if (args[0].ToLower() == "delete")
                    {
                        string storeFile;
                        // Delete searches the update store first and removes only the first match;
                        // the default store is searched only when the update store has none.
                        if (DoesAppSettingAlreadyExist(args[1], StoreKind.UpdateConfig, out storeFile))
                        {
                            System.IO.File.Delete(storeFile);
                            Environment.ExitCode = 0;
                            Console.WriteLine(String.Format("RegisterSmartCenterApp Successful! Deleted {0}", storeFile));
                            return;
                        }
                        else if (DoesAppSettingAlreadyExist(args[1], StoreKind.DefaultConfig, out storeFile))
                        {
                            System.IO.File.Delete(storeFile);
                            Environment.ExitCode = 0;
                            Console.WriteLine(String.Format("RegisterSmartCenterApp Successful! Deleted {0}", storeFile));
                            return;
                        }
                    }
                    else if (args[0].ToLower() == "purgestore")
                    {
                        // arg[1] needs to be "updateconfig" or "defaultconfig"
                        bool storeOkay = false;
                        if (args[1].ToLower() == "updateconfig")
                        {
                            storeOkay = true;
                        }
                        if (args[1].ToLower() == "defaultconfig")
                        {
                            storeOkay = true;
                        }
                        if (storeOkay)
                        {
                            StoreKind store = (StoreKind)Enum.Parse(typeof(StoreKind), args[1], true);
                            if (store == StoreKind.DefaultConfig)
                            {
                                Guid dirGuid = Guid.NewGuid();
                                string backupDir = String.Format("{0} {1} {2}", GetStorePath(store), "Backup", dirGuid.ToString());
                                // The store folder is renamed rather than deleted, so the purged
                                // default store survives beside the new one as "<store> Backup
                                // <guid>"; the fresh GUID keeps repeated purges from colliding
                                // with an earlier backup folder.
                                System.IO.Directory.Move(GetStorePath(store), backupDir);

                                // After the move the default store path no longer exists, so this
                                // recreates it empty; a plain file at that path is removed first
                                // because CreateDirectory cannot replace a file.
                                if (!System.IO.Directory.Exists(_defaultAppSettingsPath))
                                {
                                    if (System.IO.File.Exists(_defaultAppSettingsPath))
                                    {
                                        System.IO.File.Delete(_defaultAppSettingsPath);
                                    }
                                    System.IO.Directory.CreateDirectory(_defaultAppSettingsPath);
                                }
                            }
                            else
                            {
                                // delete the applist.xml file
                                System.IO.File.Delete(GetApplistFile(store));

                                // delete all files in the store directory
                                string[] xmlfiles = System.IO.Directory.GetFiles(GetStorePath(store));
                                foreach (string xmlfile in xmlfiles)
                                {
                                    System.IO.File.Delete(xmlfile);
                                }
                            }

                            Environment.ExitCode = 0;
                            Console.WriteLine(String.Format("RegisterSmartCenterApp Successful! Purged {0}", store));
                            return;
                        }
                    }
                }
                {
                    bool showHelp = false;
                    // Any single argument other than a help word, or a failed two-argument
                    // command, skips help and ends with exit code 1.
                    if (args.Length > 0)
                    {
                        if ((args[0].ToLower() == "help") || (args[0].ToLower() == "usage") || (args[0].ToLower() == "-?") || (args[0].ToLower() == "/?"))
                        {
                            showHelp = true;
                        }
                    }
                    if (args.Length == 0)
                    {
                        showHelp = true;
                    }

                    if (showHelp)
                    {
                        Console.WriteLine("");
                        Console.WriteLine("Usage:");
                        Console.WriteLine("RegisterSmartCenterApp.exe [updateconfig | delete] TileDefinitionFile.xml");
                        Console.WriteLine("");
                        Console.WriteLine("RegisterSmartCenterApp.exe [defaultconfig] TileDefinitionFile.xml");
                        Console.WriteLine("RegisterSmartCenterApp.exe [purgestore] [updateconfig | defaultconfig]");
                        Console.WriteLine("");
                        Console.WriteLine("purgestore updateconfig will delete all tile definition files in the updateconfig store.");
                        Console.WriteLine("This operation is irreversible! USE WITH CAUTION!");
                        Console.WriteLine("");
                        Console.WriteLine("purgestore defaultconfig will backup the existing defaultconfig store");
                        Console.WriteLine("and then create a new, empty defaultconfig store.");
                        Console.WriteLine("");

                        Environment.ExitCode = 0;
                        return;
                    }
                }
            }

            {
                // something went wrong
                Console.WriteLine(String.Format("RegisterSmartCenterApp not successful...", Environment.NewLine));
                Environment.ExitCode = 1;
            }
        }

        public enum StoreKind
        {
            DefaultConfig,
            UpdateConfig
        }

        /// <summary>
        /// Returns true and the matching store path when a store file has the same AppId as
        /// originalFile; otherwise storeFile is string.Empty.
        /// </summary>
        public static bool DoesAppSettingAlreadyExist(string originalFile, StoreKind store, out string storeFile)
        {
            // If the source file cannot be read as a setting, this yields null and the method
            // reports no match with an empty storeFile.
            AppManagementSetting originalSetting = AppConfigSettingSerializer.Deserialize(originalFile);
            if (originalSetting != null)
            {
                // this strategy assumes that all files in the store are .xml files of the correct format
                // if someone adds a file to the store that's xml but not the right format,this probably won't work
                string[] xmlfiles = System.IO.Directory.GetFiles(GetStorePath(store), "*.xml");
                foreach (string xmlfile in xmlfiles)
                {
                    var newSetting = AppConfigSettingSerializer.Deserialize(xmlfile);

                    if ((newSetting != null) && (newSetting.AppId == originalSetting.AppId))
                    {
                        storeFile = xmlfile;
                        return true;
                    }
                }
            }

            storeFile = string.Empty;
            return false;
        }

        /// <summary>
        /// Copies originalFile into the store under "&lt;new guid&gt;.xml" and records it in the
        /// index; returns the new path, or string.Empty when the source is missing or the copy
        /// fails.
        /// </summary>
        public static string CopyAndRenameAppManagementSettingFile(string originalFile, StoreKind store, bool deleteOriginal)
        {
            if (System.IO.File.Exists(originalFile))
            {
                try
                {
                    string newFile = GetSerializedFilePath(store);
                    // File.Copy without overwrite throws IOException if the target exists, which
                    // the fresh GUID name makes unlikely; that exception is swallowed below and
                    // the caller sees string.Empty.
                    System.IO.File.Copy(originalFile, newFile);
                    if (deleteOriginal)
                    {
                        System.IO.File.Delete(originalFile);
                    }
                    Console.WriteLine(String.Format("Registered xml file: \n{0} , {1}", originalFile, System.IO.Path.GetFileNameWithoutExtension(newFile)));
                    // The index entry is the full path of the new file, not a bare GUID; the
                    // return value is ignored, so a failed index write still reports success.
                    AddAppGuidToList(store, newFile);
                    return newFile;
                }
                catch (System.IO.IOException)
                {
                }
            }
            else
            {
                Console.WriteLine(String.Format("File does not exist: {0}", originalFile));
            }
            return string.Empty;
        }

        private static void RemoveAppGuidFromList(StoreKind store, string appGuid)
        {
            string path = GetApplistFile(store);
            if (!System.IO.File.Exists(path))
            {
                return;
            }
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<string>));
            try
            {
                List<string> appIds;
                using (StreamReader sr = new StreamReader(System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
                using (XmlReader xr = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    appIds = (List<string>)xmlSerializer.Deserialize(xr);
                }
                if ((appIds != null) && (appIds.RemoveAll(s => string.Equals(s, appGuid, StringComparison.OrdinalIgnoreCase)) > 0))
                {
                    using (StreamWriter sw = new StreamWriter(System.IO.File.Open(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read), Encoding.Unicode))
                    {
                        xmlSerializer.Serialize(sw, appIds);
                    }
                }
            }
            catch { }
        }

        private static string GetStorePath(StoreKind store)
        {
            if(store == StoreKind.DefaultConfig)
                return _defaultAppSettingsPath;
            return _updateAppSettingsPath;
        }

        /// <summary>
        /// Builds "&lt;store&gt;\&lt;guid&gt;.xml", e.g. a GUID of 3f2a…c1 gives
        /// DefaultAppSettings\3f2a…c1.xml.
        /// </summary>
        private static string GetSerializedFilePath(StoreKind store)
        {
            Guid g = Guid.NewGuid();
            string path = string.Empty;
            if (store == StoreKind.DefaultConfig)
            {
                path = System.IO.Path.Combine(_defaultAppSettingsPath, g.ToString());
            }
            else
            {
                path = System.IO.Path.Combine(_updateAppSettingsPath, g.ToString());
            }
            path += ".xml";

            return path;
        }

        private static string GetApplistFile(StoreKind store)
        {
            string path = string.Empty;
            if (store == StoreKind.DefaultConfig)
            {
                path = System.IO.Path.Combine(_defaultAppSettingsPath, "AppList.xml");
            }
            else
            {
                path = System.IO.Path.Combine(_updateAppSettingsPath, "AppList.xml");
            }

            return path;
        }

        /// <summary>
        /// Appends one entry to the store's AppList.xml, a serialized List&lt;string&gt;; an
        /// unreadable or missing index is treated as empty, so a corrupt index is replaced with
        /// only the new entry.
        /// </summary>
        private static bool AddAppGuidToList(StoreKind store, string appGuid)
        {
            string path = GetApplistFile(store);

            List<string> appIds = null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<string>));

            if (System.IO.File.Exists(path))
            {
                try
                {
                    // ReadWrite sharing lets the index be read while another process has it open
                    // for writing.
                    using (StreamReader sr = new StreamReader(System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
                    {
                        if (xmlSerializer != null)
                        {
                            // DTDs and external resolution are disabled so the index file cannot
                            // pull in outside content while parsing.
                            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                            using (XmlReader xr = XmlReader.Create(sr, readerSettings))
                            {
                                appIds = (List<string>)xmlSerializer.Deserialize(xr);
                            }
                        }
                    }
                }
                catch { /* if we fail here, don't sweat it, appIds is already null */ }
            }

            if (appIds == null)
            {
                appIds = new List<string>();
            }

            if (appIds != null)
            {
                appIds.Add(appGuid);
                try
                {
                    // FileMode.Create truncates the index and rewrites the whole list in UTF-16.
                    using (StreamWriter sw = new StreamWriter(System.IO.File.Open(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read), Encoding.Unicode))
                    {
                        if (xmlSerializer != null)
                        {
                            xmlSerializer.Serialize(sw, appIds);
                        }
                    }
                    return true;
                }
                catch { }
            }

            return false;
        }
    }
}
