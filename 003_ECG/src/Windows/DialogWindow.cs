using System;
using System.Windows;
using System.Windows.Controls;

namespace ECG
{
    /// <summary>
    /// A fixed-size dialog over the main window (or the screen before there is one) whose content
    /// stands above an OK and a Cancel button.
    /// </summary>
    public abstract class DialogWindow : Window
    {
        protected DialogWindow(string title)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var main = Application.Current?.MainWindow;
            if (main != this && main?.IsVisible == true)
            {
                Owner = main;
            }
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        protected void Compose(UIElement body, Action ok)
        {
            var okButton = new Button { Content = "OK", Width = 90, Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = "Cancel", Width = 90, Margin = new Thickness(4), IsCancel = true };
            okButton.Click += (s, e) => ok();
            Content = new StackPanel
            {
                Margin = new Thickness(8),
                Children = { body, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { okButton, cancel } } },
            };
        }
    }
}
