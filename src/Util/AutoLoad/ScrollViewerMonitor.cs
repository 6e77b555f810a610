using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantavik.Util.AutoLoad
{
    /// <summary>
    /// The attached property AtEndCommand: a list whose XAML binds it (to a controller's
    /// FetchMoreDataCommand) executes the command when its scroll viewer reaches its end.
    /// </summary>
    public static class ScrollViewerMonitor
    {
        private class Monitor
        {
            public ICommand Command;
        }

        private static readonly ConditionalWeakTable<DependencyObject, Monitor> monitors =
            new ConditionalWeakTable<DependencyObject, Monitor>();

        public static ICommand GetAtEndCommand(DependencyObject obj)
        {
            Monitor monitor;
            return monitors.TryGetValue(obj, out monitor) ? monitor.Command : null;
        }

        public static void SetAtEndCommand(DependencyObject obj, ICommand value)
        {
            Monitor monitor;
            if (!monitors.TryGetValue(obj, out monitor))
            {
                monitor = new Monitor();
                monitors.Add(obj, monitor);
                ScrollViewer viewer = VisualTreeHelper.GetChild(obj, 0) as ScrollViewer;
                if (viewer != null)
                {
                    viewer.LayoutUpdated += (sender, e) =>
                    {
                        // At the end once the offset reaches the scrollable height.
                        if (monitor.Command != null && viewer.VerticalOffset >= viewer.ScrollableHeight
                            && monitor.Command.CanExecute(null))
                        {
                            monitor.Command.Execute(null);
                        }
                    };
                }
            }
            monitor.Command = value;
        }
    }
}
