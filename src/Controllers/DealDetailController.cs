/*
 * Holds the deal shown by the detail page and builds an SMS that shares it. OpenDetail stores the
 * chosen item in Data and then navigates to the detail view, which reads it back through the
 * single shared Instance. GoSMS reads Data, so it relies on OpenDetail having run first. A page
 * must set NavigationService before OpenDetail is called.
 */
using Lantavik.Models;
using Microsoft.Phone.Tasks;
using System;
using System.Text;
using System.Windows.Navigation;

namespace Lantavik.Controllers
{
    public class DealDetailController
    {
        public DealItem Data { get; private set; }

        public NavigationService NavigationService { private get; set; }

        private static DealDetailController instance = new DealDetailController();
        public static DealDetailController Instance { get { return instance; } }

        public void OpenDetail(DealItem data)
        {
            // A null item leaves both Data and the current page unchanged.
            if (data == null) return;

            Data = data;
            NavigationService.Navigate(new Uri("/Views/DealDetailView.xaml", UriKind.Relative));
        }

        public void GoSMS(bool team)
        {
            // Descriptions longer than 80 characters keep their first 80 plus an ellipsis, so a
            // 100-character LineThree becomes 83 characters before the end text is added.
            var desc = Data.LineThree.Length > 80
                ? Data.LineThree.Substring(0, 80) + "..." : Data.LineThree;
            StringBuilder buff = new StringBuilder(desc);
            buff.Append(" ");
            buff.Append(Data.End);
            if (team)
                buff.Append("。有空没空聚一聚，一起去吧！来源：【豆角优惠】");
            else
                buff.Append("。物价疯涨工资不涨的年代，咱们还是团购吧！来源：【豆角优惠】");
            buff.Append("http://www.deals.example/tuangou");

            SmsComposeTask smsComposeTask = new SmsComposeTask();
            smsComposeTask.Body = buff.ToString();
            smsComposeTask.Show();
        }
    }
}
