/*
 * Shows the bank choices as a multiselect list, fills it from UserSettingUtil.SelectedBanks on
 * load, and writes every later change back and saves it.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Lantavik.Util;

namespace Lantavik.Views
{
    public partial class BankView : PhoneApplicationPage
    {
        /// <summary>
        /// SelectionChanged is ignored until Loaded has copied the stored selection into the list.
        /// </summary>
        private bool first = true;

        public BankView()
        {
            InitializeComponent();
        }

        private void BankView_Loaded(object sender, RoutedEventArgs e)
        {
            bool[] banks = UserSettingUtil.SelectedBanks;
            ItemCollection items = BankList.Items;
            // Uses a fixed count of 14, so BankList and SelectedBanks must each hold at least 14
            // entries.
            for (int i = 0; i < 14; ++i)
            {
                MultiselectItem item = (MultiselectItem)items[i];
                item.IsSelected = banks[i];
            }

            first = false;
        }

        private void BankList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (first)
            {
                return;
            }

            bool[] banks = UserSettingUtil.SelectedBanks;
            ItemCollection items = BankList.Items;
            for (int i = 0; i < 14; ++i)
            {
                MultiselectItem item = (MultiselectItem)items[i];
                banks[i] = item.IsSelected;
            }
            // Called after the selection has been written into SelectedBanks: LoadBanks first,
            // then SaveBank.
            UserSettingUtil.LoadBanks();
            UserSettingUtil.SaveBank();
        }
    }
}
