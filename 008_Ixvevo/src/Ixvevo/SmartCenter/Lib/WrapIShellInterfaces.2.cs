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
    public partial class WrapIShellInterfaces
    {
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
