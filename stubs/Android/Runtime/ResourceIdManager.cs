// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: the generated Resource class calls
// UpdateIdValues to fix up resource ids of library projects; there are no Android resources here, so there is
// nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
