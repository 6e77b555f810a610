/*
 * Lets the user pick a category and returns the choice through the shared CategoryController,
 * which the listing pages read after navigating back. Each load clears the previous choice to -1,
 * binds seven collapsible list boxes to the controller's category groups, and hooks two fixed
 * labels as extra choices. Every choice writes SelectedIndex and SelectedCategory and then goes
 * back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

using Lantavik.Util.Cache;
using Lantavik.Controllers;

namespace Lantavik.Views
{
	public partial class CategoryView
	{
        public CategoryView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
            {
                this.initUI();
            });
        }

        public void initUI()
        {
            CategoryController instance = CategoryController.Instance;
            // Clearing to -1 first is what lets a plain back navigation read as no choice on the
            // listing pages, which skip negative indexes.
            instance.SelectedIndex = -1;
            instance.SelectedCategory = -1;
            // The label and box arrays must stay in the same order, since position i pairs a label
            // with its box and with group i from GetCategories.
            TextBlock[] labels = new TextBlock[]{CategoryLabel1, CategoryLabel2, CategoryLabel3,
                CategoryLabel4, CategoryLabel5, CategoryLabel6, CategoryLabel7,};
            ListBox[] boxes = new ListBox[] {CategoryBox1, CategoryBox2, CategoryBox3, 
                CategoryBox4, CategoryBox5, CategoryBox6, CategoryBox7,};

            for (int i = 0, n = boxes.Length; i < n; i++)
            {
                boxes[i].DataContext = instance.GetCategories(i);
                this.AddTapEvent(labels, boxes, i);
            }

            CategoryLabel0.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(delegate(object a, System.Windows.Input.GestureEventArgs b)
            {
                instance.SelectedIndex = 0;
                // This label selects the fixed pair index 0 and category 255, not taken from any
                // list box; the last label below likewise pairs LastIndex with category 0.
                instance.SelectedCategory = 255;
                this.NavigationService.GoBack();
            });

            CategoryLabel8.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(delegate(object a, System.Windows.Input.GestureEventArgs b)
            {
                instance.SelectedIndex = instance.LastIndex;
                instance.SelectedCategory = 0;
                this.NavigationService.GoBack();
            });
        }

		private void AddTapEvent(TextBlock[] labels, ListBox[] boxes, int i)
		{
            // The box is captured per call so each handler works on its own list; the label tap
            // only flips that box between Visible and Collapsed, showing or hiding its group.
            ListBox box = boxes[i];
            box.SelectionChanged += new SelectionChangedEventHandler(delegate(object c, SelectionChangedEventArgs d)
            {
                CategoryController.CategoryItem data = (CategoryController.CategoryItem)box.SelectedItem;
                CategoryController instance = CategoryController.Instance;
                instance.SelectedIndex = data.Index;
                instance.SelectedCategory = data.Id;

                this.NavigationService.GoBack();
            });

            labels[i].Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(delegate(object a, System.Windows.Input.GestureEventArgs b)
            {
                if (box.Visibility == Visibility.Visible)
                {
                    box.Visibility = Visibility.Collapsed;
                }
                else {
                    box.Visibility = Visibility.Visible;
                }
            });
		}

	}
}
