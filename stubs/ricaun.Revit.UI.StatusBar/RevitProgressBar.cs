// Small working replacement for ricaun.Revit.UI.StatusBar's RevitProgressBar, written from the
// add-in's calls: it runs the steps, counts them and shows the current operation and the count in a
// plain progress window (there is no Revit status bar to drive outside Revit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ricaun.Revit.UI.StatusBar
{
    public class RevitProgressBar : IDisposable
    {
        private bool hasCancelButton;
        private string currentOperation = "";
        private double value;
        private double maximum;
        private bool cancelled;
        private Window window;
        private TextBlock label;
        private ProgressBar bar;

        public RevitProgressBar(bool hasCancelButton = false) { this.hasCancelButton = hasCancelButton; }

        public RevitProgressBar SetCurrentOperation(string currentOperation)
        {
            this.currentOperation = currentOperation;
            Refresh();
            return this;
        }

        public RevitProgressBar SetHasCancelButton(bool hasCancelButton)
        {
            this.hasCancelButton = hasCancelButton;
            return this;
        }

        /// <summary>Runs the action once per index, counting each step; a cancel stops before the next step.</summary>
        public RevitProgressBar Run(string currentOperation, int count, Action<int> action)
        {
            return Run(currentOperation, Enumerable.Range(0, count), action);
        }

        public RevitProgressBar Run<T>(string currentOperation, IEnumerable<T> collection, Action<T> action)
        {
            var items = collection.ToList();
            this.currentOperation = currentOperation;
            value = 0;
            maximum = items.Count;
            cancelled = false;
            foreach (var item in items)
            {
                if (cancelled)
                    break;
                Refresh();
                action(item);
                Increment();
            }
            return this;
        }

        public RevitProgressBar Increment(double value = 1)
        {
            this.value += value;
            if (this.value > maximum)
                maximum = this.value;
            Refresh();
            return this;
        }

        /// <summary>The window opens when the operation is set or the first step runs.</summary>
        private void Refresh()
        {
            if (window == null)
                Open();
            label.Text = $"{currentOperation} {value}/{maximum}";
            bar.Maximum = Math.Max(maximum, 1);
            bar.Value = value;
            // Lets the window repaint while the steps run on the UI thread.
            Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Background);
        }

        private void Open()
        {
            label = new TextBlock { Margin = new Thickness(0, 0, 0, 6) };
            bar = new ProgressBar { Height = 16 };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(label);
            panel.Children.Add(bar);
            if (hasCancelButton)
            {
                var cancel = new Button { Content = "Cancel", Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (s, e) => cancelled = true;
                panel.Children.Add(cancel);
            }
            window = new Window
            {
                Title = currentOperation,
                Content = panel,
                Width = 360,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
            };
            window.Show();
        }

        public void Dispose()
        {
            window?.Close();
            window = null;
        }
    }
}
