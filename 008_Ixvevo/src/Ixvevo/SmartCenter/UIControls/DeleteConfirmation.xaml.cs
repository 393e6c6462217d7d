/*
 * A delete confirmation panel that also hides a sliding puzzle. Clicking the icon, then the tile
 * name, then the icon, then the name opens a puzzle made from PuzzleImage1. Buttons 1 to 3 switch
 * to another image, Solve rebuilds the current image unscrambled, and Close removes the puzzle.
 * Clicking the prompt toggles whether new puzzles start scrambled. Each puzzle is a fresh
 * PuzzleGrid placed in PuzzleBorder, and ClosePuzzle detaches its handlers before dropping it.
 */
using ixvevo.SmartCenter.EvolvableSmartCenter;
using ixvevo.SmartCenter.Controls;

namespace ixvevo.SmartCenter.UIControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System;
    using System.Windows.Media.Animation;
    using SlidingPuzzle;
    using System.Windows.Input;
    using System.ComponentModel;
    
    /// <summary>
    /// Interaction logic for DeleteConfirmation.xaml
    /// </summary>
    public partial class DeleteConfirmation : UserControl
    {
        /// <summary>
        /// The steps move None → First (icon) → Second (name) → Third (icon), and the next name
        /// click opens the puzzle and resets to None. A click that does not match the next step is
        /// ignored and does not reset progress.
        /// </summary>
        private enum EggSteps
        {
            None,
            First,
            Second,
            Third
        }
        EggSteps currentEggStep;
        /// <summary>
        /// Counts moves the puzzle leaves unhandled. It is not reset when a puzzle closes, so the
        /// count carries over between puzzles until it reaches five.
        /// </summary>
        int badMoveCounter;
        bool mixAfterLoad = true;
        /// <summary>
        /// The resource key of the image in play, kept so Solve can rebuild the same picture.
        /// </summary>
        string currentPuzzle;


        public DeleteConfirmation()
        {
            InitializeComponent();

            ImageTileIcon.MouseUp += new MouseButtonEventHandler(ImageTileIcon_MouseUp);
            TextBlockTileName.MouseUp += new MouseButtonEventHandler(TextBlockTileName_MouseUp);
            TextBlockConfirmationPrompt.MouseUp += new MouseButtonEventHandler(TextBlockConfirmationPrompt_MouseUp);

            Button1.Click += new RoutedEventHandler(Button1_Click);
            Button2.Click += new RoutedEventHandler(Button2_Click);
            Button3.Click += new RoutedEventHandler(Button3_Click);

            ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);
            ButtonSolve.Click += new RoutedEventHandler(ButtonSolve_Click);
            currentEggStep = EggSteps.None;
        }

        void ButtonSolve_Click(object sender, RoutedEventArgs e)
        {
            ClosePuzzle();
            // Solve does not finish the current board. It replaces it with an unscrambled one of
            // the same image.
            CreatePuzzle(false, currentPuzzle);
            PuzzleBorder.Visibility = Visibility.Visible;
            PuzzleGrid.Visibility = Visibility.Visible;
        }

        void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            ClosePuzzle();
        }

        void Button3_Click(object sender, RoutedEventArgs e)
        {
            ClosePuzzle();
            currentPuzzle = "PuzzleImage3";
            NewPuzzle(currentPuzzle);
        }

        void Button2_Click(object sender, RoutedEventArgs e)
        {
            ClosePuzzle();
            currentPuzzle = "PuzzleImage2";
            NewPuzzle(currentPuzzle);
        }

        void Button1_Click(object sender, RoutedEventArgs e)
        {
            ClosePuzzle();
            currentPuzzle = "PuzzleImage1";
            NewPuzzle(currentPuzzle);
        }

        void NewPuzzle(string resourceName)
        {
            CreatePuzzle(mixAfterLoad, resourceName);
            PuzzleBorder.Visibility = Visibility.Visible;
            PuzzleGrid.Visibility = Visibility.Visible;
        }

        void TextBlockConfirmationPrompt_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mixAfterLoad = !mixAfterLoad;
        }

        void Puzzle_PuzzleWon(object sender, EventArgs e)
        {
        }

        void ClosePuzzle()
        {
            PuzzleBorder.Visibility = Visibility.Collapsed;
            PuzzleGrid.Visibility = Visibility.Collapsed;

            // Child is expected to be a PuzzleGrid or null, and the cast throws for any other
            // element.
            PuzzleGrid puzzle = (PuzzleGrid)PuzzleBorder.Child;
            if (puzzle != null)
            {
                // Detaching the handlers stops a discarded grid from still calling PuzzleWon or
                // MoveMade here.
                puzzle.PuzzleWon -= new EventHandler(Puzzle_PuzzleWon);
                puzzle.MoveMade -= new EventHandler<HandledEventArgs>(Puzzle_MoveMade);
                PuzzleBorder.Child = null;
            }
        }

        void CreatePuzzle(bool scrambleInitially, string resourceToChopUp)
        {
            PuzzleGrid puzzle = new PuzzleGrid();
            Image toChopUp = ((Image)this.Resources[resourceToChopUp]);
            puzzle.ElementToChopUp = toChopUp;

            // Example: a 1600×900 image has a ratio of about 1.78, which is over 1.4. With a
            // border width of 700, the puzzle is sized 700×393.75. Narrower images take the
            // border's full width and height.
            double imageRatio = toChopUp.Source.Width / toChopUp.Source.Height;
            if (imageRatio > 1.4)
            {
                double sizeWidth = PuzzleBorder.Width ;
                double sizeHeight = PuzzleBorder.Width / imageRatio;
                puzzle.PuzzleSize = new Size(sizeWidth, sizeHeight);
            }
            else
            {
                puzzle.PuzzleSize = new Size(PuzzleBorder.Width, PuzzleBorder.Height);
            }

            puzzle.MixAfterLoad = scrambleInitially;
            puzzle.PuzzleWon += new EventHandler(Puzzle_PuzzleWon);
            puzzle.MoveMade += new EventHandler<HandledEventArgs>(Puzzle_MoveMade);
            // Putting the grid in the border is what shows the new puzzle.
            PuzzleBorder.Child = puzzle;
        }

        void TextBlockTileName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentEggStep == EggSteps.First)
            {
                currentEggStep = EggSteps.Second;
            }
            if (currentEggStep == EggSteps.Third)
            {
                currentEggStep = EggSteps.None;
                currentPuzzle = "PuzzleImage1";
                // Opened at the final step, always with image 1 and with the current scramble
                // setting.
                CreatePuzzle(mixAfterLoad, currentPuzzle);
                PuzzleBorder.Visibility = Visibility.Visible;
                PuzzleGrid.Visibility = Visibility.Visible;
            }
        }

        void Puzzle_MoveMade(object sender, HandledEventArgs e)
        {
            // An unhandled move counts as bad. On the fifth bad move, the counter resets and the
            // puzzle closes.
            if (!e.Handled)
            {
                badMoveCounter++;
                if (badMoveCounter >= 5)
                {
                    badMoveCounter = 0;
                    ClosePuzzle();
                }
            }
        }

        void ImageTileIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentEggStep == EggSteps.None)
            {
                currentEggStep = EggSteps.First;
            }
            if (currentEggStep == EggSteps.Second)
            {
                currentEggStep = EggSteps.Third;
            }
        }



    }
}
