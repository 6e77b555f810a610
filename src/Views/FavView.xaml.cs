/*
 * Favourites control with four tabs (coupons, deals, shops, card coupons) backed by the shared
 * FavController. Setup waits for the first Loaded event. It then wires the tabs, loads tab 0 and
 * binds the controller as DataContext. Taps on list entries are routed to the detail controller
 * matching the entry's runtime type. Context-menu load and unload events update the controller's
 * ShowingMenu flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Lantavik.Controllers;
using Lantavik.Models;
using Microsoft.Phone.Shell;

namespace Lantavik.Views
{
	public partial class FavView : UserControl
	{
		private Brush ORANGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 243, 135, 14));

		private Brush GRAY_BRUSH = new SolidColorBrush(Color.FromArgb(255, 162, 162, 162));

		private FavController controller = FavController.Instance;

		// Constructor
		public FavView()
		{
			InitializeComponent();
			bool first = true;
			this.Loaded += (object s1, RoutedEventArgs re) =>
			{
				// Loaded can fire more than once; the captured flag keeps tab wiring and the
				// initial load to the first time only.
				if (first)
				{
					first = false;
					// Array order defines the tab index passed to Load: 0 coupon, 1 deal, 2 shop,
					// 3 card.
					StackPanel[] panels = new StackPanel[] { CouponTab, DealTab, ShopTab, CardTab };
					foreach (StackPanel panel in panels)
					{
						AttachTabSelectEvent(panels, panel);
					}
					controller.Load(0);
					this.DataContext = controller;
				}
			};
		}

		private void AttachTabSelectEvent(StackPanel[] panels, StackPanel panel)
		{
			panel.Tap += (object a, GestureEventArgs b) =>
			{
				foreach (StackPanel p in panels)
				{
					// The tapped tab turns orange and every other tab turns gray.
					p.Background = p == panel ? ORANGE_BRUSH : GRAY_BRUSH;
					controller.Load(Array.IndexOf(panels, panel));
				};
			};
		}

		private void ItemList_Tap(object sender, GestureEventArgs e)
		{
			object item = ItemList.SelectedItem;
			if (item != null)
			{
				if (item is CouponDetail)
				{
					CouponDetailController.Instance.OpenDetail((CouponDetail)item);
				}
				else if (item is DealItem)
				{
					DealDetailController.Instance.OpenDetail((DealItem)item);
				}
				else if (item is ShopItem)
				{
					ShopDetailController.Instance.OpenDetail((ShopItem)item);
				}
				else
				{
					// Anything that is not a coupon, deal or shop is cast to CardCouponDetail.
					CardCouponDetailController.Instance.OpenDetail((CardCouponDetail)item);
				}
			}
		}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The menu item's DataContext is the list entry it belongs to, and that entry is what
			// gets removed.
			controller.Remove(((MenuItem)sender).DataContext);
		}

		private void MenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			// ShowingMenu is true while a context menu item is loaded and goes back to false when
			// it unloads.
			controller.ShowingMenu = true;
		}

		private void MenuItem_Unloaded(object sender, RoutedEventArgs e)
		{
			controller.ShowingMenu = false;
		}
	}
}
