// Stand-in for the Zebra SDK's Zebra.Sdk.Comm.BluetoothConnection: a Bluetooth link to the printer at a MAC
// address. What the printer receives is appended to its spool file (see Spool). A printer takes one link
// at a time: opening a second one while another is open fails, as the printer refuses it.
using System;
using System.Collections.Generic;

namespace Zebra.Sdk.Comm
{
    public class BluetoothConnection : Connection
    {
        static readonly HashSet<string> OpenLinks = new HashSet<string>();

        readonly string macAddress;
        bool open;

        public BluetoothConnection(string macAddress)
        {
            this.macAddress = macAddress;
        }

        public void Open()
        {
            lock (OpenLinks)
            {
                if (!OpenLinks.Add(macAddress))
                    throw new InvalidOperationException("Could not connect to " + macAddress + ": the printer is busy with another link.");
            }
            open = true;
        }

        public void Write(byte[] data)
        {
            if (!open)
                throw new InvalidOperationException("The connection to " + macAddress + " is not open.");
            Spool.Append(macAddress, data);
        }

        public void Close()
        {
            if (!open)
                return;
            open = false;
            lock (OpenLinks)
                OpenLinks.Remove(macAddress);
        }
    }
}
