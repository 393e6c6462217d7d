/*
 * Declares COM object creation through ole32 and the CLSCTX flags that pick which kind of server
 * may supply the object. The context argument of CoCreateInstance takes these flag values cast to
 * UInt32.
 */
using System;
using System.Runtime.InteropServices;

namespace ixvevo.SmartCenter.Win32
{
	public class Win32COM
	{
		/// <summary>
		/// Returns the HRESULT as an unsigned number, where zero means success. The created object
		/// arrives through the out parameter as IUnknown.
		/// </summary>
		[DllImport("ole32.Dll")]
		public static extern UInt32 CoCreateInstance(
			ref Guid clsid,
			[MarshalAs(UnmanagedType.IUnknown)] object inner,
			UInt32 context,
			ref Guid uuid,
			[MarshalAs(UnmanagedType.IUnknown)] out object rReturnedComObject);

		[Flags]
		public enum CLSCTX : uint
		{
			CLSCTX_INPROC_SERVER = 0x1,
			CLSCTX_INPROC_HANDLER = 0x2,
			CLSCTX_LOCAL_SERVER = 0x4,
			CLSCTX_INPROC_SERVER16 = 0x8,
			CLSCTX_REMOTE_SERVER = 0x10,
			CLSCTX_INPROC_HANDLER16 = 0x20,
			CLSCTX_RESERVED1 = 0x40,
			CLSCTX_RESERVED2 = 0x80,
			CLSCTX_RESERVED3 = 0x100,
			CLSCTX_RESERVED4 = 0x200,
			CLSCTX_NO_CODE_DOWNLOAD = 0x400,
			CLSCTX_RESERVED5 = 0x800,
			CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
			CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
			CLSCTX_NO_FAILURE_LOG = 0x4000,
			CLSCTX_DISABLE_AAA = 0x8000,
			CLSCTX_ENABLE_AAA = 0x10000,
			CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
			/// <summary>
			/// The combined members are unions of the single bits. For example, CLSCTX_SERVER is
			/// 0x1|0x4|0x10 = 0x15, and CLSCTX_ALL adds 0x2 to make 0x17.
			/// </summary>
			CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
			CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
			CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
		}
	}
}
