/*
 * Holds a shop's details, either filled in field by field or parsed from an XML root that supplies
 * the text fields and three lists.
 */
namespace Lantavik.Models
{
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;
    using Lantavik.Util;

    public class ShopDetail
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string Tel { get; set; }

        public string Introduction { get; set; }

        public List<CouponDetail> Coupons { get; set; }

        public List<CardCouponDetail> CardCoupons { get; set; }

        public List<DealItem> Deals { get; set; }


        /// <summary>
        /// Used for a partial detail, in which the three lists stay null.
        /// </summary>
        public ShopDetail() { }

        public ShopDetail(XElement root)
        {
            Name = XmlUtil.GetString(root, "name");
            Address = XmlUtil.GetString(root, "address");
            Tel = XmlUtil.GetString(root, "telno");
            Introduction = XmlUtil.GetString(root, "introduction");
            // Descendants matches at any depth under root, and an element name that is absent
            // yields an empty list rather than null. Coupons and card coupons each receive this
            // detail as a back-reference, while deals do not.
            Coupons = root.Descendants("coupon").Select(
                (coupon) => new CouponDetail(coupon,this)
                ).ToList();
            CardCoupons = root.Descendants("bankCoupon").Select(
                (bankCoupon) => new CardCouponDetail(bankCoupon,this)
                ).ToList();
            Deals = root.Descendants("group").Select(
                (deal) => new DealItem(deal)
                ).ToList();
        }
    }
}
