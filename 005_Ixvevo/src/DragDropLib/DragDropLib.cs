using System;

namespace DragDropLib
{
    #region Enums & Structures

    public struct Win32Point
    {
        public int x;
        public int y;
    }

    public struct Win32Size
    {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// Field order and types are meant to match the native drag-image layout; reordering breaks
    /// marshaling.
    /// </summary>
    public struct ShDragImage
    {
        public Win32Size sizeDragImage;
        public Win32Point ptOffset;
        public IntPtr hbmpDragImage;
        /// <summary>
        /// Colour key for the drag bitmap, held as a plain int.
        /// </summary>
        public int crColorKey;
    }

    #endregion
}
