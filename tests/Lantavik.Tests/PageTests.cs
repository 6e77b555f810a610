/*
 * Drives the whole phone program by scripted touches and checks the screens it prints. NewPhone
 * starts a fresh phone process that first picks a city and answers the location prompt, then
 * returns all the output. After cuts out what follows one touch, or its nth use when a touch
 * repeats. Expected names and counts come from the same Data the server answers from, and Touches
 * instead runs the phone inside this process on the shared settings.
 */
using System.Linq;
using Xunit;
using static Lantavik.Tests.PhoneRun;

namespace Lantavik.Tests
{
    /// <summary>The jobs through the pages, as the phone stand-in runs the app with the server.</summary>
    public class PageTests
    {
        private static readonly DealsServer.Data data = Setup.Server.Data;

        [Fact]
        public void CouponTileToShopToCouponDetailAndFavourites()
        {
            // The first Beijing shop in subcategory 101 with coupons is expected at the top once
            // the second subcategory is picked.
            DealsServer.Shop shop = data.Shops.First(s => s.City == "北京" && s.Category == 101 && s.Coupons.Count > 0);
            // The script goes down to the shop's first coupon, favourites it twice, sends the team
            // SMS and goes back. It then opens the first bank coupon, favourites and shares it,
            // and goes back four times to the fifth pivot, where a menu entry removes the saved
            // coupon and the card tab opens the saved bank coupon.
            string run = NewPhone(null, "pivot 3", "tap Category1", "tap ItemList 2", "tap ItemList 1", "tap CouponList 1",
                "tap FavButton", "tap FavButton", "tap TeamButton", "back", "tap CardCouponList 1", "tap FavButton", "tap ShareButton",
                "back", "back", "back", "back", "pivot 5", "tap CouponTab", "menu ItemList 1 1", "tap CardTab", "tap ItemList 1");
            Assert.Contains("CategoryPicker: <　火锅>", After(run, "tap ItemList 2"));
            Assert.Contains("1. " + shop.Name, After(run, "tap ItemList 2"));
            // The second tap ItemList 1 opens the shop, since NewPhone's own first touch was the
            // first.
            Assert.Contains("Address: " + shop.Address, After(run, "tap ItemList 1", 2));
            Assert.Contains("CouponTitle: " + shop.Coupons[0].Title, After(run, "tap CouponList 1"));
            Assert.Contains("[Toast] 收藏成功", After(run, "tap FavButton"));
            Assert.DoesNotContain("[Toast]", After(run, "tap FavButton", 2));
            Assert.Contains("[SMS] " + shop.Name + "提供优惠券：" + shop.Coupons[0].Title + "，有空没空聚一聚", After(run, "tap TeamButton"));
            Assert.Contains("Bank: 工商银行信用卡", After(run, "tap CardCouponList 1"));
            Assert.Contains("[SMS] " + shop.Name + "（" + shop.Address, After(run, "tap ShareButton"));
            Assert.Contains("1. " + shop.Coupons[0].Title, After(run, "tap CouponTab"));
            Assert.Contains("ItemList: 0 items", After(run, "menu ItemList 1 1"));
            // The third tap ItemList 1 is the card tab's first entry.
            Assert.Contains("== /Views/CardCouponDetailView.xaml", After(run, "tap ItemList 1", 3));
        }

        [Fact]
        public void ListsPageToTheirEndAndTakeCategoryAndAddress()
        {
            // This counts Beijing shops with either kind of coupon, which is the total the coupon
            // list reaches.
            int coupons = data.Shops.Count(s => s.City == "北京" && (s.Coupons.Count > 0 || s.BankCoupons.Count > 0));
            string run = NewPhone(null, "pivot 3", "tap Category8", "scroll ItemList", "scroll ItemList",
                "tap CategoryLink", "tap CategoryLabel2", "tap CategoryBox2 1", "tap AddressLink", "tap DistrictBox 3", "tap DistrictBox 3 1");
            Assert.Contains("== /Views/CouponView.xaml", After(run, "tap Category8"));
            // Both scrolls show the full total: the first loads the rest, and the second finds
            // nothing more.
            Assert.Contains("ItemList: " + coupons + " items", After(run, "scroll ItemList"));
            Assert.Contains("ItemList: " + coupons + " items", After(run, "scroll ItemList", 2));
            string byCategory = After(run, "tap CategoryBox2 1");
            Assert.Contains("CategoryPicker: <休闲娱乐>", byCategory);
            // Category / 100 maps a subcategory to its top category, e.g. 205 / 100 = 2.
            int leisure = data.Shops.Count(s => s.City == "北京" && s.Category / 100 == 2);
            Assert.Contains("ItemList: " + leisure + " items", byCategory);
            string byAddress = After(run, "tap DistrictBox 3 1");
            Assert.Contains("AddressPicker: <朝阳>", byAddress);
            // The district narrows the category filter instead of replacing it.
            Assert.Contains("ItemList: " + data.Shops.Count(s => s.City == "北京" && s.Category / 100 == 2 && s.District == "朝阳") + " items", byAddress);
        }

        [Fact]
        public void KeywordSearchAndShortcuts()
        {
            string run = NewPhone(null, "type Keyword 火锅", "tap Search", "back", "tap Keyword2", "back", "tap Category0");
            Assert.Contains("== /Views/SearchResultView.xaml", After(run, "tap Search"));
            Assert.Contains("1. 老灶火锅", After(run, "tap Search"));
            string ktv = After(run, "tap Keyword2");
            // The Keyword2 shortcut is expected to list Beijing shops with KTV in their name and
            // some coupon.
            Assert.Contains("ItemList: " + data.Shops.Count(s => s.City == "北京" && s.Name.Contains("KTV") && (s.Coupons.Count > 0 || s.BankCoupons.Count > 0)) + " items", ktv);
            Assert.Contains("[Toast] 电影票功能即将推出", After(run, "tap Category0"));
        }

        [Fact]
        public void DealsToADealDetailThatBuysOnTheWeb()
        {
            // These are the Beijing deals in Data order, which the test takes as the app's list
            // order.
            var deals = data.Shops.Where(s => s.City == "北京").SelectMany(s => s.Deals).ToList();
            // This is the 1-based position of the first WAP deal, the one that is opened.
            int wap = deals.FindIndex(d => d.IsWap) + 1;
            string run = NewPhone(null, "pivot 4", "tap Category8", "tap ItemList " + wap, "tap Buy", "tap FavButton", "tap ShareButton", "tap Buy");
            Assert.Contains("ItemList: 10 items", After(run, "tap Category8"));
            string detail = After(run, "tap ItemList " + wap);
            Assert.Contains("Desc: " + deals[wap - 1].Title, detail);
            Assert.Contains("Buy: (购买)", detail);
            Assert.Contains("[Browser] http://www.deals.example/deal/" + deals[wap - 1].Id, After(run, "tap Buy"));
            Assert.Contains("[Toast] 收藏成功", After(run, "tap FavButton"));
            Assert.Contains("物价疯涨工资不涨的年代", After(run, "tap ShareButton"));
            // The second Buy still opens the browser, with exactly one [Browser] line.
            Assert.Single(After(run, "tap Buy", 2).Split('\n'), l => l.StartsWith("[Browser]"));
        }

        [Fact]
        public void AddressPageShownAgainAfterItsSearchGoesBackOnce()
        {
            // Touches runs in this process, so the city is saved ahead, the stored allow_location
            // entry is removed and the address controller is set to search type 2. Without
            // NewPhone's lead-in, the first touch only answers the location prompt.
            Lantavik.Util.UserSettingUtil.City = "北京";
            Lantavik.Util.UserSettingUtil.SaveCity();
            Setup.Forget("allow_location");
            Lantavik.Controllers.AddressController.Instance.SearchType = 2;
            string run = Touches("cancel", "pivot 3", "tap Category8", "tap AddressLink", "tap DistrictBox 1 2", "back", "tap AllLabel");
            Assert.Contains("== /Views/SearchResultView.xaml", After(run, "tap DistrictBox 1 2"));
            // Back from the results returns to the address page, whose AllLabel leads straight to
            // the coupon page.
            Assert.StartsWith("> tap AllLabel\n== /Views/CouponView.xaml", After(run, "tap AllLabel"));
        }

        [Fact]
        public void NearbyShowsDistancesAndGeocodingOffersTheCity()
        {
            // With a position given, NewPhone answers ok to the prompt, and the position is
            // geocoded to a city that the first screen offers.
            string run = NewPhone("22.5431,114.0579", "ok", "pivot 2", "tap Category8", "pick SearchTypePicker 3");
            Assert.Contains("GPS定位您当前在深圳", After(run, "tap ItemList 1"));
            Assert.Matches(@"AppName: .*\(深圳\)", After(run, "tap ItemList 1"));
            string around = After(run, "pick SearchTypePicker 3");
            Assert.Contains("== /Views/AroundView.xaml", around);
            // List lines start with two spaces and end in '| ' and metres, e.g. '| 320米' gives
            // 320.
            var metres = around.Split('\n').Where(l => l.StartsWith("  ")).Select(l => int.Parse(l.Substring(l.LastIndexOf('|') + 2).TrimEnd('米', '\r'))).ToList();
            Assert.NotEmpty(metres);
            Assert.Equal(metres.OrderBy(m => m), metres);
            Assert.All(metres, m => Assert.True(m <= 5000));
        }

        [Fact]
        public void FastFoodListToDetail()
        {
            // After one scroll, the 12th item is on the second page.
            string run = NewPhone(null, "tap FastFood14", "scroll ItemList", "tap ItemList 12");
            Assert.Contains("PageTitle: sevenana", After(run, "tap FastFood14"));
            Assert.Contains("ItemList: " + data.FastFood.Count(f => f.Brand == "sevenana") + " items", After(run, "scroll ItemList"));
            Assert.Contains("CouponTitle: " + data.FastFood.Where(f => f.Brand == "sevenana").ElementAt(11).Title, After(run, "tap ItemList 12"));
        }

        [Fact]
        public void SettingsBanksCityLocationAndAbout()
        {
            string run = NewPhone(null, "pivot 6", "tap AboutTile", "back", "tap BankTile", "tap BankList 1", "back",
                "tap CityTile", "tap ItemList 3", "tap LocationTile", "tap Location", "back");
            Assert.Contains("Version: 版本 2.5", After(run, "tap AboutTile"));
            // Tapping the first bank clears its check.
            Assert.Contains("1. [ ] 中国银行", After(run, "tap BankList 1"));
            Assert.Contains("Banks: 工商银行，建设银行", After(run, "back", 2));
            string city = After(run, "tap ItemList 3");
            Assert.Matches(@"AppName: .*\(深圳\)", city);
            Assert.Contains("City: 深圳", city);
            Assert.Contains("Location: [ ] ", After(run, "tap LocationTile"));
            // Tapping Location checks it, and back on settings it reads as switched on.
            Assert.Contains("Location: [x] ", After(run, "tap Location"));
            Assert.Contains("Location: 已打开", After(run, "back", 3));
        }
    }
}
