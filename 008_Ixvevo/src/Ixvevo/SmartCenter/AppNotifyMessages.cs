/*
 * Registers five window messages from fixed identifier strings and posts them to a hosted
 * application's window. The messages announce an attach, a switch to home or large view, or a
 * change between minimal and normal resource use. RegisterWindowMessage returns the same number
 * for the same string in every process, so a receiver that registers the same strings can
 * recognise these posts.
 */
using System;
using System.Runtime.InteropServices;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter
{
    internal static class AppNotifyMessages
    {       
        /// <summary>
        /// The numbers are computed once, when the class is first touched, so every post reuses
        /// them for the life of the process.
        /// </summary>
        static readonly uint AppAttachedMessage = RegisterWindowMessage("38EA258B-FC18-452B-9ACB-F9AFF559E90A");
        static readonly uint MinimalResources = RegisterWindowMessage("A0D1CAA6-0D54-4d1e-B4E1-61770C166264");
        static readonly uint NormalResources = RegisterWindowMessage("BB3B073F-84B9-4dc5-A839-1A74E76BDD4C");
        static readonly uint SmartCenterHomeViewMessage = RegisterWindowMessage("D3AA6DE7-4EB8-410D-B7C6-D19BD2F59032");
        static readonly uint SmartCenterLargeViewMessage = RegisterWindowMessage("12B83DE1-AC57-4B7E-AB93-2AEC16E17DBE");

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// PostMessage returns without waiting for the window to handle the message, and all five
        /// methods discard its result. Only this post carries data: the large-view window handle in
        /// lParam, with wParam zero.
        /// </summary>
        public static void PostLargeViewMessage(IntPtr applicationWindowHandle, IntPtr currentLargeViewWindowHandle)
        {
            Win32.Win32.PostMessage(applicationWindowHandle, SmartCenterLargeViewMessage, IntPtr.Zero, currentLargeViewWindowHandle);
        }

        public static void PostHomeViewMessage(IntPtr applicationWindowHandle)
        {
            Win32.Win32.PostMessage(applicationWindowHandle, SmartCenterHomeViewMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostAppAttachedMessage(IntPtr applicationWindowHandle)
        {
            Win32.Win32.PostMessage(applicationWindowHandle, AppAttachedMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostMinimalResourceMessage(IntPtr applicationWindowHandle)
        {
            Win32.Win32.PostMessage(applicationWindowHandle, MinimalResources, IntPtr.Zero, IntPtr.Zero);
        }

        public static void PostNormalResourceMessage(IntPtr applicationWindowHandle)
        {
            Win32.Win32.PostMessage(applicationWindowHandle, NormalResources, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
