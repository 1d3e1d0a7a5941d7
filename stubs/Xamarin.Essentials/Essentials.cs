// Stand-in for Xamarin.Essentials (Browser.OpenAsync, Vibration.Vibrate): both print one line on
// standard output, "[browser] url" and "[vibrate] ms".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(int milliseconds)
        {
            Console.WriteLine("[vibrate] " + milliseconds);
        }
    }
}
