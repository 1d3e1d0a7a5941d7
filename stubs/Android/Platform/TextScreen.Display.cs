// Stand-in for the Xamarin.Forms Android renderer, part 3: what the text screen shows of a page (its named
// views, unnamed tappable views by their handler, list items through their item template).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Xamarin.Forms.Platform.Android
{
    public sealed partial class TextScreen
    {
        /// <summary>The page's instance fields that hold elements (x:Name fields and code-built fields alike), by name.</summary>
        static List<KeyValuePair<string, Element>> NamedElements(Page page)
        {
            var named = new List<KeyValuePair<string, Element>>();
            var types = new List<Type>();
            for (Type type = page.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                types.Insert(0, type);
            foreach (Type type in types)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Element).IsAssignableFrom(field.FieldType) || typeof(Page).IsAssignableFrom(field.FieldType) || field.Name.Contains('<'))
                        continue;
                    if (field.GetValue(page) is Element element && !(element is Page))
                        named.Add(new KeyValuePair<string, Element>(field.Name, element));
                }
            }
            return named;
        }

        Element Named(string name)
        {
            Page page = CurrentPage ?? throw new ScreenException("no page is shown");
            List<KeyValuePair<string, Element>> named = NamedElements(page);
            KeyValuePair<string, Element> found = named.FirstOrDefault(n => n.Key == name);
            if (found.Value == null)
                found = named.FirstOrDefault(n => string.Equals(n.Key, name, StringComparison.OrdinalIgnoreCase));
            if (found.Value == null)
                throw new ScreenException($"no view named {name} on {page.GetType().Name}");
            if (!IsShown(found.Value, page))
                throw new ScreenException($"{found.Key} is not visible");
            return found.Value;
        }

        string NameOf(Element element)
        {
            Page page = CurrentPage;
            return page == null ? element.GetType().Name :
                NamedElements(page).FirstOrDefault(n => n.Value == element).Key ?? element.GetType().Name;
        }

        /// <summary>Visible when it and every parent up to the page is visible.</summary>
        static bool IsShown(Element element, Page page)
        {
            for (Element e = element; e != null && e != page; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            }
            return true;
        }

        /// <summary>The page's elements in screen order: toolbar items, title view, content.</summary>
        static IEnumerable<Element> Roots(Page page)
        {
            foreach (ToolbarItem item in page.ToolbarItems)
                yield return item;
            View titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
                yield return titleView;
            foreach (Element child in ((IElementController)page).LogicalChildren)
                yield return child;
        }

        static readonly string[] ViewProperties = { "Content", "LeadingView" };

        /// <summary>An element's children; controls that the screen shows whole are not looked into.</summary>
        static IEnumerable<Element> Children(Element element)
        {
            if (Controls.IsWhole(element))
                yield break;
            var seen = new HashSet<Element>();
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                if (seen.Add(child))
                    yield return child;
            }
            foreach (string name in ViewProperties)
            {
                PropertyInfo property = element.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && typeof(View).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0
                    && property.GetValue(element) is View view && seen.Add(view))
                    yield return view;
            }
            if (element is View withGestures)
            {
                foreach (TapGestureRecognizer tap in withGestures.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    if (seen.Add(tap))
                        yield return tap;
                }
            }
        }

        /// <summary>Every visible element of the current page, in screen order.</summary>
        IEnumerable<Element> VisibleElements()
        {
            Page page = CurrentPage;
            if (page == null)
                yield break;
            var seen = new HashSet<Element>(ReferenceEqualityComparer.Instance);
            var stack = new Stack<Element>(Roots(page).Reverse());
            while (stack.Count > 0)
            {
                Element element = stack.Pop();
                if (!seen.Add(element) || (element is VisualElement v && !v.IsVisible))
                    continue;
                yield return element;
                foreach (Element child in Children(element).Reverse())
                    stack.Push(child);
            }
        }

        static IEnumerable<Element> Tappables(Element root)
        {
            var stack = new Stack<Element>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Element element = stack.Pop();
                if (element is VisualElement v && !v.IsVisible)
                    continue;
                if (!(element is TapGestureRecognizer) && HandlerName(element) != null)
                    yield return element;
                foreach (Element child in Children(element).Reverse())
                    stack.Push(child);
            }
        }

        /// <summary>The method name of the handler on the element's Clicked (or Tapped) event, if any.</summary>
        static string HandlerName(Element element)
        {
            switch (element)
            {
                case Button _:
                case MenuItem _:
                    return EventHandlerName(element, "Clicked");
                case TapGestureRecognizer _:
                    return EventHandlerName(element, "Tapped");
            }
            if (Controls.IsButton(element))
                return EventHandlerName(element, "Clicked");
            if (element is View view)
            {
                foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    string name = EventHandlerName(tap, "Tapped");
                    if (name != null)
                        return name;
                }
            }
            return null;
        }

        static string EventHandlerName(object target, string eventName)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
                    return (field.GetValue(target) as Delegate)?.GetInvocationList().FirstOrDefault()?.Method.Name;
            }
            return null;
        }

        // ---- printing -------------------------------------------------------------------------------------

        void Print()
        {
            // Where the Android renderer draws the page, this writes it as text: a header with the
            // page type and title, then a line for each view that has a field name or a
            // Clicked/Tapped handler, with each list's items under it. Views whose IsVisible is
            // false, or whose parent's is, are left out.
            Page page = CurrentPage;
            var text = new StringBuilder();
            if (page == null)
            {
                text.AppendLine("== (no page) ==");
                Write(text.ToString());
                return;
            }
            string title = TitleOf(page);
            text.AppendLine(string.IsNullOrEmpty(title) ? $"== {page.GetType().Name} ==" : $"== {page.GetType().Name}: {title} ==");

            List<KeyValuePair<string, Element>> named = NamedElements(page);
            var names = new Dictionary<Element, string>(ReferenceEqualityComparer.Instance);
            foreach (KeyValuePair<string, Element> n in named)
            {
                if (!names.ContainsKey(n.Value))
                    names.Add(n.Value, n.Key);
            }

            var seen = new HashSet<Element>(ReferenceEqualityComparer.Instance);
            var stack = new Stack<(Element Element, bool Visible)>(Roots(page).Reverse().Select(e => (e, true)));
            while (stack.Count > 0)
            {
                (Element element, bool visible) = stack.Pop();
                if (!seen.Add(element))
                    continue;
                visible = visible && !(element is VisualElement v && !v.IsVisible);
                if (visible)
                    Describe(element, names, text);
                foreach (Element child in Children(element).Reverse())
                    stack.Push((child, visible));
            }
            // Named views that the walk didn't reach (not attached, or inside a control that keeps its views).
            foreach (KeyValuePair<string, Element> n in named)
            {
                if (!seen.Contains(n.Value) && IsShown(n.Value, page))
                {
                    seen.Add(n.Value);
                    Describe(n.Value, names, text);
                }
            }
            Write(text.ToString());
        }

        static string TitleOf(Page page)
        {
            View titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
            {
                string texts = string.Join(" ", TextsOf(titleView));
                if (texts.Length > 0)
                    return texts;
            }
            return page.Title;
        }

        void Describe(Element element, Dictionary<Element, string> names, StringBuilder text)
        {
            names.TryGetValue(element, out string name);
            string handler = HandlerName(element);
            if (name == null && (handler == null || element is TapGestureRecognizer))
                return;
            string label = name ?? "@" + handler;
            string suffix = name != null && handler != null ? " @" + handler : "";
            text.AppendLine($"{label}: {element.GetType().Name}{ValueOf(element, name)}{suffix}");

            IEnumerable items = Controls.ListItems(element);
            if (items != null)
            {
                int index = 0;
                foreach (object item in items)
                {
                    string texts;
                    try
                    {
                        texts = string.Join(" | ", TextsOf(Controls.CreateItemView(element, item)));
                    }
                    catch (Exception e)
                    {
                        // The item template failed for this item (the app would crash drawing it).
                        texts = $"(item template failed: {e.GetType().Name}: {e.Message})";
                    }
                    text.AppendLine($"  [{index}] {texts}");
                    if (_swipe != null && _swipe.List == element && _swipe.Index == index)
                    {
                        // The swipe view is not slid into place on the row. Its tappable buttons
                        // are listed on a line under the swiped item instead.
                        IEnumerable<string> buttons = Tappables(_swipe.View).Select(t => "@" + HandlerName(t) + Quoted(string.Join(" ", TextsOf(t))));
                        text.AppendLine($"      swiped {_swipe.Direction}: {string.Join(", ", buttons)}");
                    }
                    index++;
                }
            }
        }

        static string Quoted(string value) => string.IsNullOrEmpty(value) ? "" : $" \"{value}\"";

        /// <summary>The element's text or value as printed after its type.</summary>
        string ValueOf(Element element, string name)
        {
            switch (element)
            {
                case Label label:
                    return Quoted(Readable(LabelText(label)));
                case InputView input:
                {
                    string value = $" \"{input.Text ?? ""}\"";
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    if (string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(placeholder))
                        value += $" placeholder \"{placeholder}\"";
                    return value;
                }
                case Button button:
                    return Quoted(Readable(button.Text));
                case MenuItem item:
                    return Quoted(Readable(item.Text));
                case DatePicker date:
                    // The date is always printed as yyyy-MM-dd, whatever the DatePicker's Format,
                    // which a real picker uses to show the date.
                    return " " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? " running" : "";
                case Image image:
                    // Only a FileImageSource prints, and then only its file name. Other sources
                    // print nothing.
                    return image.Source is FileImageSource file ? " " + file.File : "";
            }
            if (Controls.IsButton(element))
                return Quoted(Readable(Controls.TextOf(element)));
            IList<string> options = Options(element);
            if (options != null)
            {
                int selected = element is Picker picker ? picker.SelectedIndex : Controls.SelectedIndex(element);
                string value = selected >= 0 && selected < options.Count ? $" \"{options[selected]}\"" : " (none)";
                // A real picker or combo box shows its items only once it is opened. Here, lists
                // of up to 12 options are printed inline with their indexes. Longer ones print
                // only a count and a hint to show the view by name.
                if (options.Count <= 12)
                    return value + " [" + string.Join(" | ", options.Select((o, i) => $"{i} {o}")) + "]";
                return value + $" [{options.Count} items: show {name ?? "NAME"}]";
            }
            return Controls.ValueOf(element) ?? "";
        }

        IList<string> Options(Element element)
        {
            if (element is Picker picker)
                return picker.Items;
            return Controls.Options(element);
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        /// <summary>Text without icon-font glyphs (Unicode private use), which show as nothing readable.</summary>
        static string Readable(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var readable = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (char.GetUnicodeCategory(c) != UnicodeCategory.PrivateUse)
                    readable.Append(c);
            }
            return readable.ToString().Trim();
        }

        /// <summary>The readable texts of the visible views under <paramref name="root"/>, in order.</summary>
        static List<string> TextsOf(Element root)
        {
            var texts = new List<string>();
            if (root == null)
                return texts;
            var stack = new Stack<Element>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Element element = stack.Pop();
                if (element is VisualElement v && !v.IsVisible)
                    continue;
                string text = element switch
                {
                    Label label => LabelText(label),
                    InputView input => input.Text,
                    Button button => button.Text,
                    _ => Controls.TextOf(element),
                };
                text = Readable(text);
                if (!string.IsNullOrEmpty(text))
                    texts.Add(text);
                foreach (Element child in Children(element).Reverse())
                    stack.Push(child);
            }
            return texts;
        }
    }
}
