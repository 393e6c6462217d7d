/*
 * Owns a thumbnail handle from the desktop window manager and unregisters it through
 * Win32.DwmUnregisterThumbnail (the UI library's, which builds this file) when the wrapper is
 * disposed or finalized, so the thumbnail does not outlast the object. Zero means there is no thumbnail. Unlike the other handle wrappers, this
 * one traces a successful release as well as a failed one.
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
using Ixvevo.PelnoRex.UI.SmartCenter;

namespace ixvevo.SmartCenter.SafeHandles
{ 
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true) ]
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class DWMThumbSafeHandle : SafeHandle
    {
        private static TraceSwitch traceSafeHandles =
            new TraceSwitch("SafeHandles", "SafeHandles tracing", "0");	 

        /// <summary>
        /// Instances are made by P/Invoke marshaling through this private constructor; ownsHandle
        /// is true, so ReleaseHandle runs.
        /// </summary>
        private DWMThumbSafeHandle() : base(System.IntPtr.Zero, true)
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
                    Win32.DwmUnregisterThumbnail(handle);
                    // Zeroing the field makes IsInvalid true afterwards, so a repeated release
                    // skips the native call.
                    handle = System.IntPtr.Zero;
                    if(traceSafeHandles.TraceInfo)
                    {
                        Trace.WriteLine("DWMThumbSafeHandle has been released");
                    }
                }
            }
            catch
            {
                if(traceSafeHandles.TraceInfo)
                {
                    Trace.WriteLine("DWMThumbSafeHandle::ReleaseHandle : Could not ReleaseHandle");
                }
            }
		
            // Always true, so a failure to unregister never reaches the runtime as a failed
            // release.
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
                        Trace.WriteLine("DWMThumbSafeHandle::IsInvalid : Could not IsInvalid");
                    }
                }
                return true;
            }
        }
    }
}
