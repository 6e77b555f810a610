/*
 * Builds a list row for one shop from an XML element. Tag text and the has* flags turn on icon
 * visibilities, the number of visible icons shrinks the length allowed for the name, and the text
 * lines and distance label are filled with fallbacks when fields are empty. Two items are equal
 * when their Id strings match, and the hash also uses Id, so hashed collections treat items with
 * the same Id as one.
 */
using System;
using System.Xml.Linq;
using Lantavik.Controllers;
using Lantavik.Network;
using Lantavik.Util;
using System.Device.Location;
using System.Windows;

namespace Lantavik.Models
{
    public class ShopItem : ListItem
    {
        public String Id { get; set; }
        public String Tel { get; set; }

        public Visibility CouponIcon { get; set; }
        public Visibility BankIcon { get; set; }
        public Visibility GroupIcon { get; set; }
        public Visibility GiveIcon { get; set; }
        public Visibility SaveIcon { get; set; }
        public Visibility DiscountIcon { get; set; }

        public ShopDetail Detail { get; set; }

        public ShopItem()
        {
        }

        public ShopItem(XElement e)
        {
            Id = XmlUtil.GetString(e, "id", 0);

            // Every icon starts hidden; the tags and flags below can only make icons visible,
            // never hide them again.
            CouponIcon = Visibility.Collapsed;
            BankIcon = Visibility.Collapsed;
            GroupIcon = Visibility.Collapsed;
            GiveIcon = Visibility.Collapsed;
            SaveIcon = Visibility.Collapsed;
            DiscountIcon = Visibility.Collapsed;

            string tags = XmlUtil.GetString(e, "tag", 0);
            // Tags are comma-separated and unrecognised tags are ignored; the coupon icon has no
            // tag and is set only by hasCoupon.
            foreach (string tag in tags.Split(','))
            {
                switch(tag)
                {
                    case "卡" : 
                        BankIcon= Visibility.Visible;
                        break;
                    case "团":
                        GroupIcon = Visibility.Visible;
                        break;
                    case "送":
                        GiveIcon = Visibility.Visible;
                        break;
                    case "省":
                        SaveIcon = Visibility.Visible;
                        break;
                    case "折":
                        DiscountIcon = Visibility.Visible;
                        break;
                }
            }

            if (XmlUtil.GetBoolean(e, "hasCoupon"))
            {
                CouponIcon = Visibility.Visible;
            }

            if (XmlUtil.GetBoolean(e, "hasGroup"))
            {
                GroupIcon = Visibility.Visible;
            }

            if (XmlUtil.GetBoolean(e, "hasBank"))
            {
                BankIcon = Visibility.Visible;
            }

            Id = XmlUtil.GetString(e, "id", 0);
            Tel = XmlUtil.GetString(e, "telno", 16);
            // Each visible icon takes 1.5 off a name length of 16, and the cast truncates: two
            // icons give 13, three give 11.5 and then 11.
            float nameLength = 16;
            if (CouponIcon == Visibility.Visible) nameLength -=  1.5f;
            if (BankIcon == Visibility.Visible) nameLength -= 1.5f;
            if (GroupIcon == Visibility.Visible) nameLength -= 1.5f;
            if (GiveIcon == Visibility.Visible) nameLength -= 1.5f;
            if (SaveIcon == Visibility.Visible) nameLength -= 1.5f;
            if (DiscountIcon == Visibility.Visible) nameLength -= 1.5f;
            LineOne = XmlUtil.GetString(e, "name", (int)nameLength);
            LineTwo = XmlUtil.GetString(e, "content", 22);
            // Falls back to the address when the content field comes back empty.
            if (LineTwo.Length == 0)
            {
                LineTwo = XmlUtil.GetString(e, "address", 22);
            }
            String trade_name = XmlUtil.GetString(e, "trade_name", 10);
            String landmark = XmlUtil.GetString(e, "landmark", 10);
            // Joins landmark and trade name with a slash when both exist, uses whichever one
            // exists otherwise, and falls back to a fixed label when neither does.
            if (landmark.Length > 0 && trade_name.Length > 0)
            {
                LineThree = landmark + '/' + trade_name;
            }
            else if (landmark.Length > 0)
            {
                LineThree = landmark;
            }
            else if (trade_name.Length > 0)
            {
                LineThree = trade_name;
            }
            else
            {
                LineThree = "其它";
            }
            int distance = XmlUtil.GetInt(e, "distance");
            // Distances below 0 or above 5000 show nothing; 300 becomes "300" followed by the unit
            // suffix.
            Distance = (distance < 0 || distance > 5000) ? "" : (distance + "米");
        }


        public override bool Equals(Object obj)
        {
            // Any exception during the comparison yields false instead of propagating.
            try
            {
                if (!(obj is ShopItem))
                {
                    return false;
                }
                return Id == ((ShopItem)obj).Id;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
