using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Resources;

namespace Lantavik.Models
{
    /// <summary> 城市列表 </summary>
    public class Cities
    {
        /// <summary> 城市名字 </summary>
        public static List<string> Names { get; private set; }

        /// <summary>
        /// Reads the city names from the bundled address file: the first line of each block, blocks
        /// being separated by blank lines.
        /// </summary>
        public static void Load()
        {
            List<string> names = new List<string>();
            StreamResourceInfo info = Application.GetResourceStream(new Uri("Resources/Text/address.txt", UriKind.Relative));
            using (StreamReader reader = new StreamReader(info.Stream))
            {
                string line;
                bool first = true;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        first = true;
                        continue;
                    }
                    if (first)
                    {
                        names.Add(line);
                        first = false;
                    }
                }
            }
            Names = names;
        }
    }
}
