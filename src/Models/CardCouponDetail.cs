/*
 * Card-coupon model built from an XML element plus the shop it belongs to. A shared code-to-name
 * table turns bank codes into display names and is also used elsewhere to show the user's chosen
 * banks. Equality and hashing use Id alone, so two instances with the same Id count as the same
 * coupon.
 */
using System.Collections.Generic;
using System;
using System.Xml.Linq;
using Lantavik.Util;

namespace Lantavik.Models {
    public class CardCouponDetail {
        private static Dictionary<string, string> bankNames;

        /// <summary>
        /// The table is built on the first read and reused on every later read. Keys are bank codes
        /// and values are Chinese bank names.
        /// </summary>
        public static Dictionary<string, string> BankNames {
            get {
                if (bankNames == null) {
                    bankNames = new Dictionary<string, string>();
                    bankNames.Add("BOC", "中国银行");
                    bankNames.Add("ICBC", "工商银行");
                    bankNames.Add("CCB", "建设银行");
                    bankNames.Add("BOCOM", "交通银行");
                    bankNames.Add("CMB", "招商银行");
                    bankNames.Add("CEB", "光大银行");
                    bankNames.Add("CIB", "兴业银行");
                    bankNames.Add("CITIC", "中信银行");
                    bankNames.Add("CMBC", "民生银行");
                    bankNames.Add("BOB", "北京银行");
                    bankNames.Add("HXB", "华夏银行");
                    bankNames.Add("SDB", "深圳发展银行");
                    bankNames.Add("SPDB", "上海浦东发展银行");
                    bankNames.Add("GDB", "广东发展银行");
                }
                return bankNames;
            }
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string ShortTitle { get; set; }
        public string End { get; set; }
        public string Bank { get; set; }
        public string ShopName { get; set; }
        public string ShopAdress { get; set; }
        public string ShopTel { get; set; }
        public string Desctription { get; set; }

        public CardCouponDetail() { }

        /// <summary>
        /// Most fields come from child elements of the element through XmlUtil.GetString, so a
        /// missing element yields an empty string. Shop name, address and phone are copied from the
        /// shop argument.
        /// </summary>
        public CardCouponDetail(XElement element, ShopDetail shop) {
            Id = XmlUtil.GetString(element, "id");
            Title = XmlUtil.GetString(element, "discount");
            // A 40-character discount text becomes its first 35 characters plus "...", 38
            // characters in all. A text of 35 characters or fewer is used unchanged.
            if (Title.Length > 35) {
                ShortTitle = Title.Substring(0, 35) + "...";
            } else {
                ShortTitle = Title;
            }

            // The end value is seconds since the Unix epoch in UTC, converted to local time for
            // display. When the element is missing, GetLong returns -1, which is one second before
            // the epoch.
            long endTime = XmlUtil.GetLong(element, "end");
            DateTime beginTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime end = beginTime.AddSeconds(endTime).ToLocalTime();
            End = "截止时间：" + end.ToString("yyyy年M月d日");

            // The bank code must be a key of BankNames, otherwise the indexer throws. For example,
            // "CMB" gives "招商银行信用卡".
            Bank = BankNames[XmlUtil.GetString(element, "bank")] + "信用卡";
            Desctription = XmlUtil.GetString(element, "desctription");
            ShopName = shop.Name;
            ShopAdress = shop.Address;
            ShopTel = shop.Tel;
        }

        /// <summary>
        /// Any object that is not a CardCouponDetail is unequal. Otherwise the result depends only
        /// on Id, which matches GetHashCode below.
        /// </summary>
        public override bool Equals(object obj) {
            try {
                if (!(obj is CardCouponDetail)) {
                    return false;
                }
                return this.Id == ((CardCouponDetail)obj).Id;
            } catch (Exception) {
                return false;
            }
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

    }
}
