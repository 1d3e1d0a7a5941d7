// Stand-in for Syncfusion's SfNumericUpDown (Syncfusion.SfNumericUpDown.XForms): a number box with
// spin buttons. Value is a number (double) or null when empty, kept within Minimum..Maximum and
// rounded to MaximumDecimalDigits; every change of Value raises ValueChanged.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum SpinButtonAlignment
    {
        Right,
        Left,
        Both
    }

    /// <summary>
    /// Empty in this stub, unlike Syncfusion's ValueEventArgs, which carry the new value; a handler
    /// here has to read Value from the sender.
    /// </summary>
    public class ValueEventArgs : EventArgs
    {
    }

    /// <summary>The look of one spin button: a glyph drawn in a font.</summary>
    public class UpDownButtonSettings : BindableObject
    {
        public static readonly BindableProperty ButtonFontIconProperty =
            BindableProperty.Create(nameof(ButtonFontIcon), typeof(string), typeof(UpDownButtonSettings), null);

        public static readonly BindableProperty ButtonFontFamilyProperty =
            BindableProperty.Create(nameof(ButtonFontFamily), typeof(string), typeof(UpDownButtonSettings), null);

        public static readonly BindableProperty ButtonFontSizeProperty =
            BindableProperty.Create(nameof(ButtonFontSize), typeof(double), typeof(UpDownButtonSettings), 14d);

        public static readonly BindableProperty ButtonFontColorProperty =
            BindableProperty.Create(nameof(ButtonFontColor), typeof(Color), typeof(UpDownButtonSettings), Color.Default);

        public string ButtonFontIcon
        {
            get => (string)GetValue(ButtonFontIconProperty);
            set => SetValue(ButtonFontIconProperty, value);
        }

        public string ButtonFontFamily
        {
            get => (string)GetValue(ButtonFontFamilyProperty);
            set => SetValue(ButtonFontFamilyProperty, value);
        }

        public double ButtonFontSize
        {
            get => (double)GetValue(ButtonFontSizeProperty);
            set => SetValue(ButtonFontSizeProperty, value);
        }

        public Color ButtonFontColor
        {
            get => (Color)GetValue(ButtonFontColorProperty);
            set => SetValue(ButtonFontColorProperty, value);
        }
    }

    public class SfNumericUpDown : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), null, BindingMode.TwoWay,
                coerceValue: (b, v) => ((SfNumericUpDown)b).Coerce(v),
                propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ValueChanged?.Invoke(b, new ValueEventArgs()));

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue);

        public static readonly BindableProperty MaximumDecimalDigitsProperty =
            BindableProperty.Create(nameof(MaximumDecimalDigits), typeof(int), typeof(SfNumericUpDown), 2);

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(SfNumericUpDown), TextAlignment.Start);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public static readonly BindableProperty UpDownButtonColorProperty =
            BindableProperty.Create(nameof(UpDownButtonColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public static readonly BindableProperty SpinButtonAlignmentProperty =
            BindableProperty.Create(nameof(SpinButtonAlignment), typeof(SpinButtonAlignment), typeof(SfNumericUpDown), SpinButtonAlignment.Right);

        public event EventHandler<ValueEventArgs> ValueChanged;

        /// <summary>The number shown (a double), or null when the box is empty. Numbers and numeric text are accepted.</summary>
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int MaximumDecimalDigits
        {
            get => (int)GetValue(MaximumDecimalDigitsProperty);
            set => SetValue(MaximumDecimalDigitsProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color UpDownButtonColor
        {
            get => (Color)GetValue(UpDownButtonColorProperty);
            set => SetValue(UpDownButtonColorProperty, value);
        }

        public SpinButtonAlignment SpinButtonAlignment
        {
            get => (SpinButtonAlignment)GetValue(SpinButtonAlignmentProperty);
            set => SetValue(SpinButtonAlignmentProperty, value);
        }

        public UpDownButtonSettings IncrementButtonSettings { get; set; } = new UpDownButtonSettings();

        public UpDownButtonSettings DecrementButtonSettings { get; set; } = new UpDownButtonSettings();

        object Coerce(object value)
        {
            double number;
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    if (string.IsNullOrWhiteSpace(text))
                        return null;
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                        && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        return null;
                    break;
                case IConvertible convertible:
                    number = convertible.ToDouble(CultureInfo.InvariantCulture);
                    break;
                default:
                    return null;
            }
            number = Math.Max(Minimum, Math.Min(Maximum, number));
            int digits = Math.Max(0, Math.Min(15, MaximumDecimalDigits));
            return Math.Round(number, digits);
        }
    }
}
