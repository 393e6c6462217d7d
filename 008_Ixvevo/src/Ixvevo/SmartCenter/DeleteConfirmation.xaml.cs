using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using ixvevo.SmartCenter.Controls;
using ixvevo.SmartCenter.Lib;


namespace ixvevo.SmartCenter
{
    public partial class DeleteConfirmation : UserControl
    {        
        /// <summary>
        /// Clicking the prompt toggles this. When it is false, puzzles open already solved.
        /// </summary>
        bool mixAfterLoad = true; // default is to mix the puzzle after it loads

        /// <summary>
        /// Clicking icon, name, icon, name in that order opens the first puzzle. Clicks out of
        /// order neither reset nor advance the step, so icon, icon, name still reaches Second.
        /// </summary>
        enum EggSteps
        {
            None,
            First,
            Second,
            Third
        }

        private EggSteps currentEggStep;

        /// <summary>
        /// Counts unhandled moves across all puzzles. ClosePuzzle doesn't reset it; only reaching
        /// five does.
        /// </summary>
        int badMoveCounter;

        string currentPuzzle;

        public DeleteConfirmation()
        {
            InitializeComponent();
            ImageTileIcon.MouseUp += ImageTileIcon_MouseUp;
            TextBlockTileName.MouseUp += TextBlockTileName_MouseUp;
            TextBlockConfirmationPrompt.MouseUp += TextBlockConfirmationPrompt_MouseUp;

            Button1.Click += new RoutedEventHandler(Button1_Click);
            Button2.Click += new RoutedEventHandler(Button2_Click);
            Button3.Click += new RoutedEventHandler(Button3_Click);
            ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);
            ButtonSolve.Click += new RoutedEventHandler(ButtonSolve_Click);
            
            currentEggStep = EggSteps.None;
        }

        private void ButtonSolve_Click(object sender, RoutedEventArgs e)
        {
            // Solve rebuilds the current image unscrambled in place of the open puzzle.
            ClosePuzzle();
            this.CreatePuzzle(false, currentPuzzle);
            PuzzleBorder.Visibility = Visibility.Visible;
            this.PuzzleGrid.Visibility = Visibility.Visible;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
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
            this.PuzzleGrid.Visibility = Visibility.Visible;
        }

        private void TextBlockConfirmationPrompt_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mixAfterLoad = !mixAfterLoad;
        }

        void Puzzle_PuzzleWon(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handlers are detached before the child is dropped, so a discarded puzzle no longer calls
        /// back into this control.
        /// </summary>
        void ClosePuzzle()
        {
            this.PuzzleBorder.Visibility = Visibility.Collapsed;
            this.PuzzleGrid.Visibility = Visibility.Collapsed;
            PuzzleGrid puzzleTemp = this.PuzzleBorder.Child as PuzzleGrid;
            if (puzzleTemp != null)
            {
                puzzleTemp.PuzzleWon -= new EventHandler(Puzzle_PuzzleWon);
                puzzleTemp.MoveMade -= new EventHandler<HandledEventArgs>(Puzzle_MoveMade);
                this.PuzzleBorder.Child = null;
            }
        }

        private void CreatePuzzle(bool scrambleInitially, string resourceToChopUp)
        {
            PuzzleGrid puzzle = new PuzzleGrid();
            System.Windows.Controls.Image image = (System.Windows.Controls.Image)this.Resources[resourceToChopUp];
            // An image without a source attaches nothing. Callers still make the border visible,
            // so the border shows empty.
            if (image.Source == null)
            {
                puzzle = null;
                image = null;
                return;
            }
            puzzle.ElementToChopUp = image;


            // I don't want to make this guy too wide
            // first we calculate the aspect ratio of our image
            // (assumes that there is a Height and a Width)
            double AspectRatio = (image.Source.Width / image.Source.Height);
            // Wider images keep the 400 width and get a shorter height: 800x400 gives ratio 2 and
            // a size of 400x200. Anything up to 1.4, tall images included, gets the full 400x400
            // square.
            if (AspectRatio > 1.4)
            {
                // and finally set the total width and height
                double width = PuzzleBorder.Width;
                double height = PuzzleBorder.Width / AspectRatio;
                puzzle.PuzzleSize = new Size(width, height);
            }
            else
            {
                puzzle.PuzzleSize = new Size(this.PuzzleBorder.Width, this.PuzzleBorder.Height);// must be square!
            }
            puzzle.MixAfterLoad = scrambleInitially;
            puzzle.PuzzleWon += new EventHandler(Puzzle_PuzzleWon);
            puzzle.MoveMade += new EventHandler<HandledEventArgs>(Puzzle_MoveMade);
            this.PuzzleBorder.Child = puzzle;
        }
        /// <summary>
        ///  puzzle mouse up of TextblockTileName
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextBlockTileName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The First check runs before the Third check, so a single click can never pass two
            // steps.
            if (currentEggStep == EggSteps.First)
            {
                currentEggStep = EggSteps.Second;
            }
            if (currentEggStep == EggSteps.Third)
            {
                currentEggStep = EggSteps.None;
                currentPuzzle = "PuzzleImage1";
                CreatePuzzle(mixAfterLoad, currentPuzzle);
                PuzzleBorder.Visibility = Visibility.Visible;
                this.PuzzleGrid.Visibility = Visibility.Visible;
            }
        }

        void Puzzle_MoveMade(object sender, HandledEventArgs e)
        {
            if (e.Handled != true)
            {
                badMoveCounter++;
                // After five unhandled moves the puzzle closes and the count starts again.
                if (badMoveCounter >= 5)
                {
                    badMoveCounter = 0;
                    this.ClosePuzzle();
                }
            }
        }

        void ImageTileIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // None becomes First before the Second check, and First never matches it, so one click
            // advances only one step.
            if (currentEggStep == EggSteps.None)
            {
                currentEggStep = EggSteps.First;
            }
            if (currentEggStep == EggSteps.Second)
            {
                currentEggStep = EggSteps.Third;
            }
        }

    }//end of class DeleteConfirmation

}//end of namespace ixvevo.SmartCenter
