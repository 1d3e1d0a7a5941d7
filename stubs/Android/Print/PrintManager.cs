// Stand-in for Mono.Android's Android.Print namespace: FileHelper.cs only imports it (`using Android.Print;`)
// and uses none of its members, so this empty type just makes the namespace exist.
namespace Android.Print
{
    public sealed class PrintManager
    {
        PrintManager()
        {
        }
    }
}
