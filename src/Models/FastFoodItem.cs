/*
 * Builds one display item from an XML element plus a brand name supplied by the caller. It
 * converts the end time to a local date string and derives two image URLs from the item's id.
 */
namespace Lantavik.Models
{
    using System;
    using System.Xml.Linq;
    using Lantavik.Controllers;
    using Lantavik.Util;
    using Lantavik.Util.Cache;

    public class FastFoodItem
    {
        public FastFoodItem(XElement element, string brand)
        {
            this.Id = XmlUtil.GetString(element, "id");
            this.Title = XmlUtil.GetString(element, "title");
            this.Price = XmlUtil.GetString(element, "price");
            long end = XmlUtil.GetLong(element, "endTime");
            DateTime toBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // endTime counts milliseconds from the Unix epoch in UTC, so 60000 gives one minute
            // past it; the result is then shifted to the device's local zone before formatting.
            DateTime endTime = toBase.AddMilliseconds(end).ToLocalTime();
            this.End = endTime.ToString("截止到 yyyy年M月d日");
            string url = "http://www.lantavik.example/vlife/image?id=" + this.Id;
            // The id-based image address is URL-encoded and passed as the u parameter of a second
            // address, and the two sizes below extend that address with a width and height.
            url = "http://www.lantavik.example/tuan/viewimage?u=" + System.Net.HttpUtility.UrlEncode(url);
            this.Image = url + "&w=100&h=200";
            this.LargeImage = url + "&w=480&h=800";
            this.Brand = brand;
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string Price { get; set; }

        public string End { get; set; }

        public string Brand { get; set; }

        public string Image { get; set; }
        public string LargeImage { get; set; }
    }
}
