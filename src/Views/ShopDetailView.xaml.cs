/*
 * Shows the shop that ShopDetailController holds. Name and tel appear at once. Address,
 * introduction and the bound coupon, bank-coupon and deal lists are filled after
 * ShopDetailController.Load calls back, and that fetch runs only on the page's first Loaded.
 * Tapping a list item opens it through its detail controller. The favourite button adds the shop
 * to FavController and then greys itself.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Coding4Fun.Phone.Controls;
using Lantavik.Controllers;
using Lantavik.Models;
using Microsoft.Phone.Controls;

namespace Lantavik.Views
{
    /// <summary>
    /// The shop held by ShopDetailController: its name and tel at once, then the detail that
    /// ShopDetailController.Load fetches, whose coupons, bank coupons and deals open their pages.
    /// </summary>
    public partial class ShopDetailView : PhoneApplicationPage
    {
        /// <summary>
        /// Set only by DisableFav and checked by OnFavClick. The greyed button stays clickable, so
        /// this flag is what stops a repeated add.
        /// </summary>
        private bool disableFav = false;

        /// <summary>
        /// The detail is fetched on the first Loaded only; coming back from a coupon keeps it.
        /// </summary>
        private bool first = true;

        public ShopDetailView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
            {
                ShopItem data = ShopDetailController.Instance.Data;
                // This check runs on every Loaded, before the first-load guard, so a shop already
                // in the favourites greys the button even when the page is returned to.
                if (FavController.Instance.Shops.Contains(data))
                {
                    this.DisableFav();
                }
                if (!first)
                {
                    return;
                }
                first = false;
                // Name and tel are read from data.Detail before Load runs, so Detail must already
                // be non-null when the page opens.
                PageTitle.Text = data.Detail.Name;
                Tel.Text = data.Detail.Tel;
                // Dispatcher.BeginInvoke moves the updates onto the UI thread. data.Detail is read
                // again inside the callback, so the fields reflect the Detail the shop holds once
                // Load finishes. Setting DataContext last binds the three lists to that detail.
                ShopDetailController.Instance.Load(() => Dispatcher.BeginInvoke(() =>
                {
                    ShopDetail detail = data.Detail;
                    Address.Text = detail.Address;
                    Introduction.Text = detail.Introduction;
                    DataContext = detail;
                }));
            });
        }

        private void CouponList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Each cast assumes the list is bound to the matching collection of the detail:
            // coupons, bank coupons or deals.
            CouponDetailController.Instance.OpenDetail((CouponDetail)CouponList.SelectedItem);
        }

        private void CardCouponList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CardCouponDetailController.Instance.OpenDetail((CardCouponDetail)CardCouponList.SelectedItem);
        }

        private void DealList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            DealDetailController.Instance.OpenDetail((DealItem)DealList.SelectedItem);
        }

        private void OnFavClick(object sender, RoutedEventArgs e)
        {
            // Once disabled, later taps do nothing, so the same shop is not added twice.
            if (disableFav)
            {
                return;
            }
            // The shop is added before the button is greyed. If addShop throws, no toast shows and
            // the button stays active.
            FavController.Instance.addShop(ShopDetailController.Instance.Data);
            new ToastPrompt
            {
                Title = "收藏成功",
                Message = "已将该商家添加到收藏夹。",
                TextOrientation = System.Windows.Controls.Orientation.Vertical
            }.Show();
            this.DisableFav();
        }

        private void OnTeamClick(object sender, RoutedEventArgs e)
        {
            ShopDetailController.Instance.GoSMS(true);
        }

        private void OnShareClick(object sender, RoutedEventArgs e)
        {
            ShopDetailController.Instance.GoSMS(false);
        }

        private void DisableFav()
        {
            // Only the background changes; the button is not disabled. The flag set at the end
            // carries the actual rule.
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
