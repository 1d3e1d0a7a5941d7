// Shared by the stand-ins for Syncfusion's SfComboBox and SfAutoComplete (not a Syncfusion type): a box
// over DataSource showing each item through DisplayMemberPath. SelectedItem and SelectedIndex follow each
// other; RaiseSelectionChanged (each control's SelectionChanged) runs whenever the selected item changes.
// The text screen lists the items with GetItemTexts and picks one with Select.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.Core.XForms
{
    public abstract class SelectionView : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SelectionView), null,
                propertyChanged: (b, o, n) => ((SelectionView)b).OnDataSourceChanged());

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SelectionView), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectionView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SelectionView)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SelectionView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SelectionView)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SelectionView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SelectionView), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SelectionView), Color.Default);

        bool syncing;

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>The item property shown for each item; empty shows the item itself.</summary>
        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>SelectedItem's position in DataSource; -1 when nothing (or an item not in DataSource) is selected.</summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>The text in the box: the selected item's display text (in an auto-complete, also what was typed).</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>Raises the control's SelectionChanged with the newly selected item (null when cleared).</summary>
        protected abstract void RaiseSelectionChanged(object item);

        /// <summary>Each item's display text, in DataSource order (for the text screen).</summary>
        public IList<string> GetItemTexts()
        {
            var texts = new List<string>();
            foreach (var item in Items())
                texts.Add(DisplayText(item));
            return texts;
        }

        /// <summary>
        /// What picking item <paramref name="index"/> from the list does (called by the text
        /// screen): it becomes the selection, which raises SelectionChanged when the item changes.
        /// </summary>
        public void Select(int index)
        {
            var items = Items();
            if (index < 0 || index >= items.Count)
                throw new ArgumentOutOfRangeException(nameof(index), index, GetType().Name + " has " + items.Count + " items.");
            SelectedItem = items[index];
        }

        List<object> Items()
        {
            var items = new List<object>();
            if (DataSource != null)
                foreach (var item in DataSource)
                    items.Add(item);
            return items;
        }

        string DisplayText(object item)
        {
            if (item == null)
                return string.Empty;
            var path = DisplayMemberPath;
            if (string.IsNullOrEmpty(path))
                return item.ToString();
            object value = item;
            foreach (var name in path.Split('.'))
            {
                var property = value?.GetType().GetProperty(name);
                value = property?.GetValue(value);
            }
            return value?.ToString() ?? string.Empty;
        }

        void OnSelectedItemChanged(object item)
        {
            int index = item == null ? -1 : Items().IndexOf(item);
            if (index != SelectedIndex)
            {
                syncing = true;
                SelectedIndex = index;
                syncing = false;
            }
            Text = DisplayText(item);
            RaiseSelectionChanged(item);
        }

        void OnSelectedIndexChanged(int index)
        {
            if (syncing)
                return;
            var items = Items();
            if (index >= 0 && index < items.Count)
            {
                SelectedItem = items[index];
            }
            else if (SelectedItem != null)
            {
                SelectedItem = null;
            }
            else
            {
                // Nothing there and nothing selected: the index goes back to -1.
                syncing = true;
                SelectedIndex = -1;
                syncing = false;
            }
        }

        void OnDataSourceChanged()
        {
            // A selection survives a new DataSource only if the new one holds the selected item.
            var item = SelectedItem;
            if (item == null)
                return;
            int index = Items().IndexOf(item);
            if (index < 0)
            {
                SelectedItem = null;
                return;
            }
            syncing = true;
            SelectedIndex = index;
            syncing = false;
        }
    }
}
