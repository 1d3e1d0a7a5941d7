// Stand-in for Mono.Android's Android.Bluetooth.BluetoothAdapter: the phone's Bluetooth adapter, present and
// on. Its bonded devices come from the APPCALATORI_BT setting: `Name=Address;Name=Address` (unset or empty:
// none).
using System;
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                var devices = new List<BluetoothDevice>();
                var setting = Environment.GetEnvironmentVariable("APPCALATORI_BT") ?? "";
                foreach (var entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var i = entry.LastIndexOf('=');
                    if (i < 0)
                        continue;
                    devices.Add(new BluetoothDevice(entry.Substring(0, i).Trim(), entry.Substring(i + 1).Trim()));
                }
                return devices;
            }
        }
    }
}
