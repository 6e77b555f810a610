/*
 * Fetches one page of nearby results and hands it to an OnComplete callback. Start picks one of
 * three URL templates by searchType and fills in the city and coordinates from MapUtil, plus the
 * page number, sort and category. It then downloads the XML with a WebClient. The total element
 * and each result element are turned into DealItem objects for searchType 1 and ShopItem objects
 * otherwise. Any exception while reading the response is reported as a total of 0 with an empty
 * list.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Linq;
using System.Collections;
using Lantavik.Models;
using System.Collections.Generic;
using Lantavik.Util;
using System.Windows;
using System.Device.Location;
using System.Globalization;

namespace Lantavik.Network
{
    public class AroundRequest
    {
        /// <summary>
        /// Filled by String.Format in Start; only this template also takes UserSettingUtil.Banks.
        /// </summary>
        public const String SEARCH_COUPON_URL = "http://www.dealfinder.example/search/coupon?method=2&city={0}&q=lat:{1};lon:{2}&banks={3}&pn={4}&sort={5}&cat={6}&lbb=5000&ver=6&cv=W25";
        public const String SEARCH_DEAL_URL = "http://www.dealfinder.example/search/deal?city={0}&lat={1}&lng={2}&pi={3}&sort={4}&cat={5}&distance=5000&ver=6&cv=W25";
        public const String SEARCH_ALL_URL = "http://www.dealfinder.example/search/all/v2?city={0}&lat={1}&lng={2}&pi={3}&sort={4}&cat={5}&ver=6&cv=W25";

        /// <summary>
        /// total is the count read from the response; response holds the items of this page.
        /// </summary>
        public delegate void OnComplete(int total, System.Collections.IEnumerable response);

        public static void Start(int searchType, int sortType, int index, int category, OnComplete onComplete)
        {
            // The URL is built inside the callback given to MapUtil.RequestPosition, and City,
            // Latitude and Longitude are read there.
            MapUtil.RequestPosition(() =>
            {
                // Turns an item offset into a page number, rounding up: index 0 gives 0, 10 gives
                // 1, 11 gives 2, and 20 gives 2.
                int pn = (index + 9) / 10;

                WebClient client = new WebClient();
                client.DownloadStringCompleted += (sender, e) =>
                {
                    try
                    {
                        // Reading e.Result throws when the download failed or was cancelled. Such
                        // failures, malformed XML, and a missing or repeated total element
                        // (Single) all land in the catch.
                        XElement xe = XElement.Parse(e.Result);
                        var total = Convert.ToInt32(xe.Descendants("total").Single().Value);

                        // The query is deferred, so DealItem and ShopItem are constructed only
                        // when the callback enumerates the result.
                        if (searchType == 1)
                        {
                            var result = from item in xe.Descendants("result")
                                         select new DealItem(item);
                            onComplete(total, result);
                        }
                        else
                        {
                            var result = from item in xe.Descendants("result")
                                         select new ShopItem(item);
                            onComplete(total, result);
                        }
                    }
                    catch (Exception)
                    {
                        // A failure is reported as an empty page with total 0, which stops further
                        // paging by the caller.
                        onComplete(0, new List<ShopItem>());
                    }
                };

                string url;
                // URL-encoded so that the city name is safe inside the query string.
                string city = System.Net.HttpUtility.UrlEncode(MapUtil.City);
                switch (searchType)
                {
                    case 0:
                        // InvariantCulture keeps '.' as the decimal separator in the coordinates
                        // whatever the phone's culture. The coupon URL sends pn + 1, so index 10
                        // asks for page 2.
                        url = String.Format(CultureInfo.InvariantCulture, SEARCH_COUPON_URL, city, MapUtil.Latitude, MapUtil.Longitude, UserSettingUtil.Banks, pn + 1, sortType, category);
                        break;
                    case 1:
                        url = String.Format(CultureInfo.InvariantCulture, SEARCH_DEAL_URL, city, MapUtil.Latitude, MapUtil.Longitude, pn, sortType, category);
                        break;
                    default:
                        url = String.Format(CultureInfo.InvariantCulture, SEARCH_ALL_URL, city, MapUtil.Latitude, MapUtil.Longitude, pn, sortType, category);
                        break;
                }
                // The completion handler is attached above, before the download starts.
                client.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            });
        }
    }
}
