/*
 * Builds one of three search URLs from the search type, fills it with the URL-encoded city,
 * keyword, address and category, and downloads it asynchronously with a WebClient. The completion
 * handler parses the XML and reads its single total element. It then passes the callback DealItems
 * or ShopItems built from each result element. Any parse or download failure reports a total of 0
 * and an empty list instead.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using Lantavik.Models;
using Lantavik.Util;

namespace Lantavik.Network
{
    /// <summary>
    /// Searches coupons, deals or all shops of the user's city by keyword, address and category,
    /// and hands the parsed results to a callback. AroundRequest's pattern, without a position.
    /// </summary>
    public class SearchRequest
    {
        public const String SEARCH_COUPON_URL = "http://www.dealfinder.example/search/coupon?method=2&city={0}&q=keyword:{1};address:{2}&banks={3}&pn={4}&sort=3&cat={5}&ver=6&cv=W25";
        public const String SEARCH_DEAL_URL = "http://www.dealfinder.example/search/deal?city={0}&q={1}&range={2}&pi={3}&sort=3&cat={4}&ver=6&cv=W25";
        public const String SEARCH_ALL_URL = "http://www.dealfinder.example/search/all/v2?city={0}&q={1}&range={2}&pi={3}&sort=3&cat={4}&ver=6&cv=W25";

        public delegate void OnComplete(int total, System.Collections.IEnumerable response);

        /// <param name="searchType">0 coupons, 1 deals, others all shops</param>
        /// <param name="index">item offset, turned into a page number</param>
        public static void Start(int searchType, string keyword, string address, int index, int category, OnComplete onComplete)
        {
            // Turns the item offset into a page number rounded up: offset 0 gives 0, 10 gives 1
            // and 15 gives 2.
            int pn = (index + 9) / 10;

            WebClient client = new WebClient();
            // The handler is attached before DownloadStringAsync starts, so the completion cannot
            // be missed.
            client.DownloadStringCompleted += (sender, e) =>
            {
                try
                {
                    // e.Result throws when the download failed, and Single throws unless there is
                    // exactly one total element. Both cases end in the catch block.
                    XElement xe = XElement.Parse(e.Result);
                    var total = Convert.ToInt32(xe.Descendants("total").Single().Value);

                    // Only searchType 1 yields DealItem; every other value yields ShopItem.
                    if (searchType == 1)
                    {
                        // The query is deferred, so each DealItem is built only when the callback
                        // enumerates the results.
                        onComplete(total, from item in xe.Descendants("result") select new DealItem(item));
                    }
                    else
                    {
                        onComplete(total, from item in xe.Descendants("result") select new ShopItem(item));
                    }
                }
                catch (Exception)
                {
                    onComplete(0, new List<ShopItem>());
                }
            };

            string city = HttpUtility.UrlEncode(UserSettingUtil.City);
            // A null keyword or address is sent as an empty parameter.
            keyword = HttpUtility.UrlEncode(keyword ?? "");
            address = HttpUtility.UrlEncode(address ?? "");
            string url;
            switch (searchType)
            {
                case 0:
                    // The coupon URL takes the page number plus 1, so offset 0 requests pn=1,
                    // along with the user's banks setting.
                    url = String.Format(SEARCH_COUPON_URL, city, keyword, address, UserSettingUtil.Banks, pn + 1, category);
                    break;
                case 1:
                    // For deals and all-shop searches, the address fills the range parameter.
                    url = String.Format(SEARCH_DEAL_URL, city, keyword, address, pn, category);
                    break;
                default:
                    url = String.Format(SEARCH_ALL_URL, city, keyword, address, pn, category);
                    break;
            }
            client.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }
    }
}
