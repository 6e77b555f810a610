/*
 * Checks settings and favourites kept in isolated storage: the category, city and address lists,
 * favourites saved by one FavController and read by a new one, and the chosen banks saved and read
 * back. Setup.Forget first removes the stored files a test relies on. The bank test ends by
 * choosing every bank again, because the selection is static.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Lantavik.Controllers;
using Lantavik.Models;
using Lantavik.Util;
using Xunit;

namespace Lantavik.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void CategoriesAddressesAndCitiesLoad()
        {
            Categories.Load();
            Assert.Equal(8, Categories.TopCategories.Count);
            // The last of 8 top categories has Id 0, and each of the other seven holds children
            // whose Id / 100 is its own Id, e.g. 101 under 1.
            Assert.Equal(0, Categories.TopCategories[7].Id);
            Assert.All(Categories.TopCategories.Take(7), t => Assert.All(t.Children, c => Assert.Equal(t.Id, c.Id / 100)));

            Cities.Load();
            Assert.Equal(new[] { "北京", "上海", "深圳" }, Cities.Names);

            // Districts follow the current city, so the city is set before Addresses.Load.
            UserSettingUtil.City = "上海";
            Addresses.Load();
            Assert.Equal(new[] { "热门商圈", "浦东", "黄浦", "徐汇" }, Addresses.Districts.Select(d => d.Name));
            Assert.Equal(new[] { "全浦东", "陆家嘴", "张江" }, Addresses.Districts[1].Addresses);
            Assert.Equal(6, Addresses.Districts[0].Addresses.Count);
        }

        [Fact]
        public void FavouritesSurviveANewController()
        {
            Setup.Forget("shops", "deals", "coupons", "cardCoupons");
            var shop = new ShopItem { Id = "s1", LineOne = "店", Detail = new ShopDetail { Name = "店" } };
            var deal = new DealItem { DealUrl = "http://d/1", LineOne = "团" };
            var coupon = new CouponDetail { Id = "c1", Title = "八折" };
            var card = new CardCouponDetail { Id = "b1", Bank = "招商银行信用卡" };
            var first = new FavController();
            // Each add is stored at once, so a second controller reads all four back, including
            // the shop with its nested Detail.
            first.addShop(shop);
            first.addDeal(deal);
            first.addCoupon(coupon);
            first.addCardCoupon(card);

            var again = new FavController();
            Assert.Equal("店", ((ShopItem)again.Shops.Single()).Detail.Name);
            Assert.Contains(deal, again.Deals);
            Assert.Contains(coupon, again.Coupons);
            Assert.Contains(card, again.CardCoupons);

            again.Load(0);
            again.Remove(coupon);
            // Remove is expected to save too, so a third controller finds no coupons.
            Assert.Empty(new FavController().Coupons);
        }

        [Fact]
        public void BanksAreSavedAndReloaded()
        {
            Setup.Forget("banks", "user_city");
            // This clears the first and last of 14 banks and saves that choice.
            UserSettingUtil.SelectedBanks[0] = false;
            UserSettingUtil.SelectedBanks[13] = false;
            UserSettingUtil.LoadBanks();
            UserSettingUtil.SaveBank();
            for (int i = 0; i < 14; i++) UserSettingUtil.SelectedBanks[i] = true;

            // Load reads the choice back over all-true flags, so Banks begins with the second and
            // third codes and ends with the thirteenth.
            UserSettingUtil.Load();
            Assert.False(UserSettingUtil.SelectedBanks[0]);
            Assert.True(UserSettingUtil.SelectedBanks[1]);
            Assert.StartsWith("ICBC,CCB", UserSettingUtil.Banks);
            Assert.EndsWith("SPDB", UserSettingUtil.Banks);

            for (int i = 0; i < 14; i++) UserSettingUtil.SelectedBanks[i] = true;
            UserSettingUtil.LoadBanks();
            UserSettingUtil.SaveBank();
        }
    }
}
