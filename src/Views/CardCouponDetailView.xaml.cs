/*
 * Shows the bank-card coupon held by CardCouponDetailController and lets the user save it to
 * favorites or share it by SMS. Each load copies the coupon's fields into the page text. If
 * FavController already holds the coupon, the favorite button is greyed out. After a save the
 * button is greyed the same way, and further taps on it are ignored.
 */
using Lantavik.Controllers;
using Lantavik.Models;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lantavik.Views
{
    public partial class CardCouponDetailView : PhoneApplicationPage
    {
        /// <summary>
        /// True once the coupon is a favorite, so a second add is blocked.
        /// </summary>
        private bool disableFav;

        public CardCouponDetailView()
        {
            InitializeComponent();

            this.Loaded += (object a, RoutedEventArgs b) =>
            {
                CardCouponDetail data = CardCouponDetailController.Instance.Data;
                PageTitle.Text = data.ShopName + "银行卡优惠";
                Address.Text = data.ShopAdress;
                Tel.Text = data.ShopTel;
                End.Text = data.End;
                Bank.Text = data.Bank;
                CouponTitle.Text = data.Title;
                Description.Text = data.Desctription;

                if (FavController.Instance.CardCoupons.Contains(data))
                {
                    DisableFav();
                }
            };
        }

        private void OnFavClick(object sender, RoutedEventArgs e)
        {
            if (disableFav) return;

            CardCouponDetail data = CardCouponDetailController.Instance.Data;

            // The toast and the grey button follow only a successful call here; an exception from
            // the add skips both.
            FavController.Instance.addCardCoupon(data);

            new Coding4Fun.Phone.Controls.ToastPrompt()
            {
                Title = "收藏成功",
                Message = "已将该银行卡优惠信息添加到收藏夹。",
                TextOrientation = System.Windows.Controls.Orientation.Vertical
            }.Show();
            
            DisableFav();
        }

        private void OnTeamClick(object sender, RoutedEventArgs e)
        {
            // The team and share buttons differ only in the flag they pass to GoSMS.
            CardCouponDetailController.Instance.GoSMS(true);
        }

        private void OnShareClick(object sender, RoutedEventArgs e)
        {
            CardCouponDetailController.Instance.GoSMS(false);
        }

        private void DisableFav()
        {
            // Shows a grey image at its natural size because of Stretch.None. The flag set last is
            // what OnFavClick checks.
            Uri uri = new Uri("/Resources/Images/btn_fav_gray.png", UriKind.Relative);

            BitmapImage image = new BitmapImage(uri);

            var brush = new ImageBrush();

            brush.ImageSource = image;
            brush.Stretch = Stretch.None;

            FavButton.Background = brush;

            disableFav = true;
        }
    }
}
