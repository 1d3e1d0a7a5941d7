// Stand-in for the renderers of the Syncfusion controls and of BarcodeScanner.XF's CameraView: what the text
// screen shows of them and what it raises on them, through the public hooks those stand-ins offer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using GoogleVisionBarCodeScanner;
using Syncfusion.ListView.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal static class Controls
    {
        /// <summary>Controls printed as one line, whose inner views the screen doesn't look into.</summary>
        public static bool IsWhole(Element element) =>
            element is SfButton || element is SfComboBox || element is SfAutoComplete || element is SfSegmentedControl
            || element is SfNumericUpDown || element is SfListView || element is CameraView;

        public static bool IsButton(Element element) => element is SfButton;

        public static bool TryTap(Element element)
        {
            if (element is SfButton button)
            {
                button.RaiseClicked();
                return true;
            }
            return false;
        }

        public static Element InputViewOf(Element element) => (element as SfTextInputLayout)?.InputView;

        /// <summary>Each item's text, for the controls that pick one of a list; null for other elements.</summary>
        public static IList<string> Options(Element element)
        {
            switch (element)
            {
                case SfComboBox combo: return combo.GetItemTexts();
                case SfAutoComplete auto: return auto.GetItemTexts();
                case SfSegmentedControl segments: return segments.GetItemTexts();
                default: return null;
            }
        }

        public static int SelectedIndex(Element element)
        {
            switch (element)
            {
                case SfComboBox combo: return combo.SelectedIndex;
                case SfAutoComplete auto: return auto.SelectedIndex;
                case SfSegmentedControl segments: return segments.SelectedIndex;
                default: return -1;
            }
        }

        public static void Select(Element element, int index)
        {
            switch (element)
            {
                case SfComboBox combo: combo.Select(index); break;
                case SfAutoComplete auto: auto.Select(index); break;
                case SfSegmentedControl segments: segments.Select(index); break;
            }
        }

        public static bool TrySetText(Element element, string text)
        {
            switch (element)
            {
                case SfNumericUpDown numeric:
                    if (text.Length == 0)
                    {
                        numeric.Value = null;
                        return true;
                    }
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        throw new ScreenException("a number is needed, e.g. 2.5");
                    numeric.Value = value;
                    return true;
                case SfAutoComplete auto:
                    auto.Text = text;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>What follows the type on the element's line; null for elements without a value.</summary>
        public static string ValueOf(Element element)
        {
            switch (element)
            {
                case SfTextInputLayout layout:
                    if (layout.HasError)
                        return $" error \"{layout.ErrorText}\"";
                    return layout.ShowHelperText && !string.IsNullOrEmpty(layout.HelperText) ? $" helper \"{layout.HelperText}\"" : "";
                case SfNumericUpDown numeric:
                    return numeric.Value == null ? "" : " " + Convert.ToString(numeric.Value, CultureInfo.InvariantCulture);
                case SfListView list:
                    int count = 0;
                    foreach (object _ in ListItems(list))
                        count++;
                    return count == 1 ? " 1 item" : $" {count} items";
                case CameraView camera:
                    return (camera.IsScanning ? " scanning" : " not scanning") + (camera.TorchOn ? ", torch on" : ", torch off")
                        + ", camera " + camera.CameraFacing.ToString().ToLowerInvariant();
                default:
                    return null;
            }
        }

        public static string TextOf(Element element) => (element as SfButton)?.Text;

        /// <summary>The items a list shows (after its filter), in order; null for other elements.</summary>
        public static IEnumerable ListItems(Element element)
        {
            if (!(element is SfListView list))
                return null;
            return (IEnumerable)list.DataSource?.DisplayItems ?? list.ItemsSource ?? Array.Empty<object>();
        }

        /// <summary>The list's item template made for <paramref name="item"/>, bound to it.</summary>
        public static Element CreateItemView(Element element, object item)
        {
            var list = (SfListView)element;
            DataTemplate template = list.ItemTemplate?.SelectDataTemplate(item, list);
            object content = template?.CreateContent();
            if (content is ViewCell cell)
                content = cell.View;
            if (content is BindableObject bindable)
                bindable.BindingContext = item;
            return content as Element;
        }

        public static void RaiseItemTapped(Element list, object item) => ((SfListView)list).RaiseItemTapped(item);

        public static void RaiseItemDoubleTapped(Element list, object item) => ((SfListView)list).RaiseItemDoubleTapped(item);

        public static View RaiseSwipe(Element list, object item, bool left) =>
            ((SfListView)list).RaiseSwipe(item, left ? Syncfusion.ListView.XForms.SwipeDirection.Left : Syncfusion.ListView.XForms.SwipeDirection.Right);

        public static bool IsCamera(Element element) => element is CameraView;

        public static void RaiseDetected(Element element, string code)
        {
            var camera = (CameraView)element;
            if (!camera.IsScanning)
                throw new ScreenException("the camera is not scanning");
            camera.RaiseDetected(code);
        }
    }
}
