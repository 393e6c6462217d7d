using System;
using ixvevo.SmartCenter.Win32;

namespace ITaskbarList {
    /// <summary>
    /// Creates the shell's TaskbarList object once and asks it, through ITaskbarList2, to treat a
    /// window as full screen, so the taskbar stays below it.
    /// </summary>
    public class ITaskbarListImpl {
        private static Guid CLSID_TaskbarList = new Guid("56FDF344-FD6D-11d0-958A-006097C9A090");
        private ITaskbarList2 _taskbarList;

        public void MakeWindowTopmost(IntPtr hWnd) {
            if (_taskbarList == null) {
                Guid iid = typeof(ITaskbarList2).GUID;
                object taskbarList;
                Win32COM.CoCreateInstance(ref CLSID_TaskbarList, null, (uint)Win32COM.CLSCTX.CLSCTX_INPROC_SERVER, ref iid, out taskbarList);
                _taskbarList = (ITaskbarList2)taskbarList;
                _taskbarList.HrInit();
            }
            _taskbarList.MarkFullscreenWindow(hWnd, 1);
        }
    }
}
