/*
 * Builds a row of toggle buttons in the order Enum.GetValues gives and keeps the button of Mode
 * checked. A click selects its mode and raises ECGReviewSelected. SetLontermFileMode changes only
 * which buttons are enabled, not Mode or the checked button.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommonLibs;

namespace ECG
{
    /// <summary>
    /// The view-mode selector the main window holds for a review page: one toggle per mode. With
    /// a long-term study shown, STMap and Beat (resting only) are disabled, and Measurement too
    /// for a 1-minute record.
    /// </summary>
    public class ReviewAnnuciator<TMode> : StackPanel where TMode : struct, Enum
    {
        public event Action<TMode> ECGReviewSelected;

        private readonly ToggleButton[] _buttons;

        public TMode Mode { get; private set; }

        public ReviewAnnuciator()
        {
            Orientation = Orientation.Horizontal;
            _buttons = Enum.GetValues(typeof(TMode)).Cast<TMode>().Select(mode =>
            {
                var button = new ToggleButton { Content = mode.ToString(), Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2), Tag = mode };
                // The lambda captures its own mode parameter, so each button selects its own
                // value.
                button.Click += (s, e) => Select(mode);
                Children.Add(button);
                return button;
            }).ToArray();
            // Starts on the enum's default (zero) value without raising the event, as no handler
            // can be attached yet.
            Select(default, false);
        }

        public void SetLontermFileMode(bool isLongterm, RecordPeriodEnum period)
        {
            foreach (var button in _buttons)
            {
                var name = button.Tag.ToString();
                // Compared by member name. For a long-term 1-minute record, STMap, Beat and
                // Measurement are off. For a longer long-term record, only STMap and Beat are off.
                // Otherwise all stay on.
                button.IsEnabled = !isLongterm || (name != "STMap" && name != "Beat" && (name != "Measurement" || period != RecordPeriodEnum._1M));
            }
        }

        private void Select(TMode mode, bool raise = true)
        {
            Mode = mode;
            foreach (var button in _buttons)
            {
                button.IsChecked = button.Tag.Equals(mode);
            }
            if (raise)
            {
                ECGReviewSelected?.Invoke(mode);
            }
        }
    }

    public class ECGReviewAnnuciator : ReviewAnnuciator<ECGReviewMode>
    {
    }

    public class VetECGReviewAnnuciator : ReviewAnnuciator<VetECGReviewMode>
    {
    }
}
