/*
 * Builds the search panel: a keyword box, category tiles and shortcut entries that each start a
 * search or open another page. On construction it registers itself with the shared
 * SearchResultController. The Search button and the category tiles pass the panel's searchType.
 * The fixed shortcuts pass their own numbers instead. Each fast-food shortcut hands
 * FastFoodController a fixed name with a flag, and each keyword shortcut searches a fixed term.
 */
using Lantavik.Controllers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantavik.Views
{
    public partial class SearchView : UserControl
    {
        private SearchResultController controller = SearchResultController.Instance;
        private Brush ORANGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 243, 135, 14));
        /// <summary>
        /// Passed unchanged to every keyword search from the box and to every category open.
        /// </summary>
        private int searchType;

        public SearchView()
        {
            InitializeComponent();

            controller.SearchView = this;

            Search.Tap += (object a, GestureEventArgs b) =>
            {
                controller.SearchByKeyword(Keyword.Text, searchType);
            };

            // Category1 to Category7 map to indexes 0 to 6 in SubCategoryController.Open.
            // Category0 is handled separately below.
            StackPanel[] categories = new StackPanel[] {
                Category1, Category2, Category3, Category4, Category5, Category6, Category7 };
            for (int i = 0; i < categories.Length; i++)
            {
                // Calling a separate method gives each handler its own copy of i. A lambda that
                // captured the for variable directly would see its final value, 7, in every
                // handler.
                AddCategoryTapEvent(categories, i);
            }

            // Category0 opens nothing and only shows a notice toast.
            Category0.Tap += (object s, GestureEventArgs e) =>
            {
                new Coding4Fun.Phone.Controls.ToastPrompt()
                {
                    Title = "电影票功能即将推出，敬请期待",
                    Message = "查影讯，看影评，找影院，下一版隆重登场！",
                    TextOrientation = System.Windows.Controls.Orientation.Vertical
                }.Show();
            };

            // Marks the keyword box with the orange brush when it gains focus.
            Keyword.GotFocus += (object a, RoutedEventArgs b) => Keyword.BorderBrush = ORANGE_BRUSH;
        }

        private void AddCategoryTapEvent(StackPanel[] categories, int i)
        {
            categories[i].Tap += (object s, GestureEventArgs e) =>
            {
                SubCategoryController.Instance.Open(i, searchType);
            };
        }

        #region Suggestions

        /// <summary>
        /// FastFood9, 12 and 13 pass 1 and the other eleven pass 0; what the flag selects is
        /// decided by FastFoodController.Open.
        /// </summary>
        private void FastFood1_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u9EA6\u5F53\u52B3", 0);
        }

        private void FastFood2_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u6C49\u5821\u738B", 0);
        }

        private void FastFood3_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u6C38\u548C\u5927\u738B", 0);
        }

        private void FastFood4_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u771F\u529F\u592B", 0);
        }

        private void FastFood5_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u548C\u5408\u8C37", 0);
        }

        private void FastFood6_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u597D\u4F26\u54E5", 0);
        }

        private void FastFood7_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u6743\u5473", 0);
        }

        private void FastFood8_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u6BD4\u683C\u81EA\u52A9", 0);
        }

        private void FastFood9_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u80AF\u5FB7\u57FA", 1);
        }

        private void FastFood10_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u4E00\u54C1\u4E09\u7B11", 0);
        }

        private void FastFood11_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u54C1\u5947", 0);
        }

        private void FastFood12_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u5477\u54FA\u5477\u54FA", 1);
        }

        private void FastFood13_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("\u5FC5\u80DC\u5BA2", 1);
        }

        private void FastFood14_Tap(object sender, GestureEventArgs e)
        {
            FastFoodController.Instance.Open("sevenana", 0);
        }

        /// <summary>
        /// Keyword shortcuts always pass type 0, unlike the Search button, which passes searchType.
        /// </summary>
        private void Keyword1_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("火锅", 0);
        }

        private void Keyword2_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("KTV", 0);
        }

        private void Keyword3_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("咖啡", 0);
        }

        private void Keyword4_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("足疗按摩", 0);
        }

        private void Keyword5_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("美容", 0);
        }

        private void Keyword6_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("ATM", 0);
        }

        private void Keyword7_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("加油站", 0);
        }

        private void Keyword8_Tap(object sender, GestureEventArgs e)
        {
            controller.SearchByKeyword("医院药店", 0);
        }

        #endregion
    }
}
