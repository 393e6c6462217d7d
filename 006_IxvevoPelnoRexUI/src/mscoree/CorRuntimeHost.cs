using System;
using System.Runtime.InteropServices;

namespace mscoree
{
    /// <summary>
    /// The CLR hosting object of mscoree, used to list the application domains of the process.
    /// Only the methods up to CloseEnum are called; the ones before them keep the interface's
    /// method order.
    /// </summary>
    [ComImport, Guid("CB2F6722-AB3A-11D2-9C40-00C04FA30A3E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICorRuntimeHost
    {
        void CreateLogicalThreadState();
        void DeleteLogicalThreadState();
        void SwitchInLogicalThreadState(ref uint fiberCookie);
        void SwitchOutLogicalThreadState(out IntPtr fiberCookie);
        void LocksHeldByLogicalThread(out uint count);
        void MapFile(IntPtr file, out IntPtr mapAddress);
        void GetConfiguration([MarshalAs(UnmanagedType.IUnknown)] out object configuration);
        void Start();
        void Stop();
        void CreateDomain([MarshalAs(UnmanagedType.LPWStr)] string friendlyName, [MarshalAs(UnmanagedType.IUnknown)] object identityArray, [MarshalAs(UnmanagedType.IUnknown)] out object appDomain);
        void GetDefaultDomain([MarshalAs(UnmanagedType.IUnknown)] out object appDomain);
        void EnumDomains(out IntPtr enumHandle);
        /// <summary>
        /// Gives null once every domain has been returned.
        /// </summary>
        void NextDomain(IntPtr enumHandle, [MarshalAs(UnmanagedType.IUnknown)] out object appDomain);
        void CloseEnum(IntPtr enumHandle);
    }

    [ComImport, Guid("CB2F6722-AB3A-11D2-9C40-00C04FA30A3E"), CoClass(typeof(CorRuntimeHostClass))]
    public interface CorRuntimeHost : ICorRuntimeHost
    {
    }

    [ComImport, Guid("CB2F6723-AB3A-11D2-9C40-00C04FA30A3E")]
    public class CorRuntimeHostClass
    {
    }
}
