/*
 * Shows the about page, whose content is loaded from XAML by InitializeComponent.
 */
using Microsoft.Phone.Controls;

namespace Lantavik.Views
{
    /// <summary> 关于：应用名称和版本 </summary>
    public partial class AboutView : PhoneApplicationPage
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
