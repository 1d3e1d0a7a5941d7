// Stand-in for the Zebra SDK's Zebra.Sdk.Printer.ZebraPrinter: a printer reached through an open connection.
using System.IO;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    public class ZebraPrinter
    {
        readonly Connection connection;

        internal ZebraPrinter(Connection connection, PrinterLanguage language)
        {
            this.connection = connection;
            PrinterControlLanguage = language;
        }

        public PrinterLanguage PrinterControlLanguage { get; }

        /// <summary>Sends the contents of the file at filePath to the printer as they are.</summary>
        public void SendFileContents(string filePath)
        {
            connection.Write(File.ReadAllBytes(filePath));
        }
    }
}
