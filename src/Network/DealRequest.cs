/*
 * Fetches one page of deal search results and hands them to a callback. Start turns an item index
 * into a page number and builds the query from the user's city setting and the caller's range and
 * category. It then downloads the reply asynchronously. The completion handler parses the XML into
 * a total count and a sequence of DealItem objects and passes both to onComplete.
 */
using Lantavik.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Lantavik.Network
{
    public class DealRequest
    {
        public const string SEARCH_DEAL_URL = "http://www.deals.example/search/deal"
            + "?city={0}&range={1}&pi={2}&cat={3}&sort=3&ver=6&cv=W25";

        public delegate void OnComplete(int total, IEnumerable<DealItem> response);

        public static void Start(int index, string address, int category, OnComplete onComplete)
        {
            // Pages hold ten items and the index rounds up: indexes 1 to 10 give page 1, 11 gives
            // page 2, and 0 gives page 0.
            int page = (index + 9) / 10;

            WebClient stringLoader = new WebClient();

            stringLoader.DownloadStringCompleted += (object sender, DownloadStringCompletedEventArgs e) =>
            {
                try
                {
                    XElement document = XElement.Parse(e.Result);
                    int total = Convert.ToInt32(document.Descendants("total").Single().Value);
                    // The query is deferred, so DealItem objects are built only when the callback
                    // enumerates the sequence, and again on each enumeration.
                    IEnumerable<DealItem> response = from result in document.Descendants("result")
                                                     select new DealItem(result);

                    onComplete(total, response);
                }
                catch (Exception)
                {
                    // Any failure, such as a download error raised by reading e.Result or a reply
                    // without exactly one total element, is reported as zero results rather than
                    // thrown.
                    onComplete(0, new List<DealItem>());
                }
            };

            string city = HttpUtility.UrlEncode(Util.UserSettingUtil.City);
            string url = string.Format(SEARCH_DEAL_URL, city, address, page, category);

            stringLoader.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }
    }
}
