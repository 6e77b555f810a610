/*
 * Drives the search results list. SearchByKeyword, SearchByAddress and SearchByCategory reset all
 * criteria, set one of them, and navigate to the results view. The Address and Category setters
 * instead refill the list in place. Pages come from SearchRequest.Start with keyword, address,
 * category, searchType and listIndex, and are merged into Items on the Dispatcher. The Dispatcher
 * and NavigationService must both be set before use. Reset and Refresh both bump generation, so a
 * response to an earlier list is ignored.
 */
using System;
using System.Linq;
using Lantavik.Util.AutoLoad;
using System.Collections.Generic;
using Lantavik.Network;
using Lantavik.Models;
using Lantavik.Views;
using System.ComponentModel;
using System.Windows.Navigation;
using System.Threading;
using Lantavik.Util;
using System.Collections.ObjectModel;

namespace Lantavik.Controllers
{
    public class SearchResultController : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static SearchResultController instance = new SearchResultController();

        private readonly DelegateCommand fetchMoreDataCommand;

        private string keyword = "";
        private string address = "";
        /// <summary>
        /// Default category, also restored by Reset.
        /// </summary>
        private int category = 255;
        private int searchType;
        private int listIndex;
        /// <summary>
        /// Total from the last merged response; with listIndex it decides whether
        /// FetchMoreDataCommand still has pages to load.
        /// </summary>
        private int listTotal;
        /// <summary>
        /// Counts the restarts of the list, so a response to an earlier request is dropped.
        /// </summary>
        private int generation;

        private bool first = true;

        public SearchResultController()
        {
            Items = new ObservableCollection<ListItem>();
            CategoryItems = new ObservableCollection<string>();
            AddressItems = new ObservableCollection<string>();
            fetchMoreDataCommand = new DelegateCommand(a =>
            {
                // Same guard as the nearby list: nothing is fetched once listIndex reaches
                // listTotal, or while busy, which starts true.
                if (listIndex >= listTotal || busy)
                {
                    return;
                }

                Busy = true;

                ThreadPool.QueueUserWorkItem(b =>
                {
                    LoadItems();
                });
            });
        }

        public SearchView SearchView { get; set; }

        public ObservableCollection<ListItem> Items { get; private set; }

        public System.Windows.Threading.Dispatcher Dispatcher { private get; set; }

        /// <summary>
        /// Every SearchBy method navigates through this, so it must be set before any of them is
        /// called.
        /// </summary>
        public NavigationService NavigationService { get; set; }

        public ObservableCollection<string> AddressItems { get; private set; }

        public ObservableCollection<string> CategoryItems { get; private set; }

        public System.Windows.Input.ICommand FetchMoreDataCommand
        {
            get
            {
                return fetchMoreDataCommand;
            }
        }

        public String Address
        {
            get
            {
                return address;
            }
            // Keeps the keyword and category, and refreshes even when the address is unchanged.
            set
            {
                this.address = value;
                Refresh();
            }
        }

        public int Category
        {
            // Refreshes on every assignment, even for the same id, and keeps the keyword and
            // address.
            set
            {
                this.category = value;
                Refresh();
            }
        }

        public static SearchResultController Instance
        {
            get
            {
                return instance;
            }
        }

        private bool busy = true;
        public bool Busy
        {
            get
            {
                return busy;
            }
            set
            {
                if (busy == value)
                {
                    return;
                }
                busy = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Busy"));
            }
        }

        /// <summary>
        /// 使用关键词搜索
        /// </summary>
        /// <param name="keyword">关键词</param>
        /// <param name="searchType">搜索类型（1:团购 2:商家）</param>
        public void SearchByKeyword(string keyword, int searchType)
        {
            // Reset runs first so that criteria from an earlier search don't carry over; here only
            // the keyword and searchType are set afterwards.
            Reset();

            this.keyword = keyword;
            this.searchType = searchType;
            // No load is queued here and Busy is left as it was; the method only navigates.
            this.NavigationService.Navigate(new Uri("/Views/SearchResultView.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 使用地区搜索
        /// </summary>
        /// <param name="address">地区名</param>
        /// <param name="searchType">搜索类型（1:团购 2:商家）</param>
        public void SearchByAddress(string address, int searchType)
        {
            Reset();

            // The category criterion is back at its default, so the category selection is cleared
            // to -1.
            CategoryController.Instance.SelectedIndex = -1;

            this.address = address;
            this.searchType = searchType;
            this.NavigationService.Navigate(new Uri("/Views/SearchResultView.xaml", UriKind.Relative));
        }

        /// <summary>
        /// 使用分类搜索
        /// </summary>
        /// <param name="category">分类id</param>
        /// <param name="searchType">搜索类型（1:团购 2:商家）</param>
        public void SearchByCategory(int category, int searchType)
        {
            Reset();

            // The address criterion is back at its default, so the address selection is cleared. A
            // category id of 0 restores CategoryController's LastIndex as the selected index.
            AddressController.Instance.SelectedAddress = null;
            if (0 == category)
            {
                CategoryController.Instance.SelectedIndex = CategoryController.Instance.LastIndex;
            }

            this.category = category;
            this.searchType = searchType;
            this.NavigationService.Navigate(new Uri("/Views/SearchResultView.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Does the same as Refresh for Items, the counters and generation. It also returns
        /// keyword, address and category to their defaults, but it neither sets Busy nor queues a
        /// load.
        /// </summary>
        private void Reset()
        {
            Items.Clear();
            listIndex = listTotal = 0;
            ++generation;
            keyword = "";
            address = "";
            category = 255;
        }

        public void Refresh()
        {
            Busy = true;

            Items.Clear();
            listIndex = listTotal = 0;
            ++generation;
            ThreadPool.QueueUserWorkItem(a =>
            {
                LoadItems();
            });
        }

        /// <summary>
        /// Also fills the address list on the first call only.
        /// </summary>
        public void Load()
        {
            LoadItems();

            if (!first)
            {
                return;
            }
            first = false;

            LoadCategoryItems();
            LoadAddressItems();
        }

        private void LoadItems()
        {
            // Captured so that a response arriving after Reset or Refresh, which bump generation,
            // is dropped on the Dispatcher.
            int request = generation;
            SearchRequest.Start(searchType, keyword, address, listIndex, category, (int total, System.Collections.IEnumerable data) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (request != generation)
                    {
                        return;
                    }
                    // Each element is cast to ListItem for the duplicate check. It is then added
                    // as a ShopItem if it is one, and otherwise cast to DealItem. listIndex counts
                    // only added elements.
                    foreach (Object item in data)
                    {
                        if (!Items.Contains((ListItem)item))
                        {
                            if (item is ShopItem)
                            {
                                Items.Add((ShopItem)item);
                            } 
                            else
                            {
                                Items.Add((DealItem)item);
                            }
                            ++listIndex;
                        }
                    }

                    listTotal = total;

                    Busy = false;
                }));
            });
        }

        /// <summary>
        /// A fixed first entry followed by the addresses of the first district only.
        /// </summary>
        private void LoadAddressItems()
        {
            AddressItems.Add("全部区域");
            foreach (string address in Addresses.Districts[0].Addresses)
            {
                AddressItems.Add(address);
            }
        }

        /// <summary>
        /// Same list and name shortening as the nearby list.
        /// </summary>
        private void LoadCategoryItems()
        {
            CategoryItems.Add("全部分类");
            foreach (Categories.TopCategory topCategory in Categories.TopCategories)
            {
                CategoryItems.Add(topCategory.Name);
                foreach (Categories.Category category in topCategory.Children)
                {
                    string str = category.Name;
                    // A two-character name gets a leading full-width space. A five-character name
                    // becomes its first three characters plus "...".
                    if (str.Length <= 2)
                    {
                        str = "　" + str;
                    } else if (str.Length > 4)
                    {
                        str = str.Substring(0, 3) + "...";
                    }
                    CategoryItems.Add(str);
                }
            }
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the check and the call
        /// cannot null it.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, e);
        }
    }
}
