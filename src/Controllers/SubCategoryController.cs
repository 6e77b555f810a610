/*
 * Singleton that records which subcategory index and search type were chosen, then navigates to
 * the subcategory page.
 */
using System;
using System.Windows.Navigation;

namespace Lantavik.Controllers
{
    public class SubCategoryController
    {
        private static SubCategoryController instance = new SubCategoryController();

        public int Index { get; set; }
        public NavigationService NavigationService { private get; set; }
        public int SearchType { get; private set; }

        public static SubCategoryController Instance
        {
            get
            {
                return SubCategoryController.instance;
            }
        }

        /// <summary>
        /// NavigationService must be set before calling this, or Navigate throws; Index and
        /// SearchType are stored first so they already hold the new values when navigation starts.
        /// </summary>
        public void Open(int index, int searchType)
        {
            Index = index;
            SearchType = searchType;
            NavigationService.Navigate(new Uri("/Views/SubCategoryView.xaml", UriKind.Relative));
        }
    }
}
