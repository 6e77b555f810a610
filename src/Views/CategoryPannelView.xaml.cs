/*
 * Handles taps on eight category tiles. Tiles one to seven call
 * SubCategoryController.Instance.Open with indexes 0 to 6 and 0 as the second argument. Tile eight
 * instead sets the category controller's selection to index 0 and category 255. It then opens the
 * list page that matches the main page's current selected index: 1 the around view, 2 the coupon
 * view and 3 the deal view, each after setting that controller's Category to 255.
 */
namespace Lantavik.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Lantavik.Controllers;

    public partial class CategoryPannelView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML elements that the tap handlers are attached to.
        /// </summary>
        public CategoryPannelView()
        {
            InitializeComponent();
        }

        private void Category1_Tap(object sender, GestureEventArgs e)
        {
            // Tile numbers start at one and indexes at zero, so tile one opens 0 and tile seven
            // opens 6.
            SubCategoryController.Instance.Open(0, 0);
        }

        private void Category2_Tap(object sender, GestureEventArgs e)
        {
            SubCategoryController.Instance.Open(1, 0);
        }

        private void Category3_Tap(object sender, GestureEventArgs e)
        {
            SubCategoryController.Instance.Open(2, 0);
        }

        private void Category4_Tap(object sender, GestureEventArgs e)
        {
            SubCategoryController.Instance.Open(3, 0);
        }

        private void Category5_Tap(object sender, GestureEventArgs e)
        {
            SubCategoryController.Instance.Open(4, 0);
        }

        private void Category6_Tap(object sender, GestureEventArgs e)
        {
            SubCategoryController.Instance.Open(5, 0);
        }

        private void Category7_Tap(object sender, GestureEventArgs e)
        {
            SubCategoryController.Instance.Open(6, 0);
        }

        private void Category8_Tap(object sender, GestureEventArgs e)
        {
            CategoryController controller = CategoryController.Instance;
            // Set before navigating so that the destination page reads the new selection.
            controller.SelectedIndex = 0;
            controller.SelectedCategory = 255;
            // For index 0 or any other unlisted value no case matches, so no navigation happens
            // even though the category controller has already changed.
            switch (MainPageController.Instance.SelectedIndex)
            {
                case 2:
                    {
                        CouponController.Instance.Category = 255;
                        MainPageController.Instance.NavigationService.Navigate(new Uri("/Views/CouponView.xaml", UriKind.Relative));
                        break;
                    }
                case 3:
                    {
                        DealController.Instance.Category = 255;
                        MainPageController.Instance.NavigationService.Navigate(new Uri("/Views/DealView.xaml", UriKind.Relative));
                        break;
                    }
                case 1:
                    {
                        AroundController.Instance.Category = 255;
                        MainPageController.Instance.NavigationService.Navigate(new Uri("/Views/AroundView.xaml", UriKind.Relative));
                        break;
                    }
            }
        }
    }
}
