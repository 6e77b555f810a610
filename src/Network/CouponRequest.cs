namespace Lantavik.Network
{
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;
    using Lantavik.Models;
    using Lantavik.Util;
    using Microsoft.Phone.Controls;

    public class CouponRequest
    {
        public delegate void OnComplete(int total, IEnumerable<ShopItem> response);

        public const string SEARCH_COUPON_URL =
            "http://www.lantavik.example/search/coupon?method=2&city={0}&q=address:{1}" +
            "&banks={2}&pn={3}&cat={4}&sort=3&ver=6&cv=W25";

        public static void Start(int index, string address, int category,
            OnComplete onComplete)
        {
            int page = (index + 9) / 10 + 1;
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                try
                {
                    XElement root = XElement.Parse(e.Result);
                    int total = Convert.ToInt32(
                        root.Descendants("total").Single().Value);
                    IEnumerable<ShopItem> shops = root.Descendants("result").Select(
                        (result) => new ShopItem(result));
                    onComplete(total, shops);
                }
                catch (Exception)
                {
                    onComplete(0, new List<ShopItem>());
                }
            };

            string cityName = HttpUtility.UrlEncode(UserSettingUtil.City);
            string url = string.Format(SEARCH_COUPON_URL,
                cityName, address, UserSettingUtil.Banks, page, category);
            client.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }
    }
}
