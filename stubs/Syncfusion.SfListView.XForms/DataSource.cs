// Stand-in for Syncfusion's DataSource (Syncfusion.SfListView.XForms, namespace Syncfusion.DataSource):
// the list's view of its items. DisplayItems holds the source's items that pass Filter, in source
// order; it is rebuilt by RefreshFilter and whenever an observable source changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        IEnumerable source;
        IReadOnlyList<object> displayItems = Array.Empty<object>();

        internal DataSource(IEnumerable source)
        {
            Source = source;
        }

        /// <summary>The items the list shows (its ItemsSource).</summary>
        internal IEnumerable Source
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged oldObservable)
                    oldObservable.CollectionChanged -= OnSourceChanged;
                source = value;
                if (source is INotifyCollectionChanged newObservable)
                    newObservable.CollectionChanged += OnSourceChanged;
                RefreshFilter();
            }
        }

        /// <summary>Keeps an item when it returns true; null keeps every item. Applied by RefreshFilter.</summary>
        public Predicate<object> Filter { get; set; }

        /// <summary>The items on display: the source's items that pass Filter, in source order.</summary>
        public IReadOnlyList<object> DisplayItems => displayItems;

        /// <summary>Applies Filter to the source again.</summary>
        public void RefreshFilter()
        {
            var filter = Filter;
            var items = new List<object>();
            if (source != null)
            {
                foreach (var item in source)
                {
                    if (filter == null || filter(item))
                        items.Add(item);
                }
            }
            displayItems = items;
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => RefreshFilter();
    }
}
