/*
 * Builds the district and street list for the user's saved city from a text file. Load copies the
 * bundled address resource into isolated storage as "address" the first time, then reads that copy
 * line by line. It finds the line equal to the city name and turns each following line into a
 * District until a blank line. A leading 热门商圈 entry collects the first six streets read, and the
 * result replaces the static Districts list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using System.IO;
using Lantavik.Util;

namespace Lantavik.Models
{
    /// <summary> 区域和街道 </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>创建</item>
    /// </list>
    /// </remarks>
    public class Addresses
    {
        /// <summary> 区域 </summary>
        public class District
        {
            /// <summary> 区域名字 </summary>
            public string Name
            {
                get;
                private set;
            }
            /// <summary> 区域包含街道 </summary>
            public List<string> Addresses
            {
                get;
                private set;
            }

            /// <summary> 使用区域名字构造 </summary>
            /// <param name="name">区域名字</param>
            public District(string name)
            {
                this.Name = name;
                this.Addresses = new List<string>();
            }

            /// <summary> 使用区域名字和街道构造 </summary>
            /// <param name="name">区域名字</param>
            /// <param name="addresses">区域包含街道</param>
            public District(string name, List<string> addresses)
            {
                this.Name = name;
                this.Addresses = addresses;
            }
        }

        /// <summary> 区域列表 </summary>
        public static List<District> Districts
        {
            get;
            private set;
        }

        /// <summary>
        /// 加载区域和街道配置文件
        /// </summary>
        public static void Load()
        {
            // With no saved city there is nothing to match, so Districts keeps its previous value,
            // which is null if Load has never completed.
            if (UserSettingUtil.City == null)
            {
                return;
            }
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The copy is made only once; later calls read the stored file even if the bundled
                // resource differs.
                if (!file.FileExists("address"))
                {
                    StreamResourceInfo info = Application.GetResourceStream(new Uri("Resources/Text/address.txt", UriKind.Relative));
                    using (info.Stream)
                    using (IsolatedStorageFileStream isoStream = file.CreateFile("address"))
                    {
                        // Copies in 10240-byte chunks until Read returns 0 at the end of the
                        // resource stream.
                        int bufferSize = 10240;
                        byte[] buffer = new byte[bufferSize];
                        int readLength;
                        while ((readLength = info.Stream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            isoStream.Write(buffer, 0, readLength);
                        }
                    }
                }

                List<District> districts = new List<District>();
                // Added first so it stays at index 0; its streets are filled while the city's
                // districts are parsed below.
                District def = new District("热门商圈");
                districts.Add(def);
                using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream("address", FileMode.Open, FileAccess.Read, file))
                {
                    using (StreamReader reader = new StreamReader(isoStream))
                    {
                        string name = null;
                        // Once find is true it stays true, so every later line is a district until
                        // a blank line or the end of the file.
                        bool find = false;
                        while ((name = reader.ReadLine()) != null)
                        {
                            name = name.Trim();
                            if (find)
                            {
                                if (name.Length == 0)
                                {
                                    break;
                                }
                                // Each line is "district,street,street,..."; for example "A,x,y"
                                // gives District A with streets 全A, x and y.
                                string[] parts = name.Split(',');
                                string district = parts[0];
                                List<string> addresses = new List<string>(parts.Length);
                                addresses.Add("全" + district);
                                for (int i = 1, size = parts.Length; i < size; i++)
                                {
                                    string address = parts[i];
                                    addresses.Add(address);
                                    // The hot list takes streets in file order across districts;
                                    // with districts of 4 and 5 streets it gets all 4 from the
                                    // first and 2 from the second.
                                    if (def.Addresses.Count < 6)
                                    {
                                        def.Addresses.Add(address);
                                    }
                                }
                                districts.Add(new District(district, addresses));
                            }
                            // Checked after the parsing block so the city's own line is not read
                            // as a district.
                            if (name.Equals(UserSettingUtil.City))
                            {
                                find = true;
                            }
                        }
                    }
                }
                // If the city line is never found, the list holds only the empty 热门商圈 entry.
                Districts = districts;
            }
        }
    }
}
