/*
 * Serves images from an isolated-storage cache keyed by an MD5 hash of the URL. GetCacheImage
 * returns a BitmapImage at once, loading it from "cache/<hash>" when that file opens. Otherwise a
 * new thread downloads the URL, saves it to the same path and sets the image's source on the UI
 * dispatcher, so bound images appear later. ImageCacheConverter lets XAML bindings turn a URL into
 * such an image.
 */
namespace Lantavik.Util.Cache
{
    using System;
    using System.Collections.Generic;
    using System.IO.IsolatedStorage;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Lantavik.Util;

    public class ImageCacher
    {
        public static BitmapImage GetCacheImage(Uri uri)
        {
            return GetCacheImage(uri.OriginalString);
        }

        public static BitmapImage GetCacheImage(string url)
        {
            // Hashing gives one fixed file name for each distinct URL string.
            string cacheFile = "cache/" + MD5.GetHashString(url);
            var image = new BitmapImage();          
            if (IsoStore.FileExists(cacheFile))
            {
                try
                {
                    image.SetSource(IsoStore.StreamFileFromIsoStore(cacheFile));
                }
                catch (Exception)
                {                    
                    // A cache file that exists but cannot be read is downloaded again and
                    // overwritten.
                    CacheImageAsync(url, image);
                }                
            }
            else
            {
                CacheImageAsync(url, image);                
            }
            return image;
        }

        public static void CacheImageAsync(string url, BitmapImage image)
        {
            var input = new KeyValuePair<string, BitmapImage>(url, image);
            // One thread is started for each uncached request.
            var thread = new Thread(new ParameterizedThreadStart(CacheImage));
            thread.Start(input);
        }

        private static void CacheImage(object input)
        {
            try
            {
                var kv = (KeyValuePair<string, BitmapImage>)input;
                var url = kv.Key;
                var image = kv.Value;
                string cacheFile = "cache/" + MD5.GetHashString(url);

                // OpenReadCompleted signals this after the file is saved, and WaitOne returns
                // after at most 5000 ms either way.
                AutoResetEvent saved = new AutoResetEvent(false);
                var pair = new KeyValuePair<string, AutoResetEvent>(cacheFile, saved);
                var client = new WebClient();
                client.OpenReadCompleted += OpenReadCompleted;
                client.OpenReadAsync(new Uri(url), pair);
                saved.WaitOne(5000);


                // The file check covers both the signalled case and the timed-out case.
                if (IsoStore.FileExists(cacheFile))
                {
                    // The BitmapImage is updated through the dispatcher because this code runs on
                    // the worker thread.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        image.SetSource(IsoStore.StreamFileFromIsoStore(cacheFile));
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        private static void OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // On error nothing is saved and the event stays unset, so the waiting thread resumes
            // only at its timeout and then finds no file.
            if (e.Error != null)
            {
                return;
            }

            var pair = (KeyValuePair<string, AutoResetEvent>)e.UserState;
            IsoStore.SaveToIsoStore(pair.Key, e.Result);
            pair.Value.Set();
        }
    }

    public class ImageCacheConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be non-null, since ToString is called on it.
            return ImageCacher.GetCacheImage(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
