/*
 * Settings control. On Loaded it shows the chosen banks, the city and the location state, and
 * registers itself as UserSettingUtil.SettingView. Each setting row opens a named view through
 * MainPageController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Lantavik.Controllers;
using Lantavik.Util;
using System.Text;
using Lantavik.Models;

namespace Lantavik.Views
{
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();
        }
		
		private void SettingView_Loaded(object sender, RoutedEventArgs e)
        {
			Banks.Text = getBanks();
			City.Text = UserSettingUtil.City;
			UserSettingUtil.SettingView = this;
			
			// The "已打开" text is set only when location is allowed; otherwise the label keeps
			// whatever the XAML gave it.
			if( UserSettingUtil.IsAllowLocation()) {
				Location.Text="已打开";
			}
        }
        
        private void About_Tap(object sender, GestureEventArgs e) {
			MainPageController.Instance.OpenView("About");
		}

        private void City_Tap(object sender, GestureEventArgs e) {
			MainPageController.Instance.OpenView("City");
		}

        private void Bank_Tap(object sender, GestureEventArgs e) {
			MainPageController.Instance.OpenView("Bank");
		}
        private void Location_Tap(object sender, GestureEventArgs e) {
			MainPageController.Instance.OpenView("Location");
		}
		
		/// <summary>
		/// Bank codes are stored comma-separated and each one must be a key of
		/// CardCouponDetail.BankNames. For example, "ICBC,CMB" becomes "工商银行，招商银行". Results longer
		/// than 20 characters are cut to 20 plus "...".
		/// </summary>
		private static string getBanks() {
			Dictionary<string,string> bankMap=CardCouponDetail.BankNames;
			
			StringBuilder sb=new StringBuilder();
			foreach (String s in UserSettingUtil.Banks.Split(',')) {
				if( sb.Length>0 ) {
					sb.Append('，');
				}
				sb.Append(bankMap[s]);
			}
			
			string result= sb.ToString();
			if( result.Length>20) {
				result=result.Substring(0,20)+"...";
			}
			
			return result;
		}
    }
}
