/*
 * Declares what managed code needs to walk the Windows shell namespace. SHGetDesktopFolder gives
 * the root IShellFolder, and EnumObjects, filtered by SHCONTF flags, gives an IEnumIDList whose
 * Next hands out item PIDLs. GetAttributesOf and GetDisplayNameOf describe each PIDL, and
 * StrRetToBSTR turns the returned STRRET into a managed string. BindToObject on a folder PIDL
 * reaches the child folder so the walk can go down a level. Every COM method returns its HRESULT
 * instead of throwing, so callers must check each result themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace ixvevo.SmartCenter.Lib
{
    public class WrapIShellInterfaces
    {
        /// <summary>
        /// Passed to EnumObjects to choose which kinds of children are listed; flags combine with
        /// bitwise OR, e.g. SHCONTF_FOLDERS | SHCONTF_NONFOLDERS lists both.
        /// </summary>
        [Flags]
        public enum SHCONTF : uint
        {
            SHCONTF_FOLDERS = 0x20,
            SHCONTF_NONFOLDERS = 0x40,
            SHCONTF_INCLUDEHIDDEN = 0x80,
            SHCONTF_INIT_ON_FIRST_NEXT = 0x100,
            SHCONTF_NETPRINTERSRCH = 0x200,
            SHCONTF_SHAREABLE = 0x400,
            SHCONTF_STORAGE = 0x800
        }

        /// <summary>
        /// Used as in/out flags for GetAttributesOf. Some members are masks covering several single
        /// flags (SFGAO_CAPABILITYMASK is the OR of the first seven), so test bits with bitwise AND
        /// rather than equality.
        /// </summary>
        [Flags]
        public enum SFGAOF : uint
        {
            SFGAO_CANCOPY = 0x1,
            SFGAO_CANMOVE = 0x2,
            SFGAO_CANLINK = 0x4,
            SFGAO_STORAGE = 0x8,
            SFGAO_CANRENAME = 0x10,
            SFGAO_CANDELETE = 0x20,
            SFGAO_HASPROPSHEET = 0x40,
            SFGAO_DROPTARGET = 0x100,
            SFGAO_CAPABILITYMASK = 0x177,
            SFGAO_ENCRYPTED = 0x2000,
            SFGAO_ISSLOW = 0x4000,
            SFGAO_GHOSTED = 0x8000,
            SFGAO_LINK = 0x10000,
            SFGAO_SHARE = 0x20000,
            SFGAO_READONLY = 0x40000,
            SFGAO_HIDDEN = 0x80000,
            SFGAO_DISPLAYATTRMASK = 0xFC000,
            SFGAO_FILESYSANCESTOR = 0x10000000,
            SFGAO_FOLDER = 0x20000000,
            SFGAO_FILESYSTEM = 0x40000000,
            SFGAO_HASSUBFOLDER = 0x80000000,
            /// <summary>
            /// Has the same value as SFGAO_HASSUBFOLDER, as SFGAO_CANMONIKER, SFGAO_HASSTORAGE and
            /// SFGAO_STREAM do with each other, so such names can't be told apart at runtime and
            /// ToString may print either.
            /// </summary>
            SFGAO_CONTENTSMASK = 0x80000000,
            SFGAO_VALIDATE = 0x01000000,
            SFGAO_REMOVABLE = 0x02000000,
            SFGAO_COMPRESSED = 0x04000000,
            SFGAO_BROWSABLE = 0x08000000,
            SFGAO_NONENUMERATED = 0x00100000,
            SFGAO_NEWCONTENT = 0x00200000,
            SFGAO_CANMONIKER = 0x00400000,
            SFGAO_HASSTORAGE = 0x00400000,
            SFGAO_STREAM = 0x00400000,
            SFGAO_STORAGEANCESTOR = 0x00800000,
            SFGAO_STORAGECAPMASK = 0x70C50008
        }

        public enum STRRET_TYPE
        {
            STRRET_WSTR = 0,
            STRRET_OFFSET = 0x1,
            STRRET_CSTR = 0x2
        }

        [Flags]
        public enum SHGNO : uint
        {
            SHGDN_NORMAL = 0x0000,      // default (display purpose)
            SHGDN_INFOLDER = 0x0001,      // displayed under a folder (relative)
            SHGDN_FOREDITING = 0x1000,      // for in-place editing
            SHGDN_FORADDRESSBAR = 0x4000,      // UI friendly parsing name (remove ugly stuff)
            SHGDN_FORPARSING = 0x8000       // parsing name for ParseDisplayName()
        }


        /// <summary>
        /// Every payload field sits at offset 4, so they overlap and only the one chosen by uType
        /// holds meaning. The fixed Size of 264 leaves 260 bytes after uType for payload stored
        /// inline; hand the struct to StrRetToBSTR rather than reading fields directly.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 264)]
        public struct STRRET
        {
            [FieldOffset(0)]
            public uint uType;      // One of the STRRET_* values

            [FieldOffset(4)]
            public IntPtr pOleStr;  // must be freed by caller of GetDisplayNameOf

            [FieldOffset(4)]
            public IntPtr pStr;

            [FieldOffset(4)]
            public uint uOffset;

            [FieldOffset(4)]
            public IntPtr cStr;
        }

        /// <summary>
        /// Returns an HRESULT; on success ppshf is the root of the shell namespace, from which
        /// other folders are reached with BindToObject.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Auto)]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        /// <summary>
        /// pidl must be the same item PIDL passed to GetDisplayNameOf, because an STRRET_OFFSET
        /// result is an offset into that PIDL.
        /// </summary>
        [DllImport("shlwapi.dll")]
        public static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);

        /// <summary>
        /// The Guid and the order of the declared methods must match the native interface exactly,
        /// because calls go by vtable slot; reordering or dropping a method sends every later call
        /// to the wrong native function.
        /// </summary>
        [ComImport]
        [Guid("000214F2-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumIDList
        {
            /// <summary>
            /// rgelt has room for a single PIDL, so ask for one item per call. A return of 0 means
            /// one was fetched and 1 means the list is exhausted; each PIDL handed out is
            /// shell-allocated and the caller frees it with Marshal.FreeCoTaskMem.
            /// </summary>
            [PreserveSig]
            uint Next(uint celt,
                  out IntPtr rgelt,
                  out IntPtr pceltFetched);

            [PreserveSig]
            uint Skip(uint celt);

            [PreserveSig]
            uint Reset();

            [PreserveSig]
            uint Clone(out IEnumIDList ppenum);
        }






        [ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("000214E6-0000-0000-C000-000000000046")]
        public interface IShellFolder
        {
            [PreserveSig()]
            uint ParseDisplayName(IntPtr hwnd,
                                                     IntPtr pbc,
                                                     [In, MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                                                     out uint pchEaten,
                                                     out IntPtr ppidl,
                                                     ref uint pdwAttributes);

            /// <summary>
            /// ppenumIDList can come back null with a success code when there is nothing to list,
            /// so check it before calling Next.
            /// </summary>
            [PreserveSig()]
            uint EnumObjects(IntPtr hwnd,
                                                SHCONTF grfFlags,
                                                out IEnumIDList ppenumIDList);

            /// <summary>
            /// ppv is a raw pointer for the interface named by riid; to use it as IShellFolder,
            /// pass that interface's Guid and wrap the pointer with Marshal.GetObjectForIUnknown.
            /// </summary>
            [PreserveSig()]
            uint BindToObject(IntPtr pidl,
                                                 IntPtr pbc,
                                                 [In] ref Guid riid,
                                                 out IntPtr ppv);

            [PreserveSig()]
            uint BindToStorage(IntPtr pidl,
                                                  IntPtr pbc,
                                                  [In] ref Guid riid,
                                                  [MarshalAs(UnmanagedType.Interface)] out object ppv);

            [PreserveSig()]
            int CompareIDs(int lParam,
                                              IntPtr pidl1,
                                              IntPtr pidl2);

            [PreserveSig()]
            uint CreateViewObject(IntPtr hwndOwner,
                                                     [In] ref Guid riid,
                                                     [MarshalAs(UnmanagedType.Interface)] out object ppv);

            /// <summary>
            /// cidl is the number of PIDLs in apidl; rgfInOut goes in with the attributes to test
            /// and comes back with those that hold for all of them.
            /// </summary>
            [PreserveSig()]
            uint GetAttributesOf(int cidl,
                                                    [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
                                                    [MarshalAs(UnmanagedType.LPArray)] SFGAOF[] rgfInOut);

            [PreserveSig()]
            uint GetUIObjectOf(IntPtr hwndOwner,
                                                  int cidl,
                                                  [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
                                                  [In] ref Guid riid,
                                                  IntPtr rgfReserved,
                                                  [MarshalAs(UnmanagedType.Interface)] out object ppv);

            /// <summary>
            /// The STRRET's payload kind is known only from uType, so pass it together with this
            /// same pidl to StrRetToBSTR.
            /// </summary>
            [PreserveSig()]
            uint GetDisplayNameOf(IntPtr pidl,
                                                    SHGNO uFlags,
                                                    out STRRET pName);

            [PreserveSig()]
            uint SetNameOf(IntPtr hwnd,
                                              IntPtr pidl,
                                              [In, MarshalAs(UnmanagedType.LPWStr)] string pszName,
                                              SHGNO uFlags,
                                              out IntPtr ppidlOut);
        }
    }
}
