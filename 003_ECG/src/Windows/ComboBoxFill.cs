using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ECG
{
    /// <summary>
    /// Fills a settings combo box with its labels, item i standing for stored value i. Its
    /// SelectedIndex binding is taken off while the items change, so clearing them writes no -1
    /// into the setting, and is put back to read the stored value.
    /// </summary>
    internal static class ComboBoxFill
    {
        /// <summary>
        /// keptAt: where the one item the XAML declares stands among the labels.
        /// </summary>
        public static void Fill(ComboBox box, int count, Func<int, string> label, int keptAt = -1)
        {
            var binding = BindingOperations.GetBinding(box, Selector.SelectedIndexProperty);
            BindingOperations.ClearBinding(box, Selector.SelectedIndexProperty);
            var kept = keptAt >= 0 ? box.Items[0] : null;
            box.Items.Clear();
            for (var i = 0; i < count; i++)
            {
                box.Items.Add(i == keptAt ? kept : new ComboBoxItem { Content = label(i) });
            }
            if (binding != null)
            {
                box.SetBinding(Selector.SelectedIndexProperty, binding);
            }
        }

        public static void Fill<T>(ComboBox box) where T : Enum
        {
            var names = Enum.GetNames(typeof(T));
            Fill(box, names.Length, i => names[i].TrimStart('_'));
        }
    }
}
