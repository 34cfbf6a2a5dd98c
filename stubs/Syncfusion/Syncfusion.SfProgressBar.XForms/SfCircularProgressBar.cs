// Stand-in for the circular progress bar control: holds its values, draws nothing.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum CornerStyle
    {
        BothFlat,
        BothCurve,
        StartCurve,
        EndCurve
    }

    public class RangeColor
    {
        public Color Color { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
    }

    public class RangeColorCollection : ObservableCollection<RangeColor>
    {
    }

    public class SfCircularProgressBar : ContentView
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfCircularProgressBar), 0d);

        public static readonly BindableProperty AnimationDurationProperty =
            BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(SfCircularProgressBar), 1500d);

        public static readonly BindableProperty EnableProgressAnimationProperty =
            BindableProperty.Create(nameof(EnableProgressAnimation), typeof(bool), typeof(SfCircularProgressBar), true);

        public static readonly BindableProperty CornerStyleProperty =
            BindableProperty.Create(nameof(CornerStyle), typeof(CornerStyle), typeof(SfCircularProgressBar), CornerStyle.BothFlat);

        public static readonly BindableProperty RangeColorsProperty =
            BindableProperty.Create(nameof(RangeColors), typeof(RangeColorCollection), typeof(SfCircularProgressBar), null);

        /// <summary>
        /// Setting Progress changes nothing on screen and starts no animation here, unlike the real
        /// control, which draws the arc and animates the change.
        /// </summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public double AnimationDuration
        {
            get { return (double)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public bool EnableProgressAnimation
        {
            get { return (bool)GetValue(EnableProgressAnimationProperty); }
            set { SetValue(EnableProgressAnimationProperty, value); }
        }

        public CornerStyle CornerStyle
        {
            get { return (CornerStyle)GetValue(CornerStyleProperty); }
            set { SetValue(CornerStyleProperty, value); }
        }

        public RangeColorCollection RangeColors
        {
            get { return (RangeColorCollection)GetValue(RangeColorsProperty); }
            set { SetValue(RangeColorsProperty, value); }
        }
    }
}
