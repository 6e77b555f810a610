/*
 * Shows the deal held in DealDetailController.Instance.Data, with a buy button that opens the
 * deal's web address in the browser and a favorite button backed by FavController. Each Loaded
 * event rereads the controller's data, so returning after opening another deal shows the new one.
 * The buy handler is rebuilt on every load, and the favorite button is grayed when the deal is
 * already saved or once OnFavClick has added it.
 */
using System;
using System.Linq;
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
    public partial class DealDetailView : PhoneApplicationPage
    {
        private Brush ORANGE_BRUSH = new SolidColorBrush(Color.FromArgb(0xFF, 0xF3, 0x87, 0x0E));
        private Brush WHITE_BRUSH = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
        /// <summary>
        /// Set by DisableFav; once true, OnFavClick returns without adding the deal again.
        /// </summary>
        private bool disableFav = false;
        /// <summary>
        /// Kept as a field only so it can be detached; a handler held in a local could not be
        /// removed on the next load.
        /// </summary>
        private RoutedEventHandler buyClick;

        public DealDetailView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
            {
                DealItem data = DealDetailController.Instance.Data;
                String title = data.LineOne;
                // Adds the suffix only when missing, so a LineOne that already ends in 团购 is used
                // as is rather than doubled.
                if (!title.EndsWith("团购"))
                {
                    title += "团购";
                }
                PageTitle.Text = title + "信息详情";
                Desc.Text = data.LineThree;
                Price.Text = data.Price;
                Time.Text = data.Time;
                Bought.Text = data.Bought;

                // IsWap deals get a 300-wide image here and the visible buy button below; other
                // deals keep the width and visibility set in XAML.
                if (data.IsWap)
                {
                    this.Image.Width = 300;
                }

                this.Image.Source = ImageCacher.GetCacheImage(data.LargeImage);

                // The handler captures this load's data, so the one an earlier load added is
                // removed first.
                Buy.Click -= buyClick;
                buyClick = new RoutedEventHandler(delegate(object d, RoutedEventArgs e)
                {
                    WebBrowserTask goTaoBao = new WebBrowserTask();
                    goTaoBao.Uri = new Uri(data.DealUrl);
                    goTaoBao.Show();
                });
                Buy.Click += buyClick;

                if (data.IsWap)
                {
                    Buy.Visibility = System.Windows.Visibility.Visible;
                }

                // Each shop field is replaced only when non-empty, so an empty Name, Addr or Tel
                // leaves whatever text the control already shows.
                if (data.Name.Length > 0)
                {
                    ShopName.Text = data.Name;
                }
                if (data.Addr.Length > 0)
                {
                    Addr.Text = data.Addr;
                }
                if (data.Tel.Length > 0)
                {
                    Tel.Text = data.Tel;
                }

                if (FavController.Instance.Deals.Contains(data))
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
            DealItem data = DealDetailController.Instance.Data;
            FavController.Instance.addDeal(data);
            new ToastPrompt
            {
                Title = "收藏成功",
                Message = "已将该团购信息添加到收藏夹。",
                TextOrientation = System.Windows.Controls.Orientation.Vertical
            }.Show();
            this.DisableFav();
        }

        private void OnTeamClick(object sender, RoutedEventArgs e)
        {
            DealDetailController.Instance.GoSMS(true);
        }

        private void OnShareClick(object sender, RoutedEventArgs e)
        {
            DealDetailController.Instance.GoSMS(false);
        }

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
