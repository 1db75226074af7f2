/*
 * Animates a GridLength property, such as a grid row or column size, by moving linearly between
 * From and To. Both ends are dependency properties registered in the static constructor, and WPF
 * calls GetCurrentValue on each clock tick. The default origin and destination values passed in
 * are ignored, so the animation only ever runs between From and To.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace TagToImage.Animations
{
    /// <summary>
    /// Computes the current value of an animation between From and To values.
    /// </summary>
    class GridLengthAnimation : AnimationTimeline
    {
        #region Dependency properties

        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;

        #endregion

        #region Constructor

        static GridLengthAnimation()
        {
            // Registering in the static constructor makes both properties exist before any
            // instance reads or writes From or To.
            FromProperty = DependencyProperty.Register(
               "From", typeof(GridLength),
               typeof(GridLengthAnimation));

            ToProperty = DependencyProperty.Register(
               "To", typeof(GridLength),
               typeof(GridLengthAnimation));
        }

        #endregion

        /// <summary>
        /// Freezable uses this factory when it clones or freezes the animation, so each copy is a
        /// GridLengthAnimation.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        /// <summary>
        /// This tells WPF that the animation can only be applied to properties of type GridLength.
        /// </summary>
        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        #region Public Properties

        public GridLength From
        {
            get
            {
                return (GridLength)GetValue(GridLengthAnimation.FromProperty);
            }
            set
            {
                SetValue(GridLengthAnimation.FromProperty, value);
            }
        }

        public GridLength To
        {
            get
            {
                return (GridLength)GetValue(GridLengthAnimation.ToProperty);
            }
            set
            {
                SetValue(GridLengthAnimation.ToProperty, value);
            }
        }

        #endregion

        // Calculates the current value depending on the duration
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            // Only the numeric Value of each end is used; the units of From are dropped.
            double fromVal = ((GridLength)GetValue(GridLengthAnimation.FromProperty)).Value;
            double toVal = ((GridLength)GetValue(GridLengthAnimation.ToProperty)).Value;

            // Both branches give the same linear result. With From 300, To 100 and progress 0.25:
            // 0.75 * 200 + 100 = 250. With From 100, To 300 and progress 0.25: 0.25 * 200 + 100 =
            // 150. The unit is always taken from To: star if To is star, otherwise pixel.
            if (fromVal > toVal)
                return new GridLength((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal) + toVal, (To.IsStar) ? GridUnitType.Star : GridUnitType.Pixel);
            else
                return new GridLength((animationClock.CurrentProgress.Value) * (toVal - fromVal) + fromVal, (To.IsStar) ? GridUnitType.Star : GridUnitType.Pixel);
        }
    }
}
