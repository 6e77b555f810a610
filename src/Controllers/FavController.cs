/*
 * Keeps four persisted favourite lists (shops, deals, coupons and card coupons) in one shared
 * instance and lets a view show one of them at a time. The constructor reads each list from its
 * own isolated-storage file. Every add or remove rewrites that list's whole file through
 * SharpSerializer. Load chooses which list Items points to and raises PropertyChanged for "Items".
 * Remove then acts on that same list and uses a reference comparison to decide which file to save,
 * so Load must run before Remove because Items is null until then.
 */
namespace Lantavik.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO.IsolatedStorage;
    using System.Windows.Threading;
    using Lantavik.Models;
    using Polenter.Serialization;
    using System.Windows;

    public class FavController : INotifyPropertyChanged
    {
        /// <summary>
        /// Created when the type is first used, so the four files are read once per run when
        /// callers go through Instance.
        /// </summary>
        private static FavController instance = new FavController();
        public bool ShowingMenu { get; set; }

        /// <summary>
        /// Points at one of the four lists below rather than at a copy, so removing through Items
        /// changes that list itself.
        /// </summary>
        public ObservableCollection<Object> Items { get; private set; }
        public ObservableCollection<Object> Shops { get; private set; }
        public ObservableCollection<Object> Deals { get; private set; }
        public ObservableCollection<Object> Coupons { get; private set; }
        public ObservableCollection<Object> CardCoupons { get; private set; }

        public static FavController Instance
        {
            get
            {
                return instance;
            }
        }

        public FavController()
        {
            ShowingMenu = false;
            // Each file name here matches the name passed to Save by the add methods and by
            // Remove; changing one without the others would split a list across two files.
            Shops = Read("shops");
            Deals = Read("deals");
            Coupons = Read("coupons");
            CardCoupons = Read("cardCoupons");
        }

        public void addShop(Object shop)
        {
            Shops.Add(shop);
            // Saving after every add keeps storage in step with memory, and the file is rewritten
            // in full each time.
            Save("shops", Shops);
        }

        public void addDeal(Object deal)
        {
            Deals.Add(deal);
            Save("deals", Deals);
        }

        public void addCoupon(Object coupon)
        {
            Coupons.Add(coupon);
            Save("coupons", Coupons);
        }

        public void addCardCoupon(Object coupon)
        {
            CardCoupons.Add(coupon);
            Save("cardCoupons", CardCoupons);
        }

        private static void Save(string name, ObservableCollection<Object> obj)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so the stream ends up holding only
                // the current list.
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, System.IO.FileMode.Create, System.IO.FileAccess.Write, store))
                {
                    // Read constructs the serializer with the same setting, and it relies on the
                    // formats matching.
                    SharpSerializer ser = new SharpSerializer(true);
                    ser.Serialize(obj, stream);
                }
            }
        }

        private static ObservableCollection<Object> Read(string name)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file falls through to the empty list returned at the end.
                    if (store.FileExists(name))
                    {
                        using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, System.IO.FileMode.Open, System.IO.FileAccess.Read, store))
                        {
                            SharpSerializer ser = new SharpSerializer(true);
                            // Any failure here, including a stored object that is not an
                            // ObservableCollection<Object>, is swallowed, and the empty list is
                            // returned instead.
                            return (ObservableCollection<Object>)ser.Deserialize(stream);
                        }
                    }
                }
            }
            catch (Exception) { }
            return new ObservableCollection<Object>();
        }

        public void Load(int type)
        {
            // Worked mapping: 0 gives Coupons, 1 gives Deals and 2 gives Shops; any other value,
            // such as 3 or -1, gives CardCoupons.
            switch (type)
            {
                case 0:
                    {
                        this.Items = this.Coupons;
                        break;
                    }
                case 1:
                    {
                        this.Items = this.Deals;
                        break;
                    }
                case 2:
                    {
                        this.Items = this.Shops;
                        break;
                    }
                default:
                    {
                        this.Items = this.CardCoupons;
                        break;
                    }

            }
            // Raised by hand because the Items setter does not notify, and bound views need to see
            // the new list.
            this.OnPropertyChanged(new PropertyChangedEventArgs("Items"));
        }

        public void Remove(Object obj)
        {
            this.Items.Remove(obj);
            // Reference equality against each list picks the file name, and the final branch
            // covers CardCoupons.
            if (Items == Coupons)
            {
                Save("coupons", Coupons);
            }
            else if (Items == Deals)
            {
                Save("deals", Deals);
            }
            else if (Items == Shops)
            {
                Save("shops", Shops);
            }
            else
            {
                Save("cardCoupons", CardCoupons);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copied to a local so that the null check and the call see the same delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
