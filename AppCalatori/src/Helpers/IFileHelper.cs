/*
 * Declares the device services the app relies on: printer lookup, audio playback, local file paths
 * and deletion, closing the app, version lookup, a Zebra SDK Bluetooth connection, and printing
 * tickets, parcel lists, AWBs, receipts and reports to a Bluetooth address. Implementations supply
 * the platform-specific behaviour.
 */
using AppCalatori;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Zebra.Sdk.Comm;

namespace AppCalatori.Helpers
{
    public interface IFileHelper
    {
        string GetPrinter();
        void PlayAudioFile(string fileName);
        string GetLocalFilePath(string filename);
        void CloseApp();
        bool DeleteLocalFilePath(string filename);
        /// <summary>
        /// Returns a Zebra SDK Connection built for the given MAC address.
        /// </summary>
        Connection GetBluetoothConnection(string macAddress);
        string GetVersion();
        bool CreateBiletBTSPP (BiletEmis dateCursa, string numeOperator, string bluetoothAddresss);
        bool CreateListColeteBTSPP(ObservableCollection<DateColete> dataList, string username, bool isIntrare, string bluetoothAddresss);
        /// <summary>
        /// Unlike the ticket and list printers above, this and the remaining AWB and report methods
        /// return Task&lt;bool&gt; and must be awaited.
        /// </summary>
        Task<bool> CreateAWBBTSPP(SaveAddColet dateColet, string bluetoothAddresss, AWBInfo barcodeList);
        Task<bool> CreateRecepitBTSPP(SaveAddColet dateColet, string bluetoothAddresss, AWBInfo barcodeList);
        bool CreateRaportBTSPP(List<BiletEmis> dateCursa, string NrFP, string userData, string bluetoothAddresss);
        Task<bool> PrintRaportColetarie(string bluetoothAddresss, ObservableCollection<SaveAddColet> dateColet, Utilizatori userData);
    }
}
