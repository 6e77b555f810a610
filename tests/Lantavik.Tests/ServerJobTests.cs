/*
 * Runs the app's controllers, requests and image cache inside the test process against the deals
 * server from Setup. Controllers are Instance singletons sharing static settings such as the city
 * and chosen banks, and several tests restore what they change. Loading is asynchronous: a test
 * sets a property or runs a command, and Setup.Pump then keeps the dispatcher running until Busy
 * clears or a condition holds. Expected values come from the same Data the server answers from.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Xml.Linq;
using Lantavik.Controllers;
using Lantavik.Models;
using Lantavik.Network;
using Lantavik.Util;
using Lantavik.Util.Cache;
using Xunit;

namespace Lantavik.Tests
{
    /// <summary>The jobs that talk to the deals server, through the app's controllers and requests.</summary>
    public class ServerJobTests
    {
        private static readonly DealsServer.Data data = Setup.Server.Data;

        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the city to 北京 and reloads the
        /// static lists that other tests may have changed.
        /// </summary>
        public ServerJobTests()
        {
            UserSettingUtil.City = "北京";
            Categories.Load();
            Addresses.Load();
            CategoryController.Instance.Load();
            UserSettingUtil.LoadBanks();
        }

        /// <summary>
        /// This counts the shops in a city with a coupon or a bank coupon, which is the unfiltered
        /// total of the coupon list.
        /// </summary>
        private static int CouponShops(string city)
        {
            return data.Shops.Count(s => s.City == city && (s.Coupons.Count > 0 || s.BankCoupons.Count > 0));
        }

        [Fact]
        public void CouponsPageToTheSecondPageAndStopAtTotal()
        {
            CouponController controller = CouponController.Instance;
            controller.Dispatcher = Deployment.Current.Dispatcher;
            // Setting Category starts a load, and 255 takes every category, as Matches(701, 255)
            // shows in the server test.
            controller.Category = 255;
            Setup.Pump(() => !controller.Busy);
            Assert.Equal(10, controller.Items.Count);

            controller.FetchMoreDataCommand.Execute(null);
            Setup.Pump(() => !controller.Busy);
            // The second page brings the list up to the full server total.
            Assert.Equal(CouponShops("北京"), controller.Items.Count);

            controller.FetchMoreDataCommand.Execute(null);
            // With every item loaded, another FetchMore starts no request, so Busy stays false.
            Assert.False(controller.Busy);

            controller.Category = 1;
            Setup.Pump(() => !controller.Busy);
            Assert.NotEmpty(controller.Items);
            // Top category 1 takes subcategories like 101, whose Category / 100 is 1.
            Assert.All(controller.Items, i => Assert.Equal(1, data.Shops.Single(s => s.Id == i.Id).Category / 100));
        }

        [Fact]
        public void DealsOfAnAddress()
        {
            DealController controller = DealController.Instance;
            controller.Dispatcher = Deployment.Current.Dispatcher;
            // Load is waited out before Address changes, so the items counted come from the
            // district load alone.
            controller.Load();
            Setup.Pump(() => !controller.Busy);
            controller.Address = "海淀";
            Setup.Pump(() => !controller.Busy);
            var expected = data.Shops.Where(s => s.City == "北京" && s.District == "海淀").SelectMany(s => s.Deals).ToList();
            Assert.Equal(expected.Count, controller.Items.Count);
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Every deal whose end time is before now should show the expired text, one for one.
            Assert.Equal(expected.Count(d => d.EndTime < now), controller.Items.Count(d => d.Time == "已过期"));
            // Non-WAP images wrap an image URL that the test expects the server to derive from the
            // last segment of the deal URL.
            Assert.All(controller.Items.Where(d => !d.IsWap), d => Assert.EndsWith("&u=http%3A%2F%2Fimg.deals.example%2F" + d.DealUrl.Split('/').Last() + ".png", d.Image));
        }

        [Fact]
        public void AroundWithAndWithoutAPosition()
        {
            AroundController controller = AroundController.Instance;
            controller.Dispatcher = Deployment.Current.Dispatcher;
            // With no stored allow_location and coordinates at -1, no position is known, so items
            // show empty distances.
            Setup.Forget("allow_location");
            MapUtil.Latitude = MapUtil.Longitude = -1;
            controller.SearchType = 2;
            Setup.Pump(() => !controller.Busy);
            Assert.Equal(10, controller.Items.Count);
            Assert.All(controller.Items, i => Assert.Equal("", i.Distance));

            // Creating allow_location, setting ready and giving coordinates makes distances
            // available, and SortType 2 is then expected to order by them.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.CreateFile("allow_location").Dispose();
            MapUtil.ready = true;
            MapUtil.Latitude = 39.9042;
            MapUtil.Longitude = 116.4074;
            controller.SortType = 2;
            Setup.Pump(() => !controller.Busy);
            // These are the shops within 5000 metres by the server's own formula, of which at most
            // 10 fit on the first page.
            int near = data.Shops.Count(s => s.City == "北京" && DealsServer.Server.Metres(39.9042, 116.4074, s.Lat, s.Lon) <= 5000);
            Assert.Equal(System.Math.Min(near, 10), controller.Items.Count);
            var metres = controller.Items.Select(i => int.Parse(i.Distance.TrimEnd('米'))).ToList();
            Assert.Equal(metres.OrderBy(m => m), metres);

            controller.SearchType = 1;
            Setup.Pump(() => !controller.Busy);
            Assert.All(controller.Items, i => Assert.IsType<DealItem>(i));

            controller.SearchType = 2;
            Setup.Pump(() => !controller.Busy);
            // A FetchMore and a SortType change overlap here, and the sleeps and second Pump let
            // both settle. The list must then hold just the first page by name, with no page from
            // the old sort appended.
            controller.FetchMoreDataCommand.Execute(null);
            System.Threading.Thread.Sleep(300);
            controller.SortType = 0;
            Setup.Pump(() => !controller.Busy);
            System.Threading.Thread.Sleep(300);
            Setup.Pump(() => !controller.Busy);
            var byName = data.Shops.Where(s => s.City == "北京" && DealsServer.Server.Metres(39.9042, 116.4074, s.Lat, s.Lon) <= 5000).OrderBy(s => s.Name, System.StringComparer.Ordinal);
            Assert.Equal(byName.Select(s => s.Id).Take(10), controller.Items.Select(i => ((ShopItem)i).Id));
            Setup.Forget("allow_location");
            MapUtil.ready = false;
            MapUtil.Latitude = MapUtil.Longitude = -1;
        }

        [Fact]
        public void SearchByKeywordCategoryAndAddress()
        {
            SearchResultController controller = SearchResultController.Instance;
            controller.Dispatcher = Deployment.Current.Dispatcher;
            controller.NavigationService = Setup.Navigation();

            controller.SearchByKeyword("火锅", 0);
            Setup.Pump(() => !controller.Busy && controller.Items.Count > 0);
            Assert.All(controller.Items, i => Assert.Contains("火锅", i.LineOne + i.LineTwo));

            controller.SearchByCategory(2, 2);
            Setup.Pump(() => !controller.Busy && controller.Items.Count > 0);
            Assert.Equal(data.Shops.Count(s => s.City == "北京" && s.Category / 100 == 2), controller.Items.Count);

            controller.SearchByAddress("朝阳", 1);
            Setup.Pump(() => !controller.Busy && controller.Items.Count > 0);
            Assert.All(controller.Items, i => Assert.Contains("朝阳", ((DealItem)i).Addr));

            controller.SearchByCategory(255, 2);
            Setup.Pump(() => !controller.Busy && controller.Items.Count > 0);
            controller.FetchMoreDataCommand.Execute(null);
            System.Threading.Thread.Sleep(300);
            controller.Address = "朝阳";
            Setup.Pump(() => !controller.Busy);
            System.Threading.Thread.Sleep(300);
            Setup.Pump(() => !controller.Busy);
            Assert.Equal(data.Shops.Where(s => s.City == "北京" && s.District == "朝阳").Select(s => s.Id), controller.Items.Select(i => ((ShopItem)i).Id));
        }

        [Fact]
        public void ShopDetailLoadsCouponsBankCouponsAndDeals()
        {
            DealsServer.Shop shop = data.Shops.First(s => s.City == "北京" && s.Coupons.Count > 0 && s.BankCoupons.Count > 0 && s.Deals.Count > 0);
            ShopDetailController controller = ShopDetailController.Instance;
            controller.NavigationService = Setup.Navigation();
            // OpenDetail gets a bare ShopItem with only id, name and phone, and the full detail
            // loads afterwards.
            controller.OpenDetail(new ShopItem { Id = shop.Id, LineOne = shop.Name, Tel = shop.Tel });
            // The page loads the detail itself, as the app's one request; a second Load here would
            // parse beside it on another thread, which the phone's UI thread never does.
            ShopDetail shown = controller.Data.Detail;
            Setup.Pump(() => controller.Data.Detail != shown);
            ShopDetail detail = controller.Data.Detail;
            Assert.Equal(shop.Address, detail.Address);
            Assert.Equal(shop.Coupons.Count, detail.Coupons.Count);
            Assert.Equal(shop.BankCoupons.Count, detail.CardCoupons.Count);
            Assert.Equal(shop.Deals.Count, detail.Deals.Count);
            Assert.Equal(shop.Name, detail.Deals[0].Name);
        }

        [Fact]
        public void FastFoodListsABrandPageByPage()
        {
            FastFoodController controller = FastFoodController.Instance;
            controller.Dispatcher = Deployment.Current.Dispatcher;
            controller.NavigationService = Setup.Navigation();
            controller.Open("sevenana", 0);
            Setup.Pump(() => !controller.Busy && controller.Items.Count > 0);
            Assert.Equal(10, controller.Items.Count);
            controller.FetchMoreDataCommand.Execute(null);
            Setup.Pump(() => !controller.Busy);
            Assert.Equal(data.FastFood.Count(f => f.Brand == "sevenana"), controller.Items.Count);
            Assert.All(controller.Items, i => Assert.Equal("sevenana", i.Brand));

            // A brand with a space is added just for this case and removed once its items have
            // arrived, so it must come back whole from the server.
            data.FastFood.Add(new DealsServer.FastFood { Brand = "七 拿", Id = "spaced", Title = "套餐", Price = "9" });
            controller.Open("七 拿", 0);
            // Waiting for Id spaced rules out items left over from the previous brand.
            Setup.Pump(() => !controller.Busy && controller.Items.Count > 0 && controller.Items[0].Id == "spaced");
            data.FastFood.RemoveAt(data.FastFood.Count - 1);
            Assert.Equal("七 拿", controller.Items.Single().Brand);
        }

        [Fact]
        public void ActivationRegistersTheDeviceOnce()
        {
            // This clears the activate file and the server's records, so registration starts over.
            Setup.Forget("activate");
            Setup.Server.Registrations.Clear();
            ActivateRequest.Start();
            Setup.Pump(() => IsoStore.FileExists("activate"));
            // With the activate file present, the second Start is expected to send nothing,
            // leaving one registration counted once.
            ActivateRequest.Start();
            System.Threading.Thread.Sleep(300);
            Assert.Equal(1, Setup.Server.Registrations.Single().Value);
        }

        [Fact]
        public void CouponSearchSendsTheChosenBanks()
        {
            // Only the last of 14 banks is chosen, and LoadBanks rebuilds the bank list that
            // searches send.
            for (int i = 0; i < 14; i++) UserSettingUtil.SelectedBanks[i] = i == 13;
            UserSettingUtil.LoadBanks();
            CouponController controller = CouponController.Instance;
            controller.Dispatcher = Deployment.Current.Dispatcher;
            controller.Category = 255;
            Setup.Pump(() => !controller.Busy);
            controller.FetchMoreDataCommand.Execute(null);
            Setup.Pump(() => !controller.Busy);
            // All banks are restored before the asserts, so a failure doesn't leave later tests
            // with one bank.
            for (int i = 0; i < 14; i++) UserSettingUtil.SelectedBanks[i] = true;
            UserSettingUtil.LoadBanks();
            // Shops with a plain coupon stay in, while shops with only bank coupons need one from
            // the chosen bank.
            int expected = data.Shops.Count(s => s.City == "北京" && (s.Coupons.Count > 0 || s.BankCoupons.Any(b => b.Bank == "GDB")));
            Assert.Equal(expected, controller.Items.Count);
            Assert.True(expected < CouponShops("北京"));
        }

        [Fact]
        public void ImagesAreDownloadedOnceThenReadFromStorage()
        {
            string url = "http://www.deals.example/image?sc=192_120&sct=b&u=cached";
            string file = "cache/" + MD5.GetHashString(url);
            // The file is seeded with bytes 1, 2, 3, so a first byte of 0x89 shows the download
            // replaced it.
            IsoStore.SaveToIsoStore(file, new System.IO.MemoryStream(new byte[] { 1, 2, 3 }));
            ImageCacher.GetCacheImage(url);
            Setup.Pump(() =>
            {
                // Reading can fail while the download is still writing the file, and that counts
                // as not yet.
                try { return IsoStore.StreamFileFromIsoStore(file).ReadByte() == 0x89; }
                catch (IsolatedStorageException) { return false; }
            });
            System.Threading.Thread.Sleep(200);

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A second call must leave the write time as it was, meaning it reads from storage
                // without downloading.
                var written = store.GetLastWriteTime(file);
                ImageCacher.GetCacheImage(url);
                System.Threading.Thread.Sleep(300);
                Assert.Equal(written, store.GetLastWriteTime(file));

                // A download whose file another download holds open drops its copy, and the app
                // goes on.
                string busy = "cache/" + MD5.GetHashString(url + "&busy");
                using (store.CreateFile(busy))
                {
                    ImageCacher.GetCacheImage(url + "&busy");
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        [Fact]
        public void ServerFiltersPagesAndSorts()
        {
            // In Matches(category, filter), 101 falls in 1 and 0 matches 0. However, 101 does not
            // match 0, a sibling subcategory doesn't match, and 255 takes everything.
            Assert.True(DealsServer.Server.Matches(101, 1));
            Assert.True(DealsServer.Server.Matches(0, 0));
            Assert.False(DealsServer.Server.Matches(101, 0));
            Assert.False(DealsServer.Server.Matches(102, 101));
            Assert.True(DealsServer.Server.Matches(701, 255));

            using (var client = new HttpClient())
            {
                // This is a coupon search for a percent-encoded Beijing with one bank code,
                // category 255 and sort 0, where pn selects the page.
                string url = "http://www.lantavik.example/search/coupon?method=2&city=%E5%8C%97%E4%BA%AC&q=address:&banks=GDB&cat=255&sort=0&pn=";
                XElement page1 = XElement.Parse(client.GetStringAsync(url + "1").Result);
                XElement page2 = XElement.Parse(client.GetStringAsync(url + "2").Result);
                var names = page1.Descendants("name").Concat(page2.Descendants("name")).Select(n => n.Value).ToList();
                int total = data.Shops.Count(s => s.City == "北京" && (s.Coupons.Count > 0 || s.BankCoupons.Any(b => b.Bank == "GDB")));
                // The total on page 1 and the names across both pages both equal the filtered
                // count, and the names come in ordinal order.
                Assert.Equal(total, int.Parse(page1.Element("total").Value));
                Assert.Equal(total, names.Count);
                Assert.Equal(names.OrderBy(n => n, System.StringComparer.Ordinal), names);
                Assert.True(total < CouponShops("北京"));

                // The server answers the reverse-geocoding request with a CSV line holding a
                // status, a number and the place name.
                string geo = client.GetStringAsync("http://ditu.google.cn/maps/geo?output=csv&q=22.55,114.06").Result;
                Assert.Equal("200,4,中国广东省深圳市", geo);
            }
        }
    }
}
