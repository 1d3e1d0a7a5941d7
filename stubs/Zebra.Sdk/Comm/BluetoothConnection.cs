// Stand-in for the Zebra SDK's Zebra.Sdk.Comm.BluetoothConnection: a Bluetooth link to the printer at a MAC
// address. What the printer receives is appended to its spool file (see Spool).
using System;

namespace Zebra.Sdk.Comm
{
    public class BluetoothConnection : Connection
    {
        readonly string macAddress;
        bool open;

        public BluetoothConnection(string macAddress)
        {
            this.macAddress = macAddress;
        }

        public void Open()
        {
            open = true;
        }

        public void Write(byte[] data)
        {
            if (!open)
                throw new InvalidOperationException("The connection to " + macAddress + " is not open.");
            Spool.Append(macAddress, data);
        }
    }
}
