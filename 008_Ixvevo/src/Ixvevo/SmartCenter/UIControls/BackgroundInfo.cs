/*
 * Computes the shared pictures folder that the settings page scans and creates: the PUBLIC
 * environment variable, then Pictures, then a fixed subdirectory. With PUBLIC set to
 * C:\Users\Public, the path is C:\Users\Public\Pictures followed by that subdirectory.
 */
using System;
using System.IO;
using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace ixvevo.SmartCenter.UIControls
{
    class BackgroundInfo
    {
        const string subdirectory = "HP PelnoRex";
        /// <summary>
        /// Reads CommonPictures from the machine-wide Shell Folders key. On any exception the key
        /// is closed and set to null, so the later close is skipped and the initial value is
        /// returned.
        /// </summary>
        static string GetPublicPictureFolder()
        {
            RegistryKey hklmkey = Registry.LocalMachine;
            string publicMusicSharedFolder = string.Empty;
            try
            {
                hklmkey = hklmkey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\explorer\\Shell Folders");

                if (hklmkey != null)
                {
                    publicMusicSharedFolder = (string)hklmkey.GetValue("CommonPictures");
                }
            }
            catch (Exception )
            {
                if (hklmkey != null)
                {
                    hklmkey.Close();
                }
                hklmkey = null;
            }
            if (hklmkey != null)
            {
                hklmkey.Close();
            }
            return publicMusicSharedFolder;
        }
        public static string FolderPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("PUBLIC") 
                    + Path.DirectorySeparatorChar 
                    + "Pictures"
                    + Path.DirectorySeparatorChar
                    + subdirectory;
            }
        }
    }
}
