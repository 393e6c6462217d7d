/*
 * Ties a window event hook's lifetime to a managed object. When the SafeHandle is disposed or
 * finalized, a non-zero handle is passed to Win32.UnhookWinEvent so events stop arriving.
 * Exceptions during release or the validity check are caught and written to the trace only when
 * the SafeHandles switch allows Info.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.SafeHandles
{
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class WinEventHookSafeHandle : SafeHandle
    {
        private static TraceSwitch traceSafeHandles =
            new TraceSwitch("SafeHandles", "SafeHandles tracing", "0");

        /// <summary>
        /// Starts as zero (invalid) and owning; the marshaler fills in the handle when a native
        /// call returns this type.
        /// </summary>
        private WinEventHookSafeHandle() : base(System.IntPtr.Zero, true)
        {
        }

        [
        ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)
        ]
        protected override bool ReleaseHandle()
        {
            try
            {
                if (!IsInvalid)
                {
                    // Called at most once per handle, because the handle is reset to zero right
                    // after and IsInvalid then guards this branch.
                    ixvevo.SmartCenter.Win32.Win32.UnhookWinEvent(handle);
                    handle = System.IntPtr.Zero;
                }
            }
            catch
            {
                if (traceSafeHandles.TraceInfo)
                {
                    Trace.WriteLine("WinEventHookSafeHandle::ReleaseHandle : Could not ReleaseHandle");
                }
            }

            return true;
        }
        /// <summary>
        /// Any non-zero value, including -1, counts as valid.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                try
                {
                    if (System.IntPtr.Zero != handle)
                    {
                        return false;
                    }
                }
                catch
                {
                    if (traceSafeHandles.TraceInfo)
                    {
                        Trace.WriteLine("WinEventHookSafeHandle::IsInvalid : Could not IsInvalid");
                    }
                }
                return true;
            }
        }
    }
}
