/*
 * Static store for user settings kept in isolated storage. Bank choices are 14 flags at the same
 * positions as 14 bank codes, serialized to "banks", and Banks holds the selected codes joined by
 * commas. The city is one line in "user_city", and permission to use location is simply the
 * presence of the "allow_location" file. Load restores banks and city at startup, and Banks is
 * null until LoadBanks has run. Opening or closing location also updates the settings view's text
 * and starts or stops the MapUtil watcher.
 */
namespace Lantavik.Util
{
    using System.Device.Location;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Windows;
    using Lantavik.Models;
    using Lantavik.Views;
    using Microsoft.Phone.Controls;
    using Polenter.Serialization;
    using System.Text;

    public class UserSettingUtil
    {
        /// <summary>
        /// Index i flags allBanks[i], and a new install starts with all 14 selected.
        /// </summary>
        static bool[] selected = { true, true, true, true, true ,
    true,true,true,true,true,
    true,true,true,true };
        static string[] allBanks = { "BOC", "ICBC", "CCB", "BOCOM", "CMB" ,      
    "CEB", "CIB", "CITIC", "CMBC", "BOB",
    "HXB", "SDB", "SPDB", "GDB" };
        static string banks;
        private static string city;

        public static string Banks
        {
            get
            {
                return banks;
            }
        }

        public static string City
        {
            get { return city; }
            set { city = value; }
        }

        /// <summary>
        /// Returns the array itself, so a caller that changes a flag must call LoadBanks to rebuild
        /// Banks and SaveBank to persist the change.
        /// </summary>
        public static bool[] SelectedBanks
        {
            get
            {
                return selected;
            }
        }

        public static SettingView SettingView { get; set; }

        public static void LoadBanks()
        {
            StringBuilder temp = new StringBuilder();
            // The loop runs over allBanks, so a flags array read from storage must have at least
            // 14 entries.
            for (int i = 0; i < allBanks.Length; ++i)
            {
                bool value = selected[i];
                if (value)
                {
                    // Worked example: all selected except index 1 gives "BOC,CCB,BOCOM,..." with
                    // no leading or trailing comma.
                    if (temp.Length > 0)
                    {
                        temp.Append(",");
                    }
                    temp.Append(allBanks[i]);
                }
            }
            banks = temp.ToString();
        }

        public static void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("banks"))
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("banks", FileMode.Open, FileAccess.Read, store))
                    {
                        SharpSerializer ser = new SharpSerializer(true);
                        // A stored array replaces the defaults entirely. Read errors are not
                        // caught here and reach the caller.
                        selected = (bool[])ser.Deserialize(stream);
                    }
                }
            }
            // Banks is rebuilt after the flags are restored, and the city is loaded last.
            LoadBanks();
            LoadCity();
        }

        public static void SaveBank()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("banks", FileMode.Create, FileAccess.Write, store))
                {
                    SharpSerializer ser = new SharpSerializer(true);
                    ser.Serialize(selected, stream);
                }
            }
        }

        public static void LoadCity()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("user_city"))
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("user_city", FileMode.Open, FileAccess.Read, store))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Only the first line is read. Without the file, city keeps its
                            // previous value and Addresses.Load is not called.
                            city = reader.ReadLine();
                            // Runs after city has been set.
                            Addresses.Load();
                        }
                    }
                }
            }
        }

        public static void SaveCity()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("user_city", FileMode.Create, FileAccess.Write, store))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // Written as one line so that LoadCity's ReadLine gets it back.
                        writer.WriteLine(city);
                    }
                }
            }
        }

        public static void OpenLocation()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The marker has no content, so creating it once is enough.
                if (!store.FileExists("allow_location"))
                {
                    store.CreateFile("allow_location");
                }
            }

            if (SettingView != null)
            {
                SettingView.Location.Text = "已打开";
            }

            // The null check keeps repeated calls from starting a second watcher.
            if (MapUtil.Watcher == null)
            {
                MapUtil.Start();
            }
        }

        public static void CloseLocation()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("allow_location"))
                {
                    store.DeleteFile("allow_location");
                }
            }

            if (SettingView != null)
            {
                SettingView.Location.Text = "已关闭";
            }

            // Both coordinates are reset to -1 whenever location is turned off.
            MapUtil.Latitude = -1;
            MapUtil.Longitude = -1;
            if (MapUtil.Watcher != null)
            {
                MapUtil.Watcher.Stop();
                MapUtil.Watcher.Dispose();
                // Cleared to null so that a later OpenLocation starts a new watcher.
                MapUtil.Watcher = null;
            }
        }

        public static bool IsAllowLocation()
        {
            // Checks storage on every call, and no result is cached.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("allow_location"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
