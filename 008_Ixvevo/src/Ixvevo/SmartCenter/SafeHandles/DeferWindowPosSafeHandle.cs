/*
 * Wraps a native handle in a SafeHandle so the runtime passes it to Win32.EndDeferWindowPos once,
 * when the wrapper is disposed or finalized. A zero handle counts as invalid and is never
 * released, and release failures are only traced, never thrown.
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
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true) ]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class DeferWindowPosSafeHandle : SafeHandle
    {
        /// <summary>
        /// The default level "0" is Off, so the trace lines below appear only if configuration
        /// raises the SafeHandles switch to Info or higher.
        /// </summary>
        private static TraceSwitch traceSafeHandles =
            new TraceSwitch("SafeHandles", "SafeHandles tracing", "0");	 

        /// <summary>
        /// Private and parameterless, so instances come from P/Invoke marshaling of a native return
        /// value or out parameter; passing true marks the handle as owned, which is what makes the
        /// runtime call ReleaseHandle.
        /// </summary>
        private DeferWindowPosSafeHandle() : base(System.IntPtr.Zero, true)
        {
}
        [
        ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)
        ]
        protected override bool ReleaseHandle()
        {
            try
            {
                if(!IsInvalid)
                {
                    ixvevo.SmartCenter.Win32.Win32.EndDeferWindowPos(handle);
                    handle = System.IntPtr.Zero;
                }
            }
            catch
            {
                if(traceSafeHandles.TraceInfo)
                {
                    Trace.WriteLine("DeferWindowPosSafeHandle::ReleaseHandle : Could not ReleaseHandle");
                }
            }
		
            return true;
        }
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
                    if(traceSafeHandles.TraceInfo)
                    {
                        Trace.WriteLine("DeferWindowPosSafeHandle::IsInvalid : Could not IsInvalid");
                    }
                }
                return true;
            }
        }
    }
}
