// Stand-in for Syncfusion's SfSegmentedControl (Syncfusion.Buttons.XForms): a row of segments from
// ItemsSource with one selected index; SelectionChanged is raised whenever SelectedIndex changes.
// The text screen lists the segments with GetItemTexts and picks one with Select.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode
    {
        Text,
        Image,
        ImageWithText
    }

    /// <summary>One segment: its text and its icon glyph (in the control's icon font).</summary>
    public class SfSegmentItem
    {
        public string Text { get; set; }
        public string IconFont { get; set; }
    }

    /// <summary>How the selected segment is marked.</summary>
    public class SelectionIndicatorSettings : BindableObject
    {
        /// <summary>
        /// Only Color is defined, as a bindable property without a CLR property around it. The
        /// library's SelectionIndicatorSettings exposes Color as a property and has further
        /// settings besides it.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs(int index)
        {
            Index = index;
        }

        /// <summary>The index of the newly selected segment.</summary>
        public int Index { get; }
    }

    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs((int)n)));

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfSegmentedControl), 0d);

        public static readonly BindableProperty SegmentHeightProperty =
            BindableProperty.Create(nameof(SegmentHeight), typeof(double), typeof(SfSegmentedControl), 40d);

        public static readonly BindableProperty VisibleSegmentsCountProperty =
            BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);

        public static readonly BindableProperty DisplayModeProperty =
            BindableProperty.Create(nameof(DisplayMode), typeof(SegmentDisplayMode), typeof(SfSegmentedControl), SegmentDisplayMode.Text);

        public static readonly BindableProperty FontIconFontFamilyProperty =
            BindableProperty.Create(nameof(FontIconFontFamily), typeof(string), typeof(SfSegmentedControl), null);

        public static readonly BindableProperty FontIconFontSizeProperty =
            BindableProperty.Create(nameof(FontIconFontSize), typeof(double), typeof(SfSegmentedControl), 14d);

        /// <summary>
        /// FontIconFontColor, FontColor and BorderColor are registered in this stub without CLR
        /// properties, so code can reach them only through GetValue and SetValue. The library's
        /// control exposes all three as properties.
        /// </summary>
        public static readonly BindableProperty FontIconFontColorProperty =
            BindableProperty.Create("FontIconFontColor", typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty FontColorProperty =
            BindableProperty.Create("FontColor", typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty =
            BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfSegmentedControl), null,
                defaultValueCreator: b => new SelectionIndicatorSettings());

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double SegmentHeight
        {
            get => (double)GetValue(SegmentHeightProperty);
            set => SetValue(SegmentHeightProperty, value);
        }

        public int VisibleSegmentsCount
        {
            get => (int)GetValue(VisibleSegmentsCountProperty);
            set => SetValue(VisibleSegmentsCountProperty, value);
        }

        public SegmentDisplayMode DisplayMode
        {
            get => (SegmentDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public string FontIconFontFamily
        {
            get => (string)GetValue(FontIconFontFamilyProperty);
            set => SetValue(FontIconFontFamilyProperty, value);
        }

        public double FontIconFontSize
        {
            get => (double)GetValue(FontIconFontSizeProperty);
            set => SetValue(FontIconFontSizeProperty, value);
        }




        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }

        /// <summary>Each segment's text, in order (for the text screen).</summary>
        public IList<string> GetItemTexts()
        {
            var texts = new List<string>();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    texts.Add(item is SfSegmentItem segment ? segment.Text : item?.ToString());
            return texts;
        }

        /// <summary>
        /// What tapping segment <paramref name="index"/> does (called by the text screen): it becomes
        /// the selected segment, which raises SelectionChanged when the selection moves.
        /// </summary>
        public void Select(int index)
        {
            int count = GetItemTexts().Count;
            if (index < 0 || index >= count)
                throw new ArgumentOutOfRangeException(nameof(index), index, "The control has " + count + " segments.");
            SelectedIndex = index;
        }
    }
}
