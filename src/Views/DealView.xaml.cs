/*
 * Binds the deal list page to the shared DealController singleton. The first Loaded event loads
 * the data and wires the item tap and refresh button once. Every Loaded event then has the
 * controller apply the category and address chosen on the pages opened by the two links to the
 * pickers.
 */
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
        /// Loaded fires again after each return from the category or address page, so this flag
        /// keeps the load and the handler wiring from repeating.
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
                    self.LoadSelected(3, CategoryPicker, AddressPicker);
                    first = false;

                    ItemList.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(delegate(object sender, System.Windows.Input.GestureEventArgs args)
                    {
                        // Tapping blank space leaves SelectedItem null and opens nothing; any
                        // selected item is cast to DealItem.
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
                self.LoadSelected(3, CategoryPicker, AddressPicker);
            });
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
