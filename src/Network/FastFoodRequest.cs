/*
 * Fetches one page of fast-food coupons for a name search in the user's city and reports the total
 * count and items through a callback. Start sends the request asynchronously, and the completion
 * handler parses the XML and hands the results back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Lantavik.Models;
using Lantavik.Util;

namespace Lantavik.Network
{
    public class FastFoodRequest
    {
        public const string URL = 
            "http://www.coupons.example/search/coupon/v2?city={0}&q=keyword:name:{1}&pn={2}&&sort=3&ver=6&cv=W25";

        public delegate void OnComplete(int total, IEnumerable<FastFoodItem> response);
                
        public static void Start(int index, String name, OnComplete onComplete)
        {
            // Pages hold ten items and the index rounds up: index 0 gives page 1, indexes 1 to 10
            // give page 2.
            int pn = (index + 9) / 10 + 1;
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
            {
                try
                {
                    XElement root = XElement.Parse(e.Result);
                    int total = Convert.ToInt32(root.Descendants("total").Single().Value);
                    // The query is lazy, so each FastFoodItem is built only when the caller
                    // enumerates, outside this try.
                    IEnumerable<FastFoodItem> response = from result in root.Descendants("coupon")
                                                       select new FastFoodItem(result, name);
                    onComplete(total, response);
                }
                catch (Exception)
                {
                    // Any download or parse failure, including a missing or repeated total
                    // element, reports zero and an empty list.
                    onComplete(0, new List<FastFoodItem>());
                }
            };
            string city = System.Net.HttpUtility.UrlEncode(UserSettingUtil.City);
            string encodedName = System.Net.HttpUtility.UrlEncode(name);
            string url = String.Format(URL, city, encodedName, pn);            
            wc.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }
    }
}
