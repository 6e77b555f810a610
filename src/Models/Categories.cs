/*
 * Loads the category tree once per process into the static TopCategories list. On first run the
 * bundled category text resource is copied into isolated storage as "category", and every load
 * then reads that stored copy. The file holds groups separated by blank lines, each line being
 * "id,name": the first line of a group becomes a TopCategory and the following lines become its
 * Children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Resources;

namespace Lantavik.Models
{
    public class Categories
    {
        public static List<TopCategory> TopCategories { get; private set; }

        public static void Load()
        {
            // The list is assigned before any reading, so every later call returns here and reuses
            // it.
            if (TopCategories != null)
            {
                return;
            }
            TopCategories = new List<TopCategory>();

            // Load data
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The resource is copied only when no stored file exists, so an existing stored
                // file is never overwritten.
                if (!userStore.FileExists("category"))
                {
                    StreamResourceInfo resourceStream = Application.GetResourceStream(new Uri("Resources/Text/category.txt", UriKind.Relative));
                    using (resourceStream.Stream)
                    using (IsolatedStorageFileStream file = userStore.CreateFile("category"))
                    {
                        int size = 1024;
                        byte[] bytes = new byte[size];
                        int read;
                        // Writes exactly the bytes read on each pass, so a final partial chunk is
                        // not padded out to 1024.
                        while ((read = resourceStream.Stream.Read(bytes, 0, size)) > 0)
                        {
                            file.Write(bytes, 0, read);
                        }
                    }
                }
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("category",
                    FileMode.Open, FileAccess.Read, userStore))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        String line;
                        TopCategory last = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Length > 0)
                            {
                                // Only the first two fields are used, and a non-numeric id makes
                                // Convert.ToInt32 throw. Example: lines "1,A", "11,B", "", "2,C"
                                // give top category 1 with child 11, then top category 2 with no
                                // children.
                                String[] fields = line.Split(',');
                                int id = Convert.ToInt32(fields[0]);
                                if (last == null)
                                {
                                    last = new TopCategory(id, fields[1]);
                                    TopCategories.Add(last);
                                }
                                else
                                {
                                    last.Children.Add(new Category(id, fields[1]));
                                }
                            }
                            else
                            {
                                // A blank line closes the current group, so the next non-empty
                                // line starts a new top category.
                                last = null;
                            }
                        }
                    }
                }
            }
        }

        public class Category
        {
            public int Id { get; private set; }
            public String Name { get; private set; }

            public Category(int id, String name)
            {
                Id = id;
                Name = name;
            }
        }

        public class TopCategory : Category
        {
            public List<Category> Children { get; private set; }

            public TopCategory(int id, String name)
                : base(id, name)
            {
                Children = new List<Category>();
            }
        }

    }
}
