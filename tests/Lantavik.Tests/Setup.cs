using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantavik.Tests
{
    /// <summary>Gives the test run an isolated storage of its own, under a new XDG_DATA_HOME.</summary>
    internal static class Setup
    {
        [ModuleInitializer]
        internal static void Init()
        {
            string home = Path.Combine(Path.GetTempPath(), "lantavik-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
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
