/*
 * A page that lists the parcels saved locally for the selected date, filters them by a search
 * text, and prints either a daily report or per-parcel documents over Bluetooth. The list is
 * loaded into the shared Constants.ObservableSaveAddColet, which the daily report then reads, so
 * the report covers the date last bound. The swipe handlers record which parcel the per-parcel
 * print buttons act on. Printers whose name contains "ZE" get ZPL through the Zebra SDK, and the
 * other printer paths go through the platform IFileHelper service. Barcode scans return through
 * Constants.BarcodeScanned and are applied when the page reappears.
 */
using AppCalatori.Helpers;
using AppCalatori.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zebra.Sdk.Comm;

namespace AppCalatori.Coletarie.Adauga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListColeteAdaugate : ContentPage
    {
        /// <summary>
        /// Parcel chosen by the last swipe. It is reset to an empty parcel when a swipe starts, and
        /// the print handlers only act when its ID is positive.
        /// </summary>
        SaveAddColet swipedData = new SaveAddColet();
        public ListColeteAdaugate()
        {
            InitializeComponent();
            // The date picker only takes the shared date when that date is later than two years
            // ago, so an unset or older value leaves the picker on its own default.
            if (Constants.SelectedDateTime > DateTime.Now.AddYears(-2))
            {
                datePicker.Date = Constants.SelectedDateTime;
            }
        }
        protected override void OnAppearing()
        {
            // Rebinds on every appearance, so parcels added or edited on the Expeditor page show
            // up when the user comes back.
            BindListView();
            try
            {
                // A scan started by SearchScan leaves the name of the target entry here. Its
                // result is written into that entry, then the shared object is reset so the same
                // scan is not applied again.
                if (Constants.BarcodeScanned.EntryName != null)
                {
                    var entryComanda = (Entry)Content.FindByName(Constants.BarcodeScanned.EntryName);
                    entryComanda.Text = Constants.BarcodeScanned.BarcodeResult;
                    Constants.BarcodeScanned = new ParametriiBarCodeScan();
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Not awaited by its callers, so the list may fill in after OnAppearing or DateSelected
        /// has already returned.
        /// </summary>
        public async void BindListView()
        {
            try
            {
                // Loads the parcels for Constants.SelectedDateTime and stores them in the shared
                // collection that PrintRaportZi and CreateZPLRaportColete read.
                Constants.ObservableSaveAddColet = await App.databaseLocal.GetSaveAddColet(Constants.SelectedDateTime);
                listData.ItemsSource = Constants.ObservableSaveAddColet;
            }
            catch (Exception ex) { }
        }
        private async void CreateNew(object sender, EventArgs e)
        {
            try
            {
                // A new, empty parcel opens the editor in create mode. EditItemTapped passes the
                // tapped item instead.
                await Navigation.PushAsync(new Expeditor(new SaveAddColet()));
            }
            catch { }
        }
        private async void EditItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Expeditor((SaveAddColet)e.ItemData));
            }
            catch { }
        }

        private async void PrintRaportZi(object sender, EventArgs e)
        {
            try
            {
                // Refreshes the Bluetooth printer data before the address check below.
                FunctionHelper.GetPrinters();

                if (string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                {
                    // This return comes before ShowLoading, so there is no loading dialog to hide.
                    await DisplayAlert(AppResources.Error, AppResources.NoPrinterConnected, "Ok");
                    return;
                }

                string fileZPL = null;

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.PrintingTicket);
                // A printer name containing "ZE" selects the Zebra SDK path. Any other name falls
                // through to the platform report printer.
                if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                {
                    Connection zebraPrinterConnection = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                    // The connection is opened before the printer instance is created. The finally
                    // block closes it even when building or sending the label fails.
                    zebraPrinterConnection.Open();
                    try
                    {
                        var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(zebraPrinterConnection);
                        fileZPL = await CreateZPLRaportColete(printer.PrinterControlLanguage);
                        printer.SendFileContents(fileZPL);
                    }
                    finally
                    {
                        zebraPrinterConnection.Close();
                    }
                }
                else
                {
                    if (!await DependencyService.Get<IFileHelper>().PrintRaportColetarie(Constants.BluetoothDevicesData.Address, Constants.ObservableSaveAddColet, Constants.UserData))
                    {
                        await DisplayAlert(AppResources.Error, AppResources.DataProcessingError, "Ok");
                    }
                }
                // The catch block hides the loading dialog as well, so the dialog is dismissed on
                // both success and failure.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Writes one ZPL label holding every parcel of the shared list plus a totals block into a
        /// temporary file. It returns the file's full path, which SendFileContents then reads, or
        /// null on any exception.
        /// </summary>
        private async System.Threading.Tasks.Task<string> CreateZPLRaportColete(Zebra.Sdk.Printer.PrinterLanguage printerLanguage)
        {
            try
            {
                // Uses a fixed file name, and FileMode.Create overwrites it, so each report
                // replaces the previous one.
                string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TEST_ZEBRA.LBL");
                using (System.IO.FileStream tempFileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create))
                {
                    // Running totals: [0] weight in kg, [1] pieces, [2] sum of LEI amounts, [3]
                    // sum of EUR amounts.
                    double[] total = new double[4];

                    var textZPL = "";

                    textZPL += "^XA";
                    textZPL += "^MMT";
                    textZPL += "^PW400";
                    textZPL += "^LL0609";
                    textZPL += "^LS0";
                    textZPL += "^FT120,31^A0N,20,19^FB161,1,0,C^FH\\^FDRAPORT COLETARIE^FS";
                    textZPL += "^FO20,68^GB360,0,1^FS";
                    textZPL += "^FT151,53^A0N,20,19^FB98,1,0,C^FH\\^FD" + Constants.UserData.UserName + "^FS";

                    // The header separator is drawn at y=68, so the first parcel line sits 23 dots
                    // below it. Each text line advances 24 dots, which is 72 per parcel.
                    int pozitieY = 23 + 68;
                    for (int i = 0; i < Constants.ObservableSaveAddColet.Count(); i++)
                    {
                        // Weights are kept as separate rows per parcel and summed here. A parcel
                        // with no weight rows shows 0 kg.
                        List<GreutateAWB> greutatiColet = await App.databaseLocal.GetGrutatiByColet(Constants.ObservableSaveAddColet[i].ID);

                        textZPL += "^FT20," + pozitieY + "^A0N,20,19^FH\\^FD** Continut: " + Constants.ObservableSaveAddColet[i].Continut + "^FS";

                        pozitieY += 24;
                        textZPL += "^FT20," + pozitieY + "^A0N,20,19^FH\\^FDGreutate: " + greutatiColet.Sum(rs => rs.Cantitate).ToString() + " kg \\AF Buc: " + Constants.ObservableSaveAddColet[i].Bucati + "^FS";

                        pozitieY += 24;
                        textZPL += "^FT20," + pozitieY + "^A0N,20,19^FH\\^FDPret: " + Constants.ObservableSaveAddColet[i].Suma + " " + Constants.ObservableSaveAddColet[i].Moneda + "^FS";
                        pozitieY += 24;

                        try
                        {
                            total[0] += greutatiColet.Sum(rs => rs.Cantitate);
                            total[1] += Constants.ObservableSaveAddColet[i].Bucati;
                            // Only LEI and EUR amounts are totaled. For parcels of 10 LEI, 5 EUR
                            // and 3 USD, the total line reads "5 EURO 10 LEI" and the USD amount
                            // appears only on its own parcel.
                            if (Constants.ObservableSaveAddColet[i].Moneda == "LEI")
                            {
                                total[2] += Constants.ObservableSaveAddColet[i].Suma;
                            }
                            if (Constants.ObservableSaveAddColet[i].Moneda == "EUR")
                            {
                                total[3] += Constants.ObservableSaveAddColet[i].Suma;
                            }
                        }
                        catch
                        { }
                    }

                    // Undoes the last 24-dot step, then adds 4 to put the separator just under the
                    // last parcel. Two parcels give 91+144=235, then 211, then 215. With no
                    // parcels it lands at 71, just below the header rule.
                    pozitieY -= 24;

                    pozitieY += 4;
                    textZPL += "^FO20," + pozitieY + "^GB360,0,1^FS";

                    // The totals block then follows at 24-dot steps. For the two-parcel case,
                    // TOTAL is at 239, weight and pieces at 263, amounts at 287 and the timestamp
                    // at 311.
                    pozitieY += 24;
                    textZPL += "^FT171," + pozitieY + "^A0N,20,19^FB57,1,0,C^FH\\^FDTOTAL ^FS";

                    pozitieY += 24;
                    textZPL += "^FT20," + pozitieY + "^A0N,20,19^FH\\^FDGreutate: " + (total[0]).ToString() + " kg \\AF Buc:" + (total[1]).ToString() + "^FS";

                    pozitieY += 24;
                    textZPL += "^FT20," + pozitieY + "^A0N,20,19^FH\\^FD" + (total[3]) + " EURO " + (total[2]) + " LEI^FS";

                    pozitieY += 24;
                    textZPL += "^FT20," + pozitieY + "^A0N,20,19^FH\\^FDData si ora: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "^FS";

                    textZPL += " ^ PQ1,0,1,Y^XZ";

                    // The label text is written as UTF-8 bytes, so parcel contents and user names
                    // with diacritics keep them in the file.
                    var octeti = System.Text.Encoding.UTF8.GetBytes(textZPL);
                    tempFileStream.Write(octeti, 0, octeti.Length);
                    tempFileStream.Flush();
                }

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(tempFilePath);
                return fileInfo.FullName;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private void ListSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Clears the previous selection so a swipe that fails to yield an item does not leave
            // an old parcel targeted.
            swipedData = new SaveAddColet();
        }
        private void ListSwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            try
            {
                // The cast throws for anything that is not a SaveAddColet, and the catch then
                // falls back to an empty parcel with ID 0.
                swipedData = (SaveAddColet)e.ItemData;
            }
            catch
            {
                swipedData = new SaveAddColet();
            }
        }
        private async void PrintClicked(object sender, System.EventArgs e)
        {
            try
            {
                // An ID of 0 means no parcel was swiped, or the parcel was not saved yet, and the
                // user is told to save first.
                if (swipedData.ID > 0)
                {
                    FunctionHelper.GetPrinters();

                    if (string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                    {
                        await DisplayAlert(AppResources.Error, AppResources.NoPrinterConnected, "Ok");
                        return;
                    }

                    string fileZPL = null;

                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.PrintingTicket);

                    string fields = "id=" + swipedData.ID.ToString();
                    // Fetches the AWB details for the parcel from the API. Reading Result makes
                    // the handler wait here for the response.
                    var awbStr = APIAlritec.MethodGet("getawbinfo", fields).Result;
                    var awb = Newtonsoft.Json.JsonConvert.DeserializeObject<AWBInfo>(awbStr);
                    // The barcode list arrives as a JSON string inside the AWB info and is parsed
                    // into CoduribaraFix for the label builders.
                    awb.CoduribaraFix = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(awb.Coduribara);

                    // Only "ZE" and "BTSPP" names print. With any other name, nothing is sent and
                    // the loading dialog is simply hidden.
                    if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                    {
                        Connection zebraPrinterConnection = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                        zebraPrinterConnection.Open();
                        try
                        {
                            var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(zebraPrinterConnection);
                            fileZPL = await FunctionHelper.CreateAWBZPL(printer.PrinterControlLanguage, awb, swipedData);
                            printer.SendFileContents(fileZPL);
                        }
                        finally
                        {
                            zebraPrinterConnection.Close();
                        }
                    }
                    else if (Constants.BluetoothDevicesData.Name.Contains("BTSPP"))
                    {
                        awb.CoduribaraFix = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(awb.Coduribara);
                        if (!await DependencyService.Get<IFileHelper>().CreateAWBBTSPP(swipedData, Constants.BluetoothDevicesData.Address, awb))
                        {
                            await DisplayAlert(AppResources.Error, AppResources.DataProcessingError, "Ok");
                        }
                    }
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                else
                {
                    await DisplayAlert(AppResources.Error, AppResources.FirstSaveData, "OK");
                }
            }
            catch
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
        private async void PrintRecepitClicked(object sender, System.EventArgs e)
        {
            try
            {
                // Uses the same swipe selection and AWB lookup as PrintClicked, but builds a
                // receipt instead of the AWB label.
                if (swipedData.ID > 0)
                {
                    FunctionHelper.GetPrinters();

                    if (string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                    {
                        await DisplayAlert(AppResources.Error, AppResources.NoPrinterConnected, "Ok");
                        return;
                    }

                    string fileZPL = null;

                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.PrintingTicket);

                    string fields = "id=" + swipedData.ID.ToString();
                    var awbStr = APIAlritec.MethodGet("getawbinfo", fields).Result;
                    var awb = Newtonsoft.Json.JsonConvert.DeserializeObject<AWBInfo>(awbStr);
                    awb.CoduribaraFix = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(awb.Coduribara);

                    // Same printer dispatch as PrintClicked: "ZE" goes through the Zebra SDK with
                    // a ZPL receipt, "BTSPP" goes through the platform receipt printer.
                    if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                    {
                        Connection zebraPrinterConnection = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                        zebraPrinterConnection.Open();
                        try
                        {
                            var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(zebraPrinterConnection);
                            fileZPL = await FunctionHelper.CreateZPLChitanta(printer.PrinterControlLanguage, awb, swipedData);
                            printer.SendFileContents(fileZPL);
                        }
                        finally
                        {
                            zebraPrinterConnection.Close();
                        }
                    }
                    else if (Constants.BluetoothDevicesData.Name.Contains("BTSPP"))
                    {
                        if (!await DependencyService.Get<IFileHelper>().CreateRecepitBTSPP(swipedData, Constants.BluetoothDevicesData.Address, awb))
                        {
                            await DisplayAlert(AppResources.Error, AppResources.DataProcessingError, "Ok");
                        }
                    }
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                else
                {
                    await DisplayAlert(AppResources.Error, AppResources.FirstSaveData, "OK");
                }
            }
            catch
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        private void OpenDateSelection(object sender, EventArgs e)
        {
            // Focusing the picker opens its date dialog, so a separate button can trigger the
            // selection.
            datePicker.Focus();
        }
        private async void SearchScan(object sender, System.EventArgs e)
        {
            try
            {
                // Starts a fresh scan request that names "entryCursa" as the entry to fill.
                // OnAppearing applies the result after the scanner page is popped.
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
                Constants.BarcodeScanned.EntryName = "entryCursa";
                await Navigation.PushAsync(new Scan.GoogleScanner());
            }
            catch (Exception ex) { }
        }
        private void DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                // The shared date is set before rebinding because BindListView reads
                // Constants.SelectedDateTime. Reversing the order would reload the previous date.
                Constants.SelectedDateTime = datePicker.Date;
                BindListView();
            }
            catch { }
        }
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // DataSource is null until the list has been bound, and then there is nothing to
                // filter yet.
                if (listData.DataSource != null)
                {
                    // Reassigning the predicate and calling RefreshFilter re-runs FiltreazaLista
                    // over every item with the current search text.
                    listData.DataSource.Filter = FiltreazaLista;
                    listData.DataSource.RefreshFilter();
                }
            }
            catch { }
        }
        private void ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
            // Scrolling the list takes focus away from the search entry.
            if (entryComanda.IsFocused)
            {
                entryComanda.Unfocus();
            }
        }
        /// <summary>
        /// An empty search text keeps every parcel. Otherwise a parcel matches when the lowercased
        /// text appears in any of the listed fields; county and town may be null (optional) and then
        /// read as empty.
        /// </summary>
        private bool FiltreazaLista(object obj)
        {
            // A null text, as before anything is typed, keeps every item.
            if (entryComanda.Text == null)
                return true;
            else
            {
                // Matching is a substring test on lowercased values, so IDs match partially too.
                // Typing "12" keeps parcels with ID 12, 112 or 1203.
                var coletFiltrat = obj as SaveAddColet;
                if ((coletFiltrat.ID.ToString().ToLower().Contains((entryComanda.Text.ToLower()))
                    || (coletFiltrat.GUID.ToString().ToLower().Contains((entryComanda.Text.ToLower())))
                    || (coletFiltrat.Nume.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.NumeDestinatar.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.Telefon.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.TelefonDestinatar.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.Tara.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.TaraDestinatar.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || ((coletFiltrat.Judet ?? "").ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || ((coletFiltrat.JudetDestinatar ?? "").ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || ((coletFiltrat.Oras ?? "").ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || ((coletFiltrat.OrasDestinatar ?? "").ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.Adresa.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.AdresaDestinatar.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.Continut.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.Tip.ToString().ToLower().Contains(entryComanda.Text.ToLower()))
                    || (coletFiltrat.Moneda.ToString().ToLower().Contains(entryComanda.Text.ToLower())))
                    || (coletFiltrat.Barcode.ToString().ToLower().Contains(entryComanda.Text.ToLower())))
                    return true;
                else
                    return false;
            }
        }
    }
}
