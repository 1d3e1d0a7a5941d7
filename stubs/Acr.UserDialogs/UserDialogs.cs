// Stand-in for Acr.UserDialogs (UserDialogs.Instance): prompts go through Xamarin.Forms' own page dialog
// on Application.Current.MainPage; toasts and loading messages print one line on standard output.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Imitates the dialog service through one shared instance; this InputType has two values,
    /// where the library's also offers Email, Password, Phone and more.
    /// </summary>
    public enum InputType { Default, Number }

    public enum ToastPosition { Bottom, Top }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public InputType InputType { get; set; } = InputType.Default;
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }

        public string Message { get; set; }
        public System.Drawing.Color BackgroundColor { get; set; }
        public System.Drawing.Color MessageTextColor { get; set; }
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        readonly object gate = new object();
        bool loading;

        public void ShowLoading(string title)
        {
            lock (gate)
            {
                loading = true;
                Console.WriteLine("[loading] " + title);
            }
        }

        // Like the real dialog, hiding when nothing is shown does nothing.
        public void HideLoading()
        {
            lock (gate)
            {
                if (!loading) return;
                loading = false;
                Console.WriteLine("[loading done]");
            }
        }

        /// <summary>
        /// Colour, position and duration are ignored here, whereas the library shows a timed
        /// on-screen message.
        /// </summary>
        public void Toast(ToastConfig config)
        {
            Console.WriteLine("[toast] " + config.Message);
        }

        // Cancel gives Ok = false and an empty text (the callers read Text either way).
        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var keyboard = config.InputType == InputType.Number ? Keyboard.Numeric : Keyboard.Default;
            var text = await Application.Current.MainPage.DisplayPromptAsync(
                config.Title, config.Message, config.OkText, config.CancelText, keyboard: keyboard);
            return new PromptResult(text != null, text ?? string.Empty);
        }
    }
}
