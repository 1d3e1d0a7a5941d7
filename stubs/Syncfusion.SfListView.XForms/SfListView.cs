// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms): a list of ItemsSource shown
// through ItemTemplate, filtered through its DataSource, with taps, double taps and swipes that reveal
// LeftSwipeTemplate / RightSwipeTemplate. The text screen raises taps and swipes through
// RaiseItemTapped, RaiseItemDoubleTapped and RaiseSwipe, and lists DataSource.DisplayItems.
using System;
using System.Collections;
using Xamarin.Forms;
using ListDataSource = global::Syncfusion.DataSource.DataSource;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height
    }

    public enum SwipeDirection
    {
        Left,
        Right
    }

    public class ItemTappedEventArgs : EventArgs
    {
        internal ItemTappedEventArgs(object itemData) => ItemData = itemData;

        public object ItemData { get; }
    }

    public class ItemDoubleTappedEventArgs : EventArgs
    {
        internal ItemDoubleTappedEventArgs(object itemData) => ItemData = itemData;

        public object ItemData { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        internal SwipeEndedEventArgs(object itemData) => ItemData = itemData;

        /// <summary>The swiped item.</summary>
        public object ItemData { get; }
    }

    public class ScrollStateChangedEventArgs : EventArgs
    {
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)n));


        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null);

        public static readonly BindableProperty LeftSwipeTemplateProperty =
            BindableProperty.Create(nameof(LeftSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);

        public static readonly BindableProperty RightSwipeTemplateProperty =
            BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);

        public static readonly BindableProperty AllowSwipingProperty =
            BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);

        public static readonly BindableProperty SwipeOffsetProperty =
            BindableProperty.Create(nameof(SwipeOffset), typeof(double), typeof(SfListView), 100d);

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);

        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemDoubleTappedEventArgs> ItemDoubleTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The list's view of ItemsSource (filter, displayed items); null until ItemsSource is first set.</summary>
        public ListDataSource DataSource { get; private set; }


        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Revealed on the item's left side, by a swipe to the right.</summary>
        public DataTemplate LeftSwipeTemplate
        {
            get => (DataTemplate)GetValue(LeftSwipeTemplateProperty);
            set => SetValue(LeftSwipeTemplateProperty, value);
        }

        /// <summary>Revealed on the item's right side, by a swipe to the left.</summary>
        public DataTemplate RightSwipeTemplate
        {
            get => (DataTemplate)GetValue(RightSwipeTemplateProperty);
            set => SetValue(RightSwipeTemplateProperty, value);
        }

        public bool AllowSwiping
        {
            get => (bool)GetValue(AllowSwipingProperty);
            set => SetValue(AllowSwipingProperty, value);
        }

        /// <summary>How far a swiped item moves (the width of the revealed swipe view).</summary>
        public double SwipeOffset
        {
            get => (double)GetValue(SwipeOffsetProperty);
            set => SetValue(SwipeOffsetProperty, value);
        }

        public AutoFitMode AutoFitMode
        {
            get => (AutoFitMode)GetValue(AutoFitModeProperty);
            set => SetValue(AutoFitModeProperty, value);
        }

        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public Thickness ItemSpacing
        {
            get => (Thickness)GetValue(ItemSpacingProperty);
            set => SetValue(ItemSpacingProperty, value);
        }

        public Color SelectionBackgroundColor
        {
            get => (Color)GetValue(SelectionBackgroundColorProperty);
            set => SetValue(SelectionBackgroundColorProperty, value);
        }

        void OnItemsSourceChanged(IEnumerable items)
        {
            // One DataSource per list: a new ItemsSource replaces its source and keeps its filter.
            if (DataSource == null)
                DataSource = new ListDataSource(items);
            else
                DataSource.Source = items;
        }

        /// <summary>A tap on <paramref name="item"/> (called by the text screen): raises ItemTapped.</summary>
        public void RaiseItemTapped(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        /// <summary>A double tap on <paramref name="item"/> (called by the text screen): raises ItemDoubleTapped.</summary>
        public void RaiseItemDoubleTapped(object item)
        {
            ItemDoubleTapped?.Invoke(this, new ItemDoubleTappedEventArgs(item));
        }

        /// <summary>
        /// A swipe of <paramref name="item"/> (called by the text screen): raises SwipeStarted and
        /// SwipeEnded, and returns the swipe view it reveals, built from its template for the item
        /// (a swipe to the right reveals LeftSwipeTemplate, to the left RightSwipeTemplate).
        /// Returns null when swiping is off or that side has no template.
        /// </summary>
        public View RaiseSwipe(object item, SwipeDirection direction)
        {
            if (!AllowSwiping)
                return null;

            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs());
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(item));

            var template = direction == SwipeDirection.Right ? LeftSwipeTemplate : RightSwipeTemplate;
            if (template == null)
                return null;
            var view = (View)template.CreateContent();
            view.Parent = this;
            view.BindingContext = item;
            return view;
        }
    }
}
