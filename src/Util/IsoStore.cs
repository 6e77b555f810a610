using System.IO;
using System.IO.IsolatedStorage;

namespace Lantavik.Util
{
    /// <summary>
    /// The files ImageCacher keeps in isolated storage.
    /// </summary>
    public class IsoStore
    {
        public static bool FileExists(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(path);
            }
        }

        /// <summary>
        /// Reads the whole file into memory, so the store can close at once.
        /// </summary>
        public static Stream StreamFileFromIsoStore(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    MemoryStream copy = new MemoryStream();
                    stream.CopyTo(copy);
                    copy.Position = 0;
                    return copy;
                }
            }
        }

        /// <summary>
        /// Writes the stream to the path, creating its folder ("cache/") when needed. While another
        /// download of the same image holds the file open, this copy is dropped: the other one
        /// writes the same bytes.
        /// </summary>
        public static void SaveToIsoStore(string path, Stream data)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder) && !store.DirectoryExists(folder))
                {
                    store.CreateDirectory(folder);
                }
                try
                {
                    using (IsolatedStorageFileStream stream = store.CreateFile(path))
                    {
                        data.CopyTo(stream);
                    }
                }
                catch (IsolatedStorageException)
                {
                }
            }
        }
    }
}
