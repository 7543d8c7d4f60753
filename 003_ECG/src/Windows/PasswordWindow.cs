using System.Windows;
using System.Windows.Controls;
using CommonLibs;

namespace ECG
{
    /// <summary>
    /// Asks for the current user's password: IsPassed when its hash is RealPassword, or, where
    /// there is no stored password (the built-in administrator), when it is the system password
    /// of the day.
    /// </summary>
    public class PasswordWindow : DialogWindow
    {
        private readonly PasswordBox _box = new PasswordBox { Width = 220, Margin = new Thickness(8) };

        public string RealPassword { get; set; }
        public bool IsPassed { get; private set; }

        public PasswordWindow() : base("Password")
        {
            Compose(_box, Check);
            Loaded += (s, e) => _box.Focus();
        }

        private void Check()
        {
            var hash = Utils.GetSHA1HashString(_box.Password);
            IsPassed = hash == RealPassword || (string.IsNullOrEmpty(RealPassword) && hash == Utils.GetSystemPassword());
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
