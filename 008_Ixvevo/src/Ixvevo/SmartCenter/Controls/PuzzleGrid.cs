using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// The sliding puzzle of the delete confirmation: ElementToChopUp cut into a 3 by 3 grid of
    /// PuzzleSize with the last cell left empty. Clicking a piece next to the empty cell slides it
    /// there; every click raises MoveMade, handled when the piece moved, and PuzzleWon follows the
    /// move that puts every piece back in place. With MixAfterLoad the pieces start mixed.
    /// </summary>
    public class PuzzleGrid : Grid
    {
        private const int GridCells = 3;
        private const int MixMoves = 100;

        private readonly List<Border> _pieces = new List<Border>();
        private PuzzleCell _emptyCell = new PuzzleCell(GridCells - 1, GridCells - 1, GridCells * GridCells - 1);
        private readonly Random _random = new Random();

        public PuzzleGrid()
        {
            for (int i = 0; i < GridCells; i++)
            {
                RowDefinitions.Add(new RowDefinition());
                ColumnDefinitions.Add(new ColumnDefinition());
            }
            Loaded += PuzzleGrid_Loaded;
        }

        public event EventHandler<HandledEventArgs> MoveMade;

        public event EventHandler PuzzleWon;

        public UIElement ElementToChopUp { get; set; }

        public Size PuzzleSize { get; set; }

        public bool MixAfterLoad { get; set; }

        private void PuzzleGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= PuzzleGrid_Loaded;
            Width = PuzzleSize.Width;
            Height = PuzzleSize.Height;
            VisualBrush brush = new VisualBrush(ElementToChopUp) { ViewboxUnits = BrushMappingMode.RelativeToBoundingBox };
            for (int cellNumber = 0; cellNumber < GridCells * GridCells - 1; cellNumber++)
            {
                VisualBrush pieceBrush = brush.Clone();
                pieceBrush.Viewbox = new Rect((double)(cellNumber % GridCells) / GridCells, (double)(cellNumber / GridCells) / GridCells, 1.0 / GridCells, 1.0 / GridCells);
                Border piece = new Border { Background = pieceBrush, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), Tag = cellNumber };
                piece.MouseLeftButtonUp += Piece_MouseLeftButtonUp;
                SetRow(piece, cellNumber / GridCells);
                SetColumn(piece, cellNumber % GridCells);
                _pieces.Add(piece);
                Children.Add(piece);
            }
            if (MixAfterLoad)
            {
                // Random slides from the solved order, so the mixed puzzle can always be solved.
                for (int i = 0; i < MixMoves; i++)
                {
                    List<Border> movable = _pieces.FindAll(piece => GetMove(piece) != MoveStatus.BadMove);
                    Slide(movable[_random.Next(movable.Count)]);
                }
            }
        }

        private void Piece_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Border piece = (Border)sender;
            HandledEventArgs moveArgs = new HandledEventArgs(GetMove(piece) != MoveStatus.BadMove);
            if (moveArgs.Handled)
            {
                Slide(piece);
            }
            if (MoveMade != null)
            {
                MoveMade(this, moveArgs);
            }
            if (moveArgs.Handled && IsSolved() && PuzzleWon != null)
            {
                PuzzleWon(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The direction the piece slides into the empty cell, or BadMove when it is not next to it.
        /// </summary>
        private MoveStatus GetMove(Border piece)
        {
            int row = GetRow(piece);
            int col = GetColumn(piece);
            if (col == _emptyCell.Col && row == _emptyCell.Row + 1)
            {
                return MoveStatus.Up;
            }
            if (col == _emptyCell.Col && row == _emptyCell.Row - 1)
            {
                return MoveStatus.Down;
            }
            if (row == _emptyCell.Row && col == _emptyCell.Col + 1)
            {
                return MoveStatus.Left;
            }
            if (row == _emptyCell.Row && col == _emptyCell.Col - 1)
            {
                return MoveStatus.Right;
            }
            return MoveStatus.BadMove;
        }

        private void Slide(Border piece)
        {
            PuzzleCell pieceCell = new PuzzleCell(GetRow(piece), GetColumn(piece), GetRow(piece) * GridCells + GetColumn(piece));
            SetRow(piece, _emptyCell.Row);
            SetColumn(piece, _emptyCell.Col);
            _emptyCell = pieceCell;
        }

        private bool IsSolved()
        {
            return _pieces.TrueForAll(piece => GetRow(piece) * GridCells + GetColumn(piece) == (int)piece.Tag);
        }
    }
}
