/*
 * Fetches a shop's detail as XML and passes the parsed ShopDetail to the caller's callback. Start
 * builds the URL from the shop id and the saved city, then downloads it asynchronously. Any
 * exception in the handler, including a failed download raised through e.Result or a parse error,
 * makes the callback receive null instead.
 */
using System.Net;
using System.Xml.Linq;
using Lantavik.Models;
using Lantavik.Util;
using System;

namespace Lantavik.Network
{
    // 用于豆角2.0及以上的统一后台

    /// <summary> 商铺详细请求 </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>创建</item>
    /// </list>
    /// </remarks>
    public class ShopDetailRequest
    {
        public const string URL = "http://www.deals-app.example/search/detail/v2?id={0}&city={1}&cv=W25";

        /// <summary> 商铺详细请求完成回调 </summary>
        public delegate void OnComplete(ShopDetail shop);

        /// <summary> 请求商铺详细 </summary>
        /// <param name="id">商铺编号</param>
        /// <param name="onComplete">完成后回调</param>
        public static void Start(string id, OnComplete onComplete)
        {
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                try
                {
                    XElement root = XElement.Parse(e.Result);
                    onComplete.Invoke(new ShopDetail(root));
                }
                catch (Exception)
                {
                    onComplete.Invoke(null);
                }
            };
            // A null UserSettingUtil.City leaves the city slot of the URL empty.
            string url = string.Format(URL, id, UserSettingUtil.City);
            client.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }
    }
}
