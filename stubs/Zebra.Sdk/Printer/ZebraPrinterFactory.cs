// Stand-in for the Zebra SDK's Zebra.Sdk.Printer.ZebraPrinterFactory: gives the printer on an open connection.
// The printers here all speak ZPL.
using System;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    public static class ZebraPrinterFactory
    {
        public static ZebraPrinter GetInstance(Connection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            return new ZebraPrinter(connection, PrinterLanguage.ZPL);
        }
    }
}
