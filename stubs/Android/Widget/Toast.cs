// Stand-in for Mono.Android's Android.Widget namespace: FileHelper.cs only imports it (`using Android.Widget;`)
// and uses none of its members, so this empty type just makes the namespace exist.
namespace Android.Widget
{
    public sealed class Toast
    {
        Toast()
        {
        }
    }
}
