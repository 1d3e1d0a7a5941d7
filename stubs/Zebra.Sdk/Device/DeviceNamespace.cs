// Stand-in for the Zebra SDK's Zebra.Sdk.Device namespace: the app only imports it (Coletarie/Intrare.xaml.cs
// has `using Zebra.Sdk.Device;`) and uses none of its members, so this empty type just makes the namespace exist.
namespace Zebra.Sdk.Device
{
    public static class DeviceNamespace
    {
    }
}
