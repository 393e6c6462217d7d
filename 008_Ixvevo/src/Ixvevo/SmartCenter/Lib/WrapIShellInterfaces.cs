namespace Ixvevo.SmartCenter.Lib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class WrapIShellInterfaces
    {
        [DllImport("shell32", CharSet = CharSet.Auto)]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shlwapi.dll", CharSet = CharSet.None, ExactSpelling = false)]
        public static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);

        /// <summary>
        /// The GUID selects the shell's item enumerator interface. With PreserveSig every method
        /// returns its HRESULT as a uint instead of throwing, so callers must check it.
        /// </summary>
        [Guid("000214F2-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumIDList
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint Next(uint celt, out IntPtr rgelt, out IntPtr pceltFetched);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint Skip(uint celt);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint Reset();
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint Clone(out IEnumIDList ppenum);
        }

        /// <summary>
        /// Members must stay in this order because COM calls them by vtable slot. Reordering or
        /// removing one makes every later call reach the wrong method.
        /// </summary>
        [Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
        public interface IShellFolder
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr), In] string pszDisplayName, out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint BindToObject(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint GetAttributesOf(int cidl, [MarshalAs(UnmanagedType.LPArray), In] IntPtr[] apidl, [MarshalAs(UnmanagedType.LPArray)] SFGAOF[] rgfInOut);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint GetUIObjectOf(IntPtr hwndOwner, int cidl, [MarshalAs(UnmanagedType.LPArray), In] IntPtr[] apidl, [In] ref Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.Interface)] out object ppv);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr), In] string pszName, SHGNO uFlags, out IntPtr ppidlOut);
        }

        [Flags]
        public enum SFGAOF : uint
        {
            SFGAO_CANCOPY = 1,
            SFGAO_CANMOVE = 2,
            SFGAO_CANLINK = 4,
            SFGAO_STORAGE = 8,
            SFGAO_CANRENAME = 0x10,
            SFGAO_CANDELETE = 0x20,
            SFGAO_HASPROPSHEET = 0x40,
            SFGAO_DROPTARGET = 0x100,
            /// <summary>
            /// The capability mask is the OR of the bits above it: 0x1|0x2|0x4|0x10|0x20|0x40|0x100
            /// = 0x177.
            /// </summary>
            SFGAO_CAPABILITYMASK = 0x177,
            SFGAO_ENCRYPTED = 0x2000,
            SFGAO_ISSLOW = 0x4000,
            SFGAO_GHOSTED = 0x8000,
            SFGAO_LINK = 0x10000,
            SFGAO_SHARE = 0x20000,
            SFGAO_READONLY = 0x40000,
            SFGAO_HIDDEN = 0x80000,
            /// <summary>
            /// The display mask covers ISSLOW through HIDDEN:
            /// 0x4000+0x8000+0x10000+0x20000+0x40000+0x80000 = 0xfc000.
            /// </summary>
            SFGAO_DISPLAYATTRMASK = 0xfc000,
            SFGAO_FILESYSANCESTOR = 0x10000000,
            SFGAO_FOLDER = 0x20000000,
            SFGAO_FILESYSTEM = 0x40000000,
            SFGAO_HASSUBFOLDER = 0x80000000,
            SFGAO_CONTENTSMASK = 0x80000000,
            SFGAO_VALIDATE = 0x1000000,
            SFGAO_REMOVABLE = 0x2000000,
            SFGAO_COMPRESSED = 0x4000000,
            SFGAO_BROWSABLE = 0x8000000,
            SFGAO_NONENUMERATED = 0x100000,
            SFGAO_NEWCONTENT = 0x200000,
            /// <summary>
            /// These three names share 0x400000, and HASSUBFOLDER shares 0x80000000 with
            /// CONTENTSMASK, so ToString may print any of the matching names.
            /// </summary>
            SFGAO_CANMONIKER = 0x400000,
            SFGAO_HASSTORAGE = 0x400000,
            SFGAO_STREAM = 0x400000,
            SFGAO_STORAGEANCESTOR = 0x800000,
            SFGAO_STORAGECAPMASK = 0x70c50008
        }

        /// <summary>
        /// Flags are combined for EnumObjects; for example, FOLDERS | NONFOLDERS = 0x60 lists both
        /// kinds of item.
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

        [Flags]
        public enum SHGNO : uint
        {
            /// <summary>
            /// NORMAL is zero, so it adds nothing when combined; INFOLDER | FORPARSING gives
            /// 0x8001.
            /// </summary>
            SHGDN_NORMAL = 0,
            SHGDN_INFOLDER = 1,
            SHGDN_FOREDITING = 0x1000,
            SHGDN_FORADDRESSBAR = 0x4000,
            SHGDN_FORPARSING = 0x8000
        }

        /// <summary>
        /// Explicit layout makes the fields at offset 4 overlap as a union, and uType, matched
        /// against STRRET_TYPE, tells which one holds the name. The fixed size of 0x108 (264) bytes
        /// leaves room past the 4-byte type field for an inline string.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 0x108)]
        public struct STRRET
        {
            [FieldOffset(0)]
            public uint uType;
            [FieldOffset(4)]
            public IntPtr pOleStr;
            [FieldOffset(4)]
            public IntPtr pStr;
            [FieldOffset(4)]
            public uint uOffset;
            [FieldOffset(4)]
            public IntPtr cStr;
        }

        /// <summary>
        /// Values 0, 1 and 2 follow declaration order and must line up with uType.
        /// </summary>
        public enum STRRET_TYPE
        {
            STRRET_WSTR,
            STRRET_OFFSET,
            STRRET_CSTR
        }
    }
}
