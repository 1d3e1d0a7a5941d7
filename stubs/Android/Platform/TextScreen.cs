// Stand-in for the Xamarin.Forms Android renderer (Xamarin.Forms.Platform.Android's Platform and page
// renderers): instead of drawing, the text screen prints the current page and reads one command a line.
// It raises what a renderer raises (appearing and disappearing, taps, text input, selections, dialogs'
// answers) and returns from a command once the app has finished reacting to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The text screen. <c>FormsAppCompatActivity.LoadApplication</c> runs it on standard input and output.
    /// </summary>
    public sealed partial class TextScreen
    {
        /// <summary>How long one command may keep the app busy before the screen goes on without it.</summary>
        static readonly TimeSpan BusyLimit = TimeSpan.FromSeconds(120);

        /// <summary>How long the main thread must stay quiet for the app to count as idle.</summary>
        static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(50);

        readonly Application _app;
        readonly ConcurrentQueue<object> _dialogs = new ConcurrentQueue<object>();
        List<Page> _shown = new List<Page>();
        int _abandoned;
        bool _quit;
        Swipe _swipe;

        TextScreen(Application app)
        {
            _app = app;
        }

        /// <summary>
        /// Runs the text screen for <paramref name="application"/> on the calling (main) thread until
        /// <c>quit</c> or the end of standard input.
        /// </summary>
        public static void Run(Application application)
        {
            if (!MainThread.IsMainThread)
                throw new InvalidOperationException("The text screen runs on the thread that called Forms.Init.");
            var screen = new TextScreen(application);
            try
            {
                screen.Loop();
            }
            finally
            {
                screen.Unsubscribe();
                Console.Out.Flush();
            }
        }

        /// <summary>Prints one line on the screen (standard output), e.g. for Device.OpenUri.</summary>
        internal static void Notify(string line)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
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
                string line = Console.In.ReadLine();
                if (line == null)
                {
                    WriteLine("");
                    break;
                }
                if (Console.IsInputRedirected)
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
                    if (quiet.Elapsed >= QuietTime || clock.Elapsed > BusyLimit)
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
                string line = Console.In.ReadLine();
                if (line == null)
                {
                    WriteLine("");
                    _quit = true;
                    return null;
                }
                if (Console.IsInputRedirected)
                    WriteLine(line);
                if (accept(line))
                    return line;
                WriteLine("! " + hint);
            }
        }

        // ---- output ---------------------------------------------------------------------------------------

        void Write(string text)
        {
            lock (Console.Out)
            {
                Console.Out.Write(text);
                Console.Out.Flush();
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
}
