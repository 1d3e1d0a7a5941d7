// Stand-in for Syncfusion's SfAutoComplete (Syncfusion.SfAutoComplete.XForms): a text box that suggests
// items of DataSource (shown through DisplayMemberPath). SelectedItem and SelectedIndex follow each
// other; SelectionChanged is raised whenever the selected item changes. Typed text alone selects
// nothing. The text screen lists the items with GetItemTexts and picks one with Select.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    public enum AutoCompleteMode
    {
        Suggest,
        Append,
        SuggestAppend
    }

    public enum TextHighlightMode
    {
        FirstOccurrence,
        MultipleOccurrence
    }

    public enum SuggestionBoxPlacement
    {
        Top,
        Bottom
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs(object value) => Value = value;

        /// <summary>The newly selected item (null when the selection was cleared).</summary>
        public object Value { get; }
    }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete), null,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnDataSourceChanged());

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfAutoComplete), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfAutoComplete), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty NoResultsFoundTextProperty =
            BindableProperty.Create(nameof(NoResultsFoundText), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty HighlightedTextColorProperty =
            BindableProperty.Create(nameof(HighlightedTextColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty IgnoreDiacriticProperty =
            BindableProperty.Create(nameof(IgnoreDiacritic), typeof(bool), typeof(SfAutoComplete), true);

        public static readonly BindableProperty SuggestionModeProperty =
            BindableProperty.Create(nameof(SuggestionMode), typeof(SuggestionMode), typeof(SfAutoComplete), SuggestionMode.StartsWith);

        public static readonly BindableProperty AutoCompleteModeProperty =
            BindableProperty.Create(nameof(AutoCompleteMode), typeof(AutoCompleteMode), typeof(SfAutoComplete), AutoCompleteMode.Suggest);

        public static readonly BindableProperty TextHighlightModeProperty =
            BindableProperty.Create(nameof(TextHighlightMode), typeof(TextHighlightMode), typeof(SfAutoComplete), TextHighlightMode.FirstOccurrence);

        public static readonly BindableProperty SuggestionBoxPlacementProperty =
            BindableProperty.Create(nameof(SuggestionBoxPlacement), typeof(SuggestionBoxPlacement), typeof(SfAutoComplete), SuggestionBoxPlacement.Bottom);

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

        /// <summary>The text in the box: what was typed, or the selected item's display text.</summary>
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

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>Shown when no item matches the typed text.</summary>
        public string NoResultsFoundText
        {
            get => (string)GetValue(NoResultsFoundTextProperty);
            set => SetValue(NoResultsFoundTextProperty, value);
        }

        public Color HighlightedTextColor
        {
            get => (Color)GetValue(HighlightedTextColorProperty);
            set => SetValue(HighlightedTextColorProperty, value);
        }

        public bool IgnoreDiacritic
        {
            get => (bool)GetValue(IgnoreDiacriticProperty);
            set => SetValue(IgnoreDiacriticProperty, value);
        }

        public SuggestionMode SuggestionMode
        {
            get => (SuggestionMode)GetValue(SuggestionModeProperty);
            set => SetValue(SuggestionModeProperty, value);
        }

        public AutoCompleteMode AutoCompleteMode
        {
            get => (AutoCompleteMode)GetValue(AutoCompleteModeProperty);
            set => SetValue(AutoCompleteModeProperty, value);
        }

        public TextHighlightMode TextHighlightMode
        {
            get => (TextHighlightMode)GetValue(TextHighlightModeProperty);
            set => SetValue(TextHighlightModeProperty, value);
        }

        public SuggestionBoxPlacement SuggestionBoxPlacement
        {
            get => (SuggestionBoxPlacement)GetValue(SuggestionBoxPlacementProperty);
            set => SetValue(SuggestionBoxPlacementProperty, value);
        }

        /// <summary>Empties the box: clears the text and the selection.</summary>
        public void Clear()
        {
            SelectedItem = null;
            Text = string.Empty;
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
        /// What picking item <paramref name="index"/> from the suggestions does (called by the text
        /// screen): it becomes the selection, which raises SelectionChanged when the item changes.
        /// </summary>
        public void Select(int index)
        {
            var items = Items();
            if (index < 0 || index >= items.Count)
                throw new ArgumentOutOfRangeException(nameof(index), index, "The auto-complete has " + items.Count + " items.");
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
