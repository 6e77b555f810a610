/*
 * Lets the user pick an address from a list of districts, where each district tile folds or
 * unfolds its own list of places. The page reads its data and search state from the shared
 * AddressController. When a search type is pending, a pick starts an address search through
 * SearchResultController. Otherwise the pick is stored as SelectedAddress for the previous page,
 * and the page goes back. The per-district handlers are attached only after the outer list holds
 * one item per district.
 */
using Lantavik.Controllers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lantavik.Views
{
    public partial class AddressView : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Cleared once the district containers are wired, so later SizeChanged events do not wire
        /// them again.
        /// </summary>
        private bool first = true;
        private bool tapEventAdded = false;

        public AddressView()
        {
            InitializeComponent();

            this.Loaded += (object a, RoutedEventArgs b) => initUI();
        }

        public void initUI()
        {
            AddressController controller = AddressController.Instance;
            // Reset on every load so that null means no choice yet, while the empty string set by
            // AllLabel is a real choice.
            controller.SelectedAddress = null;
            DistrictBox.DataContext = controller.DistrictItems;
            // Loaded fires again when this page shows after a search, so the handlers are added
            // once.
            if (!tapEventAdded)
            {
                tapEventAdded = true;
                AddTapEvent();
            }
        }

        public void AddTapEvent()
        {
            AddressController controller = AddressController.Instance;

            // click AllLabel then go back
            AllLabel.Tap += (object a, System.Windows.Input.GestureEventArgs b) =>
            {
                controller.SelectedAddress = "";
                this.NavigationService.GoBack();
            };
            
            // to prepare listbox items when the listbox is loaded
            DistrictBox.SizeChanged += (object a, SizeChangedEventArgs b) =>
            {
                int count = DistrictBox.Items.Count;
                // Waits until the list holds exactly one item per district before walking the item
                // containers.
                if (first && controller.DistrictItems.Count == count)
                {
                    first = false;

                    ItemContainerGenerator generator = DistrictBox.ItemContainerGenerator;
                    for (int i = 0; i < count; i++)
                    {
                        // it's ugly, I know.
                        ListBoxItem listitem = generator.ContainerFromIndex(i) as ListBoxItem;
                        // Walks the item template's visual tree by fixed child positions down to a
                        // StackPanel whose first child is the district tile and whose second child
                        // is its place list. Any change to that template breaks these casts.
                        DependencyObject border = VisualTreeHelper.GetChild(listitem, 0) as Border;
                        DependencyObject gridbox = VisualTreeHelper.GetChild(border, 0);
                        DependencyObject grid = VisualTreeHelper.GetChild(gridbox, 0);
                        StackPanel panel = VisualTreeHelper.GetChild(grid, 0) as StackPanel;
                        StackPanel tile = (StackPanel)panel.Children[0];
                        ListBox box = (ListBox)panel.Children[1];

                        // tile tap event - fold or unfold SubBox
                        tile.Tap += (object sender, System.Windows.Input.GestureEventArgs args) =>
                        {
                            if (box.Visibility == Visibility.Collapsed)
                            {
                                box.Visibility = Visibility.Visible;
                            }
                            else {
                                box.Visibility = Visibility.Collapsed;
                            }
                        };

                        // selected event - go back if there is a selection
                        AddSelectionChangedEvent(controller, i, box);
                        
                        // Only the first district starts unfolded.
                        if (i == 0) box.Visibility = Visibility.Visible;
                    }
                }
            };
        }

        private void AddSelectionChangedEvent(AddressController controller, int i, ListBox box)
        {
            box.SelectionChanged += (object a, SelectionChangedEventArgs b) =>
            {
                string address = (string)box.SelectedItem;
                // In every district list but the first, item 0 carries a one-character prefix that
                // is stripped here, so "xabc" yields "abc".
                if (i > 0 && box.SelectedIndex == 0)
                    address = address.Substring(1);
                
                // A non-negative SearchType means the page was opened for a search. It is reset to
                // -1 before searching, so the next pick returns an address instead.
                if (controller.SearchType >= 0)
                {
                    int searchType = controller.SearchType;
                    controller.SearchType = -1;
                    SearchResultController.Instance.SearchByAddress(address, searchType);
                    return;
                }

                controller.SelectedAddress = address;
                this.NavigationService.GoBack();
            };
        }
    }
}
