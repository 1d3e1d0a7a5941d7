// Stand-in for Mono.Android's Android.OS.Bundle: the saved state handed to an activity (empty on a first start).
namespace Android.OS
{
    public class Bundle
    {
    }
}
