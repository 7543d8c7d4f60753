using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ECG.FileFormat;

namespace ECG
{
    /// <summary>
    /// A dialog that edits a list of settings, one row each: OK writes them and saves, Cancel
    /// leaves them. Passwords are stored encrypted (AES256), numbers as int, choices as the
    /// chosen index.
    /// </summary>
    public class SettingsWindow : DialogWindow
    {
        protected enum Field
        {
            Text,
            Password,
            Number,
            NumberText,
            Check,
            Choice,
            Folder,
        }

        private readonly Grid _rows = new Grid { Margin = new Thickness(12) };
        private readonly List<(string key, Field kind, Control control)> _fields = new List<(string, Field, Control)>();

        protected SettingsWindow(string title) : base(title)
        {
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
            Compose(_rows, Save);
        }

        protected void Add(string label, string key, Field kind, params string[] choices)
        {
            var value = Properties.Settings.Default[key];
            Control control = kind switch
            {
                Field.Password => new PasswordBox { Password = AES256.Instance.DecryptText(value as string) },
                Field.Check => new CheckBox { IsChecked = (bool)value, VerticalAlignment = VerticalAlignment.Center },
                Field.Choice => new ComboBox { ItemsSource = choices, SelectedIndex = (int)value },
                _ => new TextBox { Text = value?.ToString() },
            };
            if (kind == Field.Number || kind == Field.NumberText)
            {
                control.PreviewTextInput += (s, e) => e.Handled = e.Text.Any(c => !char.IsDigit(c));
            }
            var row = _rows.RowDefinitions.Count;
            _rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(0, 4, 12, 4), VerticalAlignment = VerticalAlignment.Center };
            control.Margin = new Thickness(0, 4, 0, 4);
            Grid.SetRow(text, row);
            Grid.SetRow(control, row);
            Grid.SetColumn(control, 1);
            _rows.Children.Add(text);
            if (kind == Field.Folder)
            {
                var browse = new Button { Content = "...", Width = 30, Margin = new Thickness(4, 4, 0, 4) };
                browse.Click += (s, e) => BrowseFolder((TextBox)control);
                var folder = new DockPanel();
                DockPanel.SetDock(browse, Dock.Right);
                folder.Children.Add(browse);
                _rows.Children.Add(folder);
                Grid.SetRow(folder, row);
                Grid.SetColumn(folder, 1);
                control.Margin = new Thickness(0, 4, 0, 4);
                folder.Children.Add(control);
            }
            else
            {
                _rows.Children.Add(control);
            }
            _fields.Add((key, kind, control));
        }

        private static void BrowseFolder(TextBox box)
        {
            using var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = box.Text };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                box.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Runs after the settings are saved; the GDT and EMR windows reopen their sessions here.
        /// </summary>
        protected virtual void Saved()
        {
        }

        private void Save()
        {
            var settings = Properties.Settings.Default;
            foreach (var (key, kind, control) in _fields)
            {
                settings[key] = kind switch
                {
                    Field.Password => AES256.Instance.EncryptText(((PasswordBox)control).Password),
                    Field.Check => ((CheckBox)control).IsChecked == true,
                    Field.Choice => ((ComboBox)control).SelectedIndex,
                    Field.Number => int.TryParse(((TextBox)control).Text, out var n) ? n : 0,
                    _ => (object)((TextBox)control).Text,
                };
            }
            settings.Save();
            Saved();
            DialogResult = true;
        }

        protected static string[] Labels(int count, Func<int, string> label)
        {
            return Enumerable.Range(0, count).Select(label).ToArray();
        }
    }
}
