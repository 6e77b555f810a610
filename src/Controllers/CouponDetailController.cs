/*
 * Process-wide single instance that carries one coupon from a list to its detail page and shares
 * it by SMS. OpenDetail stores the coupon in Data and then navigates, so NavigationService must be
 * assigned first. GoSMS reads Data, so it needs a prior successful OpenDetail.
 */
using System;
using System.Windows.Navigation;
using System.Text;
using Microsoft.Phone.Tasks;
using Lantavik.Models;

namespace Lantavik.Controllers
{
    public class CouponDetailController
    {
        private static CouponDetailController instance = new CouponDetailController();

        public CouponDetail Data { get; private set; }

        public NavigationService NavigationService { private get; set; }

        public static CouponDetailController Instance
        {
            get { return instance; }
        }

        public void OpenDetail(CouponDetail data) {
            // A null coupon is ignored: Data keeps its previous value and no navigation occurs.
            if (data == null) {
                return;
            }
            Data = data;
            NavigationService.Navigate(new Uri("/Views/CouponDetailView.xaml", UriKind.Relative));
        }

        public void GoSMS(bool team) {
            string title = "优惠券：" + Data.Title;
            // With shop "A" and title "B" the text becomes "A提供优惠券：B"; with an empty shop name it
            // stays "优惠券：B".
            if (Data.ShopName.Length > 0) {
                title = Data.ShopName + "提供" + title;
            }
            StringBuilder sb = new StringBuilder(title);
            // The team flag only chooses which of the two closing phrases is appended.
            if (team) {
                sb.Append("，有空没空聚一聚，一起去吧！来源：【橙子优惠】");
            } else {
                sb.Append("，打折、优惠，从此告别打印时代，电子优惠券更靠谱！来源：【橙子优惠】");
            }
            // The link ends with the coupon's Id.
            sb.Append(" http://www.deals.example/index/list/" + Data.Id);
            SmsComposeTask smsComposeTask = new SmsComposeTask 
            {
                Body = sb.ToString()
            };
            smsComposeTask.Show();
        }
    }
}
