/*
 * Shows the coupon held in CouponDetailController.Instance.Data and lets the user save it to
 * favorites or pass it to GoSMS. The Loaded handler fills the text fields, loads a cached image
 * and grays out the favorite button if FavController already holds the coupon. OnFavClick adds it
 * and grays the button the same way, and the disableFav flag then blocks any later add.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

using Lantavik.Controllers;
using Lantavik.Models;
using Microsoft.Phone.Tasks;
using System.Windows.Media.Imaging;
using Lantavik.Util.Cache;
using Coding4Fun.Phone.Controls;

namespace Lantavik.Views
{
    public partial class CouponDetailView : PhoneApplicationPage
    {
        private bool disableFav = false;

        public CouponDetailView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
            {
                CouponDetail data = CouponDetailController.Instance.Data;
                PageTitle.Text = data.ShopName + "优惠详情";
                this.Address.Text = data.ShopAdress;
                this.Tel.Text = data.ShopTel;
                this.End.Text = data.End;
                this.Source.Text = data.Source;
                this.CouponTitle.Text = data.Title;
                this.Description.Text = data.Desctription;
                string url = "http://www.lantavik.example/vlife/image?id=" + data.Id;
                // The first address is URL-encoded because it travels as the u query parameter of
                // the second; unencoded, its own ? and = would split the outer query string.
                url = "http://www.lantavik.example/tuan/viewimage?u=" + HttpUtility.UrlEncode(url) + "&w=440&h=700";

                this.Image.Source = ImageCacher.GetCacheImage(url);

                if (FavController.Instance.Coupons.Contains(data))
                {
                    this.DisableFav();
                }
            });
        }

        private void OnFavClick(object sender, RoutedEventArgs e)
        {
            if (disableFav)
            {
                return;
            }
            CouponDetail data = CouponDetailController.Instance.Data;
            FavController.Instance.addCoupon(data);
            new ToastPrompt
            {
                Title = "收藏成功",
                Message = "已将该优惠券添加到收藏夹。",
                TextOrientation = System.Windows.Controls.Orientation.Vertical
            }.Show();
            this.DisableFav();
        }

        private void OnTeamClick(object sender, RoutedEventArgs e)
        {
            CouponDetailController.Instance.GoSMS(true);
        }

        private void OnShareClick(object sender, RoutedEventArgs e)
        {
            CouponDetailController.Instance.GoSMS(false);
        }

        /// <summary>
        /// Swaps the button background to the gray image and sets the flag; the button stays
        /// clickable, so the early return in OnFavClick is what prevents a second add.
        /// </summary>
        private void DisableFav()
        {
            Uri resourceUri = new Uri("/Resources/Images/btn_fav_gray.png", UriKind.Relative);
            BitmapImage image = new BitmapImage(resourceUri);
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = image;
            brush.Stretch = Stretch.None;
            FavButton.Background = brush;
            disableFav = true;
        }
    }
}
