// Stand-in for the Xamarin.Forms Android renderer (Xamarin.Forms.Platform.Android's Platform and page
// renderers): instead of drawing, the text screen prints the current page and reads one command a line.
// It raises what a renderer raises (appearing and disappearing, taps, text input, selections, dialogs'
// answers) and returns from a command once the app has finished reacting to it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The text screen. <c>FormsAppCompatActivity.LoadApplication</c> runs it on standard input and output;
    /// a test runs the same screen with <see cref="Run(Func{Application}, TextReader, TextWriter)"/>.
    /// </summary>
    public sealed class TextScreen
    {
        /// <summary>How long one command may keep the app busy before the screen goes on without it.</summary>
        static readonly TimeSpan BusyLimit = TimeSpan.FromSeconds(120);

        /// <summary>How long the main thread must stay quiet for the app to count as idle.</summary>
        static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(50);

        static TextScreen s_current;

        readonly Application _app;
        readonly TextReader _input;
        readonly TextWriter _output;
        readonly bool _echo;
        readonly ConcurrentQueue<object> _dialogs = new ConcurrentQueue<object>();
        List<Page> _shown = new List<Page>();
        int _abandoned;
        bool _quit;
        Swipe _swipe;

        TextScreen(Application app, TextReader input, TextWriter output, bool echo)
        {
            _app = app;
            _input = input;
            _output = output;
            _echo = echo;
        }

        /// <summary>
        /// Creates the application on the calling thread (after <see cref="Forms.Init"/>, which this calls
        /// when the calling thread isn't the main thread yet) and runs the text screen on it until
        /// <c>quit</c> or the end of <paramref name="input"/>. For tests: each run starts a fresh main-thread queue.
        /// </summary>
        public static void Run(Func<Application> createApplication, TextReader input, TextWriter output)
        {
            if (!MainThread.IsMainThread)
                Forms.Init(Forms.Context ?? new global::Android.App.Activity(), new global::Android.OS.Bundle());
            Run(createApplication(), input, output);
        }

        /// <summary>
        /// Runs the text screen for <paramref name="application"/> on the calling (main) thread until
        /// <c>quit</c> or the end of <paramref name="input"/>. While it runs, <see cref="Console.Out"/> is
        /// <paramref name="output"/>, so what other stand-ins print lands in the same place.
        /// </summary>
        public static void Run(Application application, TextReader input, TextWriter output)
        {
            if (!MainThread.IsMainThread)
                throw new InvalidOperationException("The text screen runs on the thread that called Forms.Init.");
            bool echo = input != Console.In || Console.IsInputRedirected;
            var screen = new TextScreen(application, input, output, echo);
            TextWriter console = Console.Out;
            if (output != console)
                Console.SetOut(output);
            s_current = screen;
            try
            {
                screen.Loop();
            }
            finally
            {
                screen.Unsubscribe();
                s_current = null;
                output.Flush();
                if (output != console)
                    Console.SetOut(console);
            }
        }

        /// <summary>Prints one line on the running screen (or standard output), e.g. for Device.OpenUri.</summary>
        internal static void Notify(string line)
        {
            TextWriter output = s_current?._output ?? Console.Out;
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        void Loop()
        {
            Subscribe();
            Safely(() => _app.SendStart());
            Settle();
            Print();
            while (!_quit)
            {
                Write("> ");
                string line = _input.ReadLine();
                if (line == null)
                {
                    WriteLine("");
                    break;
                }
                if (_echo)
                    WriteLine(line);
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    break;
                // What arrived while the screen waited for input (timer ticks, late continuations) runs first.
                while (Step(TimeSpan.Zero) != null)
                {
                }
                bool printPage = true;
                try
                {
                    printPage = Execute(line);
                }
                catch (ScreenException e)
                {
                    WriteLine("! " + e.Message);
                }
                catch (Exception e)
                {
                    Crash(e);
                }
                Settle();
                if (printPage && !_quit)
                    Print();
            }
        }

        // ---- waiting for the app ------------------------------------------------------------------------

        /// <summary>Runs the main thread until the app is idle, answering the dialogs it shows meanwhile.</summary>
        void Settle()
        {
            while (!_quit)
            {
                RunUntilIdle();
                if (!_dialogs.TryDequeue(out object dialog))
                    return;
                Ask(dialog);
            }
        }

        /// <summary>
        /// Idle: the queue is empty, no async void method started on the main thread is still running and
        /// nothing but timer ticks arrives for a moment; or a dialog waits for its answer. Timers run
        /// meanwhile but don't keep the app busy.
        /// </summary>
        void RunUntilIdle()
        {
            MainThread main = MainThread.Instance;
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew(); // since the last work that wasn't a timer tick
            UpdatePages();
            while (true)
            {
                bool? ran = Step(TimeSpan.Zero);
                if (ran != null)
                {
                    if (ran == false)
                        quiet.Restart();
                    continue;
                }
                if (!_dialogs.IsEmpty)
                    return;
                int operations = main.Operations;
                if (_abandoned > operations)
                    _abandoned = operations;
                if (operations <= _abandoned)
                {
                    if (quiet.Elapsed >= QuietTime)
                        return;
                    if (Step(QuietTime - quiet.Elapsed) == false)
                        quiet.Restart();
                    continue;
                }
                if (clock.Elapsed > BusyLimit)
                {
                    _abandoned = operations;
                    WriteLine($"! the app is still busy after {BusyLimit.TotalSeconds:0} s; going on");
                    return;
                }
                if (Step(TimeSpan.FromMilliseconds(200)) == false)
                    quiet.Restart();
            }
        }

        /// <summary>
        /// Runs one queued item, if one comes within <paramref name="wait"/>: null when none ran, else whether
        /// it was a timer tick.
        /// </summary>
        bool? Step(TimeSpan wait)
        {
            bool? ran;
            try
            {
                ran = MainThread.Instance.RunOne(wait);
            }
            catch (Exception e)
            {
                // An exception nobody caught on the main thread: on a phone the app would crash.
                Crash(e);
                ran = false;
            }
            if (ran != null)
                UpdatePages();
            return ran;
        }

        void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            WriteLine($"[crash] {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
        }

        void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crash(e);
            }
        }

        // ---- pages ----------------------------------------------------------------------------------------

        /// <summary>
        /// What a renderer does when the shown page changes (MainPage set or replaced, push, pop, RemovePage,
        /// modal push or pop): the pages that leave get OnDisappearing, the ones that come get OnAppearing.
        /// Every page is made platform-enabled, so its dialogs are sent instead of queued.
        /// </summary>
        void UpdatePages()
        {
            for (int round = 0; round < 10; round++)
            {
                foreach (Page page in AllPages())
                {
                    var controller = (IVisualElementController)page;
                    if (!controller.IsPlatformEnabled)
                        controller.IsPlatformEnabled = true;
                }
                List<Page> shown = ShownPages();
                if (shown.SequenceEqual(_shown))
                    return;
                List<Page> old = _shown;
                _shown = shown;
                _swipe = null;
                for (int i = old.Count - 1; i >= 0; i--)
                {
                    if (!shown.Contains(old[i]))
                        Safely(old[i].SendDisappearing);
                }
                foreach (Page page in shown)
                {
                    if (!old.Contains(page))
                        Safely(page.SendAppearing);
                }
            }
        }

        /// <summary>The page on top (the last modal page, else MainPage) and the pages it shows inside it.</summary>
        List<Page> ShownPages()
        {
            var shown = new List<Page>();
            Page page = _app.NavigationProxy.ModalStack.LastOrDefault() ?? _app.MainPage;
            while (page != null && !shown.Contains(page))
            {
                shown.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return shown;
        }

        IEnumerable<Page> AllPages()
        {
            var roots = new List<Page>();
            if (_app.MainPage != null)
                roots.Add(_app.MainPage);
            roots.AddRange(_app.NavigationProxy.ModalStack);
            var stack = new Stack<Page>(roots);
            var seen = new HashSet<Page>();
            while (stack.Count > 0)
            {
                Page page = stack.Pop();
                if (!seen.Add(page))
                    continue;
                yield return page;
                foreach (Element child in ((IElementController)page).LogicalChildren)
                {
                    if (child is Page inner)
                        stack.Push(inner);
                }
            }
        }

        Page CurrentPage => _shown.LastOrDefault();

        // ---- dialogs --------------------------------------------------------------------------------------

        void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => ShowDialog(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => ShowDialog(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => ShowDialog(a));
        }

        void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        // May come from any thread (a page can show an alert from a Task.Run).
        void ShowDialog(object arguments)
        {
            _dialogs.Enqueue(arguments);
            MainThread.Instance.Wake();
        }

        /// <summary>Prints a dialog and answers it with the next input line.</summary>
        void Ask(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    if (alert.Accept == null)
                    {
                        WriteLine($"[alert] {Join(alert.Title, alert.Message)} [{alert.Cancel}]");
                        ReadAnswer(_ => true);
                        alert.SetResult(false);
                    }
                    else
                    {
                        WriteLine($"[alert] {Join(alert.Title, alert.Message)} [yes = {alert.Accept} | no = {alert.Cancel}]");
                        string answer = ReadAnswer(a => IsYes(a, alert) || IsNo(a, alert), "answer yes or no");
                        alert.SetResult(answer != null && IsYes(answer, alert));
                    }
                    break;
                case PromptArguments prompt:
                {
                    string initial = string.IsNullOrEmpty(prompt.InitialValue) ? "" : $" initial \"{prompt.InitialValue}\"";
                    string placeholder = string.IsNullOrEmpty(prompt.Placeholder) ? "" : $" placeholder \"{prompt.Placeholder}\"";
                    WriteLine($"[prompt] {Join(prompt.Title, prompt.Message)}{placeholder}{initial} [type the text for {prompt.Accept}, or {prompt.Cancel}]");
                    string answer = ReadAnswer(_ => true);
                    if (answer == null || (prompt.Cancel != null && string.Equals(answer.Trim(), prompt.Cancel, StringComparison.OrdinalIgnoreCase)))
                        prompt.SetResult(null);
                    else
                        prompt.SetResult(prompt.MaxLength > 0 && answer.Length > prompt.MaxLength ? answer.Substring(0, prompt.MaxLength) : answer);
                    break;
                }
                case ActionSheetArguments sheet:
                {
                    var buttons = new List<string>();
                    if (sheet.Destruction != null)
                        buttons.Add(sheet.Destruction);
                    if (sheet.Buttons != null)
                        buttons.AddRange(sheet.Buttons.Where(b => b != null));
                    if (sheet.Cancel != null)
                        buttons.Add(sheet.Cancel);
                    WriteLine($"[action sheet] {sheet.Title} [{string.Join(" | ", buttons)}]");
                    string answer = ReadAnswer(a => buttons.Any(b => string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase)), "answer with a button's text");
                    sheet.SetResult(answer == null ? sheet.Cancel : buttons.First(b => string.Equals(answer.Trim(), b, StringComparison.OrdinalIgnoreCase)));
                    break;
                }
            }
        }

        static bool IsYes(string answer, AlertArguments alert) =>
            Same(answer, "yes") || Same(answer, alert.Accept);

        static bool IsNo(string answer, AlertArguments alert) =>
            Same(answer, "no") || Same(answer, alert.Cancel);

        static bool Same(string a, string b) => b != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);

        static string Join(string title, string message) =>
            string.IsNullOrEmpty(title) ? message : string.IsNullOrEmpty(message) ? title : title + ": " + message;

        /// <summary>Reads lines until one is accepted; null (and the screen quits) at the end of input.</summary>
        string ReadAnswer(Func<string, bool> accept, string hint = null)
        {
            while (true)
            {
                Write("? ");
                string line = _input.ReadLine();
                if (line == null)
                {
                    WriteLine("");
                    _quit = true;
                    return null;
                }
                if (_echo)
                    WriteLine(line);
                if (accept(line))
                    return line;
                WriteLine("! " + hint);
            }
        }

        // ---- commands -------------------------------------------------------------------------------------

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

        // ---- what is on the screen ------------------------------------------------------------------------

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

        static readonly string[] ViewProperties = { "Content", "InputView", "LeadingView", "TrailingView" };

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
                    text.AppendLine($"  [{index}] {string.Join(" | ", TextsOf(Controls.CreateItemView(element, item)))}");
                    if (_swipe != null && _swipe.List == element && _swipe.Index == index)
                    {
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
                    return " " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? " running" : "";
                case Image image:
                    return image.Source is FileImageSource file ? " " + file.File : "";
            }
            if (Controls.IsButton(element))
                return Quoted(Readable(Controls.TextOf(element)));
            IList<string> options = Options(element);
            if (options != null)
            {
                int selected = element is Picker picker ? picker.SelectedIndex : Controls.SelectedIndex(element);
                string value = selected >= 0 && selected < options.Count ? $" \"{options[selected]}\"" : " (none)";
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

        // ---- output ---------------------------------------------------------------------------------------

        void Write(string text)
        {
            lock (_output)
            {
                _output.Write(text);
                _output.Flush();
            }
        }

        void WriteLine(string text) => Write(text + Environment.NewLine);

        sealed class Swipe
        {
            public Element List;
            public int Index;
            public string Direction;
            public View View;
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
