// Stand-in for the app's servers (www.lantavik.example, www.deals.example, www.dealfinder.example,
// www.coupons.example, www.deals-app.example and the reverse geocoder). One server answers them
// all: the requests that src/Network makes and the image URLs of src/Models, each answer computed
// from data.json and the request's parameters. The app reaches it as its HTTP proxy, so requests
// arrive in proxy form.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DealsServer
{
    public class City { public string Name; public string Province; public double Lat; public double Lon; }

    public class Coupon { public string Id; public string Title; public long End; public string Source; public string Desctription; }

    public class BankCoupon { public string Id; public string Discount; public long End; public string Bank; public string Desctription; }

    public class Deal
    {
        public string Id; public string Title; public string Website; public int Price; public int Value;
        public double Rebate; public int Bought; public bool IsWap; public long EndTime;
    }

    public class Shop
    {
        public string Id; public string City; public string Name; public int Category; public string District;
        public string Street; public string Address; public string Tel; public string Content; public string Introduction;
        public double Lat; public double Lon; public long Added; public string Tags;
        public List<Coupon> Coupons; public List<BankCoupon> BankCoupons; public List<Deal> Deals;
    }

    public class FastFood { public string Brand; public string Id; public string Title; public string Price; public long EndTime; }

    public class Data { public List<City> Cities; public List<Shop> Shops; public List<FastFood> FastFood; }

    public sealed class Server : IDisposable
    {
        public const int PageSize = 10;
        private const double NoPosition = -1;

        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGD4DwABBAEAHnOcQAAAAABJRU5ErkJggg==");

        private readonly WebApplication app;

        private Server(WebApplication app, Data data)
        {
            this.app = app;
            Data = data;
        }

        public Data Data { get; private set; }

        /// <summary>Each registered device (imei) and how many times it asked to register.</summary>
        public ConcurrentDictionary<string, int> Registrations { get; } = new ConcurrentDictionary<string, int>();

        public int Port { get { return new Uri(app.Urls.First()).Port; } }

        /// <summary>Starts on 127.0.0.1 at this port (0: any free port).</summary>
        public static Server Start(int port)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "data.json");
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(file),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true });
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var server = new Server(builder.Build(), data);
            server.Map();
            server.app.StartAsync().GetAwaiter().GetResult();
            return server;
        }

        public void WaitForShutdown() { app.WaitForShutdown(); }

        public void Dispose() { app.StopAsync().GetAwaiter().GetResult(); }

        private void Map()
        {
            app.MapGet("/search/coupon", (HttpRequest r) => Xml(SearchCoupons(r.Query)));
            app.MapGet("/search/deal", (HttpRequest r) => Xml(SearchDeals(r.Query)));
            app.MapGet("/search/all/v2", (HttpRequest r) => Xml(SearchAll(r.Query)));
            app.MapGet("/search/coupon/v2", (HttpRequest r) => Xml(SearchFastFood(r.Query)));
            app.MapGet("/search/detail/v2", (HttpRequest r) =>
            {
                Shop shop = Data.Shops.FirstOrDefault(s => s.Id == r.Query["id"] && s.City == r.Query["city"]);
                return shop == null ? Results.NotFound() : Xml(Detail(shop));
            });
            app.MapGet("/vlife/version", () => Xml(new XElement("version", new XElement("current", "2.5"), new XElement("update", false))));
            app.MapPost("/customer/action/guest/register/v1", (HttpRequest r) =>
            {
                string imei = r.Form["imei"];
                int times = Registrations.AddOrUpdate(imei, 1, (key, n) => n + 1);
                return Xml(new XElement("result", new XElement("code", 0), new XElement("first", times == 1)));
            });
            app.MapGet("/maps/geo", (HttpRequest r) => Results.Text(Geo(r.Query["q"]), "text/plain; charset=utf-8"));
            foreach (string path in new[] { "/image", "/tuan/viewimage", "/vlife/image" })
            {
                app.MapGet(path, () => Results.Bytes(BlankPng, "image/png"));
            }
        }

        private static IResult Xml(XElement root)
        {
            return Results.Text(root.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        /// <summary>Shops with a coupon, or a bank coupon of a listed bank.</summary>
        private XElement SearchCoupons(IQueryCollection q)
        {
            Dictionary<string, string> terms = Terms(q["q"]);
            var banks = new HashSet<string>(((string)q["banks"] ?? "").Split(','));
            double lat = Number(terms, "lat"), lon = Number(terms, "lon");
            double radius = Number(q, "lbb");
            var shops = Shops(q["city"], Int(q, "cat", 255), Get(terms, "address"), Get(terms, "keyword"), lat, lon, radius)
                .Where(s => s.Coupons.Count > 0 || s.BankCoupons.Any(b => banks.Contains(b.Bank)));
            return Answer(Sort(shops, Int(q, "sort", 3), s => s.Name, s => s, lat, lon), Int(q, "pn", 1) - 1,
                s => ShopXml(s, banks, lat, lon));
        }

        /// <summary>Deals of the matching shops.</summary>
        private XElement SearchDeals(IQueryCollection q)
        {
            double lat = Number(q, "lat"), lon = Number(q, "lng");
            string keyword = q["q"];
            var deals = Shops(q["city"], Int(q, "cat", 255), q["range"], null, lat, lon, Number(q, "distance"))
                .SelectMany(s => s.Deals.Select(d => new KeyValuePair<Shop, Deal>(s, d)))
                .Where(p => string.IsNullOrEmpty(keyword) || p.Value.Title.Contains(keyword) || p.Key.Name.Contains(keyword));
            return Answer(Sort(deals, Int(q, "sort", 3), p => p.Value.Title, p => p.Key, lat, lon), Int(q, "pi", 0),
                p => DealXml("result", p.Value, p.Key, lat, lon));
        }

        /// <summary>All matching shops, within 5000 metres where a position is given.</summary>
        private XElement SearchAll(IQueryCollection q)
        {
            double lat = Number(q, "lat"), lon = Number(q, "lng");
            var shops = Shops(q["city"], Int(q, "cat", 255), q["range"], q["q"], lat, lon, 5000);
            return Answer(Sort(shops, Int(q, "sort", 3), s => s.Name, s => s, lat, lon), Int(q, "pi", 0),
                s => ShopXml(s, null, lat, lon));
        }

        /// <summary>The fast-food coupons of the brand in q=keyword:name:BRAND.</summary>
        private XElement SearchFastFood(IQueryCollection q)
        {
            string brand = Get(Terms(q["q"]), "keyword");
            if (brand.StartsWith("name:", StringComparison.Ordinal)) brand = brand.Substring("name:".Length);
            var coupons = Data.FastFood.Where(f => f.Brand == brand).ToList();
            return Answer(coupons, Int(q, "pn", 1) - 1, f => new XElement("coupon",
                new XElement("id", f.Id), new XElement("title", f.Title), new XElement("price", f.Price),
                new XElement("endTime", f.EndTime)));
        }

        private XElement Detail(Shop shop)
        {
            return new XElement("shop",
                new XElement("name", shop.Name), new XElement("address", shop.Address),
                new XElement("telno", shop.Tel), new XElement("introduction", shop.Introduction),
                new XElement("coupons", shop.Coupons.Select(c => new XElement("coupon",
                    new XElement("id", c.Id), new XElement("title", c.Title), new XElement("end", c.End),
                    new XElement("source", c.Source), new XElement("desctription", c.Desctription)))),
                new XElement("bankCoupons", shop.BankCoupons.Select(b => new XElement("bankCoupon",
                    new XElement("id", b.Id), new XElement("discount", b.Discount), new XElement("end", b.End),
                    new XElement("bank", b.Bank), new XElement("desctription", b.Desctription)))),
                new XElement("groups", shop.Deals.Select(d => DealXml("group", d, shop, NoPosition, NoPosition))));
        }

        /// <summary>"200,4,中国X市", or with the province "200,4,中国Y省X市", of the nearest city.</summary>
        private string Geo(string q)
        {
            string[] parts = (q ?? "").Split(',');
            double lat = double.Parse(parts[0], CultureInfo.InvariantCulture);
            double lon = double.Parse(parts[1], CultureInfo.InvariantCulture);
            City city = Data.Cities.OrderBy(c => Metres(lat, lon, c.Lat, c.Lon)).First();
            return "200,4,中国" + (string.IsNullOrEmpty(city.Province) ? "" : city.Province + "省") + city.Name + "市";
        }

        /// <summary>The shops of a city that match the category, address, keyword and radius.</summary>
        private IEnumerable<Shop> Shops(string city, int category, string address, string keyword, double lat, double lon, double radius)
        {
            return Data.Shops.Where(s => s.City == city
                && Matches(s.Category, category)
                && (string.IsNullOrEmpty(address) || s.District == address || s.Street == address)
                && (string.IsNullOrEmpty(keyword) || s.Name.Contains(keyword) || s.Content.Contains(keyword)
                    || s.Coupons.Any(c => c.Title.Contains(keyword)) || s.Deals.Any(d => d.Title.Contains(keyword)))
                && (lat == NoPosition || radius <= 0 || Metres(lat, lon, s.Lat, s.Lon) <= radius));
        }

        /// <summary>255 is every category; a top id (0..99) takes its children (id / 100); else one child.</summary>
        public static bool Matches(int shopCategory, int category)
        {
            return category == 255 || shopCategory == category
                || (category < 100 && shopCategory >= 100 && shopCategory / 100 == category);
        }

        /// <summary>0 by name, 1 newest first, 2 nearest first (with a position), else as stored.</summary>
        private static IEnumerable<T> Sort<T>(IEnumerable<T> items, int sort, Func<T, string> name, Func<T, Shop> shop, double lat, double lon)
        {
            switch (sort)
            {
                case 0: return items.OrderBy(name, StringComparer.Ordinal);
                case 1: return items.OrderByDescending(i => shop(i).Added);
                case 2: return lat == NoPosition ? items : items.OrderBy(i => Metres(lat, lon, shop(i).Lat, shop(i).Lon));
                default: return items;
            }
        }

        /// <summary>The total of all matches and the page (0-based) of 10 items.</summary>
        private static XElement Answer<T>(IEnumerable<T> items, int page, Func<T, XElement> item)
        {
            List<T> all = items.ToList();
            return new XElement("response", new XElement("total", all.Count),
                new XElement("results", all.Skip(Math.Max(page, 0) * PageSize).Take(PageSize).Select(item)));
        }

        private static XElement ShopXml(Shop s, HashSet<string> banks, double lat, double lon)
        {
            var e = new XElement("result",
                new XElement("id", s.Id), new XElement("tag", s.Tags),
                new XElement("hasCoupon", s.Coupons.Count > 0 ? "true" : "false"),
                new XElement("hasGroup", s.Deals.Count > 0 ? "true" : "false"),
                new XElement("hasBank", s.BankCoupons.Any(b => banks == null || banks.Contains(b.Bank)) ? "true" : "false"),
                new XElement("telno", s.Tel), new XElement("name", s.Name), new XElement("content", s.Content),
                new XElement("address", s.Address), new XElement("trade_name", s.Street), new XElement("landmark", s.District));
            if (lat != NoPosition) e.Add(new XElement("distance", (int)Metres(lat, lon, s.Lat, s.Lon)));
            return e;
        }

        private static XElement DealXml(string name, Deal d, Shop s, double lat, double lon)
        {
            var e = new XElement(name,
                new XElement("dealUrl", "http://www.deals.example/deal/" + d.Id), new XElement("website", d.Website),
                new XElement("bought", d.Bought), new XElement("price", d.Price), new XElement("value", d.Value),
                new XElement("rebate", d.Rebate.ToString(CultureInfo.InvariantCulture)), new XElement("title", d.Title),
                new XElement("isWap", d.IsWap ? "true" : "false"),
                new XElement("image", d.IsWap ? "http://www.deals.example/image?u=" + d.Id : "http://img.deals.example/" + d.Id + ".png"),
                new XElement("endTime", d.EndTime),
                new XElement("shop", new XElement("name", s.Name), new XElement("addr", s.Address), new XElement("tel", s.Tel)));
            if (lat != NoPosition) e.Add(new XElement("distance", (int)Metres(lat, lon, s.Lat, s.Lon)));
            return e;
        }

        public static double Metres(double lat1, double lon1, double lat2, double lon2)
        {
            const double R = 6371000;
            double dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>q's terms, "key:value" separated by ';'.</summary>
        private static Dictionary<string, string> Terms(string q)
        {
            var terms = new Dictionary<string, string>();
            foreach (string term in (q ?? "").Split(';'))
            {
                int colon = term.IndexOf(':');
                if (colon > 0) terms[term.Substring(0, colon)] = term.Substring(colon + 1);
            }
            return terms;
        }

        private static string Get(Dictionary<string, string> terms, string key)
        {
            string value;
            return terms.TryGetValue(key, out value) ? value : "";
        }

        private static double Number(Dictionary<string, string> terms, string key)
        {
            double value;
            return double.TryParse(Get(terms, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : NoPosition;
        }

        private static double Number(IQueryCollection q, string key)
        {
            double value;
            return double.TryParse(q[key], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : NoPosition;
        }

        private static int Int(IQueryCollection q, string key, int otherwise)
        {
            int value;
            return int.TryParse(q[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : otherwise;
        }
    }
}
