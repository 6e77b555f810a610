/*
 * Page listing fast-food items. It binds to the shared FastFoodController, gives the controller a
 * reference back to the page, and asks it to refresh, all at construction. A tap on the list hands
 * the selected item to the controller to open its detail.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Lantavik.Controllers;
using Lantavik.Models;

namespace Lantavik.Views
{
    public partial class FastFoodView : PhoneApplicationPage
    {
        // 构造函数
        public FastFoodView()
        {
            InitializeComponent();
            FastFoodController controller = FastFoodController.Instance;
            this.DataContext = controller;
            // The back-reference is assigned before Refresh, so the controller already has the
            // page when refreshing.
            controller.View = this;

            controller.Refresh();
        }

        private void ItemList_Tap(object sender, GestureEventArgs e)
        {
            object item = ItemList.SelectedItem;
            if (item != null)
            {
                // The cast requires every list entry to be a FastFoodItem.
                FastFoodController.Instance.OpenDetail((FastFoodItem)item);
            }
        }
    }
}
