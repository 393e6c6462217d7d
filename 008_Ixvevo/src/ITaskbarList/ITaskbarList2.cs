using System;
using System.Runtime.InteropServices;

namespace ITaskbarList {
        /// <summary>
        /// Method order must follow the COM vtable: ITaskbarList members first, then ITaskbarList2.
        /// HrInit must be called first.
        /// </summary>
        [ComImport, Guid("602D4995-B13A-429b-A66E-1935E44F4317"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)] 
    public interface ITaskbarList2 {
        void HrInit();
        void AddTab([In] IntPtr hWnd);
        void DeleteTab([In] IntPtr hWnd);
        void ActivateTab([In] IntPtr hWnd);
        void SetActiveAlt([In] IntPtr hWnd);
        // ITaskbarList2
        void MarkFullscreenWindow([In] IntPtr hWnd, [In] int fFullscreen);
        };
}
