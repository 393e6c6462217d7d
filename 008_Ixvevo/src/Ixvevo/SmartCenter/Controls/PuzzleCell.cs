using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Immutable grid cell. A default PuzzleCell has row, column and cell number all zero.
    /// </summary>
    internal struct PuzzleCell
    {
        private int _row;
        private int _col;
        private int _cellNumber;

        public PuzzleCell(int row, int col, int cellNumber)
        {
            _row = row;
            _col = col;
            _cellNumber = cellNumber;
        }
        public int Row
        {
            get { return _row; }
        }
        public int Col
        {
            get { return _col; }
        }
        public int CellNumber
        {
            get { return _cellNumber; }
        }
    }
}
