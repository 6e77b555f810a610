// Stand-in for Silverlight's System.Windows.Controls (Windows Phone 7.1): panels, text, buttons,
// items controls with their generated containers, and the navigation base classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value as UIElement); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return content is UIElement ? new[] { (UIElement)content } : Enumerable.Empty<UIElement>(); }
        }
    }

    public class ContentPresenter : ContentControl { }

    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return content == null ? Enumerable.Empty<UIElement>() : new[] { content }; }
        }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
    }

    public class Frame : ContentControl
    {
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        internal void OnNavigated(NavigationEventArgs e)
        {
            if (Navigated != null) Navigated(this, e);
        }

        internal void OnNavigationFailed(NavigationFailedEventArgs e)
        {
            if (NavigationFailed != null) NavigationFailed(this, e);
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            item.VisualParent = owner;
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public Brush Background { get; set; }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel { }

    public class Border : FrameworkElement
    {
        private UIElement child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = value; Adopt(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return child == null ? Enumerable.Empty<UIElement>() : new[] { child }; }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>A scroll viewer: the offset it has scrolled to and the offset of its end.</summary>
    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// The owning items control sets this to its count of containers, one unit per item.
        /// Silverlight computes it from layout, as the extent height less the viewport height.
        /// </summary>
        public double ScrollableHeight { get; internal set; }

        internal void ScrollToEnd()
        {
            VerticalOffset = ScrollableHeight;
            RaiseLayoutUpdated();
        }
    }

    public class DataTemplate
    {
        private readonly XElement root;
        private readonly object owner;

        internal DataTemplate(XElement root, object owner)
        {
            this.root = root;
            this.owner = owner;
        }

        public DependencyObject LoadContent()
        {
            return (DependencyObject)XamlLoader.Instantiate(root, owner);
        }
    }

    public class ItemCollection : ObservableCollection<object> { }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null;
        }
    }

    /// <summary>
    /// Items, or the items of ItemsSource, each shown in a container made from ItemTemplate. The
    /// containers are made again when the items change, and SizeChanged follows on the next turn
    /// of the UI thread, as a layout pass would.
    /// </summary>
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private bool sizePending;

        public ItemsControl()
        {
            Items = new ItemCollection();
            Containers = new List<UIElement>();
            ItemContainerGenerator = new ItemContainerGenerator(this);
            Items.CollectionChanged += (s, e) => OnItemsChanged(e);
            ScrollViewer = new ScrollViewer();
            Adopt(ScrollViewer);
        }

        public ItemCollection Items { get; private set; }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public DataTemplate ItemTemplate { get; set; }

        internal List<UIElement> Containers { get; private set; }

        internal ScrollViewer ScrollViewer { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (ReferenceEquals(value, itemsSource)) return;
                var old = itemsSource as INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= OnSourceChanged;
                itemsSource = value;
                var observable = value as INotifyCollectionChanged;
                if (observable != null) observable.CollectionChanged += OnSourceChanged;
                CopySource();
            }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // A change raised off the UI thread is copied over on the dispatcher's next turn
                // in this stub. Silverlight fails such a change with an invalid cross-thread
                // access error.
                Dispatcher.BeginInvoke(CopySource);
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == Items.Count)
            {
                foreach (object item in e.NewItems) Items.Add(item);
                return;
            }
            CopySource();
        }

        private void CopySource()
        {
            Items.Clear();
            if (itemsSource == null) return;
            foreach (object item in itemsSource.Cast<object>().ToList()) Items.Add(item);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == Containers.Count)
            {
                foreach (object item in e.NewItems) Containers.Add(MakeContainer(item));
            }
            else
            {
                Containers.Clear();
                foreach (object item in Items) Containers.Add(MakeContainer(item));
            }
            ScrollViewer.ScrollableHeight = Containers.Count;
            if (!sizePending)
            {
                sizePending = true;
                // SizeChanged follows any change of the items, once per batch, whether or not a
                // size changed. Silverlight raises it only when layout gives the control a new
                // actual size.
                Dispatcher.BeginInvoke(() => { sizePending = false; RaiseSizeChanged(); });
            }
        }

        private UIElement MakeContainer(object item)
        {
            UIElement container = item as UIElement;
            if (container == null)
            {
                UIElement content = ItemTemplate != null
                    ? (UIElement)ItemTemplate.LoadContent()
                    : new TextBlock { Text = item == null ? "" : item.ToString() };
                container = WrapItem(content);
                ((FrameworkElement)container).DataContext = item;
            }
            container.VisualParent = this;
            return container;
        }

        /// <summary>The container of an item shown through a template.</summary>
        internal virtual UIElement WrapItem(UIElement content)
        {
            return new ContentPresenter { Content = content };
        }

        internal override IEnumerable<UIElement> VisualChildren { get { return Containers; } }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    namespace Primitives
    {
        public class ButtonBase : ContentControl
        {
            public event RoutedEventHandler Click;

            internal virtual void OnClick()
            {
                if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public class ToggleButton : ButtonBase
        {
            private bool? isChecked = false;

            public event RoutedEventHandler Checked;
            public event RoutedEventHandler Unchecked;

            public bool? IsChecked
            {
                get { return isChecked; }
                set
                {
                    if (isChecked == value) return;
                    isChecked = value;
                    // Null raises Unchecked in this stub. Silverlight's ToggleButton raises
                    // Indeterminate for null.
                    var handler = value == true ? Checked : Unchecked;
                    if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
                }
            }

            internal override void OnClick()
            {
                IsChecked = isChecked != true;
                base.OnClick();
            }
        }

        /// <summary>One selected item; a new selection raises SelectionChanged.</summary>
        public class Selector : ItemsControl
        {
            private int selectedIndex = -1;

            public event SelectionChangedEventHandler SelectionChanged;

            public int SelectedIndex
            {
                get { return selectedIndex; }
                set
                {
                    if (value < -1 || value >= Items.Count || value == selectedIndex) return;
                    object removed = SelectedItem;
                    selectedIndex = value;
                    object added = SelectedItem;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionChangedEventArgs(
                            removed == null ? new object[0] : new[] { removed },
                            added == null ? new object[0] : new[] { added }));
                    }
                }
            }

            public object SelectedItem
            {
                get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
                set { SelectedIndex = Items.IndexOf(value); }
            }

            /// <summary>Selects the first item without raising SelectionChanged.</summary>
            internal void SelectFirst() { selectedIndex = 0; }

            protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
            {
                if (e.Action != NotifyCollectionChangedAction.Add) selectedIndex = -1;
                base.OnItemsChanged(e);
            }
        }
    }

    public class Button : Primitives.ButtonBase { }

    public class CheckBox : Primitives.ToggleButton { }

    public class ListBoxItem : ContentControl { }

    public class ListBox : Primitives.Selector
    {
        /// <summary>As on the phone: ListBoxItem, then Border, ContentControl, ContentPresenter.</summary>
        internal override UIElement WrapItem(UIElement content)
        {
            var item = new ListBoxItem();
            item.Content = new Border { Child = new ContentControl { Content = new ContentPresenter { Content = content } } };
            return item;
        }
    }
}
