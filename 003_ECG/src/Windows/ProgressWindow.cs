using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ECG
{
    /// <summary>
    /// A modeless "please wait" box; its Cancel button cancels Cts (and is hidden without one).
    /// </summary>
    public class ProgressWindow : Window
    {
        private readonly TextBlock _message = new TextBlock { Margin = new Thickness(16), MinWidth = 280, TextWrapping = TextWrapping.Wrap };
        private readonly Button _cancel = new Button { Content = "Cancel", Width = 90, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
        private CancellationTokenSource _cts;

        public string Message
        {
            get => _message.Text;
            set => _message.Text = value;
        }

        public CancellationTokenSource Cts
        {
            get => _cts;
            set
            {
                _cts = value;
                _cancel.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public ProgressWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _cancel.Visibility = Visibility.Collapsed;
            _cancel.Click += (s, e) => _cts?.Cancel();
            Content = new StackPanel { Children = { _message, _cancel } };
        }
    }
}
