/*
 * The user32 and dwmapi declarations of the library's DWM thumbnail work: the thumbnail smartlet
 * (DwmSmartletStrategy) reads its target window's size, and DwmInfoViewThumb registers, sizes and
 * unregisters the thumbnail.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using ixvevo.SmartCenter.SafeHandles;

namespace Ixvevo.PelnoRex.UI.SmartCenter
{
    /// <summary>
    /// Declares the native calls and structures used to read a window's bounds and to drive DWM
    /// thumbnails. A thumbnail is registered first, and that call yields the handle that property
    /// updates and source-size queries take; DwmUnregisterThumbnail takes the raw handle value
    /// instead. The DWM functions return an HRESULT as int, where 0 means success.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Bits of dwFlags that name which DWM_THUMBNAIL_PROPERTIES fields are applied; for example
        /// RECTDESTINATION | OPACITY | VISIBLE is 0x0D, which leaves rcSource and
        /// fSourceClientAreaOnly unused.
        /// </summary>
        public const int DWM_TNP_RECTDESTINATION = 0x00000001;
        public const int DWM_TNP_RECTSOURCE = 0x00000002;
        public const int DWM_TNP_OPACITY = 0x00000004;
        public const int DWM_TNP_VISIBLE = 0x00000008;
        public const int DWM_TNP_SOURCECLIENTAREAONLY = 0x00000010;

        /// <summary>
        /// A rectangle by its edges, as GetWindowRect fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }

            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }

            /// <summary>
            /// The edges of a WPF rectangle, cut to whole pixels.
            /// </summary>
            public static explicit operator RECT(Rect rect)
            {
                // Casting truncates toward zero, so a Rect from 10.9 to 110.4 becomes Left 10 and
                // Right 110, a Width of 100.
                return new RECT((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PSIZE
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DWM_THUMBNAIL_PROPERTIES
        {
            public int dwFlags;
            public RECT rcDestination;
            public RECT rcSource;
            /// <summary>
            /// Ranges from 0, fully transparent, to 255, opaque.
            /// </summary>
            public byte opacity;
            /// <summary>
            /// A bool field in a sequential struct marshals as a 4-byte Win32 BOOL by default,
            /// which matches the native layout.
            /// </summary>
            public bool fVisible;
            public bool fSourceClientAreaOnly;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause when this returns false.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("dwmapi.dll")]
        public static extern int DwmRegisterThumbnail(IntPtr hwndDestination, IntPtr hwndSource, out DWMThumbSafeHandle phThumbnailId);

        [DllImport("dwmapi.dll")]
        public static extern int DwmUnregisterThumbnail(IntPtr hThumbnailId);

        [DllImport("dwmapi.dll")]
        public static extern int DwmUpdateThumbnailProperties(DWMThumbSafeHandle hThumbnailId, ref DWM_THUMBNAIL_PROPERTIES ptnProperties);

        [DllImport("dwmapi.dll")]
        public static extern int DwmQueryThumbnailSourceSize(DWMThumbSafeHandle hThumbnail, out PSIZE pSize);
    }
}
