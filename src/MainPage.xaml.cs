/*
 * Main page of a Windows Phone app. When the page loads without a city set, it sends the user to
 * the city picker. Otherwise it refreshes the title and, on the first load only, gives its
 * NavigationService and Dispatcher to the singleton controllers, then starts the main controller
 * and the map helper. Pivot selection changes are passed to the main controller, and the back key
 * asks the user to confirm before leaving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using Lantavik.Controllers;
using Lantavik.Util;

namespace Lantavik {
    public partial class MainPage : PhoneApplicationPage {
        public MainPage() {
            InitializeComponent();

            // Adds StackPanel to the tilt effect's list of types, so StackPanels on this page
            // react to touch.
            TiltEffect.TiltableItems.Add(typeof(StackPanel));

            var controller = MainPageController.Instance;
            // Loaded can fire again when the user comes back to this page, for example after
            // choosing a city, so the city check and the title refresh run every time.
            Loaded += (o, p) => {
                if (UserSettingUtil.City == null) {
                    NavigationService.Navigate(new Uri("/Views/CityView.xaml", UriKind.Relative));
                } else {
                    UpdateTitle();
                    // Only the first completed load hands over the services and calls Load and
                    // MapUtil.Start.
                    if (loaded) {
                        return;
                    }
                    loaded = true;
                    MainPageController.MainPage = this;
                    controller.NavigationService = NavigationService;
                    ShopDetailController.Instance.NavigationService = NavigationService;
                    CouponDetailController.Instance.NavigationService = NavigationService;
                    DealDetailController.Instance.NavigationService = NavigationService;
                    CardCouponDetailController.Instance.NavigationService = NavigationService;
                    SearchResultController.Instance.NavigationService = NavigationService;
                    SubCategoryController.Instance.NavigationService = NavigationService;
                    FastFoodController.Instance.NavigationService = NavigationService;

                    controller.Dispatcher = Dispatcher;
                    AroundController.Instance.Dispatcher = Dispatcher;
                    CouponController.Instance.Dispatcher = Dispatcher;
                    DealController.Instance.Dispatcher = Dispatcher;
                    ShopDetailController.Instance.Dispatcher = Dispatcher;
                    SearchResultController.Instance.Dispatcher = Dispatcher;
                    FastFoodController.Instance.Dispatcher = Dispatcher;

                    controller.Load();
                    MapUtil.Start();
                }
            };

            Pivot.SelectionChanged += (o, p) => {
                controller.SelectedIndex = Pivot.SelectedIndex;
            };
        }

        protected override void OnBackKeyPress(CancelEventArgs e) {
            // While the favourites menu is showing, no prompt appears and the back press is not
            // cancelled.
            if (FavController.Instance.ShowingMenu) {
                return;
            }
            // Any answer other than OK cancels the back press, so the app stays open.
            if (MessageBox.Show("您确定要退出豆角优惠吗?", "退出?", MessageBoxButton.OKCancel) != MessageBoxResult.OK) {
                e.Cancel = true;
            }
        }

        public void UpdateTitle() {
            AppName.Text = "豆角(" + UserSettingUtil.City + ")";
        }

        /// <summary>
        /// Set once the controllers have been given their services on the first load with a city.
        /// </summary>
        private bool loaded = false;
    }
}
