using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixvevo.PelnoRex.UI.Controls
{
    /// <summary>
    /// Content starts 150 units down from its rest margin. When IsShowing turns true, the content
    /// fades in and slides up to a zero margin after a short random delay.
    /// </summary>
    internal class AnimationHelperContainer : ContentControl
    {
        /// <summary>
        /// The default is true, and change callbacks only run on an actual change. Nothing animates
        /// until the value goes false and back to true, so a fresh container keeps its starting
        /// margin.
        /// </summary>
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(AnimationHelperContainer), new FrameworkPropertyMetadata(true, OnIsShowingChanged));
        /// <summary>
        /// Each instance seeds from the clock. Containers built within the same clock tick get the
        /// same sequence and so the same delay.
        /// </summary>
        Random _myRand;

        readonly Thickness _startThickness = new Thickness(0, 150, 0, 0);
        readonly Thickness _restThickness = new Thickness(0);

        public AnimationHelperContainer()
        {
            _myRand = new Random();
            Margin = _startThickness;
        }

        #region IsShowing

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        private static void OnIsShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationHelperContainer ahc = d as AnimationHelperContainer;
            ahc.OnIsShowingChanged(e);
        }

        protected virtual void OnIsShowingChanged(DependencyPropertyChangedEventArgs e)
        {
            bool val = (bool)e.NewValue;

            // Hiding uses zero-duration animations rather than plain property sets. A held value
            // from an earlier show storyboard would otherwise override the new values.
            if (val == false)
            {
                DoubleAnimation dAnimation1 = new DoubleAnimation();
                Storyboard.SetTarget(dAnimation1, this);
                Storyboard.SetTargetProperty(dAnimation1, new PropertyPath(OpacityProperty));
                dAnimation1.To = 0.0;
                dAnimation1.Duration = TimeSpan.FromMilliseconds(0);

                ThicknessAnimation tAnimation1 = new ThicknessAnimation();
                Storyboard.SetTarget(tAnimation1, this);
                Storyboard.SetTargetProperty(tAnimation1, new PropertyPath(MarginProperty));
                tAnimation1.To = _startThickness;
                tAnimation1.Duration = TimeSpan.FromMilliseconds(0);

                Storyboard st1 = new Storyboard();
                st1.Children.Add(dAnimation1);
                st1.Children.Add(tAnimation1);

                st1.Begin();
                return;
            }

            // The upper bound is exclusive, so the delay is 50–499 ms. Containers shown together
            // therefore start at different times.
            int randInt = _myRand.Next(50, 500);

            DoubleAnimation dAnimation = new DoubleAnimation();
            Storyboard.SetTarget(dAnimation, this);
            Storyboard.SetTargetProperty(dAnimation, new PropertyPath(OpacityProperty));
            dAnimation.To = 1.0;
            // A deceleration ratio of 1 spends the whole 75 ms slowing down: a fast start that
            // eases into place.
            dAnimation.DecelerationRatio = 1;
            dAnimation.Duration = TimeSpan.FromMilliseconds(75);

            ThicknessAnimation tAnimation = new ThicknessAnimation();
            Storyboard.SetTarget(tAnimation, this);
            Storyboard.SetTargetProperty(tAnimation, new PropertyPath(MarginProperty));
            tAnimation.To = _restThickness;
            tAnimation.DecelerationRatio = 1;
            tAnimation.Duration = TimeSpan.FromMilliseconds(75);

            Storyboard st = new Storyboard();
            st.Children.Add(dAnimation);
            st.Children.Add(tAnimation);
            st.BeginTime = TimeSpan.FromMilliseconds(randInt);

            st.Begin();
        }

        #endregion


    }
}
