/*
 * Shared controller for the main page. Load performs one-time startup work, OpenView navigates to
 * a view by short name, and UpdateTitle forwards to the main page once it has been assigned.
 */
namespace Lantavik.Controllers
{
    using System;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    public class MainPageController
    {
        static MainPageController instance = new MainPageController();
        
        /// <summary>
        /// Cleared on the first Load so that later calls return at once.
        /// </summary>
        private bool first = true;

        public Dispatcher Dispatcher { private get; set; }

        public NavigationService NavigationService { get; set; }

        public int SelectedIndex { get; set; }

        public static MainPage MainPage { private get; set; }

        public static MainPageController Instance
        {
            get { return instance; }
        }

        public void Load()
        {
            if (!first)
            {
                return;
            }
            first = false;
            // Categories are loaded before the activation request is started.
            CategoryController.Instance.Load();
            Network.ActivateRequest.Start();
        }

        public void OpenView(string name)
        {
            // For example, "Coupon" becomes the relative URI "/Views/CouponView.xaml";
            // NavigationService must be set before this is called.
            this.NavigationService.Navigate(new Uri("/Views/" + name + "View.xaml", UriKind.Relative));
        }

        public void UpdateTitle()
        {
            if (MainPage != null)
            {
                MainPage.UpdateTitle();
            }
        }
    }


}
