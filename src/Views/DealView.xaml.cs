using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

using Microsoft.Phone.Controls;

using Lantavik.Models;
using Lantavik.Controllers;

namespace Lantavik.Views
{
    public partial class DealView
    {
        /// <summary>
        /// Handlers are attached and data loaded only on the first Loaded; later loads only apply
        /// pending picks.
        /// </summary>
        bool first = true;

        public DealView()
        {
            InitializeComponent();

            DealController self = DealController.Instance;
            DataContext = self;
            Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
            {
                if (first)
                {
                    self.Load();
                    LoadSelected(self);
                    first = false;

                    ItemList.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(delegate(object sender, System.Windows.Input.GestureEventArgs args)
                    {
                        Object data = ItemList.SelectedItem;
                        if (data != null)
                        {
                            DealDetailController.Instance.OpenDetail((DealItem)data);
                        }
                    });
                    RefreshButton.Click += new RoutedEventHandler(delegate(object sender, RoutedEventArgs args)
                    {
                        self.Refresh();
                    });
                }
                // Runs after the first-load block as well, so the first load calls it twice; the
                // second call finds the picks already cleared.
                LoadSelected(self);
            });
        }

        private void LoadSelected(DealController self)
        {
            MainPageController parent = MainPageController.Instance;
            // Picks are applied only while the main page is on tab 3.
            if (parent.SelectedIndex != 3)
            {
                return;
            }
            CategoryController instance = CategoryController.Instance;
            int selectedCategory = instance.SelectedIndex;
            // SelectedIndex is -1 when no category was picked, and it is reset to -1 after use so
            // a pick is applied only once.
            if (selectedCategory >= 0)
            {
                instance.SelectedIndex = -1; // set it back
                CategoryPicker.SelectedIndex = selectedCategory;
                self.Categoty = instance.SelectedCategory;
            }
            AddressController addrInstance = AddressController.Instance;
            String addr = addrInstance.SelectedAddress;
            // null means no new address; an empty string clears back to the first entry.
            if (addr != null)
            {
                addrInstance.SelectedAddress = null; // set it back
                if (addr.Length == 0) // clear
                {
                    AddressPicker.SelectedIndex = 0;
                }
                else
                {
                    ObservableCollection<String> addressItems = self.AddressItems;
                    int index = addressItems.IndexOf(addr);
                    // An address not yet in the list is appended and selected, e.g. with 4 entries
                    // the new one gets index 4.
                    if (index < 0)
                    {
                        addressItems.Add(addr);
                        index = addressItems.Count - 1;
                    }
                    AddressPicker.SelectedIndex = index;
                }
                self.Address = addr;
            }
        }

        /// <summary>
        /// The category page hands its choice back through LoadSelected.
        /// </summary>
        private void CategoryLink_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MainPageController.Instance.OpenView("Category");
        }

        private void AddressLink_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MainPageController.Instance.OpenView("Address");
        }
    }
}
