/*
 * Checks the model layer without a server: XML field readers, shop and deal list items, a shop
 * detail with its coupons, and the MD5 hex digest. Each test builds its objects from XML written
 * into the test, so the tests share no state.
 */
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Lantavik.Models;
using Lantavik.Util;
using Xunit;

namespace Lantavik.Tests
{
    public class ModelTests
    {
        [Fact]
        public void XmlUtilRules()
        {
            // The element has one long text, a number and a flag, plus a tel nested under x and
            // two addr elements under y, so direct and nested lookups can be told apart.
            XElement e = XElement.Parse("<r><a>abcdefghijklmno</a><n>42</n><b>true</b><x><tel>1</tel></x><y><addr>1</addr><addr>2</addr></y></r>");
            // A limit of 10 keeps the first 9 of the 15 letters and appends three dots.
            Assert.Equal("abcdefghi...", XmlUtil.GetString(e, "a", 10));
            Assert.Equal("", XmlUtil.GetString(e, "missing"));
            // GetString reads only direct children, so the tel under x gives empty text, while
            // SearchString on the next line finds it.
            Assert.Equal("", XmlUtil.GetString(e, "tel"));
            Assert.Equal("1", XmlUtil.SearchString(e, "tel"));
            Assert.Equal("", XmlUtil.SearchString(e, "addr"));
            Assert.Equal(42, XmlUtil.GetInt(e, "n"));
            Assert.Equal(-1, XmlUtil.GetInt(e, "missing"));
            Assert.Equal(-1L, XmlUtil.GetLong(e, "missing"));
            Assert.True(XmlUtil.GetBoolean(e, "b"));
            Assert.False(XmlUtil.GetBoolean(e, "missing"));
        }

        [Fact]
        public void ShopItemIconsNameAndFallbacks()
        {
            var shop = new ShopItem(XElement.Parse(
                "<result><id>7</id><tag>卡,团,x</tag><hasCoupon>true</hasCoupon><name>一二三四五六七八九十一二三四五六</name>" +
                "<content></content><address>中关村大街1号</address><landmark>中关村</landmark><distance>320</distance></result>"));
            // The tag list and hasCoupon turn on three icons and leave GiveIcon collapsed.
            Assert.Equal(Visibility.Visible, shop.BankIcon);
            Assert.Equal(Visibility.Visible, shop.GroupIcon);
            Assert.Equal(Visibility.Visible, shop.CouponIcon);
            Assert.Equal(Visibility.Collapsed, shop.GiveIcon);
            // The 16-character name is cut to its first 10 characters plus three dots.
            Assert.Equal("一二三四五六七八九十...", shop.LineOne);
            Assert.Equal("中关村大街1号", shop.LineTwo);
            Assert.Equal("中关村", shop.LineThree);
            Assert.Equal("320米", shop.Distance);
            // Equality is by Id alone: an item carrying only Id 7 equals the parsed one.
            Assert.Equal(shop, new ShopItem { Id = "7" });
            var far = new ShopItem(XElement.Parse("<result><id>8</id><distance>6000</distance></result>"));
            // At 6000 the distance text is empty, and with no landmark LineThree falls back to 其它.
            Assert.Equal("", far.Distance);
            Assert.Equal("其它", far.LineThree);
        }

        [Fact]
        public void DealItemImagesAndShop()
        {
            var deal = new DealItem(XElement.Parse(
                "<result><dealUrl>http://d/1</dealUrl><website>团网</website><price>9</price><value>20</value><rebate>4.5</rebate>" +
                "<bought>3</bought><title>双人餐</title><isWap>false</isWap><image>http://i/1.png</image><endTime>0</endTime>" +
                "<shop><name>店</name><addr>路</addr><tel>1</tel></shop></result>"));
            Assert.Equal("http://www.deals.example/image?sc=192_120&sct=b&u=http%3A%2F%2Fi%2F1.png", deal.Image);
            Assert.Equal("9元  3人购买", deal.LineTwo);
            Assert.Equal("已过期", deal.Time);
            Assert.Equal("店", deal.Name);
            Assert.Equal("路", deal.Addr);
            Assert.Equal("", deal.Distance);
        }

        [Fact]
        public void ShopDetailGathersCouponsBankCouponsAndDeals()
        {
            var detail = new ShopDetail(XElement.Parse(
                "<shop><name>店</name><address>路</address><telno>1</telno><introduction>介绍</introduction>" +
                "<coupons><coupon><id>c1</id><title>八折</title><end>86400</end><source>网</source><desctription>说明</desctription></coupon></coupons>" +
                "<bankCoupon><id>b1</id><discount>九折</discount><end>86400</end><bank>CMB</bank></bankCoupon>" +
                "<group><dealUrl>http://d/2</dealUrl><isWap>true</isWap><image>http://i/2.png</image></group></shop>"));
            CouponDetail coupon = detail.Coupons.Single();
            Assert.Equal("八折", coupon.Title);
            Assert.Equal("网", coupon.Source);
            Assert.Equal("店", coupon.ShopName);
            // End 86400 is one day after the epoch, which as a local time is 1 or 2 January 1970
            // in any time zone, so only the year and month are checked.
            Assert.StartsWith("截止时间：1970年1月", coupon.End);
            Assert.Equal(coupon, new CouponDetail { Id = "c1" });
            Assert.Equal("招商银行信用卡", detail.CardCoupons.Single().Bank);
            // This isWap deal keeps its raw image URL, unlike the wrapped URL of the non-WAP deal
            // above.
            Assert.Equal("http://i/2.png", detail.Deals.Single().Image);
        }

        [Fact]
        public void Md5MatchesRfc1321()
        {
            // These are known digests of the empty string, of short text and of an 80-digit input
            // longer than one 64-byte block, in lowercase hex.
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", MD5.GetHashString(""));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.GetHashString("abc"));
            Assert.Equal("f96b697d7cb7938d525a2f31aaf161d0", MD5.GetHashString("message digest"));
            Assert.Equal("57edf4a22be3c955ac49da2e2107b67a", MD5.GetHashString("12345678901234567890123456789012345678901234567890123456789012345678901234567890"));
        }
    }
}
