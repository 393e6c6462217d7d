using System;
using System.IO;
using System.Text;
using Ixvevo.PelnoRex.UI.Model.Lib;
using System.Xml.Serialization;
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// Writes TsAction responses as XML files into a per-app subfolder of the first message folder.
    /// That folder is below what the alert watcher looks at.
    /// </summary>
    public static class MessageResponseManager
    {
        public static void OnWritingMessage(TsAction action)
        {
            // Without an AppId there is no folder to write to, so nothing is written.
            if (action == null ||
                string.IsNullOrEmpty(action.AppId))
            {
                return;
            }

            string filePath = GetValidFileName(action.AppId);

            WriteData(filePath, action);
        }

        private static string GetValidFileName(string appId)
        {
            string actionDirectory = CreateAlertActionDirectory(appId);

            if (actionDirectory == null)
            {
                return null;
            }

            string appMessageDirectory = actionDirectory + Path.DirectorySeparatorChar;

            string fileName = Path.ChangeExtension(Path.GetRandomFileName(), MessageInfo.extension);
            string filePath = appMessageDirectory + fileName;

            // Draws random .xml names until one is unused in the app folder.
            while (File.Exists(filePath))
            {
                filePath = appMessageDirectory + Path.ChangeExtension(Path.GetRandomFileName(), MessageInfo.extension);
            }

            return filePath;
        }
        
        private static void WriteData(string filePath, TsAction action)
        {
            if (String.IsNullOrEmpty(filePath) ||
                action == null)
            {
                return;
            }

            // Only serialization and IO errors are swallowed. Others, such as access denied,
            // propagate to the caller.
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TsAction));
                    // Empty namespaces keep the xsi and xsd declarations out of the file.
                    xmlSerializer.Serialize(writer, action, new XmlSerializerNamespaces());

                    string message = writer.ToString();

                    // Overwrites the file and writes UTF-16, matching the utf-16 declaration that
                    // StringWriter puts in the XML.
                    using (StreamWriter stream = new StreamWriter(filePath, false, System.Text.Encoding.Unicode))
                    {
                        stream.Write(message);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
        }

        public static void WritingMessage(TsAction action)
        {
            OnWritingMessage(action);
        }
        
        //===========================================================
        // Creates the directory associated with the application
        // if one does not already exist.
        //===========================================================
        private static string CreateAlertActionDirectory(string appId)
        {
            // Requires at least one message folder, otherwise this throws
            // ArgumentOutOfRangeException.
            string msgDirectory = MessageInfo.MessageDirectories[0];

            if (!Directory.Exists(msgDirectory))
            {
                Directory.CreateDirectory(msgDirectory);
            }

            string appDirectory = msgDirectory + Path.DirectorySeparatorChar + appId;

            // An appId that resolves outside the message folder, for example through ".." or a
            // rooted path, gets null and no file. The trailing separator stops a sibling folder
            // sharing the same prefix from matching.
            string rootPath = Path.GetFullPath(msgDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string appPath = Path.GetFullPath(appDirectory);
            if (!appPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (!Directory.Exists(appDirectory))
            {
                Directory.CreateDirectory(appDirectory);
            }


            return appDirectory;
        }
    }
}
