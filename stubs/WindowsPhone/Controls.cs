// Stand-in of the phone platform: the Silverlight controls the pages use (System.Windows.Controls,
// Primitives, Shapes). Plain properties and events; selection raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>Elements held by a parent: adding one makes the owner its parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;
        public UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, owner.Adopt(item));
        }
    }

    public class Control : FrameworkElement
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = Adopt(value); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return base.LogicalChildren.Concat(new[] { Content }.OfType<FrameworkElement>()); }
        }
    }

    public class UserControl : ContentControl { }

    public class Page : UserControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A tap on the button.</summary>
        public void RaiseClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return base.LogicalChildren.Concat(Children.OfType<FrameworkElement>()); }
        }
    }

    public struct GridLength
    {
        /// <summary>
        /// Holds only a number: unlike the platform's GridLength there is no unit type, so star and
        /// auto widths cannot be told apart from pixel widths.
        /// </summary>
        public GridLength(double value) : this() { Value = value; }
        public double Value { get; private set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
        public bool AcceptsReturn { get; set; }
    }

    public class Border : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set { child = Adopt(value); }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return base.LogicalChildren.Concat(new[] { Child }.OfType<FrameworkElement>()); }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        /// <summary>
        /// Plain values that stay 0 unless set, whereas on the platform both are read-only, come
        /// from layout, and HorizontalOffset moves through ScrollToHorizontalOffset.
        /// </summary>
        public double HorizontalOffset { get; set; }
        public double ScrollableWidth { get; set; }
    }

    /// <summary>The items of a list: data objects, or elements whose parent becomes the list.</summary>
    public class ItemCollection : ObservableCollection<object> { }

    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private bool filling;
        private readonly List<FrameworkElement> containers = new List<FrameworkElement>();

        public ItemsControl()
        {
            Items = new ItemCollection();
            // Items stays writable while ItemsSource is set, unlike the platform, which throws on
            // such changes; the next change of the source replaces whatever was added by hand.
            Items.CollectionChanged += delegate { if (!filling) OnItemsChanged(); };
        }

        public ItemCollection Items { get; private set; }
        private DataTemplate itemTemplate;

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; OnItemsChanged(); }
        }

        /// <summary>Fills Items from the source, and again whenever an observable source changes.</summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                var old = itemsSource as INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                var observable = value as INotifyCollectionChanged;
                if (observable != null) observable.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            filling = true;
            Items.Clear();
            if (itemsSource != null)
                foreach (var item in itemsSource.Cast<object>().ToList()) Items.Add(item);
            filling = false;
            OnItemsChanged();
        }

        protected virtual void OnItemsChanged()
        {
            containers.Clear();
            foreach (var item in Items)
            {
                var element = item as FrameworkElement;
                if (element != null)
                {
                    element.Parent = this;
                }
                else if (ItemTemplate != null)
                {
                    element = ItemTemplate.LoadContent(this);
                    element.DataContext = item;
                }
                // A data item with no template gets no container at all here, whereas the platform
                // would still show it, as text, in a generated container.
                if (element != null) containers.Add(element);
            }
        }

        /// <summary>The element shown for each item, in order: the item itself, or its template's tree.</summary>
        public IList<FrameworkElement> ItemContainers { get { return containers; } }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return base.LogicalChildren.Concat(containers); }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>A list with one selected item; changing it raises SelectionChanged.</summary>
    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex || value >= Items.Count) return;
                var removed = selectedIndex >= 0 && selectedIndex < Items.Count ? new object[] { Items[selectedIndex] } : new object[0];
                selectedIndex = value < 0 ? -1 : value;
                var added = selectedIndex >= 0 ? new object[] { Items[selectedIndex] } : new object[0];
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            // Only the index is kept: removing items before the selection makes SelectedItem
            // another item, and a selection past the end turns -1 without SelectionChanged,
            // whereas the platform keeps the selected item and raises the event when it is
            // removed.
            if (selectedIndex >= Items.Count) selectedIndex = -1;
        }
    }

    public class ListBox : Selector { }

}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        private UIElement child;

        public bool IsOpen { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = Adopt(value); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return base.LogicalChildren.Concat(new[] { Child }.OfType<FrameworkElement>()); }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
    }
}
