/*
 * Lists the subcategories of the top category chosen in SubCategoryController. On tap it records
 * the choice in CategoryController and passes it to whichever main-page tab is selected. Tab 0
 * runs a category search. Tabs 1 to 3 set the category on AroundController, CouponController or
 * DealController and navigate to that view.
 */
using System;
using Lantavik.Controllers;
using Lantavik.Models;
using Microsoft.Phone.Controls;

namespace Lantavik.Views
{
    public partial class SubCategoryView : PhoneApplicationPage
    {
        public SubCategoryView()
        {
            InitializeComponent();

            // Read once at construction, so the list shows the top category chosen before this
            // page was created.
            int topCategoryIndex = SubCategoryController.Instance.Index;
            DataContext = CategoryController.Instance.GetCategories(topCategoryIndex);
        }

        private void ItemList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CategoryController.CategoryItem item = (CategoryController.CategoryItem)ItemList.SelectedItem;
            // SelectedItem is null when the tap didn't select a row; nothing happens then.
            if (item != null)
            {
                CategoryController categoryController = CategoryController.Instance;
                categoryController.SelectedIndex = item.Index;
                categoryController.SelectedCategory = item.Id;

                // Any index other than 0 to 3 only updates CategoryController.
                switch (MainPageController.Instance.SelectedIndex)
                {
                    case 0:
                        int searchType = SubCategoryController.Instance.SearchType;
                        // SearchByCategory resets the other criteria and navigates through
                        // SearchResultController's own NavigationService.
                        SearchResultController.Instance.SearchByCategory(item.Id, searchType);
                        break;
                    case 1:
                        // The Category setter starts the reload before navigation.
                        // AroundController skips it when the category is unchanged.
                        AroundController.Instance.Category = item.Id;
                        MainPageController.Instance.NavigationService.Navigate(new Uri("/Views/AroundView.xaml", UriKind.Relative));
                        break;
                    case 2:
                        // The category is set before navigating, so the coupon view opens with it
                        // already applied.
                        CouponController.Instance.Category = item.Id;
                        MainPageController.Instance.NavigationService.Navigate(new Uri("/Views/CouponView.xaml", UriKind.Relative));
                        break;
                    case 3:
                        DealController.Instance.Category = item.Id;
                        MainPageController.Instance.NavigationService.Navigate(new Uri("/Views/DealView.xaml", UriKind.Relative));
                        break;
                }
            }
        }
    }
}
