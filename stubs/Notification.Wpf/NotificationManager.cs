// Small working replacement for Notification.Wpf, written from the add-in's calls: a short-lived
// notification window in the corner of the screen with a title and a message.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Notification.Wpf
{
    public enum NotificationType { Notification, Information, Success, Warning, Error }

    public class NotificationManager
    {
        private static readonly TimeSpan ShownFor = TimeSpan.FromSeconds(4);

        public void Show(string title, string message, NotificationType type)
        {
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            var area = SystemParameters.WorkArea;
            var window = new Window
            {
                Title = type.ToString(),
                Content = panel,
                Width = 320,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Left = area.Right - 332,
                Top = area.Bottom - 120,
            };
            var timer = new DispatcherTimer { Interval = ShownFor };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
        }
    }
}
