/*
 * Binds the listing page to the shared AroundController singleton and keeps the controller's
 * category, sort and search settings in step with the pickers. On the first Loaded event it loads
 * the controller's data and wires the list, picker and refresh handlers. Every Loaded event,
 * including those that follow a return from the category page, copies the category chosen there
 * into the picker and the controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;
using Lantavik.Models;
using Lantavik.Controllers;

namespace Lantavik.Views
{
    public partial class AroundView
    {
        /// <summary>
        /// Guards the one-time load and handler wiring, since Loaded fires again each time the page
        /// is shown; without it every return would add another copy of each handler.
        /// </summary>
        bool first = true;

        public AroundView()
        {
            InitializeComponent();

            AroundController controller = AroundController.Instance;
            DataContext = controller;
            Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
            {
                if (first)
                {
                    first = false;
                    controller.Load();
                    LoadSelected(controller);

                    ItemList.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(delegate(object sender, System.Windows.Input.GestureEventArgs args)
                    {
                        Object data = ItemList.SelectedItem;
                        if (data != null)
                        {
                            // Any selected item that is not a ShopItem is cast to DealItem, so a
                            // list holding some other type would throw InvalidCastException here.
                            if (data is ShopItem)
                            {
                                ShopDetailController.Instance.OpenDetail((ShopItem)data);
                            }
                            else
                            {
                                DealDetailController.Instance.OpenDetail((DealItem)data);
                            }
                        }
                    });
                    SortTypePicker.SelectionChanged += new SelectionChangedEventHandler(delegate(object sender, SelectionChangedEventArgs args)
                    {
                        // Reverses the picker order: index 0 gives SortType 2, index 1 gives 1,
                        // index 2 gives 0.
                        controller.SortType = 2 - SortTypePicker.SelectedIndex;
                    });
                    SearchTypePicker.SelectionChanged += new SelectionChangedEventHandler(delegate(object sender, SelectionChangedEventArgs args)
                    {
                        controller.SearchType = SearchTypePicker.SelectedIndex;
                    });
                    RefreshButton.Click += new RoutedEventHandler(delegate(object sender, RoutedEventArgs args)
                    {
                        controller.Refresh();
                    });
                }
                LoadSelected(controller);
            });
        }

        private void LoadSelected(AroundController controller)
        {
            CategoryController instance = CategoryController.Instance;
            int selectedCategory = instance.SelectedIndex;
            // CategoryView resets SelectedIndex to -1 when it loads, so a negative value means the
            // user came back without choosing, and the current category and picker are left as
            // they were.
            if (selectedCategory < 0)
            {
                return;
            }

            CategoryPicker.SelectedIndex = selectedCategory;
            controller.Category = instance.SelectedCategory;
        }

        /// <summary>
        /// The category page hands its choice back through LoadSelected.
        /// </summary>
        private void CategoryLink_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MainPageController.Instance.OpenView("Category");
        }
    }
}
