using System;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.SafeHandles
{
    /// <summary>
    /// Wraps the handle from BeginDeferWindowPos. The private constructor means only interop
    /// marshaling creates instances. Release calls EndDeferWindowPos, which applies the deferred
    /// moves.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class DeferWindowPosSafeHandle : SafeHandle
    {
        private static readonly TraceSwitch traceSafeHandles = new TraceSwitch("SafeHandles", "SafeHandles tracing");

        private DeferWindowPosSafeHandle() : base(IntPtr.Zero, true) { }

        /// <summary>
        /// Always reports success, even when the native call throws, so the runtime never flags a
        /// failed release. Zeroing the handle makes IsInvalid true afterwards.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            try
            {
                if (!IsInvalid)
                {
                    Win32.Win32.EndDeferWindowPos(handle);
                    handle = IntPtr.Zero;//for SafeHandles
                }
            }
            catch
            {
                if (traceSafeHandles.TraceInfo)
                    Trace.WriteLine("DeferWindowPosSafeHandle::ReleaseHandle : Could not ReleaseHandle");
            }

            return true;
        }

        /// <summary>
        /// Zero is the only invalid value. Any non-zero handle, including -1, is treated as live
        /// and gets released.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                try
                {
                    if (IntPtr.Zero != handle)
                    {
                        return false;
                    }
                }
                catch
                {
                    if (traceSafeHandles.TraceInfo)
                        Trace.WriteLine("DeferWindowPosSafeHandle::IsInvalid : Could not IsInvalid");
                }

                return true;
            }
        }
    }



    /// <summary>
    /// Wraps a DWM thumbnail registration. Released through DwmUnregisterThumbnail on Dispose or
    /// finalization, following the same rules as DeferWindowPosSafeHandle.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class DWMThumbSafeHandle : SafeHandle
    {
        private static readonly TraceSwitch traceSafeHandles = new TraceSwitch("SafeHandles", "SafeHandles tracing");

        private DWMThumbSafeHandle() : base(IntPtr.Zero, true) { }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            try
            {
                if (!IsInvalid)
                {
                    Win32.Win32.DwmUnregisterThumbnail(handle);
                    handle = IntPtr.Zero;//for SafeHandles
                    if (traceSafeHandles.TraceInfo)
                        Trace.WriteLine("DWMThumbSafeHandle has been released");
                }
            }
            catch
            {
                if (traceSafeHandles.TraceInfo)
                    Trace.WriteLine("DWMThumbSafeHandle::ReleaseHandle : Could not ReleaseHandle");
            }

            return true;
        }

        public override bool IsInvalid
        {
            get
            {
                try
                {
                    if (IntPtr.Zero != handle)
                    {
                        return false;
                    }
                }
                catch
                {
                    if (traceSafeHandles.TraceInfo)
                        Trace.WriteLine("DWMThumbSafeHandle::IsInvalid : Could not IsInvalid");
                }

                return true;
            }
        }
    }

    /// <summary>
    /// Wraps a WinEvent hook. Released through UnhookWinEvent on Dispose or finalization, following
    /// the same rules as DeferWindowPosSafeHandle.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class WinEventHookSafeHandle : SafeHandle
    {//WinEventHook
        private static readonly TraceSwitch traceSafeHandles = new TraceSwitch("SafeHandles", "SafeHandles tracing");

        private WinEventHookSafeHandle() : base(IntPtr.Zero, true) { }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            try
            {
                if (!IsInvalid)
                {
                    Win32.Win32.UnhookWinEvent(handle);
                    handle = IntPtr.Zero;//for SafeHandles
                }
            }
            catch
            {
                if (traceSafeHandles.TraceInfo)
                    Trace.WriteLine("WinEventHookSafeHandle::ReleaseHandle : Could not ReleaseHandle");
            }

            return true;
        }

        public override bool IsInvalid
        {
            get
            {
                try
                {
                    if (IntPtr.Zero != handle)
                    {
                        return false;
                    }
                }
                catch
                {
                    if (traceSafeHandles.TraceInfo)
                        Trace.WriteLine("WinEventHookSafeHandle::IsInvalid : Could not IsInvalid");
                }

                return true;
            }
        }
    }
}
