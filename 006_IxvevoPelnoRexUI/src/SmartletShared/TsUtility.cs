using System;
using System.IO;
using System.Text;
using System.Windows.Threading;
using System.Xml.Serialization;
using Ixvevo.PelnoRex.UI.Controls.MediaSmartlet;

namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// File and timing helpers shared by the shell and the smartlets.
    /// </summary>
    public static class TsUtility
    {
        private const string SmartletFolderName = "Smartlets";
        private const string SmartletExtension = ".smartlet";
        private const string ResourceExtension = ".res";

        /// <summary>
        /// The user's smartlet folder, LocalApplicationData\&lt;shell folder&gt;\Smartlets; it is
        /// created when missing.
        /// </summary>
        public static string SmartletPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                       ixvevo.SmartCenter.Lib.ApplicationInfo.directory,
                                       SmartletFolderName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Resolves a path against root; a rooted path stays as it is, and a null or empty one is
        /// returned unchanged. FileName, SmartletFilePath, DirectoryName, FileOrDirectory and
        /// ReturnEmptyIfNotExist look at the disk and give empty when nothing is there (DirectoryName
        /// gives the folder of the path); the other types give the full path either way. A path
        /// that cannot be a file name gives empty.
        /// </summary>
        public static string ConvertToFullPath(string root, string path, ReturnType returnType)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            string fullPath;
            try
            {
                fullPath = Path.GetFullPath(Path.Combine(root, path));
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
            catch (NotSupportedException)
            {
                return string.Empty;
            }
            catch (PathTooLongException)
            {
                return string.Empty;
            }

            switch (returnType)
            {
                case ReturnType.FileName:
                case ReturnType.SmartletFilePath:
                    return File.Exists(fullPath) ? fullPath : string.Empty;
                case ReturnType.DirectoryName:
                    string directory = Path.GetDirectoryName(fullPath);
                    return Directory.Exists(directory) ? directory : string.Empty;
                case ReturnType.FileOrDirectory:
                case ReturnType.ReturnEmptyIfNotExist:
                    return File.Exists(fullPath) || Directory.Exists(fullPath) ? fullPath : string.Empty;
                default:
                    return fullPath;
            }
        }

        /// <summary>
        /// Deletes a file if it is there. A null name, or a file that cannot be deleted, is
        /// skipped.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return;
            }
            try
            {
                File.Delete(fileName);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Deletes a folder and everything in it if it is there; one that cannot be deleted is
        /// skipped.
        /// </summary>
        public static void DeleteFolder(string folderName)
        {
            if (string.IsNullOrEmpty(folderName) || !Directory.Exists(folderName))
            {
                return;
            }
            try
            {
                Directory.Delete(folderName, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Runs the action once, after the delay, on the calling thread's dispatcher.
        /// </summary>
        public static void DelayExecute(double milliseconds, Action action)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        /// <summary>
        /// Writes an object as XML (UTF-16, without the xsi and xsd declarations), replacing the
        /// file.
        /// </summary>
        public static void SerializeObject(string fileName, object value)
        {
            using (var writer = new StreamWriter(fileName, false, Encoding.Unicode))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value, new XmlSerializerNamespaces());
            }
        }

        /// <summary>
        /// Reads an object of type T from its XML text.
        /// </summary>
        public static T CreateObjectFromString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Adds a smartlet: its resources go to a resource file and its settings to a new
        /// .smartlet file in the smartlet folder, where the smartlet manager picks it up. The
        /// settings are written under a .smartletx name first and then renamed, so the manager
        /// never reads a half-written file. Returns the .smartlet file, or null when it could not
        /// be written.
        /// </summary>
        public static string RegisterSmartlet(SmartletSetting config, ExternalResource resources)
        {
            string baseName = Path.Combine(SmartletPath(), Guid.NewGuid().ToString());
            string smartletFile = baseName + SmartletExtension;
            string tempFile = smartletFile + "x";
            try
            {
                if (resources != null)
                {
                    config.ResFile = baseName + ResourceExtension;
                    resources.Save(config.ResFile);
                }
                SerializeObject(tempFile, config);
                File.Move(tempFile, smartletFile);
                return smartletFile;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
