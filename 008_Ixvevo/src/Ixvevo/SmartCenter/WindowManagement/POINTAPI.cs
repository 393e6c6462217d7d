namespace ixvevo.SmartCenter.WindowManagement {
    /// <summary>
    /// Field order x, y matches the native POINT passed by reference.
    /// </summary>
    public struct POINTAPI {
        public int x;
        public int y;
    }
}
