/*
 * Shows the fast-food coupon held by FastFoodController: brand, title, price, end and its large
 * cached image.
 */
using System.Windows;
using Lantavik.Controllers;
using Lantavik.Models;
using Lantavik.Util.Cache;
using Microsoft.Phone.Controls;

namespace Lantavik.Views
{
    /// <summary>
    /// The fast-food coupon that FastFoodController.OpenDetail keeps, with its large image.
    /// </summary>
    public partial class FastFoodDetailView : PhoneApplicationPage
    {
        public FastFoodDetailView()
        {
            InitializeComponent();

            this.Loaded += (object a, RoutedEventArgs b) =>
            {
                // The item is read on each Loaded, not in the constructor, so the page shows
                // whatever item the controller holds when it appears. A null item throws on the
                // next line.
                FastFoodItem item = FastFoodController.Instance.Item;
                PageTitle.Text = item.Brand;
                CouponTitle.Text = item.Title;
                Price.Text = item.Price;
                End.Text = item.End;
                Image.Source = ImageCacher.GetCacheImage(item.LargeImage);
            };
        }
    }
}
