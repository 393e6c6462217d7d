using System.Runtime.InteropServices;


namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    /// <summary>
    /// Manage minimized state of the TS
    /// </summary>
    public enum TsMinimizeStates
    {
        /// <summary>normal window</summary>
        Normal,
        /// <summary>minimized window</summary>
        Minimized,
        /// <summary>no state to communicate</summary>
        None
    }
    

    /// <summary>
    /// RegisterWindowMessage returns the same ID for the same string in every process. These
    /// strings must therefore match the shell's exactly, or messages will never be recognised. A
    /// return of 0 means registration failed.
    /// </summary>
    internal class AppNotifyMessages
    {
        //register Window for TS service messages
        public const string MessageAppAttached = "38EA258B-FC18-452B-9ACB-F9AFF559E90A";
        public const string MessageAppVisualOffScreen = "A0D1CAA6-0D54-4d1e-B4E1-61770C166264";
        public const string MessageAppVisualOnScreen = "BB3B073F-84B9-4dc5-A839-1A74E76BDD4C";
        public const string MessageSmartCenterHomeView = "D3AA6DE7-4EB8-410D-B7C6-D19BD2F59032";
        public const string MessageSmartCenterLargeView = "12B83DE1-AC57-4B7E-AB93-2AEC16E17DBE";
        public const string MessageTsMinimizedState = "38E0AC82-08B8-4FEC-84A2-F6ABA2E89E82";
        public const string MessageAppInteractiveState = "380AC88B-D300-451A-9397-26F89C2A44A4";
        
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(
            string lpString);
    }
}
