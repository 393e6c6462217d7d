namespace ixvevo.SmartCenter.Controls {
        /// <summary>
        /// Up is 0 and is the default value; BadMove follows the four directions.
        /// </summary>
        internal enum MoveStatus {
        Up,
        Down,
        Left,
        Right,
        BadMove
    }
}
