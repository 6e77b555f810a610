using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantavik.Tests
{
    /// <summary>
    /// Gives the test run an isolated storage of its own, under a new XDG_DATA_HOME, and starts
    /// the deals server, which the app reaches through the http_proxy setting.
    /// </summary>
    internal static class Setup
    {
        internal static DealsServer.Server Server { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            string home = Path.Combine(Path.GetTempPath(), "lantavik-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            Server = DealsServer.Server.Start(0);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Port);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Server.Dispose();
        }

        /// <summary>Runs the UI thread's queue until the condition holds (at most 10 s).</summary>
        internal static void Pump(Func<bool> done)
        {
            var dispatcher = System.Windows.Deployment.Current.Dispatcher;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                dispatcher.RunPending();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>A navigation service of a frame showing a page, as pages hand to controllers.</summary>
        internal static System.Windows.Navigation.NavigationService Navigation()
        {
            if (System.Windows.Application.Current == null) new App();
            var frame = new Microsoft.Phone.Controls.PhoneApplicationFrame();
            frame.Navigate(new Uri("/Views/CityView.xaml", UriKind.Relative));
            Pump(() => frame.Content != null);
            return ((System.Windows.Controls.Page)frame.Content).NavigationService;
        }

        /// <summary>Deletes the named files from the app's isolated storage.</summary>
        internal static void Forget(params string[] names)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string name in names)
                {
                    if (store.FileExists(name)) store.DeleteFile(name);
                }
            }
        }
    }
}
