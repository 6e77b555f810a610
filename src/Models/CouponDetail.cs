using System;
using System.Xml.Linq;
using Lantavik.Util;

namespace Lantavik.Models {
    /// <summary>
    /// A shop's coupon, read from a &lt;coupon&gt; of the shop's detail. CardCouponDetail is its
    /// bank-card sibling.
    /// </summary>
    public class CouponDetail {
        public string Id { get; set; }
        public string Title { get; set; }
        public string End { get; set; }
        public string Source { get; set; }
        public string ShopName { get; set; }
        public string ShopAdress { get; set; }
        public string ShopTel { get; set; }
        public string Desctription { get; set; }

        public CouponDetail() { }

        public CouponDetail(XElement element, ShopDetail shop) {
            Id = XmlUtil.GetString(element, "id");
            Title = XmlUtil.GetString(element, "title");

            // end is whole seconds since the Unix epoch in UTC, shown in local time.
            long endTime = XmlUtil.GetLong(element, "end");
            DateTime beginTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime end = beginTime.AddSeconds(endTime).ToLocalTime();
            End = "截止时间：" + end.ToString("yyyy年M月d日");

            Source = XmlUtil.GetString(element, "source");
            Desctription = XmlUtil.GetString(element, "desctription");
            ShopName = shop.Name;
            ShopAdress = shop.Address;
            ShopTel = shop.Tel;
        }

        /// <summary>
        /// Identity is the Id alone, matching GetHashCode.
        /// </summary>
        public override bool Equals(object obj) {
            CouponDetail other = obj as CouponDetail;
            return other != null && this.Id == other.Id;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }
    }
}
