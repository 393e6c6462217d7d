using System;
using System.IO;



namespace ixvevo.SmartCenter.Controls
{
    class BackgroundInfo
    {
        private const string subdirectory = "HP PelnoRex";

        /// <summary>
        /// Reads the machine-wide pictures folder from the registry. Gives an empty string when the
        /// key can't be opened or reading throws, and null when the key exists but has no such
        /// value.
        /// </summary>
        private static String GetPublicPictureFolder()
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
            string path = string.Empty;

            try
            {
                regKey = regKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\explorer\Shell Folders");
                if (regKey != null)
                {
                    path = (string)regKey.GetValue("CommonPictures");
                }
            }
            catch (Exception) 
            {
                regKey = null;
            }

            if (regKey != null)
            {
                regKey.Close();
            }

            return path;
        }

        /// <summary>
        /// Gets the specific path to the folder where shared background image files are stored on the computer.
        /// </summary>
        public static string FolderPath
        {
            get
            {
                // An unset PUBLIC variable adds nothing here, so the path then starts with the
                // separator.
                return System.Environment.GetEnvironmentVariable("PUBLIC") + Path.DirectorySeparatorChar + "Pictures" + Path.DirectorySeparatorChar + BackgroundInfo.subdirectory;
            }
        }

    }//end class BackgroundInfo
}//end namespace ixvevo.SmartCenter.Controls
