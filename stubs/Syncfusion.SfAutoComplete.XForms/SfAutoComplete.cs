// Stand-in for Syncfusion's SfAutoComplete (Syncfusion.SfAutoComplete.XForms): a text box that suggests
// items of DataSource (shown through DisplayMemberPath). SelectedItem and SelectedIndex follow each
// other; SelectionChanged is raised whenever the selected item changes. Typed text alone selects
// nothing. The text screen lists the items with GetItemTexts and picks one with Select.
using System;
using Syncfusion.Core.XForms;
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

    /// <summary>
    /// Empty in this stub, unlike Syncfusion's event args, which carry the selected value; a
    /// handler here has to read the selection from the sender.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class SfAutoComplete : SelectionView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(SfAutoComplete), Color.Default);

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

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;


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

        /// <summary>
        /// The item passed in is dropped, so handlers learn only that the selection changed, not
        /// what it changed to.
        /// </summary>
        protected override void RaiseSelectionChanged(object item) => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
    }
}
