using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ixvevo.PelnoRex.UI.Model.Lib;
using System.Xml.Serialization;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// Some logic change about coding. In the past, when some app call writemessage on SmartletShared, this 
    /// kind of information will be written to xml file. we will delete old file first, then save to new one.
    /// It is pretty weird.
    /// </summary>
    internal class MessageInfo
    {
        public const string extension = ".xml";
        public const string subdirectory = "Messages";

        public static List<string> MessageDirectories
        { get; private set; }

        /// <summary>
        /// The list is built once per process. Every folder is created if missing, so later code
        /// can assume each listed folder exists.
        /// </summary>
        static MessageInfo()
        {
            GetDirectory();
        }

        //===========================================================
        // Supports multiple directories, but for now only one
        // exists.
        //===========================================================
        private static void GetDirectory()
        {
            if (MessageDirectories == null)
            {
                MessageDirectories = new List<string>();
            }

            string fullPath;

            foreach (string directory in new[] { ixvevo.SmartCenter.Lib.ApplicationInfo.directory })
            {
                // Each path is LocalApplicationData plus the directory name plus Messages. The
                // one directory is the shell's ApplicationInfo.directory, and MessageResponseManager
                // writes only under the first entry.
                fullPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                           Path.DirectorySeparatorChar + directory + Path.DirectorySeparatorChar + subdirectory;
                
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }

                MessageDirectories.Add(fullPath);
            }
        }
    }
}
