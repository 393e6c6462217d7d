/*
 * The resource-use names of two of the shell's window messages. MinimalResources and
 * NormalResources register the same identifier strings, and so get the same message numbers, as
 * the AppVisualOffScreen and AppVisualOnScreen messages of the other half of this class in 001,
 * which also registers and posts the attach, home view and large view messages.
 */
using System;
using System.Runtime.InteropServices;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter
{
    public static partial class AppNotifyMessages
    {       
        static readonly uint MinimalResources = RegisterWindowMessage("A0D1CAA6-0D54-4d1e-B4E1-61770C166264");
        static readonly uint NormalResources = RegisterWindowMessage("BB3B073F-84B9-4dc5-A839-1A74E76BDD4C");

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
