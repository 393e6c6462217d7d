namespace ixvevo.SmartCenter.Lib
{
    public class FolderInfo
    {
        /// <summary>
        /// All three paths are read once, when FolderInfo is first used, and are kept for the life
        /// of the process.
        /// </summary>
        static FolderInfo()
        {
            programFiles = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILES);
            programFilesx86 = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILESX86);
            programFilesx64 = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILESX64);
        }
        const string directory = @"\MellaDor\PelnoRex";
        const string smartCenter = @"\SmartCenter";
        const string browser = @"\Browser";
        const string rss = @"\Rss";
        static string programFiles = null;
        static string programFilesx86 = null;
        static string programFilesx64 = null;

        public static string ProgramFiles
        {
            get
            {
                return programFiles;
            }
        }

        public static string ProgramFilesx86
        {
            get
            {
                return programFilesx86;
            }
        }

        public static string ProgramFilesx64
        {
            get
            {
                return programFilesx64;
            }
        }
        /// <summary>
        /// folder where EA are installed
        /// </summary>
        /// <remarks>
        /// i.e Program Files (x86) Folder + \MellaDor\PelnoRex
        /// </remarks>
        public static string Directory
        {
            get
            {
                // Only the x86 folder is used for the install paths, so on a 32-bit system they
                // rely on that known folder returning the plain Program Files path.
                return programFilesx86+directory;
            }
        }


        /// <summary>
        /// folder where SMartCenter is installed
        /// </summary>
        /// <remarks>
        /// Is the SmartCenter subdirectory of standard PelnoRex installation directory
        /// i.e Program Files (x86) Folder + \MellaDor\PelnoRex + \SmartCenter
        /// </remarks>
        
        public static string SmartCenter
        {
            get
            {
                return programFilesx86 + @"\MellaDor\PelnoRex\SmartCenter";
            }
        }

        /// <summary>
        /// folder where Browser is installed
        /// </summary>
        /// <remarks>
        /// Is the Browser subdirectory of standard PelnoRex installation directory
        /// i.e Program Files (x86) Folder + \MellaDor\PelnoRex + \Browser
        /// </remarks>
        public static string Browser
        {
            get
            {
                return programFilesx86 + @"\MellaDor\PelnoRex\Browser";
            }
        }

        /// <summary>
        /// folder where RSS is installed
        /// </summary>
        /// <remarks>
        /// Is the Rss subdirectory of standard PelnoRex installation directory
        /// i.e Program Files (x86) Folder + \MellaDor\PelnoRex + \Rss
        /// </remarks>
        public static string Rss
        {
            get
            {
                return programFilesx86 + @"\MellaDor\PelnoRex\Rss";
            }
        }
    }

    class FileNameInfo
    {
        const string rss = @"MyRss.exe";
        const string browser = @"Browser.exe";
       
        public static string RssApp
        {
            // If the x86 lookup fails, the path is built on an empty string, giving
            // "\MellaDor\PelnoRex\Rss\MyRss.exe".
            get { return FolderInfo.Rss + @"\" + rss; }
        }

        public static string BrowserApp
        {
            get { return FolderInfo.Browser + @"\" + browser; }
        }
    }
}
