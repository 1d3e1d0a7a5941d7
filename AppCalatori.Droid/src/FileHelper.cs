/*
 * Implements the app's platform services on Android, and most of it prints tickets, parcel labels,
 * receipts and reports on a Bluetooth label printer. GetPrinter finds a paired printer and reports
 * its address as a caret-separated string. The print methods take that address and all use the
 * single tsclib bluetooth object in the shared field. Each one opens the port, waits, asks for
 * status, sets the page size, clears the buffer and sends text, bar and barcode commands at a
 * running vertical position. It then sends PRINT and closes the port, and on any exception it
 * closes the port through InchidePortul and returns false. The remaining members cover audio
 * playback, local file paths and deletion, a Zebra SDK connection, the app version and ending the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Android.Bluetooth;
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Print;
using Android.Widget;
using AppCalatori.Droid;
using AppCalatori.Helpers;
using Zebra.Sdk.Comm;

using Xamarin.Forms;
using tsclib;

[assembly: Dependency(typeof(FileHelper))]
namespace AppCalatori.Droid
{
    /// <summary>
    /// Registered with the Xamarin.Forms DependencyService by the assembly attribute above, so
    /// shared code reaches it through IFileHelper rather than by constructing it.
    /// </summary>
    class FileHelper : IFileHelper
    {

        /// <summary>
        /// One connection object shared by every print method and by InchidePortul. Each method
        /// opens it with the caller's address and closes it before returning, so it holds no open
        /// port between calls when those calls succeed.
        /// </summary>
        tsclib.bluetooth bt = new tsclib.bluetooth();
        /// <summary>
        /// Reports either "OK^address^name" for the chosen paired printer or "ERR^reason", so
        /// callers split on '^' and check the first field rather than catching exceptions.
        /// </summary>
        public string GetPrinter()
        {
            try
            {
                // DefaultAdapter is null on a device without Bluetooth hardware, which is reported
                // as an error string instead of failing later on BondedDevices.
                BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
                if (adapter == null)
                {
                    return "ERR^No Bluetooth adapter found.";
                }

                if (!adapter.IsEnabled)
                {
                    return "ERR^Bluetooth adapter is not enabled.";
                }

                // Only bonded (already paired) devices are searched, and no discovery is started,
                // so a printer must be paired in system settings first.
                const string ZEBRA_NAME_FILTER = "ZEBRA";
                const string BTSPP_NAME_FILTER = "BTSPP";
                

                
                // Get the named printer from the bonded paired devices list.
                BluetoothDevice device = adapter.BondedDevices.Where(bd => bd.Name.Contains(ZEBRA_NAME_FILTER)).FirstOrDefault();
                // A device whose name contains the first filter anywhere wins. Only when none
                // matches is the second filter tried, and that one must match at the start of the
                // name, so "MyZEBRA" matches but "MyBTSPP" does not.
                if (device == null)
                {
                    device = adapter.BondedDevices.Where(bd => bd.Name.StartsWith(BTSPP_NAME_FILTER)).FirstOrDefault();

                    if (device == null)
                    {
                        return "ERR^Named device not found.";
                    }
                }
                // For example, a device at 00:11:22:33:44:55 named BTSPP-1 yields
                // "OK^00:11:22:33:44:55^BTSPP-1".
                string rezultatImprimanta = "OK^" + device.Address + "^" + device.Name;
                return rezultatImprimanta;
            }
            catch (Exception exc)
            {
                // Any exception from the adapter or the device list becomes an error string with
                // the exception message, so this method does not throw.
                return "ERR^" + exc.Message;
            }
        }

        /// <summary>
        /// Plays a file from the app's assets without blocking for the sound's length. Any failure,
        /// such as a missing asset, is silently ignored and nothing plays.
        /// </summary>
        public void PlayAudioFile(string fileName)
        {
            try
            {
                var player = new MediaPlayer();
                // OpenFd returns a descriptor with an offset and length into the APK, which is why
                // SetDataSource below takes all three values.
                var fd = global::Android.App.Application.Context.Assets.OpenFd(fileName);
                // Playback is started by the Prepared handler and the player is released by the
                // Completion handler, so no variable outside these lambdas keeps the player.
                player.Prepared += (s, e) =>
                {
                    player.Start();
                };
                player.Completion += (s, e) =>
                {
                    player.Release();
                };
                player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
                // Under the Android MediaPlayer contract the caller may close the descriptor once
                // SetDataSource has returned, so it is closed here before preparing.
                fd.Close();
                // Prepare is the synchronous form and blocks the calling thread while the player
                // is set up.
                player.Prepare();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Closes the port that a failed print may have left open; a port that never opened has
        /// nothing to close.
        /// </summary>
        void InchidePortul()
        {
            try
            {
                bt.closeport(2000);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Prints one travel ticket on a 60 mm by 150 mm label and returns true once PRINT and the
        /// port close have been sent without an exception. Any exception, including one from a null
        /// field in dateCursa, yields false after InchidePortul.
        /// </summary>
        public bool CreateBiletBTSPP(BiletEmis dateCursa, string numeOperator, string bluetoothAddresss)
        {
            try
            {

                // Holds the Y coordinate in printer dots, and every row adds to it before drawing.
                // For example the header text sits at 25, the two address lines at 50 and 75, the
                // first bar at 105, the barcode at 130 and the closing bar at 270.
                int currentPosition = 0;
                bt.openport(bluetoothAddresss);
                // Half-second pause after opening so the Bluetooth link is up before the first
                // command. The same open, sleep and status sequence starts every print method
                // here.
                System.Threading.Thread.Sleep(500);
                bt.printerstatus();
                // SIZE fixes the label area and CLS clears the image buffer. Both must come before
                // any TEXT, BAR or BARCODE, or the drawing commands go to a stale layout.
                bt.sendcommand("SIZE 60 mm,150 mm\r\n");
                bt.sendcommand("SET PRINTQUALITY OPTIMUM\r\n");
                bt.sendcommand("CLS\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateCursa.issuedBy + "\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Localitatea Exemplu\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Str. Exemplului nr. 1\"\r\n");

                currentPosition += 30;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");

                currentPosition += 25;
                // The barcode content is ticket series and number joined with no separator, e.g.
                // series "AB" and number "123" encode "AB123". The same value is printed again
                // further down.
                bt.sendcommand("BARCODE 140," + currentPosition.ToString() + ", \"128\",100,1,0,2,2,\"" + dateCursa.ticketSeries + dateCursa.ticketNumber + "\"\r\n");
                // The 140-dot step leaves room for the 100-dot barcode and its human-readable line
                // before the next bar.
                currentPosition += 140;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;

                bt.sendcommand("TEXT 160," + currentPosition.ToString() + ",\"3\", 0,1,1, \"BILET DE CALATORIE\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 300," + currentPosition.ToString() + ",\"1\", 0,1,1, \"<<<>>>\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 150," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Numele pasagerului:\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateCursa.Nume + "\"\r\n");

                currentPosition += 30;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Plecare:\"\r\n");
                // Label and value share one Y position and differ only in X (115 versus 250),
                // which puts them side by side on the same row.
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.dcity + "\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Data:\"\r\n");
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.ddepartureDate + "\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Ora:\"\r\n");
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.ddepartureTime + "\"\r\n");

                currentPosition += 40;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Sosire:\"\r\n");
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.acity + "\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Data:\"\r\n");
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.adepartureDate + "\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Ora:\"\r\n");
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.adepartureTime + "\"\r\n");

                currentPosition += 40;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"3\", 0,1,1, \"Pret:\"\r\n");
                // price is inserted with its default ToString and the currency text is fixed as
                // EUR on this ticket.
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"3\", 0,1,1, \"" + dateCursa.price.ToString() + " EUR\"\r\n");

                currentPosition += 40;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Discount:\"\r\n");
                bt.sendcommand("TEXT 250," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.Discounttext + "\"\r\n");

                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Bilet DUS/INTORS:\"\r\n");

                string textDusIntors = "";
                // Only the exact value 1 prints "DA"; any other value, including 0 or 2, prints
                // "NU".
                if (dateCursa.RoundTrip == 1)
                {
                    textDusIntors = "DA";
                }
                else
                {
                    textDusIntors = "NU";
                }
                bt.sendcommand("TEXT 400," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + textDusIntors + "\"\r\n");

                currentPosition += 40;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Adresa inbarcare:\"\r\n");
                currentPosition += 40;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"" + dateCursa.dcoachStation + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 300," + currentPosition.ToString() + ",\"1\", 0,1,1, \"<<<>>>\"\r\n");


                currentPosition += 30;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;
                bt.sendcommand("BARCODE 140," + currentPosition.ToString() + ", \"128\",100,1,0,2,2,\"" + dateCursa.ticketSeries + dateCursa.ticketNumber + "\"\r\n");
                currentPosition += 140;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");


                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Conform HG 831/1997\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"OMFP 989/2002, 1775/2003\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"CodPRINTER 14-4-1/A4\"\r\n");

                currentPosition += 30;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;
                // DateTime.Now.ToString uses the device's current culture, so the printed date
                // format depends on the phone's locale settings.
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Data si ora : " + DateTime.Now.ToString() + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Operator: " + numeOperator + "\"\r\n");

                // PRINT 1,1 prints one copy of the buffered layout. The port is closed straight
                // after it, and InchidePortul is only reached from the catch.
                bt.sendcommand("PRINT 1,1\r\n");
                bt.closeport(2000);
                return true;
            }
            catch (Exception exc)
            {
                InchidePortul();
                return false;
            }
        }
        /// <summary>
        /// Prints a parcel list report whose label length grows with the list. isIntrare picks the
        /// heading, and every entry shows its barcode, position in the list, origin with timestamp,
        /// and vehicle with driver.
        /// </summary>
        public bool CreateListColeteBTSPP(ObservableCollection<DateColete> dataList, string username, bool isIntrare, string bluetoothAddresss)
        {
            try
            {
                int currentPosition = 1;
                // Label height in millimetres is 15 per parcel plus 35, e.g. 4 parcels give 95 mm
                // and an empty list gives 35 mm.
                int length = dataList.Count * 15 + 35;
                bt.openport(bluetoothAddresss);
                System.Threading.Thread.Sleep(500);
                bt.printerstatus();
                bt.sendcommand("SIZE 60 mm," + length.ToString() + " mm\r\n");
                bt.sendcommand("SET PRINTQUALITY OPTIMUM\r\n");
                bt.sendcommand("CLS\r\n");
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Posta Alritec\"\r\n"); 
                
                currentPosition += 25;
                if (isIntrare == true)
                {
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Raport intrare\"\r\n");
                }
                else
                {
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Raport iesire\"\r\n");
                }

                currentPosition += 25;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;

                // Each entry takes three text rows and a separator bar, which is 100 dots per
                // parcel. An empty list skips the loop and prints only the header, "TOTAL - 0" and
                // the footer.
                for (int i = 0; i < dataList.Count(); i++)
                {
                    int j = i + 1;
                    // j is the 1-based position, so the second of five parcels shows "2/5" after
                    // tab characters that separate it from the barcode.
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Cod bare: " + dataList[i].CodBare + "\t\t\t" + j.ToString() + "/" + dataList.Count().ToString() + "\"\r\n");
                    currentPosition += 25;
                    // DataOra is formatted explicitly as day.month.year hours:minutes, unlike the
                    // culture-dependent timestamps in the ticket methods.
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dataList[i].Tara + ", " + dataList[i].Localitate + " - " + dataList[i].DataOra.ToString("dd.MM.yyyy HH:mm") + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dataList[i].Masina + " - " + dataList[i].Sofer + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                    currentPosition += 25;
                }
                // The extra 25 dots on top of the loop's last step leave a blank gap between the
                // final bar and the totals.
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"TOTAL - " + dataList.Count().ToString() + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Data si ora : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Operator: " + username + "\"\r\n");
                currentPosition += 25;
                // The handover line is printed with empty space after the label, for filling in by
                // hand.
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Predat: \"\r\n");


                bt.sendcommand("PRINT 1,1\r\n");
                bt.closeport(2000);
                return true;
            }
            catch (Exception exc)
            {
                InchidePortul();
                return false;
            }
        }
        /// <summary>
        /// Prints one full shipping label per barcode in CoduribaraFix, reusing the port that was
        /// opened once for all labels. An empty barcode list prints nothing and still returns true.
        /// </summary>
        public async Task<bool> CreateAWBBTSPP(SaveAddColet dateColet, string bluetoothAddresss, AWBInfo barcodeList)
        {
            try
            {
                int currentPosition;

                bt.openport(bluetoothAddresss);
                System.Threading.Thread.Sleep(500);
                bt.printerstatus();

                // Weights are loaded once per call from the local database by parcel ID and read
                // by the same index as the barcodes. The list must have at least as many entries
                // as there are barcodes, or the index throws and the method returns false after
                // part of the labels have already printed.
                List<GreutateAWB> listaGreutati = await App.databaseLocal.GetGrutatiByColet(dateColet.ID);

                int length = 150;
                // Every iteration sends its own SIZE, CLS and PRINT, so each barcode gets a
                // separate label, and currentPosition restarts at 1 for each.
                for (int i = 0; i < barcodeList.CoduribaraFix.Count(); i++)
                {
                    currentPosition = 1;
                    int len = length;
                    bt.sendcommand("SIZE 900 mm," + len.ToString() + " mm\r\n");
                    bt.sendcommand("SET PRINTQUALITY OPTIMUM\r\n");
                    bt.sendcommand("CLS\r\n");
                    currentPosition += 50;
                    // The parcel's own barcode is printed at the top of the label and again at the
                    // bottom of the same label.
                    bt.sendcommand("BARCODE 260," + currentPosition.ToString() + ", \"128\",100,4,0,2,6,\"" + barcodeList.CoduribaraFix[i] + "\"\r\n");
                    currentPosition += 140;
                    bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Firma + "\"\r\n");
                    currentPosition += 25;

                    // Suma and Monedaplata are concatenated as they are, e.g. 150 and "LEI" print
                    // "Valoare: 150 LEI".
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Valoare: " + barcodeList.Suma  + " " + barcodeList.Monedaplata +  "\"\r\n");
                    currentPosition += 25;

                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Expeditor\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Nume:" + dateColet.Nume + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Telefon:" + dateColet.Telefon + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Tara:" + dateColet.Tara + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Judet:" + dateColet.Judet + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Oras:" + dateColet.Oras + "\"\r\n");
                    currentPosition += 25;
                    // Strings longer than 21 characters are split into the first 20 characters and
                    // the rest on a second row, so a 25-character address prints 20 characters
                    // after "Adresa:" and then 5 more. A string of exactly 21 characters stays on
                    // one row. A null Adresa throws here and fails the whole call.
                    if (dateColet.Adresa.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.Adresa.Substring(0, 20) + "\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Adresa.Substring(20, dateColet.Adresa.Length-20) + "\"\r\n");
                        currentPosition += 25;
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.Adresa + "\"\r\n");
                        currentPosition += 25;
                    }
                    bt.sendcommand("BAR 90," + currentPosition.ToString() + ",500,5\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Destinatar\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Nume:" + dateColet.NumeDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Telefon:" + dateColet.TelefonDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Tara:" + dateColet.TaraDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Judet:" + dateColet.JudetDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Oras:" + dateColet.OrasDestinatar + "\"\r\n");
                    currentPosition += 25;
                    if (dateColet.AdresaDestinatar.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.AdresaDestinatar.Substring(0, 20) +"\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.AdresaDestinatar.Substring(20, dateColet.AdresaDestinatar.Length-20) + "\"\r\n");
                        currentPosition += 25;
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.AdresaDestinatar + "\"\r\n");
                        currentPosition += 25;
                    }
                    bt.sendcommand("BAR 90," + currentPosition.ToString() + ",500,5\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Detalii\"\r\n");
                    currentPosition += 25;
                    if (dateColet.Continut.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Continut:" + dateColet.Continut.Substring(0, 20) + "\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Continut.Substring(20, dateColet.Continut.Length-20) + "\"\r\n");
                        currentPosition += 25;
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Continut:" + dateColet.Continut + "\"\r\n");
                        currentPosition += 25;
                    }
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Tip:" + dateColet.Tip + "\"\r\n");
                    currentPosition += 25;
                    // Bucati is the parcel's piece count, but the weight shown is the entry for
                    // this barcode only, not a total for the parcel.
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Bucati:" + dateColet.Bucati.ToString() + "     Greutate: " + listaGreutati[i].Cantitate.ToString() + "kg\"\r\n");
                    currentPosition += 25;
                    // Unlike the address and content blocks, the long-name branch does not advance
                    // after its second row, and the single advance after the if/else covers both
                    // branches so the bar below lands 25 dots under the last printed row either
                    // way.
                    if (dateColet.Firma.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Firma:" + dateColet.Firma.Substring(0, 20) + "\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Firma.Substring(20,dateColet.Firma.Length-20) + "\"\r\n");
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Firma:" + dateColet.Firma + "\"\r\n");
                    }
                    currentPosition += 25;
                    bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                    currentPosition += 25;
                    bt.sendcommand("BARCODE 260," + currentPosition.ToString() + ", \"128\",100,2,0,2,6,\"" + barcodeList.CoduribaraFix[i] + "\"\r\n");
                    currentPosition += 140;
                    bt.sendcommand("PRINT 1,1\r\n");
                }
                // The port is closed once after the loop, so a failure part-way leaves earlier
                // labels printed and returns false through the outer catch.
                bt.closeport(2000);
                return true;
            }
            catch (Exception exc)
            {
                InchidePortul();
                return false;
            }
        }
        /// <summary>
        /// Prints a single 60 mm by 105 mm receipt covering every barcode of the parcel, with its
        /// series and number, the value, content, weights per piece and both addresses.
        /// </summary>
        public async Task<bool> CreateRecepitBTSPP(SaveAddColet dateColet, string bluetoothAddresss, AWBInfo barcodeList)
        {
            try
            {
                int currentPosition;

                bt.openport(bluetoothAddresss);
                System.Threading.Thread.Sleep(500);
                bt.printerstatus();

                // Read before the layout starts, so a database failure is handled by the outer
                // catch and goes through InchidePortul rather than the inner catch.
                List<GreutateAWB> listaGreutati = await App.databaseLocal.GetGrutatiByColet(dateColet.ID);
                // Any exception in this layout block is swallowed here. The port is still closed
                // and false is returned, as PRINT was never sent.
                try
                {
                    currentPosition = 1;
                    int length = 105;

                    bt.sendcommand("SIZE 60 mm," + length.ToString() + " mm\r\n");
                    bt.sendcommand("SET PRINTQUALITY OPTIMUM\r\n");
                    bt.sendcommand("CLS\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Firma + "\"\r\n");
                    currentPosition += 25;

                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"CHITANTA\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Serie: " + barcodeList.Serie + "\"\r\n");
                    currentPosition += 25;

                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Numar: " + barcodeList.Chitanta + "\"\r\n");
                    currentPosition += 25;
                    // Each barcode gets its own line as "AWB <code>/<Data>", e.g. two barcodes
                    // give two lines that share the same Data value.
                    for (int i = 0; i < barcodeList.CoduribaraFix.Count(); i++)
                    {

                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"AWB " + barcodeList.CoduribaraFix[i] + "/" + barcodeList.Data + "\"\r\n");
                        currentPosition += 25;
                    }
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Valoare: " + barcodeList.Suma + " " + barcodeList.Monedaplata + "\"\r\n");
                    currentPosition += 25;
                    // Same rule as on the label: over 21 characters splits into 20 plus the
                    // remainder on the next row.
                    if (dateColet.Continut.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Continut:" + dateColet.Continut.Substring(0, 20) + "\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Continut.Substring(20, dateColet.Continut.Length - 20) + "\"\r\n");
                        currentPosition += 25;
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Continut:" + dateColet.Continut + "\"\r\n");
                        currentPosition += 25;
                    }
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Tip:" + dateColet.Tip + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Bucati:" + dateColet.Bucati.ToString() +  "\"\r\n");
                    currentPosition += 25;
                    // Weights are numbered from 1 and read by barcode index, so listaGreutati must
                    // have an entry for each barcode or the inner catch ends the receipt
                    // unprinted.
                    for (int i = 0; i< barcodeList.CoduribaraFix.Count(); i++)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Greutate « " + dateColet.Tip + "- (" + (i + 1) + "):" + listaGreutati[i].Cantitate.ToString() + " kg\"\r\n");
                        currentPosition += 25;
                    }
                    // The extra 25 dots before each bar leave a blank row between sections.
                    currentPosition += 25;
                    bt.sendcommand("BAR 90," + currentPosition.ToString() + ",500,5\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Expeditor\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Nume:" + dateColet.Nume + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Telefon:" + dateColet.Telefon + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Tara:" + dateColet.Tara + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Judet:" + dateColet.Judet + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Oras:" + dateColet.Oras + "\"\r\n");
                    currentPosition += 25;
                    if (dateColet.Adresa.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.Adresa.Substring(0, 20) + "\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.Adresa.Substring(20, dateColet.Adresa.Length - 20) + "\"\r\n");
                        currentPosition += 25;
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.Adresa + "\"\r\n");
                        currentPosition += 25;
                    }
                    currentPosition += 25;
                    bt.sendcommand("BAR 90," + currentPosition.ToString() + ",500,5\r\n");					
                    currentPosition += 25;
					
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Destinatar\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Nume:" + dateColet.NumeDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Telefon:" + dateColet.TelefonDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Tara:" + dateColet.TaraDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Judet:" + dateColet.JudetDestinatar + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Oras:" + dateColet.OrasDestinatar + "\"\r\n");
                    currentPosition += 25;
                    if (dateColet.AdresaDestinatar.Length > 21)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.AdresaDestinatar.Substring(0, 20) + "\"\r\n");
                        currentPosition += 25;
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + dateColet.AdresaDestinatar.Substring(20, dateColet.AdresaDestinatar.Length - 20) + "\"\r\n");
                        currentPosition += 25;
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Adresa:" + dateColet.AdresaDestinatar + "\"\r\n");
                        currentPosition += 25;
                    }

                    // PRINT is only reached when the whole layout was built without an exception.
                    bt.sendcommand("PRINT 1,1\r\n");
                }
                catch
                {
                    bt.closeport(2000);
                    return false;
                }
                bt.closeport(2000);
                return true;
            }
            catch (Exception exc)
            {
                InchidePortul();
                return false;
            }
        }
        /// <summary>
        /// Prints a parcel report for one user, with each parcel's content, weight, pieces and
        /// price, then totals for pieces, weight and the LEI and EUR sums.
        /// </summary>
        public async Task<bool> PrintRaportColetarie(string bluetoothAddresss, ObservableCollection<SaveAddColet> dateColet, Utilizatori userData)
        {
            try
            {
                // Running totals by index: 0 is weight, 1 is pieces, 2 is the LEI sum and 3 is the
                // EUR sum.
                double[] total = new double[4];
                int currentPosition = 1;
                int count = 1;
                // Label height follows the same formula as the parcel list, 15 mm per parcel plus
                // 35 mm.
                int length = dateColet.Count * 15 + 35;
                bt.openport(bluetoothAddresss);
                System.Threading.Thread.Sleep(500);
                bt.printerstatus();
                bt.sendcommand("SIZE 60 mm," + length.ToString() + " mm\r\n");
                bt.sendcommand("SET PRINTQUALITY OPTIMUM\r\n");
                bt.sendcommand("CLS\r\n");
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"RAPORT COLETARIE\"\r\n");
                currentPosition += 25;

                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + userData.UserName + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;

                foreach (var oneData in dateColet)
                {
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"** Continut: " + oneData.Continut + "\"\r\n");
                    currentPosition += 25;
                    // The per-parcel weight comes from summing that parcel's stored weight rows.
                    // If that lookup fails, the line is skipped and the layout moves straight on
                    // to the price, so one bad record does not stop the report.
                    try
                    {
                        var listGreutati = await App.databaseLocal.GetGrutatiByColet(oneData.ID);
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Greutate: " + listGreutati.Sum(rs => rs.Cantitate).ToString() + "kg Buc: " + oneData.Bucati.ToString() + "\"\r\n");
                        currentPosition += 25;
                    }
                    catch
                    {

                    }
                    // Suma and Moneda are joined with no space, e.g. 25 and "EUR" print "Pret:
                    // 25EUR".
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Pret: " + oneData.Suma.ToString() + oneData.Moneda + "\"\r\n");
                    currentPosition += 25;
                    try
                    {
                        // The total weight adds each parcel's Greutate field, which is a different
                        // source from the per-parcel line above that sums the stored weight rows.
                        total[0] += oneData.Greutate;
                        total[1] += oneData.Bucati;
                        // Only exactly "LEI" and "EUR" are totalled, so a parcel in any other
                        // currency counts toward pieces and weight but toward neither money sum.
                        // For example, parcels of 10 LEI and 5 EUR give the line "5 EURO 10 LEI".
                        if (oneData.Moneda == "LEI")
                        {
                            total[2] += oneData.Suma;
                        }
                        if (oneData.Moneda == "EUR")
                        {
                            total[3] += oneData.Suma;
                        }
                    }
                    catch
                    {

                    }
                    count += 1;
                }
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 260," + currentPosition.ToString() + ",\"2\", 0,1,1, \"-- Total --\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Bucati: " + total[1].ToString() + " Greutate: " + total[0].ToString() + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + total[3].ToString() + " EURO " + total[2].ToString() + " LEI \"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"Data si ora : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "\"\r\n");
                currentPosition += 25;

                bt.sendcommand("PRINT 1,1\r\n");
                bt.closeport(2000);
                return true;
            }
            catch (Exception ec)
            {
                InchidePortul();
                return false;
            }
        }
        /// <summary>
        /// Prints a ticket report for one trip, listing each ticket's passenger, series and number,
        /// price and route, followed by the summed price.
        /// </summary>
        public bool CreateRaportBTSPP(List<BiletEmis> dateCursa, string NrFP, string userData, string bluetoothAddresss)
        {
            try
            {
                float total = 0;
                int currentPosition = 1;
                int count = 1;
                // Height is 15 mm per ticket plus 35 mm, e.g. 10 tickets give 185 mm.
                int length = dateCursa.Count * 15 + 35;
                bt.openport(bluetoothAddresss);
                System.Threading.Thread.Sleep(500);
                bt.printerstatus();
                bt.sendcommand("SIZE 60 mm," + length.ToString() + " mm\r\n");
                bt.sendcommand("SET PRINTQUALITY OPTIMUM\r\n");
                bt.sendcommand("CLS\r\n");
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"RAPORT BILETE\"\r\n");
                currentPosition += 25;

                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"pentru cursa " + NrFP + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;

                foreach (var oneData in dateCursa)
                {
                    // Names longer than 13 characters are cut to their first 12 characters, so a
                    // 13-character name prints whole but a 14-character one loses its last 2.
                    if (oneData.Nume.Length > 13)
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + oneData.Nume.Substring(0, 12) + " " + oneData.ticketSeries + oneData.ticketNumber + "\"\r\n");
                    }
                    else
                    {
                        bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + oneData.Nume + " " + oneData.ticketSeries + oneData.ticketNumber + "\"\r\n");
                    }
                    currentPosition += 25;
                    // The price sits alone on its own row at X 400, between the name row and the
                    // route row.
                    bt.sendcommand("TEXT 400," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + oneData.price.ToString() + " " + oneData.currency + "\"\r\n");
                    currentPosition += 25;
                    bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"" + oneData.dcity + " - " + oneData.acity + "\"\r\n");
                    currentPosition += 25;
                    // Every ticket's price is added regardless of its currency field, and the
                    // total below is always labelled EUR.
                    total += oneData.price;
                    count += 1;
                }
                bt.sendcommand("BAR 115," + currentPosition.ToString() + ",500,5\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"2\", 0,1,1, \"TOTAL - " + total.ToString() + "EUR\"\r\n");
                currentPosition += 25;

                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Data si ora : " + DateTime.Now.ToString() + "\"\r\n");
                currentPosition += 25;
                bt.sendcommand("TEXT 115," + currentPosition.ToString() + ",\"1\", 0,1,1, \"Operator: " + userData + "\"\r\n");

                bt.sendcommand("PRINT 1,1\r\n");
                bt.closeport(2000);
                return true;
            }
            catch (Exception exc)
            {
                InchidePortul();
                return false;
            }
        }

        /// <summary>
        /// Returns false only when File.Delete throws, e.g. for a null or invalid path or a missing
        /// directory. A missing file in an existing directory does not throw and returns true.
        /// </summary>
        public bool DeleteLocalFilePath(string filename)
        {
            try
            {
                File.Delete(filename);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Kills the app's own process at once, so no activity lifecycle callbacks or pending work
        /// run afterwards.
        /// </summary>
        public void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// Builds a path under the app's Personal special folder, which is where other code here
        /// can create, read or delete files by name.
        /// </summary>
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
        }

        /// <summary>
        /// Only constructs a Zebra SDK Bluetooth connection for the MAC address; opening and
        /// closing it are left to the caller.
        /// </summary>
        public Zebra.Sdk.Comm.Connection GetBluetoothConnection(string macAddress)
        {
            return new BluetoothConnection(macAddress);
        }

        /// <summary>
        /// Reads the versionName of the installed package through the Forms context, so it reflects
        /// the app's manifest rather than an assembly attribute.
        /// </summary>
        public string GetVersion()
        {
            var context = global::Xamarin.Forms.Forms.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
