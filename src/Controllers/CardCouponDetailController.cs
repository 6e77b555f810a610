using System;
using System.Text;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;

namespace Lantavik.Controllers
{
    /// <summary> 刷卡优惠详情控制器 </summary>
    public class CardCouponDetailController
    {
        /// <summary>
        /// Created eagerly. All pages share this one instance.
        /// </summary>
        private static CardCouponDetailController instance = new CardCouponDetailController();

        /// <summary> 单例模式，返回单例对象 </summary>
        /// <value> 单例对象 </value>
        public static CardCouponDetailController Instance
        {
            get { return CardCouponDetailController.instance; }
        }

        /// <summary> 刷卡优惠信息 </summary>
        public Lantavik.Models.CardCouponDetail Data
        {
            get;
            private set;
        }

        /// <summary> 获得页面导航服务 </summary>
        /// <value> 页面导航服务 </value>
        public NavigationService NavigationService
        {
            // A page must set this before OpenDetail runs, because it is used without a null
            // check.
            private get;
            set;
        }
        
        /// <summary> 打开刷卡优惠详细 </summary>
        /// <param name="data">刷卡优惠具体数据对象</param>
        public void OpenDetail(Lantavik.Models.CardCouponDetail data)
        {
            if (data == null)
            {
                return;
            }
            // Data is set before navigating, so it already holds the new item when the target page
            // loads.
            this.Data = data;
            // 导航
            this.NavigationService.Navigate(new Uri("/Views/CardCouponDetailView.xaml", UriKind.Relative));
        }

        /// <summary> 发送组队短信 </summary>
        public void GoSMS(bool team)
        {
            // Data must already be set. With name A, address B, tel C and bank D the text starts
            // "A（B，C）提供D刷卡优惠"; with only one of B and C, "A（B）" or "A（C）".
            StringBuilder builder = new StringBuilder(Data.ShopName);
            if (Data.ShopAdress.Length > 0)
            {
                builder.Append("（" + Data.ShopAdress);
            }
            if (Data.ShopTel.Length > 0)
            {
                builder.Append((Data.ShopAdress.Length > 0 ? "，" : "（") + Data.ShopTel);
            }
            if (Data.ShopAdress.Length > 0 || Data.ShopTel.Length > 0)
            {
                builder.Append("）");
            }
            builder.Append("提供" + Data.Bank + "刷卡优惠");
            builder.Append("，有空没空聚一聚，一起去吧！来源：【豆角优惠】 http://www.deals-app.example");
            new SmsComposeTask()
            {
                Body = builder.ToString()
            }.Show();
        }
    }
}
