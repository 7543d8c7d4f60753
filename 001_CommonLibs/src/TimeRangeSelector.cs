/*
 * Builds a horizontal scroll bar with a start–end time label docked to its right, and keeps the
 * bar, the label and the stored position in step. Both dependency properties share OnRangeChanged,
 * which re-runs Layout to resize the thumb and pull the position back into range without raising
 * TimeRangeChanged. Only the Position setter raises the event, whether code sets it or the bar's
 * Scroll handler does.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CommonLibs
{
    /// <summary>
    /// A horizontal scroller over a recording of MaximumValue seconds, whose thumb stands for the
    /// RangeValue seconds on screen. Position is the window's start in seconds, kept within
    /// [0, MaximumValue - 1 - RangeValue]; setting it, or dragging the thumb, raises
    /// TimeRangeChanged. Changing the range or the maximum does not.
    /// </summary>
    public class TimeRangeSelector : UserControl
    {
        public delegate void TimeRangeChangedHandler(int position);
        public event TimeRangeChangedHandler TimeRangeChanged;

        public static readonly DependencyProperty RangeValueProperty =
            DependencyProperty.Register("RangeValue", typeof(double), typeof(TimeRangeSelector), new PropertyMetadata(10.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register("MaximumValue", typeof(int), typeof(TimeRangeSelector), new PropertyMetadata(60, OnRangeChanged));

        public static double GetRangeValue(DependencyObject d) => (double)d.GetValue(RangeValueProperty);
        public static int GetMaximumValue(DependencyObject d) => (int)d.GetValue(MaximumValueProperty);

        private readonly ScrollBar _bar = new ScrollBar { Orientation = Orientation.Horizontal, SmallChange = 1, Minimum = 0 };
        private readonly TextBlock _label = new TextBlock { Margin = new Thickness(8, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        private int _position;

        public int Position
        {
            get => _position;
            set
            {
                _position = Math.Max(0, Math.Min(value, Last));
                _bar.Value = _position;
                UpdateLabel();
                TimeRangeChanged?.Invoke(_position);
            }
        }

        /// <summary>
        /// The last allowed start: with the defaults of 60 and 10.0 it is 60 - 1 - 10 = 49, and it
        /// floors at 0 when the range fills the whole recording.
        /// </summary>
        private int Last => Math.Max(0, (int)(GetMaximumValue(this) - 1 - GetRangeValue(this)));

        public TimeRangeSelector()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_label, Dock.Right);
            panel.Children.Add(_label);
            panel.Children.Add(_bar);
            Content = panel;
            _bar.Scroll += (s, e) =>
            {
                // The bar's value is a double, so it is rounded to whole seconds; drags that stay
                // within the same second set nothing and raise no event.
                var position = (int)Math.Round(_bar.Value);
                if (position != _position)
                {
                    Position = position;
                }
            };
            Layout();
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeRangeSelector)d).Layout();
        }

        private void Layout()
        {
            _bar.Maximum = Last;
            _bar.ViewportSize = GetRangeValue(this);
            _bar.LargeChange = Math.Max(1, GetRangeValue(this));
            // A smaller maximum or a longer range can leave the start past Last; it is clamped on
            // the field, so no event fires.
            _position = Math.Min(_position, Last);
            _bar.Value = _position;
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            // With start 49, range 10 and maximum 60 the end is 59 and the label reads 00:49 -
            // 00:59.
            var end = (int)Math.Min(_position + GetRangeValue(this), GetMaximumValue(this));
            _label.Text = $"{_position / 60:D2}:{_position % 60:D2} - {end / 60:D2}:{end % 60:D2}";
        }
    }
}
