// Stand-in for Silverlight's System.Windows core (Windows Phone 7.1): the element tree, data
// context inheritance, routed Tap, the application object, resources, message boxes and the
// dispatcher. Only the members the app calls, plus what the XAML runtime needs to build pages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs { }

    public class DependencyPropertyChangedEventArgs : EventArgs { }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event RoutedEventHandler GotFocus;

        internal UIElement VisualParent { get; set; }

        internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

        /// <summary>Raises Tap here and on every ancestor, as the routed event bubbles.</summary>
        internal void RaiseTap()
        {
            var args = new GestureEventArgs { OriginalSource = this };
            // Each ancestor's Tap handlers run in turn, and nothing stops the bubbling: this
            // stub's GestureEventArgs has no Handled flag. On Windows Phone, setting Handled ends
            // the route.
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                if (e.Tap != null) e.Tap(e, args);
            }
        }

        internal void RaiseGotFocus()
        {
            if (GotFocus != null) GotFocus(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void Adopt(UIElement child)
        {
            if (child != null) child.VisualParent = this;
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        private readonly List<BindingExpression> bindings = new List<BindingExpression>();
        private Dictionary<string, object> names;

        public string Name { get; set; }

        /// <summary>
        /// Width here starts at 0, unlike Silverlight, where an unset Width is Double.NaN, meaning
        /// the size is automatic.
        /// </summary>
        public double Width { get; set; }

        public object DataContext
        {
            get
            {
                if (hasDataContext) return dataContext;
                for (UIElement p = VisualParent; p != null; p = p.VisualParent)
                {
                    var fe = p as FrameworkElement;
                    if (fe != null && fe.hasDataContext) return fe.dataContext;
                }
                return null;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
                OnDataContextChanged();
            }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// This stub finds only names registered on this element itself, so calling FindName on a
        /// nested element gives null. Silverlight searches the whole name scope the element belongs
        /// to.
        /// </summary>
        public object FindName(string name)
        {
            object found = null;
            if (names != null) names.TryGetValue(name, out found);
            return found;
        }

        internal void RegisterName(string name, object element)
        {
            if (names == null) names = new Dictionary<string, object>();
            names[name] = element;
        }

        internal void AddBinding(BindingExpression expression)
        {
            bindings.Add(expression);
            expression.Apply();
        }

        internal void OnDataContextChanged()
        {
            foreach (var b in bindings) b.Apply();
            foreach (var child in VisualChildren)
            {
                var fe = child as FrameworkElement;
                if (fe != null && !fe.hasDataContext) fe.OnDataContextChanged();
            }
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseSizeChanged()
        {
            if (SizeChanged != null) SizeChanged(this, new SizeChangedEventArgs { OriginalSource = this });
        }

        /// <summary>Raises Loaded on this element and on its whole tree, parents first.</summary>
        internal void RaiseLoadedTree()
        {
            RaiseLoaded();
            foreach (var child in VisualChildren.ToList())
            {
                var fe = child as FrameworkElement;
                if (fe != null) fe.RaiseLoadedTree();
            }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex) { ExceptionObject = ex; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private static readonly SilverlightHost host = new SilverlightHost();

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get { return host; } }

        public UIElement RootVisual { get; set; }

        public ResourceDictionary Resources { get; private set; }

        public List<object> ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Hands an exception of a handler to UnhandledException; true when handled.</summary>
        internal static bool ReportUnhandled(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex);
            if (Current != null && Current.UnhandledException != null)
            {
                Current.UnhandledException(Current, args);
            }
            return args.Handled;
        }

        /// <summary>Opens a file the app ships (an embedded resource), or gives null.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream stream = OpenResource(uriResource.OriginalString);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        internal static Stream OpenResource(string path)
        {
            string wanted = NormalizePath(path);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                foreach (string name in assembly.GetManifestResourceNames())
                {
                    if (string.Equals(NormalizePath(name), wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        return assembly.GetManifestResourceStream(name);
                    }
                }
            }
            return null;
        }

        internal static string NormalizePath(string path)
        {
            path = path.Replace('\\', '/');
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0) path = path.Substring(component + ";component/".Length);
            return path.TrimStart('/');
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Deployment
    {
        private static readonly Deployment current = new Deployment();
        private readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current { get { return current; } }

        public Dispatcher Dispatcher { get { return dispatcher; } }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK, Cancel }

    /// <summary>Shows its text on the console; a prompt with a choice reads "ok" or "cancel".</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.Out.WriteLine("[MessageBox] " + messageBoxText);
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            if (button == MessageBoxButton.OK) return Show(caption + " " + messageBoxText);
            Console.Out.WriteLine("[MessageBox] " + caption + " " + messageBoxText + " (ok/cancel)");
            Console.Out.Flush();
            string answer = Console.In.ReadLine();
            return answer != null && answer.Trim().Equals("ok", StringComparison.OrdinalIgnoreCase)
                ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        private readonly Settings settings = new Settings();
        public Settings Settings { get { return settings; } }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Ink { internal static class InkNamespace { } }

namespace System.Windows.Threading
{
    public class DispatcherOperation { }

    /// <summary>
    /// The UI thread's queue: BeginInvoke queues an action, and whoever runs the UI thread (the
    /// phone, or a test) runs the queue with RunPending.
    /// </summary>
    public class Dispatcher
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent queued = new AutoResetEvent(false);

        internal Thread Thread { get; set; }

        internal WaitHandle Queued { get { return queued; } }

        public bool CheckAccess()
        {
            // When no Thread has been assigned, every caller counts as being on the UI thread. In
            // Silverlight, CheckAccess is true only on the thread that owns the dispatcher.
            return Thread == null || Thread == System.Threading.Thread.CurrentThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            queue.Enqueue(a);
            queued.Set();
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>Runs what is queued, including what the actions queue; true if any ran.</summary>
        public bool RunPending()
        {
            bool ran = false;
            Action a;
            while (queue.TryDequeue(out a))
            {
                ran = true;
                Run(a);
            }
            return ran;
        }

        /// <summary>Runs a handler; its exception goes to Application.UnhandledException and stderr.</summary>
        internal static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                Console.Error.WriteLine("Unhandled exception: " + ex);
                if (!Application.ReportUnhandled(ex)) throw;
            }
        }
    }
}
