/*
 * Ties the Location check box to UserSettingUtil: it shows IsAllowLocation on load and calls
 * OpenLocation or CloseLocation as the box is checked or unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Lantavik.Util;

namespace Lantavik.Views
{
    public partial class LocationView : PhoneApplicationPage
    {
        public LocationView()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Location.IsChecked = UserSettingUtil.IsAllowLocation();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UserSettingUtil.OpenLocation();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UserSettingUtil.CloseLocation();
        }
    }
}
