/*
 * Carries the shop chosen in a list to the detail page and fills in its details. OpenDetail stores
 * the item and its id, attaches a partial ShopDetail built from the list item's name and phone,
 * then navigates. Load later fetches the full detail for that id and replaces the partial one.
 * GoSMS builds a share message from whatever detail is current. OpenDetail must run before Load or
 * GoSMS, since both read ID or Data.
 */
namespace Lantavik.Controllers
{
    using System;
    using System.Text;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using Lantavik.Models;
    using Lantavik.Network;
    using Microsoft.Phone.Tasks;

    public class ShopDetailController
    {
        public delegate void OnComplete();

        static ShopDetailController instance = new ShopDetailController();
        public static ShopDetailController Instance
        {
            get
            {
                return instance;
            }
        }

        public string ID { get; private set; }

        public ShopItem Data { get; private set; }

        public Dispatcher Dispatcher { private get; set; }

        public NavigationService NavigationService { private get; set; }

        public void OpenDetail(ShopItem item)
        {
            ID = item.Id;
            ShopDetail detail = new ShopDetail();
            detail.Name = item.LineOne;
            detail.Tel = item.Tel;
            // The partial detail lets the page show the name and phone before the request returns.
            item.Detail = detail;
            Data = item;
            NavigationService.Navigate(new Uri("/Views/ShopDetailView.xaml", UriKind.Relative));
        }

        public void Load(OnComplete onComplete)
        {
            ShopDetailRequest.Start(ID,
                (shop) =>
                {
                    // A null result leaves the partial detail in place, and onComplete is not
                    // called.
                    if (shop != null)
                    {
                        Data.Detail = shop;                        
                        onComplete();
                    }
                });
        }

        public void GoSMS(bool team)
        {
            ShopDetail data = Data.Detail;
            // Worked example: name "A", address "B" and phone "C" give "A（B，C）". A phone alone
            // gives "A（C）". With neither, the result is just "A" with no brackets.
            StringBuilder sb = new StringBuilder(data.Name);
            if (!string.IsNullOrEmpty(data.Address))
            {
                sb.Append("（" + data.Address);
            }
            if (!string.IsNullOrEmpty(data.Tel))
            {
                sb.Append((string.IsNullOrEmpty(data.Address) ? "（" : "，") + data.Tel);
            }
            if (!string.IsNullOrEmpty(data.Address) || !string.IsNullOrEmpty(data.Tel))
            {
                sb.Append("）");
            }
            sb.Append("，有空没空聚一聚，一起去吧！来源：【优惠通】");
            // The shop id comes from Data, not from the detail returned by the request.
            sb.Append("http://www.lantavik.example/index/shop/" + Data.Id);

            SmsComposeTask task = new SmsComposeTask();
            task.Body = sb.ToString();
            task.Show();
        }
    }
}
