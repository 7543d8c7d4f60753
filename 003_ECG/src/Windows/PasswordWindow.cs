using System.Windows;
using System.Windows.Controls;
using CommonLibs;

namespace ECG
{
    /// <summary>
    /// Asks for the current user's password: IsPassed when its hash is RealPassword, or when it is
    /// the system password of the day (the built-in administrator has no stored password).
    /// </summary>
    public class PasswordWindow : Window
    {
        private readonly PasswordBox _box = new PasswordBox { Width = 220, Margin = new Thickness(8) };

        public string RealPassword { get; set; }
        public bool IsPassed { get; private set; }

        public PasswordWindow()
        {
            Title = "Password";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current?.MainWindow;
            var ok = new Button { Content = "OK", Width = 90, Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = "Cancel", Width = 90, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (s, e) => Check();
            Content = new StackPanel
            {
                Margin = new Thickness(8),
                Children = { _box, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } } },
            };
            Loaded += (s, e) => _box.Focus();
        }

        private void Check()
        {
            var hash = Utils.GetSHA1HashString(_box.Password);
            IsPassed = hash == RealPassword || hash == Utils.GetSystemPassword();
            if (IsPassed)
            {
                DialogResult = true;
            }
            else
            {
                _box.Clear();
                Utils.DoShakeAnimation(this);
            }
        }
    }
}
