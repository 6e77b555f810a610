using Lantavik.Models;
using Lantavik.Util;
using Microsoft.Phone.Controls;

namespace Lantavik.Views
{
    /// <summary>
    /// Lists the cities; picking one switches to it, as MapUtil does, and goes back.
    /// </summary>
    public partial class CityView : PhoneApplicationPage
    {
        public CityView()
        {
            InitializeComponent();

            DataContext = Cities.Names;
        }

        private void ItemList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            string city = (string)ItemList.SelectedItem;
            // Tap can fire with nothing selected.
            if (city != null)
            {
                MapUtil.SwitchCity(city);
                NavigationService.GoBack();
            }
        }
    }
}
