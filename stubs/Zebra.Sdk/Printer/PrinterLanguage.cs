// Stand-in for the Zebra SDK's Zebra.Sdk.Printer.PrinterLanguage: the control language a printer speaks.
// The printers here speak ZPL.
namespace Zebra.Sdk.Printer
{
    public enum PrinterLanguage
    {
        ZPL
    }
}
