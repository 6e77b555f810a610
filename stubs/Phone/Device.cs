// Stand-in for the phone (the device and its shell). It creates the app as the OS does, raises
// Launching, navigates the frame to the manifest's start page and runs the UI thread: the
// dispatcher's queue, with a SynchronizationContext so that downloads started there complete
// there. It reads typed touches, one a line, and after each, once the UI is idle, prints the
// current page. Touches (lists and their items are numbered from 1, as printed):
//   tap NAME              tap an element (Click for buttons; a check box toggles)
//   tap LIST N            select item N of a list, then tap it (a multiselect item toggles)
//   tap LIST N M          in item N, select and tap entry M of the list the item holds
//   type NAME TEXT        type text into a text box
//   pick NAME N           pick entry N of a picker
//   pivot N               switch to pivot item N
//   scroll LIST           scroll a list to its end
//   menu LIST N M         open item N's context menu and choose its entry M
//   back                  the hardware back key
// A message box with a choice reads its answer (ok or cancel) as the next line.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Lantavik.Phone
{
    public class Device
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan Longest = TimeSpan.FromSeconds(15);

        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        private readonly UiContext context;
        private App app;

        public Device()
        {
            context = new UiContext(dispatcher);
            HttpActivity.Listen();
        }

        /// <summary>True once the app has been left with the back key.</summary>
        public bool Exited { get; private set; }

        /// <summary>Starts the app, then runs the touches of standard input until it ends.</summary>
        public void Run()
        {
            Start();
            string line;
            while (!Exited && (line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0) Touch(line);
            }
        }

        public void Start()
        {
            dispatcher.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
            Dispatcher.Run(() =>
            {
                app = new App();
                PhoneApplicationService.Current.RaiseLaunching();
                app.RootFrame.Navigate(new Uri("/" + StartPage(), UriKind.Relative));
            });
            Settle();
        }

        private static string StartPage()
        {
            XElement manifest = XElement.Load(Application.GetResourceStream(new Uri("Properties/WMAppManifest.xml", UriKind.Relative)).Stream);
            return manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
        }

        public void Touch(string line)
        {
            Console.Out.WriteLine("> " + line);
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Action act = Resolve(words);
                Dispatcher.Run(act);
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("[phone] " + ex.Message);
            }
            if (!Exited) Settle();
        }

        /// <summary>What a touch does, its target found first; the app's handlers run in it.</summary>
        private Action Resolve(string[] w)
        {
            switch (w[0])
            {
                case "tap":
                    UIElement target = Find(w[1]);
                    if (w.Length == 2) return () => TapElement(target);
                    return () => TapItem(target, w[2]);
                case "type":
                    var box = (TextBox)Find(w[1]);
                    return () =>
                    {
                        box.RaiseGotFocus();
                        box.Text = w.Length > 2 ? w[2] : "";
                    };
                case "pick":
                    var picker = (Selector)Find(w[1]);
                    return () => picker.SelectedIndex = int.Parse(w[2]) - 1;
                case "pivot":
                    var pivot = (Pivot)Find("Pivot");
                    return () => pivot.SelectedIndex = int.Parse(w[1]) - 1;
                case "scroll":
                    var list = (ItemsControl)Find(w[1]);
                    return () => list.ScrollViewer.ScrollToEnd();
                case "menu":
                    var items = (ItemsControl)Find(w[1]);
                    return () => OpenMenu(items, w[2]);
                case "back":
                    return Back;
                default:
                    throw new InvalidOperationException("unknown touch " + w[0]);
            }
        }

        private static void TapElement(UIElement element)
        {
            var button = element as ButtonBase;
            if (button != null) button.OnClick();
            else element.RaiseTap();
        }

        private static void TapItem(UIElement list, string indexes)
        {
            int[] n = indexes.Split(' ').Select(int.Parse).ToArray();
            var items = (ItemsControl)list;
            UIElement container = items.Containers[n[0] - 1];
            if (n.Length > 1)
            {
                TapItem(Descendants(container).OfType<ItemsControl>().First(), (n[1]).ToString());
                return;
            }
            var multi = container as MultiselectItem;
            if (multi != null)
            {
                multi.IsSelected = !multi.IsSelected;
                return;
            }
            var selector = list as Selector;
            if (selector != null) selector.SelectedIndex = n[0] - 1;
            (Descendants(container).OfType<TextBlock>().FirstOrDefault() ?? container).RaiseTap();
        }

        private static void OpenMenu(ItemsControl list, string indexes)
        {
            int[] n = indexes.Split(' ').Select(int.Parse).ToArray();
            UIElement container = list.Containers[n[0] - 1];
            ContextMenu menu = new[] { container }.Concat(Descendants(container))
                .Select(e => ContextMenuService.GetContextMenu(e)).First(m => m != null);
            var entries = menu.Items.OfType<MenuItem>().ToList();
            entries.ForEach(e => e.RaiseLoaded());
            entries[n[1] - 1].OnClick();
            entries.ForEach(e => e.RaiseUnloaded());
        }

        private void Back()
        {
            var page = (PhoneApplicationPage)app.RootFrame.Content;
            var args = new CancelEventArgs();
            page.PressBack(args);
            if (args.Cancel) return;
            if (app.RootFrame.CanGoBack)
            {
                app.RootFrame.GoBack();
                return;
            }
            PhoneApplicationService.Current.RaiseClosing();
            Exited = true;
            Console.Out.WriteLine("[phone] the app has ended");
        }

        /// <summary>A visible named element of the current page (the selected pivot item only).</summary>
        private UIElement Find(string name)
        {
            UIElement found = Visible((UIElement)app.RootFrame.Content)
                .FirstOrDefault(e => e is FrameworkElement && ((FrameworkElement)e).Name == name);
            if (found == null) throw new InvalidOperationException("no visible element " + name);
            return found;
        }

        /// <summary>Visible elements in order, not entering list items or unselected pivot items.</summary>
        private static IEnumerable<UIElement> Visible(UIElement element)
        {
            if (element == null || element.Visibility == Visibility.Collapsed) yield break;
            yield return element;
            if (element is ItemsControl && !(element is Pivot)) yield break;
            IEnumerable<UIElement> children = element is Pivot
                ? new[] { ((Pivot)element).Containers.ElementAtOrDefault(((Pivot)element).SelectedIndex) }
                : element.VisualChildren;
            if (element is Pivot && ((Pivot)element).Title is UIElement) children = new[] { (UIElement)((Pivot)element).Title }.Concat(children);
            foreach (UIElement child in children.ToList())
            {
                foreach (UIElement e in Visible(child)) yield return e;
            }
        }

        private static IEnumerable<UIElement> Descendants(UIElement element)
        {
            foreach (UIElement child in element.VisualChildren)
            {
                if (child.Visibility == Visibility.Collapsed) continue;
                yield return child;
                foreach (UIElement e in Descendants(child)) yield return e;
            }
        }

        /// <summary>Runs the UI thread until it is idle: queue empty, no download, no new pool work.</summary>
        private void Settle()
        {
            var clock = Stopwatch.StartNew();
            TimeSpan quietSince = TimeSpan.Zero;
            int busy = PoolBusy();
            while (clock.Elapsed < Longest)
            {
                if (dispatcher.RunPending() || context.Pending > 0 || HttpActivity.InFlight > 0
                    || ThreadPool.PendingWorkItemCount > 0 || PoolBusy() > busy)
                {
                    quietSince = clock.Elapsed;
                }
                else if (clock.Elapsed - quietSince >= Quiet)
                {
                    break;
                }
                dispatcher.Queued.WaitOne(10);
            }
            Print();
        }

        /// <summary>How many pool threads run work items, such as a list's next load.</summary>
        private static int PoolBusy()
        {
            int available, ports, max;
            ThreadPool.GetAvailableThreads(out available, out ports);
            ThreadPool.GetMaxThreads(out max, out ports);
            return max - available;
        }

        /// <summary>The current page: its uri, its visible named elements, pickers and lists.</summary>
        public void Print()
        {
            var output = Console.Out;
            output.WriteLine("== " + app.RootFrame.CurrentSource);
            foreach (UIElement e in Visible((UIElement)app.RootFrame.Content))
            {
                var fe = e as FrameworkElement;
                if (fe == null || string.IsNullOrEmpty(fe.Name) || fe == app.RootFrame.Content) continue;
                if (e is Pivot)
                {
                    var pivot = (Pivot)e;
                    output.WriteLine(fe.Name + ": " + (pivot.SelectedIndex + 1) + "/" + pivot.Items.Count + " " + ((PivotItem)pivot.SelectedItem).Header);
                }
                else if (e is ListPicker)
                {
                    output.WriteLine(fe.Name + ": <" + ((ListPicker)e).SelectedItem + ">");
                }
                else if (e is ItemsControl)
                {
                    var list = (ItemsControl)e;
                    output.WriteLine(fe.Name + ": " + list.Containers.Count + " items");
                    for (int i = 0; i < list.Containers.Count; i++)
                    {
                        var multi = list.Containers[i] as MultiselectItem;
                        string mark = multi == null ? "" : (multi.IsSelected ? "[x] " : "[ ] ");
                        output.WriteLine("  " + (i + 1) + ". " + mark + Text(list.Containers[i]));
                    }
                }
                else if (e is ToggleButton)
                {
                    output.WriteLine(fe.Name + ": " + (((ToggleButton)e).IsChecked == true ? "[x] " : "[ ] ") + Text(e));
                }
                else if (e is ButtonBase)
                {
                    output.WriteLine(fe.Name + ": (" + Text(e) + ")");
                }
                else if (e is TextBox)
                {
                    output.WriteLine(fe.Name + ": [" + ((TextBox)e).Text + "]");
                }
                else if (!Descendants(e).Any(d => d is FrameworkElement && !string.IsNullOrEmpty(((FrameworkElement)d).Name)))
                {
                    output.WriteLine(fe.Name + ": " + Text(e));
                }
            }
            output.Flush();
        }

        /// <summary>The text an element shows: its own and its visible descendants'.</summary>
        private static string Text(UIElement element)
        {
            var texts = new List<string>();
            foreach (UIElement e in new[] { element }.Concat(Descendants(element)))
            {
                string text = e is TextBlock ? ((TextBlock)e).Text
                    : e is TextBox ? ((TextBox)e).Text
                    : e is ContentControl && ((ContentControl)e).Content is string ? (string)((ContentControl)e).Content
                    : null;
                if (!string.IsNullOrEmpty(text)) texts.Add(text);
            }
            return string.Join(" | ", texts);
        }
    }

    /// <summary>
    /// The UI thread's SynchronizationContext: posts go to the dispatcher, and the operations that
    /// WebClient starts here are counted until they complete.
    /// </summary>
    internal class UiContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;
        private int pending;

        public UiContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

        public int Pending { get { return Volatile.Read(ref pending); } }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess()) d(state);
            else base.Send(d, state);
        }

        public override void OperationStarted() { Interlocked.Increment(ref pending); }

        public override void OperationCompleted() { Interlocked.Decrement(ref pending); }

        public override SynchronizationContext CreateCopy() { return this; }
    }

    /// <summary>Counts HTTP requests in flight, from any thread, through the HTTP diagnostics.</summary>
    internal class HttpActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int inFlight;
        private static int listening;

        public static int InFlight { get { return Volatile.Read(ref inFlight); } }

        public static void Listen()
        {
            if (Interlocked.Exchange(ref listening, 1) == 0) DiagnosticListener.AllListeners.Subscribe(new HttpActivity());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}
