/*
 * Provides the shared paged list behind CouponController and DealController. A subclass supplies
 * StartRequest, and LoadItems appends each returned page to Items on the Dispatcher thread.
 * Setting Address or Category restarts the list through Refresh. A generation counter makes
 * LoadItems drop responses to requests made before the latest restart. Load fills the two picker
 * lists once. LoadSelected takes pending picks from CategoryController and AddressController and
 * applies them to the pickers and to the filter.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;
using Lantavik.Models;
using Lantavik.Util.AutoLoad;
using Microsoft.Phone.Controls;

namespace Lantavik.Controllers
{
    /// <summary>
    /// Paged list filtered by address and category, the part CouponController and DealController
    /// share. Dispatcher must be set before any load, because results are applied through it.
    /// </summary>
    public abstract class PagedListController<T> : INotifyPropertyChanged
    {
        public ObservableCollection<T> Items { get; private set; }
        public Dispatcher Dispatcher { private get; set; }

        public ObservableCollection<String> AddressItems { get; private set; }
        public ObservableCollection<String> CategoryItems { get; private set; }

        private readonly DelegateCommand fetchMoreDataCommand;
        public ICommand FetchMoreDataCommand
        {
            get { return fetchMoreDataCommand; }
        }

        /// <summary>
        /// Write-only. Every assignment restarts the list, even when the value is unchanged.
        /// </summary>
        private String address = "";
        public String Address
        {
            set
            {
                address = value;
                Refresh();
            }
        }

        /// <summary>
        /// Write-only like Address. Every assignment calls Refresh.
        /// </summary>
        private int category = 255;
        public int Category
        {
            set
            {
                category = value;
                Refresh();
            }
        }

        private int listIndex;
        private int listTotal;
        /// <summary>
        /// Counts the restarts of the list, so a response to an earlier request is dropped.
        /// </summary>
        private int generation;
        /// <summary>
        /// Makes sure the picker lists are filled only on the first Load, so their entries are not
        /// added twice.
        /// </summary>
        private bool first = true;
        private bool busy = true;

        public bool Busy
        {
            get
            {
                return busy;
            }
            set
            {
                if (busy != value)
                {
                    busy = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Busy"));
                }
            }
        }


        protected PagedListController()
        {
            Items = new ObservableCollection<T>();
            CategoryItems = new ObservableCollection<String>();
            AddressItems = new ObservableCollection<String>();
            fetchMoreDataCommand = new DelegateCommand(delegate(object a)
            {
                // Fetches nothing once listTotal items are counted or while a load is in flight.
                // Busy is set before queueing, so a repeated execution returns here.
                if (listIndex >= listTotal || busy) return;
                Busy = true;
                ThreadPool.QueueUserWorkItem(delegate(Object obj)
                {                    
                    LoadItems();
                });
            });
            
        }

        public void Refresh()
        {
            Busy = true;
            Items.Clear();
            listIndex = listTotal = 0;
            // The counter is bumped before the new request is queued, so any response still
            // pending from the old filter fails the check in LoadItems and is discarded.
            ++generation;
            ThreadPool.QueueUserWorkItem(delegate(Object a)
            {
                LoadItems();
            });
        }

        public void Load()
        {
            // Runs StartRequest on the calling thread, without clearing Items or bumping
            // generation.
            LoadItems();
            if (!first)
            {
                return;
            }
            first = false;
            LoadCategoryItems(CategoryItems);
            LoadAddressItems(AddressItems);
        }

        private void LoadItems()
        {
            // Takes a snapshot of generation at request time. If a request made at 3 is followed
            // by an address change to 4, its response is dropped.
            int request = generation;
            StartRequest(listIndex, address, category,
            delegate(int total, IEnumerable<T> data)
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    if (request != generation)
                    {
                        return;
                    }
                    foreach (T item in data)
                    {
                        // If one item throws, for example in its Contains comparison, that item is
                        // skipped and the rest of the page is still added.
                        try
                        {
                            // Contains compares ShopItem Ids (DealItem DealUrls), so an item repeated
                            // across pages is skipped and not counted in listIndex, the offset used
                            // for the next request.
                            if (!Items.Contains(item))
                            {
                                Items.Add(item);
                                ++listIndex;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Takes the response's total, even when some items were skipped as repeats.
                    listTotal = total;
                    Busy = false;
                });
            });
        }

        /// <summary>
        /// Asks for the page that starts at index; done applies it.
        /// </summary>
        protected abstract void StartRequest(int index, String address, int category, Action<int, IEnumerable<T>> done);

        private static void LoadAddressItems(ObservableCollection<String> items)
        {
            // Entry 0 is the one LoadSelected selects when the address pick is cleared.
            items.Add("全部区域");
            // Only the addresses of the first district are listed.
            foreach (String name in Addresses.Districts[0].Addresses)
            {
                items.Add(name);
            }
        }

        private static void LoadCategoryItems(ObservableCollection<String> items)
        {
            // The list is flattened into one level: entry 0, then each top category followed by
            // its children. A picker index therefore counts through that whole sequence.
            items.Add("全部分类");
            foreach (Categories.TopCategory category in Categories.TopCategories)
            {
                items.Add(category.Name);
                foreach (Categories.Category child in category.Children)
                {
                    String name = child.Name;
                    // A name of 2 characters or fewer gets a U+3000 ideographic space in front. A
                    // name longer than 4 characters is cut to 3 plus "...", so 5 characters become
                    // 3 followed by "...". Names of 3 or 4 characters are kept as they are.
                    if (name.Length <= 2)
                    {
                        name = '\u3000' + name;
                    }
                    else if (name.Length > 4)
                    {
                        name = name.Substring(0, 3) + "...";
                    }
                    items.Add(name);
                }
            }
        }

        /// <summary>
        /// Applies the picks CategoryView and AddressView left to the list and its page's pickers.
        /// </summary>
        public void LoadSelected(int tab, ListPicker categoryPicker, ListPicker addressPicker)
        {
            MainPageController parent = MainPageController.Instance;
            // Picks are applied only while the main page is on the list's tab.
            if (parent.SelectedIndex != tab)
            {
                return;
            }
            CategoryController instance = CategoryController.Instance;
            // A value of 0 or more means a pick is waiting. Setting it back to -1 makes the pick
            // apply only once.
            int selectedCategory = instance.SelectedIndex;
            if (selectedCategory >= 0)
            {
                instance.SelectedIndex = -1; // set it back
                // The picker takes the same index that the category controller reported.
                categoryPicker.SelectedIndex = selectedCategory;
                Category = instance.SelectedCategory;
            }
            AddressController addrInstance = AddressController.Instance;
            // Null means no pending pick, and an empty string means the address was cleared.
            String addr = addrInstance.SelectedAddress;
            if (addr != null)
            {
                addrInstance.SelectedAddress = null; // set it back
                if (addr.Length == 0) // clear
                {
                    addressPicker.SelectedIndex = 0;
                }
                else
                {
                    ObservableCollection<String> addressItems = AddressItems;
                    // An address that is not yet in the list is appended and selected; with 5
                    // entries it becomes index 5.
                    int index = addressItems.IndexOf(addr);
                    if (index < 0)
                    {
                        addressItems.Add(addr);
                        index = addressItems.Count - 1;
                    }
                    addressPicker.SelectedIndex = index;
                }
                // The setter calls Refresh. When both a category and an address are pending, two
                // restarts run, and the first one's response is dropped by the generation check.
                Address = addr;
            }
        }

        // Create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }
    }
}
