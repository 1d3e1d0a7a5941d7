// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms, namespace Syncfusion.XForms.ComboBox):
// a drop-down over DataSource showing each item through DisplayMemberPath. SelectedItem and
// SelectedIndex follow each other; SelectionChanged is raised whenever the selected item changes.
// The text screen lists the items with GetItemTexts and picks one with Select.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs(object value) => Value = value;

        /// <summary>The newly selected item (null when the selection was cleared).</summary>
        public object Value { get; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnDataSourceChanged());

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfComboBox), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        bool syncing;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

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

        /// <summary>The text in the box: the selected item's display text.</summary>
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

        /// <summary>Each item's display text, in DataSource order (for the text screen).</summary>
        public IList<string> GetItemTexts()
        {
            var texts = new List<string>();
            foreach (var item in Items())
                texts.Add(DisplayText(item));
            return texts;
        }

        /// <summary>
        /// What picking item <paramref name="index"/> from the drop-down does (called by the text
        /// screen): it becomes the selection, which raises SelectionChanged when the item changes.
        /// </summary>
        public void Select(int index)
        {
            var items = Items();
            if (index < 0 || index >= items.Count)
                throw new ArgumentOutOfRangeException(nameof(index), index, "The combo box has " + items.Count + " items.");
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
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item));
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
