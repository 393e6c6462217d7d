namespace ixvevo.SmartCenter.Lib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public partial class WrapIShellInterfaces
    {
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
