/*
 * Performs startup network calls for the device. Start reads the "ANID" user extended property and
 * the OS version, then always sends a version check. It posts a registration form only if the
 * "activate" marker file is absent from isolated storage, and that marker is created once the post
 * completes, so registration is attempted until one post finishes. Both requests are
 * fire-and-forget, and any exception raised inside Start is swallowed.
 */
namespace Lantavik.Network
{
    using System;
    using System.Net;
    using System.Text;
    using Microsoft.Phone.Info;
    using Lantavik.Util;
    using System.IO.IsolatedStorage;

    public class ActivateRequest
    {
        public const string URL = "http://www.lantavik.example/customer/action/guest/register/v1";
        public const string CHECK_VERSION_URL =
            "http://www.lantavik.example/vlife/version?imei={0}&os={1}&channel={2}&version=2.5&type=0&cv=W25";
        public const string CHANNEL = "1";
        public static void Start()
        {
            try
            {
                string id = UserExtendedProperties.GetValue("ANID").ToString();
                string os = Environment.OSVersion.Version.ToString();
                // Keeps the text after the last space. Version.ToString() contains no spaces, so
                // LastIndexOf gives -1 and the whole string, such as "a.b.c.d", is kept.
                os = os.Substring(os.LastIndexOf(" ") + 1);

                CheckVersion(id, os);

                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists("activate"))
                    {
                        return;
                    }
                }
                activate(id, os);
            }
            catch (Exception)
            {
            }
        }

        static void CheckVersion(string imei, string os)
        {
            WebClient client = new WebClient();
            string url = string.Format(CHECK_VERSION_URL, HttpUtility.UrlEncode(imei), os, CHANNEL);
            // The response is never read; only the request itself is sent.
            client.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }

        static void activate(string imei, string os)
        {
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            Uri request = new Uri(URL, UriKind.Absolute);
            StringBuilder sb = new StringBuilder();
            // Only the id is URL-encoded, and os goes in as it is, just as in CheckVersion.
            sb.AppendFormat("{0}={1}", "imei", HttpUtility.UrlEncode(imei));
            sb.AppendFormat("&{0}={1}", "ct", "3");
            sb.AppendFormat("&{0}={1}", "chn", "1");
            sb.AppendFormat("&{0}={1}", "os", os);
            sb.AppendFormat("&{0}={1}", "ver", "2.5");
            client.Headers[HttpRequestHeader.ContentLength] = sb.Length.ToString();
            // Writing the marker in this handler makes later runs of Start return before they
            // reach activate.
            client.UploadStringCompleted += (a, b) =>
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.CreateFile("activate");
                }
            };
            client.UploadStringAsync(request, "POST", sb.ToString());
        }
    }
}
