// Stand-in for the Xamarin.Forms Android renderer, part 2: the text screen's commands, raising on the views
// what a renderer raises when the user types, taps, picks, swipes, scans or presses back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    public sealed partial class TextScreen
    {
        /// <summary>Carries out one command; false when the page needn't be printed again.</summary>
        bool Execute(string line)
        {
            string[] words = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0];
            string rest = words.Length > 1 ? words[1] : "";
            if (command != "tap" && command != "show")
                _swipe = null;
            switch (command)
            {
                case "show":
                    if (rest.Length == 0)
                        return true;
                    ShowOptions(rest.Trim());
                    return false;
                case "back":
                    Back();
                    return true;
                case "tap":
                    Tap(Need(rest, "tap NAME|@Handler"));
                    return true;
                case "type":
                {
                    string[] parts = Need(rest, "type NAME TEXT").Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                    TypeText(Named(parts[0]), parts.Length > 1 ? parts[1] : "");
                    return true;
                }
                case "enter":
                {
                    Element target = InputOf(Named(Need(rest, "enter NAME")));
                    if (!(target is Entry entry))
                        throw new ScreenException($"{rest} is not an entry");
                    CheckEnabled(entry, rest);
                    entry.SendCompleted();
                    return true;
                }
                case "pick":
                {
                    string[] parts = Need(rest, "pick NAME INDEX").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !int.TryParse(parts[1], out int index))
                        throw new ScreenException("usage: pick NAME INDEX");
                    Pick(parts[0], index);
                    return true;
                }
                case "date":
                {
                    string[] parts = Need(rest, "date NAME yyyy-MM-dd").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !DateTime.TryParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                        throw new ScreenException("usage: date NAME yyyy-MM-dd");
                    if (!(InputOf(Named(parts[0])) is DatePicker picker))
                        throw new ScreenException($"{parts[0]} is not a date picker");
                    CheckEnabled(picker, parts[0]);
                    picker.Date = date;
                    return true;
                }
                case "item":
                case "double":
                case "swipe":
                    ListCommand(command, Need(rest, command == "swipe" ? "swipe LIST N left|right" : command + " LIST N"));
                    return true;
                case "scan":
                {
                    string code = Need(rest, "scan CODE");
                    Element camera = VisibleElements().FirstOrDefault(Controls.IsCamera);
                    if (camera == null)
                        throw new ScreenException("no camera view on the screen");
                    Controls.RaiseDetected(camera, code);
                    return true;
                }
                default:
                    throw new ScreenException("commands: type NAME TEXT · enter NAME · tap NAME|@Handler · pick NAME INDEX · date NAME yyyy-MM-dd · " +
                        "item LIST N · double LIST N · swipe LIST N left|right · scan CODE · back · show [NAME] · quit");
            }
        }

        static string Need(string argument, string usage)
        {
            if (string.IsNullOrWhiteSpace(argument))
                throw new ScreenException("usage: " + usage);
            return argument.Trim();
        }

        /// <summary>The Android back button: the page (and its navigation page) may handle it, else it pops.</summary>
        void Back()
        {
            IReadOnlyList<Page> modals = _app.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                Page modal = modals[modals.Count - 1];
                if (!modal.SendBackButtonPressed())
                    _ = _app.NavigationProxy.PopModalAsync();
                return;
            }
            // When no page handles back on the main page, this stub only prints a note and keeps
            // running, whereas the Android activity would finish.
            if (_app.MainPage == null || !_app.MainPage.SendBackButtonPressed())
                WriteLine("(back on the first page: the app would close)");
        }

        void Tap(string target)
        {
            if (target.StartsWith("@"))
            {
                string handler = target.Substring(1);
                if (_swipe != null)
                {
                    Element inSwipe = Tappables(_swipe.View).FirstOrDefault(e => HandlerName(e) == handler);
                    if (inSwipe != null)
                    {
                        _swipe = null;
                        Press(inSwipe, target);
                        return;
                    }
                }
                Element element = VisibleElements().FirstOrDefault(e => HandlerName(e) == handler);
                if (element == null)
                    throw new ScreenException($"nothing on the screen is handled by {handler}");
                Press(element, target);
                return;
            }
            Press(Named(target), target);
        }

        void Press(Element element, string label)
        {
            if (element is VisualElement visual)
                CheckEnabled(visual, label);
            switch (element)
            {
                case Button button:
                    button.SendClicked();
                    return;
                case MenuItem item:
                    if (!item.IsEnabled)
                        throw new ScreenException($"{label} is disabled");
                    ((IMenuItemController)item).Activate();
                    return;
                case TapGestureRecognizer gesture:
                    gesture.SendTapped(gesture.Parent as View);
                    return;
            }
            if (Controls.TryTap(element))
                return;
            TapGestureRecognizer tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null)
                throw new ScreenException($"{label} can't be tapped");
            tap.SendTapped((View)element);
        }

        void TypeText(Element element, string text)
        {
            element = InputOf(element);
            if (element is VisualElement visual)
                CheckEnabled(visual, NameOf(element));
            if (element is InputView input)
            {
                if (input.IsReadOnly)
                    throw new ScreenException($"{NameOf(element)} is read-only");
                // The whole text is set at once, so TextChanged fires a single time with the old
                // and new text, whereas typing on a device changes it keystroke by keystroke.
                input.Text = text;
                return;
            }
            if (Controls.TrySetText(element, text))
                return;
            throw new ScreenException($"{NameOf(element)} takes no text");
        }

        void Pick(string name, int index)
        {
            Element element = InputOf(Named(name));
            if (element is VisualElement visual)
                CheckEnabled(visual, name);
            IList<string> options = Options(element) ?? throw new ScreenException($"{name} has nothing to pick");
            if (index < 0 || index >= options.Count)
                throw new ScreenException($"{name} has items 0 to {options.Count - 1}");
            if (element is Picker picker)
                picker.SelectedIndex = index;
            else
                Controls.Select(element, index);
        }

        void ShowOptions(string name)
        {
            Element element = InputOf(Named(name));
            IList<string> options = Options(element) ?? throw new ScreenException($"{name} has nothing to pick");
            for (int i = 0; i < options.Count; i++)
                WriteLine($"  {i} {options[i]}");
        }

        void ListCommand(string command, string arguments)
        {
            string[] parts = arguments.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int expected = command == "swipe" ? 3 : 2;
            if (parts.Length != expected || !int.TryParse(parts[1], out int index))
                throw new ScreenException(command == "swipe" ? "usage: swipe LIST N left|right" : $"usage: {command} LIST N");
            Element list = Named(parts[0]);
            List<object> items = Controls.ListItems(list)?.Cast<object>().ToList() ?? throw new ScreenException($"{parts[0]} is not a list");
            if (list is VisualElement visual)
                CheckEnabled(visual, parts[0]);
            if (index < 0 || index >= items.Count)
                throw new ScreenException(items.Count == 0 ? $"{parts[0]} is empty" : $"{parts[0]} has items 0 to {items.Count - 1}");
            object item = items[index];
            if (command == "item")
                Controls.RaiseItemTapped(list, item);
            else if (command == "double")
                Controls.RaiseItemDoubleTapped(list, item);
            else
            {
                bool left = parts[2] == "left";
                if (!left && parts[2] != "right")
                    throw new ScreenException("usage: swipe LIST N left|right");
                View view = Controls.RaiseSwipe(list, item, left);
                if (view == null)
                    WriteLine($"(swiping {parts[2]} reveals nothing on {parts[0]})");
                else
                    _swipe = new Swipe { List = list, Index = index, Direction = parts[2], View = view };
            }
        }

        static void CheckEnabled(VisualElement element, string label)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsEnabled)
                    throw new ScreenException($"{label} is disabled");
            }
        }

        /// <summary>An input layout stands for the input view inside it.</summary>
        static Element InputOf(Element element)
        {
            if (element is InputView || element is DatePicker || element is Picker)
                return element;
            return Controls.InputViewOf(element) ?? element;
        }
    }

    /// <summary>A command that can't be carried out (printed as "! message").</summary>
    internal sealed class ScreenException : Exception
    {
        public ScreenException(string message) : base(message)
        {
        }
    }
}
