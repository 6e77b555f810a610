using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;
using Lantavik.Network;
using Lantavik.Models;
using Lantavik.Util.AutoLoad;

namespace Lantavik.Controllers
{
    /// <summary>
    /// Paged deal list filtered by address and category, as DealController's coupons. Dispatcher must be set before any load,
    /// because results are applied through it.
    /// </summary>
    public class DealController : INotifyPropertyChanged
    {
        private static DealController instance = new DealController();

        public ObservableCollection<DealItem> Items { get; private set; }
        public Dispatcher Dispatcher { private get; set; }

        public ObservableCollection<String> AddressItems { get; private set; }
        public ObservableCollection<String> CategoryItems { get; private set; }

        private readonly DelegateCommand fetchMoreDataCommand;
        public ICommand FetchMoreDataCommand
        {
            get { return fetchMoreDataCommand; }
        }

        private String address = "";
        /// <summary>
        /// Each assignment reloads from the start, even when the value has not changed.
        /// </summary>
        public String Address
        {
            set
            {
                address = value;
                Refresh();
            }
        }

        private int category = 255;
        public int Categoty
        {
            set
            {
                category = value;
                Refresh();
            }
        }

        private int listIndex;
        private int listTotal;
        private bool first = true;
        /// <summary>
        /// Starts true so the fetch-more command does nothing until the first page has arrived.
        /// </summary>
        private bool busy = true;

        public static DealController Instance
        {
            get
            {
                return DealController.instance;
            }
        }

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


        public DealController()
        {
            Items = new ObservableCollection<DealItem>();
            CategoryItems = new ObservableCollection<String>();
            AddressItems = new ObservableCollection<String>();
            fetchMoreDataCommand = new DelegateCommand(delegate(object a)
            {
                // Stops when every item the server reported is loaded or a load is running. Before
                // the first result both counters are 0, so nothing is fetched.
                if (listIndex >= listTotal || busy) return;
                Busy = true;
                ThreadPool.QueueUserWorkItem(delegate(Object obj)
                {                    
                    LoadItems();
                });
            });
            
        }

        /// <summary>
        /// Clears Items directly, so it must be called on the thread that owns the bound
        /// collection.
        /// </summary>
        public void Refresh()
        {
            Busy = true;
            Items.Clear();
            listIndex = listTotal = 0;
            ThreadPool.QueueUserWorkItem(delegate(Object a)
            {
                LoadItems();
            });
        }

        /// <summary>
        /// Runs the first request on the calling thread. The category and address lists are filled
        /// only once, and Categories.Load must already have run.
        /// </summary>
        public void Load()
        {
            LoadItems();
            if (!first)
            {
                return;
            }
            first = false;
            CouponController.LoadCategoryItems(CategoryItems);
            CouponController.LoadAddressItems(AddressItems);
        }

        private void LoadItems()
        {
            DealRequest.Start(listIndex, address, category,
            delegate(int total, IEnumerable<DealItem> data)
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    foreach (DealItem item in data)
                    {
                        // An exception while checking or adding one item skips only that item.
                        try
                        {
                            // Contains compares DealUrl, so a deal repeated across pages is skipped
                            // and not counted in listIndex.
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
                    listTotal = total;
                    Busy = false;
                });
            });
        }

        // Create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }
    }
}
