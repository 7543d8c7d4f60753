using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonLibs;

namespace ECG
{
    /// <summary>
    /// The ST amplitude of each lead (µV, in lead order) as a bar from the zero line, or as a dot
    /// when the formSTMap setting says so, under the title Parameter (STj, ST60A or ST80A). The
    /// scale is 100 µV per cell of 10 pixels.
    /// </summary>
    public class STMapControl : UserControl
    {
        private string _parameter;
        private int[] _stamp;

        public string Parameter
        {
            get => _parameter;
            set { _parameter = value; InvalidateVisual(); }
        }

        public int[] STamp
        {
            get => _stamp;
            set { _stamp = value; InvalidateVisual(); }
        }

        public STMapControl()
        {
            Width = 240;
            Height = 160;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.Gray, 1);
            var zero = Height / 2;
            dc.DrawRectangle(Brushes.Transparent, pen, new Rect(0, 0, Width, Height));
            dc.DrawLine(pen, new Point(0, zero), new Point(Width, zero));
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            dc.DrawText(new FormattedText(_parameter ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.Gray, dpi), new Point(4, 2));
            if (_stamp == null || _stamp.Length == 0)
            {
                return;
            }
            var step = Width / _stamp.Length;
            var dot = Properties.Settings.Default.formSTMap == (int)STMapForm.Dot;
            for (var i = 0; i < _stamp.Length; i++)
            {
                var y = zero - Math.Max(-zero, Math.Min(zero, _stamp[i] / 10.0));
                var x = step * i + step / 2;
                var brush = _stamp[i] >= 0 ? Brushes.IndianRed : Brushes.SteelBlue;
                if (dot)
                {
                    dc.DrawEllipse(brush, null, new Point(x, y), 3, 3);
                }
                else
                {
                    dc.DrawRectangle(brush, null, new Rect(x - step / 4, Math.Min(y, zero), step / 2, Math.Abs(zero - y)));
                }
            }
        }
    }
}
