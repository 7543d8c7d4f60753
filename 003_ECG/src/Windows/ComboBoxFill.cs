using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ECG
{
    /// <summary>
    /// Fills a settings combo box with its labels, item i standing for stored value i, then
    /// reads its bound SelectedIndex again, which had no items to select when it was bound.
    /// </summary>
    internal static class ComboBoxFill
    {
        /// <summary>
        /// keptAt: where the one item the XAML declares stands among the labels.
        /// </summary>
        public static void Fill(ComboBox box, int count, Func<int, string> label, int keptAt = -1)
        {
            var kept = keptAt >= 0 ? box.Items[0] : null;
            box.Items.Clear();
            for (var i = 0; i < count; i++)
            {
                box.Items.Add(i == keptAt ? kept : new ComboBoxItem { Content = label(i) });
            }
            BindingOperations.GetBindingExpression(box, Selector.SelectedIndexProperty)?.UpdateTarget();
        }

        public static void Fill<T>(ComboBox box) where T : Enum
        {
            var names = Enum.GetNames(typeof(T));
            Fill(box, names.Length, i => names[i].TrimStart('_'));
        }
    }
}
