// Stand-in for Mono.Android's Android.Bluetooth.BluetoothDevice: a device paired with the phone.
namespace Android.Bluetooth
{
    public sealed class BluetoothDevice
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }
    }
}
