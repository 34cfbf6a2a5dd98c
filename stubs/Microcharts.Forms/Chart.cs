// Stand-in for the chart model types (entries, line chart); they hold values and draw nothing.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor ValueLabelColor { get; set; } = SKColors.Black;
        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }
        public float LabelTextSize { get; set; } = 16;
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public TimeSpan AnimationDuration { get; set; } = TimeSpan.FromSeconds(1.5);
        /// <summary>
        /// Plain stored values here, 0 until set; Microcharts instead works MinValue and MaxValue
        /// out from the entries when none is set.
        /// </summary>
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
    }

    public class LineChart : Chart
    {
        public float LineSize { get; set; } = 3;
        public bool EnableYFadeOutGradient { get; set; }
        public Orientation ValueLabelOrientation { get; set; } = Orientation.Horizontal;
    }
}
