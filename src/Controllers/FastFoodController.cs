/*
 * Keeps the coupon list of one fast-food brand, picked by name, in a shared instance bound to the
 * brand's list and detail pages. Open stores the brand and navigates, and Refresh clears the list
 * and starts the first request on a pool thread. FetchMoreDataCommand asks for the next page. Each
 * response reaches LoadItems' callback, which appends through the Dispatcher and advances the
 * offset. Busy is true from a request's start until its response is applied, and the command does
 * nothing while it is true or when every item has been loaded.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Lantavik.Models;
using Lantavik.Network;
using Lantavik.Util.AutoLoad;
using Lantavik.Views;

namespace Lantavik.Controllers
{
    /// <summary>
    /// One fast-food brand's coupons, paged like its siblings. Open keeps the brand and shows the
    /// list page, which refreshes when it is made; OpenDetail shows one coupon.
    /// </summary>
    public class FastFoodController : INotifyPropertyChanged
    {
        private static FastFoodController instance = new FastFoodController();

        public static FastFoodController Instance
        {
            get { return instance; }
        }

        public ObservableCollection<FastFoodItem> Items { get; private set; }
        /// <summary>
        /// Must be set before the first response arrives, because LoadItems' callback applies
        /// results only through it.
        /// </summary>
        public Dispatcher Dispatcher { private get; set; }
        /// <summary>
        /// Must be set before Open or OpenDetail is called.
        /// </summary>
        public NavigationService NavigationService { private get; set; }

        /// <summary> The list page; its title shows the brand. </summary>
        public FastFoodView View { private get; set; }

        public string Name { get; private set; }
        public int Type { get; private set; }

        /// <summary> The coupon the detail page shows. </summary>
        public FastFoodItem Item { get; private set; }

        private readonly DelegateCommand fetchMoreDataCommand;
        public ICommand FetchMoreDataCommand
        {
            get { return fetchMoreDataCommand; }
        }

        /// <summary>
        /// Number of items added so far, which is also the offset of the next request; after two
        /// pages of 10 it is 20.
        /// </summary>
        private int listIndex;
        /// <summary>
        /// The total that the last response reported; with listIndex 20 and listTotal 25, one more
        /// fetch is allowed.
        /// </summary>
        private int listTotal;
        /// <summary>
        /// Starts true, so the fetch command does nothing until the first load has completed.
        /// </summary>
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

        public FastFoodController()
        {
            Items = new ObservableCollection<FastFoodItem>();
            fetchMoreDataCommand = new DelegateCommand(delegate(object a)
            {
                // A second execution while a load is running, for example from another scroll-end
                // event, returns here because Busy was already set.
                if (listIndex >= listTotal || busy) return;
                Busy = true;
                ThreadPool.QueueUserWorkItem(delegate(Object obj)
                {
                    LoadItems();
                });
            });
        }

        public void Open(string name, int type)
        {
            Name = name;
            Type = type;
            NavigationService.Navigate(new Uri("/Views/FastFoodView.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Restarts the brand's list from its first page. Clears Items directly, so it must run on
        /// the thread that owns the bound collection.
        /// </summary>
        public void Refresh()
        {
            if (View != null)
            {
                View.PageTitle.Text = Name;
            }
            Busy = true;
            Items.Clear();
            // Both are reset to 0, so the command's guard blocks further fetches until the first
            // response brings a new total.
            listIndex = listTotal = 0;
            ThreadPool.QueueUserWorkItem(delegate(Object a)
            {
                LoadItems();
            });
        }

        public void OpenDetail(FastFoodItem item)
        {
            Item = item;
            NavigationService.Navigate(new Uri("/Views/FastFoodDetailView.xaml", UriKind.Relative));
        }

        private void LoadItems()
        {
            // listIndex and Name are read when the request starts.
            FastFoodRequest.Start(listIndex, Name, delegate(int total, IEnumerable<FastFoodItem> data)
            {
                // The callback can run off the UI thread, so Items and Busy, which the pages bind
                // to, are changed only inside BeginInvoke.
                Dispatcher.BeginInvoke(delegate()
                {
                    foreach (FastFoodItem item in data)
                    {
                        Items.Add(item);
                        ++listIndex;
                    }
                    listTotal = total;
                    Busy = false;
                });
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null test and
            // the call cannot leave a null to be invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }
    }
}
