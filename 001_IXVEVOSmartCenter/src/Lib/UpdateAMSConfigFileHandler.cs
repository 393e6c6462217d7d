using System;
using ixvevo.SmartCenter;
using System.IO;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// This class watches the update settings folder and reports changed xml files
    /// </summary>
    public class UpdateAMSConfigFileHandler
    {
        /// <summary>
        /// Update Info
        /// </summary>
        /// <remarks>
        /// Holds the sub directory and the file extension to monitor
        /// </remarks>
        internal class UpdateInfo
        {
            /// <summary>
            /// Sub Directory Inside Configuration Directory to monitor the changes
            /// </summary>
            public const string subdirectory = "UpdateAppSettings";
            
            /// <summary>
            /// Extension to monitor the changes
            /// </summary>
            public const string extension = ".xml";
        }

        /// <summary>
        /// update config file event
        /// </summary>
        public event UpdateAMSConfigFile OnUpdateAMSConfigFile;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// constructor for the class
        /// </summary>
        public UpdateAMSConfigFileHandler()
        {
            string myDocuPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + Path.DirectorySeparatorChar + ApplicationInfo.directory
                + Path.DirectorySeparatorChar + UpdateInfo.subdirectory;
            //ensure directory exists 
            while (!Directory.Exists(myDocuPath))
            {
                if (File.Exists(myDocuPath))
                {
                    File.Delete(myDocuPath);
                }
                Directory.CreateDirectory(myDocuPath);
            }
            _watcher = new FileSystemWatcher();
            _watcher.Path = myDocuPath;
            _watcher.IncludeSubdirectories = false;
            _watcher.Filter = "*" + UpdateInfo.extension;
            // Only LastWrite is watched, so creating, renaming or deleting a file without a write
            // raises nothing; one save often raises several events.
            _watcher.NotifyFilter = NotifyFilters.LastWrite;
            _watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Disconnect config file watcher
        /// </summary>
        /// <remarks>
        /// Stop monitoring changes
        /// </remarks>
        public void Disconnect()
        {
            // Removing the handler with a new delegate works because delegate equality compares
            // the target and the method.
            _watcher.Changed -= new FileSystemEventHandler(_watcher_Changed);
            _watcher.Dispose();

        }

        /// <summary>
        /// called when other file or directory is changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">file system event arguments</param>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The handler runs on a watcher thread pool thread, and it is also called for files in
            // the folder as well as the folder itself.
            if (e.FullPath != string.Empty && OnUpdateAMSConfigFile != null)
            {
                OnUpdateAMSConfigFile(e.FullPath);
            }
        }
    }
}
