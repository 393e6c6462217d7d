using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;

namespace ixvevo.SmartCenter.Lib
{
    public class FolderPathHelper
    {
        private static string _programFiles = null;
        private static string _programFilesx86 = null;
        private static string _programFilesx64 = null;

        public enum FolderId:uint
        {
            NONE = 0,
            PROGRAM_FILESX64 = 1,
            PROGRAM_FILESX86 = 2,
            PROGRAM_FILES    = 3
        }
        private enum KFFlag : uint
        {
            KF_FLAG_DEFAULT_PATH = 0x00000400,
            KF_FLAG_DEFAULT_CREATE = 0x00008000,
            KF_FLAG_DEFAULT_INIT = 0x00000800
        }



        static class Win32KnownFolderId
        {
            public static readonly Guid KNOWNFOLDERID_PROGRAMFILESX86     =  new Guid("{7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E}");
            public static readonly Guid KNOWNFOLDERID_PROGRAMFILESX64     =  new Guid("{6D809377-6AF0-444b-8957-A3773F02200E}");
            public static readonly Guid KNOWNFOLDERID_PROGRAMFILES        = new Guid("{905e63b6-c1bf-494e-b29c-65b732d3d21a}");
        }

        private const string Program_Files = @"Program Files";
        private const string Environment_Key = @"System\CurrentControlSet\Control\Session Manager\Environment";
        private const string Processor_Variable = "PROCESSOR_ARCHITECTURE";
        private const string X64_Processor = "amd64";
        private const string System_Drive_Env = @"%SystemDrive%";
        /// <summary>
        /// Computed once when the class loads, for example "C:\Program Files"; this is the fallback
        /// for every x64 lookup.
        /// </summary>
        private static string X64_Program_Files_Path = Environment.ExpandEnvironmentVariables(System_Drive_Env) + @"\Program Files";



        /// <summary>
        /// Retrieves the path of a known folder
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetKnownFolderPath(
                                        ref Guid rfid, uint dwFlags, IntPtr hToken,
                                        out IntPtr pszPath);

        [DllImport("kernel32.dll")]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr OldValue);

        [DllImport("kernel32.dll")]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr OldValue);

        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr pv);
        /// <summary>
        /// Retrieves a special folder path 
        /// </summary>
        /// <param name="folder">The folder to be retrieved</param>
        /// <returns>The folder path</returns>
        public static string GetSpecialFolderPath(FolderId folder)
        {
            string folderpath = string.Empty;

            
                // The cached fields are never assigned, so every call queries the system again; an
                // unknown FolderId returns an empty string.
                switch (folder)
                {
                    case FolderId.PROGRAM_FILES:
                        if (string.IsNullOrEmpty(_programFiles))
                        {
                            // A 32-bit process on 64-bit Windows gets the x86 folder from the
                            // PROGRAM_FILES known folder, so the x64 path is built on purpose.
                            if (IsProcessorX64())
                            {
                                folderpath = GetX64ProgramFilesPath();
                            }
                            else
                                folderpath = GetPath(Win32KnownFolderId.KNOWNFOLDERID_PROGRAMFILES, KFFlag.KF_FLAG_DEFAULT_PATH);
                        }
                        else
                        {
                            folderpath = _programFiles;
                        }
                        break;
                    case FolderId.PROGRAM_FILESX86:
                        if (string.IsNullOrEmpty(_programFilesx86))
                        {
                            folderpath = GetPath(Win32KnownFolderId.KNOWNFOLDERID_PROGRAMFILESX86, KFFlag.KF_FLAG_DEFAULT_PATH);
                        }
                        else
                        {
                            folderpath = _programFilesx86;
                        }
                        break;
                    case FolderId.PROGRAM_FILESX64:
                        if (string.IsNullOrEmpty(_programFilesx64))
                        {
                            folderpath = GetX64ProgramFilesPath();
                        }
                        else
                        {
                            folderpath = _programFilesx64;
                        }
                        break;
                }
            
            return folderpath;
        }

        private static string GetPath(Guid guid, KFFlag flag)
        {
            string folderPath = string.Empty;
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent(TokenAccessLevels.MaximumAllowed))
                {
                    IntPtr Token = identity.Token;
                    IntPtr pPath = IntPtr.Zero;
                    // The flag asks for the default path rather than a redirected one.
                    int result = FolderPathHelper.SHGetKnownFolderPath(ref guid, (uint)flag, Token, out pPath);
                    if (result == 0)
                    {
                        folderPath = Marshal.PtrToStringUni(pPath);
                    }
                    // The shell allocates the buffer even when the call fails, so it is freed
                    // whatever the result.
                    if (pPath != IntPtr.Zero)
                    {
                        CoTaskMemFree(pPath);
                    }
                }
            }
            catch (Exception)
            {
            }
            return folderPath;
        }

        public static string GetX64ProgramFilesPath()
        {
            string x64Value = string.Empty;

            x64Value = GetPath(Win32KnownFolderId.KNOWNFOLDERID_PROGRAMFILESX64, KFFlag.KF_FLAG_DEFAULT_PATH);

            // The known-folder result is kept only when it matches SystemDrive plus "\Program
            // Files", ignoring case; otherwise that constructed path is used instead.
            if (!x64Value.ToLowerInvariant().Equals(X64_Program_Files_Path.ToLowerInvariant()))
            {
                try
                {
                    x64Value = Environment.ExpandEnvironmentVariables(System_Drive_Env)
                                          + @"\Program Files";
                }
                catch (ArgumentNullException)
                {
                }

                if (!x64Value.ToLowerInvariant().Equals(X64_Program_Files_Path.ToLowerInvariant()))
                {
                    x64Value = X64_Program_Files_Path;
                }
            }

            return x64Value;
        }

        public static bool IsProcessorX64()
        {
            // Ensure it is 64 bit system
            RegistryKey hklm = Registry.LocalMachine;
            try
            {
                RegistryKey key = hklm.OpenSubKey(Environment_Key, false);
                if (key != null)
                {
                    // A missing value makes ToString throw; the catch turns that into false, and
                    // the key is then left open.
                    string processorStr = key.GetValue(Processor_Variable).ToString();
                    // Only "amd64" counts as 64-bit; other values such as "ia64" return false.
                    if (processorStr.ToLowerInvariant().Equals(X64_Processor.ToLowerInvariant()))
                    {
                        key.Close();
                        return true;
                    }
                    key.Close();
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static string ExpandProgramFilesAndProgramFilesx86(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                string programFiles = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILES);
                // ToLower lowercases the whole path, including the expanded folder names, not just
                // the variable.
                path = path.ToLower().Replace(@"%programfiles%", programFiles);

                string programFilesx86 = FolderPathHelper.GetSpecialFolderPath(FolderPathHelper.FolderId.PROGRAM_FILESX86);
                // "%programfiles%" is replaced first, and it does not match inside
                // "%programfiles(x86)%" because of the closing parenthesis.
                path = path.ToLower().Replace(@"%programfiles(x86)%", programFilesx86);
            }
            return path;
        }

        public static string ExpandPathNestedEnvironmentVariables(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Expansion repeats until the text stops changing, so variables whose values hold
                // other variables are fully resolved.
                string expanded = Environment.ExpandEnvironmentVariables(path);
                if (!expanded.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A variable that expands to text containing itself never settles and recurses
                    // until the stack overflows.
                    path = ExpandPathNestedEnvironmentVariables(expanded);
                }
            }
            return path;
        }

    }
}
