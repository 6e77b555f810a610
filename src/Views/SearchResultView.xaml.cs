/*
 * Lists search results from the shared SearchResultController and applies choices made on the
 * category and address pages when the user returns. The first Loaded loads the controller, syncs
 * the address picker and attaches the list and refresh handlers. Every later Loaded only calls
 * LoadSelected. The other pages pass their choices back through CategoryController.SelectedIndex
 * and AddressController.SelectedAddress. Both values are reset after being read, so each choice is
 * applied once.
 */
using Lantavik.Controllers;
using Lantavik.Models;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Lantavik.Views
{
    public partial class SearchResultView : PhoneApplicationPage
    {
        /// <summary>
        /// Loaded fires again each time the page is returned to, so this flag keeps the one-time
        /// setup from repeating.
        /// </summary>
        private bool first = true;

        private SearchResultController controller = SearchResultController.Instance;

        public SearchResultView()
        {
            InitializeComponent();

            DataContext = controller;

            Loaded += (object a, RoutedEventArgs b) =>
            {
                if (first)
                {
                    first = false;
                    controller.Load();
                    ChangeAddress(controller.Address);
                    LoadSelected();

                    ItemList.Tap += (object s, System.Windows.Input.GestureEventArgs t) =>
                    {
                        // A tap with no selection does nothing. A ShopItem opens the shop detail
                        // page, and any other item is cast to DealItem.
                        object selectedItem = ItemList.SelectedItem;
                        if (selectedItem != null)
                        {
                            if (selectedItem is ShopItem)
                                ShopDetailController.Instance.OpenDetail((ShopItem)selectedItem);
                            else
                                DealDetailController.Instance.OpenDetail((DealItem)selectedItem);
                        }
                    };
                    RefreshButton.Click += (object sender, RoutedEventArgs args) => controller.Refresh();
                }
                else
                {
                    LoadSelected();
                }
            };
        }

        private void LoadSelected()
        {
            CategoryController categoryController = CategoryController.Instance;
            int selectedIndex = categoryController.SelectedIndex;
            // The value -1 means the category page made no new choice.
            if (selectedIndex >= 0)
            {
                categoryController.SelectedIndex = -1;
                CategoryPicker.SelectedIndex = selectedIndex;
                controller.Category = categoryController.SelectedCategory;
            }

            AddressController addressController = AddressController.Instance;
            string address = addressController.SelectedAddress;
            // Null means no new choice. An empty string is a real choice and selects the picker's
            // first entry.
            if (address != null)
            {
                addressController.SelectedAddress = null;
                ChangeAddress(address);
                controller.Address = address;
            }
        }

        private void ChangeAddress(string address)
        {
            if (address.Length == 0)
            {
                AddressPicker.SelectedIndex = 0;
                return;
            }

            ObservableCollection<string> addressItems = controller.AddressItems;
            int index = addressItems.IndexOf(address);
            // An address missing from the list is appended and selected, so an unknown address
            // added to three entries gets index 3.
            if (index < 0)
            {
                addressItems.Add(address);
                index = addressItems.Count - 1;
            }

            AddressPicker.SelectedIndex = index;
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
