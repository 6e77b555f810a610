/*
 * List item for a group-buy deal, built from one XML element. It fills the three inherited display
 * lines, prices, images, the end date, a remaining-time label, the distance and the merchant
 * contact. Identity rests on DealUrl, used by both Equals and GetHashCode.
 */
using System;
using System.Net;
using Lantavik.Util;
using System.Xml.Linq;

namespace Lantavik.Models
{
    public class DealItem : ListItem {
        public string DealUrl { get; set; }
        public string Image { get; set; }
        public string LargeImage { get; set; }
        public string Price { get; set; }
        public string End { get; set; }
        public string Time { get; set; }
        public string Bought { get; set; }
        public bool IsWap { get; set; }
        
        public string Name { get; set; }
        public string Addr { get; set; }
        public string Tel { get; set; }
		
		public DealItem(){}
		
        public DealItem(XElement e) {
            DealUrl = XmlUtil.GetString(e, "dealUrl");

            LineOne = XmlUtil.GetString(e, "website");

            string bought = XmlUtil.GetString(e, "bought");

            // With price 99 and bought 12, this gives "99元  12人购买".
            LineTwo = XmlUtil.GetString(e, "price") + "元  " + bought + "人购买";

            LineThree = XmlUtil.GetString(e, "title");

            IsWap = XmlUtil.GetBoolean(e, "isWap");

            // Items flagged as wap use their image URL as-is for both sizes. Others URL-encode it
            // into the template, whose two placeholders get 192,120 for the list image and 480,480
            // for the large one.
            if (IsWap) {
                string image = XmlUtil.GetString(e, "image");
                Image = image;
                LargeImage = image;
            } else {
                string tmpl = "http://www.deals.example/image?sc={0}_{1}&sct=b&u=" + HttpUtility.UrlEncode(XmlUtil.GetString(e, "image"));
                Image = string.Format(tmpl, 192, 120);
                LargeImage = string.Format(tmpl, 480, 480);
            }

            Price = "团购价 " + XmlUtil.GetString(e, "price") + "元  （市场价" + XmlUtil.GetString(e, "value") + "元，" + XmlUtil.GetString(e, "rebate") + "折）";

            long endTime = XmlUtil.GetLong(e, "endTime");
            DateTime beginTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // endTime is in seconds and is scaled to milliseconds here. A missing value (-1) lands
            // before the epoch, so getTime reports "已过期".
            DateTime end = beginTime.AddMilliseconds(endTime * 1000).ToLocalTime();

            End = end.ToString("截止到 yyyy年M月d日");

            Time = getTime(end);
            Bought = "已有 " + bought + "人 购买";

            int distance = XmlUtil.GetInt(e, "distance");

            // A missing distance reads as -1 and is shown empty, as is anything over 5000. For
            // example, 320 becomes "320米".
            Distance = distance < 0 || distance > 5000 ? "" : distance + "米";

            // SearchString looks through all descendants and needs exactly one match, otherwise it
            // returns an empty string.
            Name = XmlUtil.SearchString(e, "name");
            Addr = XmlUtil.SearchString(e, "addr");
            Tel = XmlUtil.SearchString(e, "tel");
        }

        /// <summary>
        /// For an end 1 day, 3 hours and 5 minutes away this returns "剩余 1天 3小时 5分". A past end, or
        /// any failure, returns "已过期".
        /// </summary>
        private string getTime(DateTime date) {
            try {
                TimeSpan ts = date - DateTime.Now;
                if (ts.Ticks < 0) {
                    return "已过期";
                }
                return string.Format("剩余 {0}天 {1}小时 {2}分", ts.Days, ts.Hours, ts.Minutes);
            } catch (Exception) {
                return "已过期";
            }
        }

        /// <summary>
        /// Equality compares DealUrl only, consistent with the hash below; any object that is not a
        /// DealItem is unequal.
        /// </summary>
        public override bool Equals(object obj) {
            try {
                if (!(obj is DealItem)) {
                    return false;
                }
                return this.DealUrl == ((DealItem)obj).DealUrl;
            } catch (Exception) {
                return false;
            }
        }

        public override int GetHashCode() {
            return DealUrl.GetHashCode();
        }

    }

}
