// Stand-in for the phone's own libraries (Microsoft.Phone.*, System.Device.Location, the phone's
// System.Net.HttpUtility), for the Silverlight for Windows Phone toolkit's controls, for the
// Coding4Fun toast and for the SharpSerializer that the app saves its settings with. Tasks, toasts
// and message boxes print what they would show; the position and the anonymous id come from the
// stand-in phone's settings (environment variables LANTAVIK_POSITION and LANTAVIK_ANID).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Newtonsoft.Json;

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source)
        {
            frame.Navigate(source);
            return true;
        }

        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void PressBack(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>
    /// Navigation on the UI thread's next turn: the page of a uri is made from the class its XAML
    /// names, earlier pages wait on the back stack, and Loaded is raised each time a page shows.
    /// </summary>
    public class PhoneApplicationFrame : Frame
    {
        private readonly Stack<KeyValuePair<Page, Uri>> backStack = new Stack<KeyValuePair<Page, Uri>>();
        private readonly NavigationService service;

        public PhoneApplicationFrame() { service = new NavigationService(this); }

        internal Uri CurrentSource { get; private set; }

        internal bool CanGoBack { get { return backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // With an empty back stack this does nothing. The phone's GoBack throws
                // InvalidOperationException when there is no page to go back to.
                if (backStack.Count == 0) return;
                var previous = backStack.Pop();
                Show(previous.Key, previous.Value);
            });
        }

        private void NavigateNow(Uri source)
        {
            string path = source.OriginalString;
            int query = path.IndexOf('?');
            if (query >= 0) path = path.Substring(0, query);
            Type type = XamlLoader.ClassOf(path);
            if (type == null)
            {
                var ex = new InvalidOperationException("No XAML was found at the location '" + source + "'.");
                Console.Error.WriteLine("Navigation failed: " + ex.Message);
                OnNavigationFailed(new NavigationFailedEventArgs(source, ex));
                return;
            }
            var page = (Page)Activator.CreateInstance(type);
            if (Content != null) backStack.Push(new KeyValuePair<Page, Uri>((Page)Content, CurrentSource));
            Show(page, source);
        }

        /// <summary>
        /// A launcher (the browser, SMS) leaves the app, and the user comes back at once: the page
        /// shows again, and Loaded is raised.
        /// </summary>
        internal static void ReturnFromTask()
        {
            var frame = Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null && frame.Content != null) frame.Dispatcher.BeginInvoke(() => ((Page)frame.Content).RaiseLoadedTree());
        }

        private void Show(Page page, Uri source)
        {
            Content = page;
            CurrentSource = source;
            page.NavigationService = service;
            OnNavigated(new NavigationEventArgs(page, source));
            page.RaiseLoadedTree();
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>Pivot items; the first is selected once there is one.</summary>
    public class Pivot : Selector
    {
        public object Title { get; set; }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectFirst();
        }
    }

    public static class TiltEffect
    {
        private static readonly List<Type> tiltableItems = new List<Type>();
        /// <summary>
        /// Types added here are only kept, and nothing tilts in this stub. The toolkit gives a tilt
        /// on touch to controls of these types.
        /// </summary>
        public static IList<Type> TiltableItems { get { return tiltableItems; } }
    }

    /// <summary>The toolkit's picker: one entry chosen, the first until another is picked.</summary>
    public class ListPicker : Selector
    {
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectFirst();
        }
    }

    public class MultiselectList : ItemsControl
    {
        public event SelectionChangedEventHandler SelectionChanged;

        internal void OnItemSelected(MultiselectItem item)
        {
            if (SelectionChanged == null) return;
            var list = new[] { item };
            SelectionChanged(this, item.IsSelected
                ? new SelectionChangedEventArgs(new object[0], list)
                : new SelectionChangedEventArgs(list, new object[0]));
        }
    }

    public class MultiselectItem : ContentControl
    {
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                var list = VisualParent as MultiselectList;
                if (list != null) list.OnItemSelected(this);
            }
        }
    }

    /// <summary>A context menu's entries join the tree (Loaded) only while the menu is open.</summary>
    public class ContextMenu : ItemsControl { }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }
    }

    public static class ContextMenuService
    {
        private static readonly ConditionalWeakTable<DependencyObject, ContextMenu> menus =
            new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            ContextMenu menu;
            return menus.TryGetValue(element, out menu) ? menu : null;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
            value.VisualParent = (UIElement)element;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Only stored here. On the phone, Disabled keeps the screen from locking while the app
        /// runs.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Nothing in this stub raises Deactivated. The phone raises it when the app leaves the
        /// foreground, as when a launcher opens.
        /// </summary>
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null) Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null) Closing(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class SmsComposeTask
    {
        public string Body { get; set; }

        public void Show()
        {
            // Prints the body and comes straight back, with Loaded raised again. The phone opens
            // its messaging app with the body filled in, and the app is deactivated meanwhile.
            Console.Out.WriteLine("[SMS] " + Body);
            Microsoft.Phone.Controls.PhoneApplicationFrame.ReturnFromTask();
        }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.Out.WriteLine("[Browser] " + Uri);
            Microsoft.Phone.Controls.PhoneApplicationFrame.ReturnFromTask();
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class UserExtendedProperties
    {
        /// <summary>"ANID" is this phone's anonymous id: LANTAVIK_ANID, or a fixed default.</summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName != "ANID") return null;
            return Environment.GetEnvironmentVariable("LANTAVIK_ANID") ?? "A=0F1E2D3C4B5A69788796A5B4C3D2E1F0&E=1&W=1";
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation { internal static class NetworkNamespace { } }

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default }

    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T location) { Timestamp = timestamp; Location = location; }
        public DateTimeOffset Timestamp { get; private set; }
        public T Location { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; private set; }
    }

    /// <summary>
    /// Reports the phone's position setting LANTAVIK_POSITION ("lat,lon") on the UI thread: Ready,
    /// then PositionChanged; NoData where it is unset.
    /// </summary>
    public class GeoCoordinateWatcher : IDisposable
    {
        private bool started;

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        /// <summary>
        /// Stored but never read, so each Start reports its position once. The phone raises
        /// PositionChanged only after a move of at least this many metres.
        /// </summary>
        public double MovementThreshold { get; set; }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            started = true;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!started) return;
                string setting = Environment.GetEnvironmentVariable("LANTAVIK_POSITION");
                string[] parts = string.IsNullOrEmpty(setting) ? new string[0] : setting.Split(',');
                if (parts.Length != 2)
                {
                    if (StatusChanged != null) StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.NoData));
                    return;
                }
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                var location = new GeoCoordinate(double.Parse(parts[0], inv), double.Parse(parts[1], inv));
                // Goes straight to Ready. The phone first reports Initializing while it finds a
                // fix.
                if (StatusChanged != null) StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.Ready));
                if (PositionChanged != null)
                {
                    PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(
                        new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location)));
                }
            });
        }

        public void Stop() { started = false; }

        public void Dispose() { started = false; }
    }
}

namespace System.Net
{
    /// <summary>The phone's HttpUtility: form encoding, a space as '+'.</summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Orientation TextOrientation { get; set; }

        public void Show() { Console.Out.WriteLine("[Toast] " + Title + " " + Message); }
    }
}

namespace Polenter.Serialization
{
    /// <summary>Saves an object graph with its types, handed on to Json.NET.</summary>
    public class SharpSerializer
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
        };

        /// <summary>
        /// The flag is ignored, and JSON with type names is written either way. SharpSerializer
        /// writes its binary format when the flag is true and XML when it is false.
        /// </summary>
        public SharpSerializer(bool binarySerialization) { }

        public void Serialize(object data, Stream stream)
        {
            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.Write(JsonConvert.SerializeObject(data, settings));
            writer.Flush();
        }

        public object Deserialize(Stream stream)
        {
            return JsonConvert.DeserializeObject(new StreamReader(stream).ReadToEnd(), settings);
        }
    }
}
