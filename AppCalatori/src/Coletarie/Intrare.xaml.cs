/*
 * Collects parcel entry or exit records, chosen by the constructor flag, sends each one to a
 * server, keeps a local copy that can be resent, and prints the list. The user picks a country,
 * locality, car and driver in four combos. VerifyData checks them, and GenerareDate copies them
 * with the user data into the shared Constants.DateIntrare. A barcode from the entry field or the
 * scanner page is then attached before TrimiteDateColet is called. Scan requests and results pass
 * through Constants.BarcodeScanned, ContinueScanning and ScannedBarcode: the scan buttons set them
 * before navigating and OnAppearing reads them on return.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppCalatori.Helpers;
using AppCalatori.Resx;
using AppCalatori.Scan;
using Newtonsoft.Json;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Device;
using Zebra.Sdk.Printer;

namespace AppCalatori.Coletarie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Intrare : ContentPage
    {
        /// <summary>
        /// True for an entry page and false for an exit page; it picks the title, the resend
        /// endpoint, the printed heading and the IsIntrare value of every record.
        /// </summary>
        bool isIntrare;
        /// <summary>
        /// Set once when the page is created; GenerareDate stamps it as DataOra on every record, so
        /// all records made from one page share this time.
        /// </summary>
        DateTime openPageDate = DateTime.Now;
        public Intrare(bool isintrare)
        {
            InitializeComponent();
            try
            {
                isIntrare = isintrare;
                if (isIntrare)
                {
                    Title = AppResources.Input + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
                    lblTitle.Text = AppResources.Input + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
                }
                else
                {
                    Title = AppResources.Output + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
                    lblTitle.Text = AppResources.Output + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
                }
                BindCombo();
                listCodeScanned.ItemTemplate = CreateItemTemplate();
                // A fresh empty collection for each new page, so the list and the printout start
                // empty each time the page is opened; OnAppearing binds it to the list view.
                Constants.ObservableCollectionDateColete = new ObservableCollection<DateColete>();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs on first display and again when the scanner page is popped. Data is handled only if
        /// a scan button set EntryName and BarcodeResult is non-null. ScanContinuClicked presets
        /// BarcodeResult to "continu", so the continuous branch passes this check. ScanClicked sets
        /// only EntryName, so the single branch runs only once BarcodeResult has been filled from
        /// the scan.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                if (Constants.BarcodeScanned.EntryName != null && Constants.BarcodeScanned.BarcodeResult != null)
                {
                    if (Constants.ContinueScanning == true)
                    {
                        // Each barcode gathered in continuous mode becomes its own record:
                        // GenerareDate builds a new DateIntrare from the current combo selections
                        // before the barcode is set, so records do not overwrite one another.
                        foreach (var barcod in Constants.ScannedBarcode)
                        {
                            GenerareDate();
                            Constants.DateIntrare.CodBare = barcod;
                            await TrimiteDateColet(Constants.DateIntrare);
                        }
                    }
                    else
                    {
                        // Single mode reuses the DateIntrare that ScanClicked built before
                        // navigating, so the combos are not read again here.
                        Constants.DateIntrare.CodBare = Constants.BarcodeScanned.BarcodeResult;
                        await TrimiteDateColet(Constants.DateIntrare);
                        Constants.DateIntrare = new DateColete();
                    }
                    // Replacing the scan parameters keeps the same result from being processed
                    // again when the page next appears.
                    Constants.BarcodeScanned = new ParametriiBarCodeScan();
                }

                // Bound on every appearance so the view follows the shared collection even after
                // it has been replaced.
                listCodeScanned.ItemsSource = Constants.ObservableCollectionDateColete;
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Sets which property each combo displays (country name, locality, plate number, driver
        /// name) and binds the four full lists kept in Constants. The locality list is narrowed
        /// later by SelectionChangedTara.
        /// </summary>
        public async void BindCombo()
        {
            try
            {
                // The assignments inside the delegate run on the main thread, which is the
                // UI thread. Any exception they throw is swallowed here.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    cmbTara.DisplayMemberPath = "Denumire";
                    cmbLocalitate.DisplayMemberPath = "Localitate";
                    cmbAuto.DisplayMemberPath = "NrInmatriculare";
                    cmbSofer.DisplayMemberPath = "NumeSofer";

                    cmbAuto.DataSource = Constants.ObservableAutoColetarie;
                    cmbSofer.DataSource = Constants.ObservableSoferiColetarie;
                    cmbTara.DataSource = Constants.ObservableCollectionTariColetarie;
                    cmbLocalitate.DataSource = Constants.ObservableLocalitatiColetarie;
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends the name of each missing field to the NotSelected text; any append makes the
        /// text differ from the bare prefix and shows the error box. For example, with no country
        /// and no car chosen, the label reads NotSelected, Country and Car joined by spaces, and
        /// the method returns false. The barcode entry is required only when instant is true, as
        /// from AddToList. Any exception returns false.
        /// </summary>
        public bool VerifyData(bool instant = false)
        {
            try
            {
                string messageNotSelected = AppResources.NotSelected;

                if (cmbTara.SelectedIndex<0)
                {
                    messageNotSelected = messageNotSelected + " " + AppResources.Country;
                }

                if (cmbLocalitate.SelectedIndex < 0)
                {
                    messageNotSelected = messageNotSelected + " " + AppResources.Villaage;
                }

                if (cmbAuto.SelectedIndex < 0)
                {
                    messageNotSelected = messageNotSelected + " " + AppResources.Car;
                }

                if (cmbSofer.SelectedIndex < 0)
                {
                    messageNotSelected = messageNotSelected + " " + AppResources.Driver;
                }

                if (string.IsNullOrEmpty(entryBarcode.Text) && instant == true)
                {
                    messageNotSelected = messageNotSelected + " " + AppResources.Barcode;
                }


                // Comparing with the bare prefix is how the method tells whether anything was
                // appended.
                if (messageNotSelected != AppResources.NotSelected)
                {
                    lblEroare.Text = messageNotSelected;
                    errorBorder.IsVisible = true;
                    return false;
                }
                else
                {
                    errorBorder.IsVisible = false;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Narrows the locality combo to localities whose IDTara equals the chosen country's Id;
        /// choosing a country with Id 3 leaves only localities with IDTara 3. ToList takes a
        /// snapshot, so later changes to the shared locality collection do not show until a country
        /// is chosen again.
        /// </summary>
        private void SelectionChangedTara(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbTara.SelectedItem != null)
                {
                    TariColetarie taraSelectedData = (TariColetarie)cmbTara.SelectedItem;
                    cmbLocalitate.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDTara == taraSelectedData.Id).ToList();
                }
                else
                {
                    // Clearing the country clears the locality selection but leaves the last
                    // filtered list as its source.
                    cmbLocalitate.SelectedItem = null;
                }
            }
            catch
            {
                // On any failure the combo falls back to the full locality list.
                cmbLocalitate.DataSource = Constants.ObservableLocalitatiColetarie;
            }
        }

        /// <summary>
        /// Builds a new record in Constants.DateIntrare from the four combo selections and the
        /// logged-in user's data. If a combo has no selection, the cast gives null, the property
        /// access throws, and the catch leaves the record partly filled; this is why callers run
        /// VerifyData first. Callers set CodBare afterwards.
        /// </summary>
        public void GenerareDate()
        {
            try
            {
                // A new instance each time, so a record already passed on is not changed by the
                // next one.
                Constants.DateIntrare = new DateColete();
                TariColetarie tara = (TariColetarie)cmbTara.SelectedItem;
                LocalitatiColetarie localitate = (LocalitatiColetarie)cmbLocalitate.SelectedItem;
                SoferColetarie sofer = (SoferColetarie)cmbSofer.SelectedItem;
                AutoColetarie auto = (AutoColetarie)cmbAuto.SelectedItem;
                Constants.DateIntrare.IDTara = tara.Id;
                Constants.DateIntrare.Tara = tara.Denumire;
                Constants.DateIntrare.IDLocalitate = localitate.ID;
                Constants.DateIntrare.Localitate = localitate.Localitate;
                Constants.DateIntrare.IDSofer = sofer.IDSofer;
                Constants.DateIntrare.Sofer = sofer.NumeSofer;
                Constants.DateIntrare.IDAuto = auto.IDAuto;
                Constants.DateIntrare.Masina = auto.NrInmatriculare;
                Constants.DateIntrare.IDOperator = Constants.UserData.UserID;
                Constants.DateIntrare.OperatorDenumire = Constants.UserData.UserName;
                Constants.DateIntrare.Username = Constants.UserData.UserCode;
                Constants.DateIntrare.Password = Constants.UserData.Password;
                Constants.DateIntrare.DataOra = openPageDate;
                Constants.DateIntrare.IsIntrare = isIntrare;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a single scan. After validation the record is prepared now, ContinueScanning is
        /// cleared so OnAppearing takes the single branch, and EntryName marks the request before
        /// the scanner page is pushed.
        /// </summary>
        private async void ScanClicked(object sender, EventArgs e)
        {
            try
            {
                if (VerifyData() == false)
                {
                    return;
                }
                GenerareDate();
                Constants.ContinueScanning = false;
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
                Constants.BarcodeScanned.EntryName = "singleScan";
                await Navigation.PushAsync(new GoogleScanner());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts continuous scanning. ScannedBarcode is replaced with an empty collection before
        /// the scanner opens, and OnAppearing later sends one record for each barcode it holds.
        /// </summary>
        private async void ScanContinuClicked(object sender, EventArgs e)
        {
            try
            {
                if (VerifyData() == false)
                {
                    return;
                }
                GenerareDate();
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
                Constants.BarcodeScanned.EntryName = "multipleScan";
                Constants.BarcodeScanned.BarcodeResult = "continu";
                Constants.ContinueScanning = true;
                Constants.ScannedBarcode = new ObservableCollection<string>();

                await Navigation.PushAsync(new GoogleScanner());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Manual entry: validation with instant set requires a typed barcode, which is attached to
        /// a freshly generated record before it is passed to TrimiteDateColet.
        /// </summary>
        private async void AddToList(object sender, EventArgs e)
        {
            try
            {
                if (VerifyData(true) == false)
                {
                    return;
                }
                GenerareDate();
                Constants.DateIntrare.CodBare = entryBarcode.Text;

                await TrimiteDateColet(Constants.DateIntrare);

                // Reset so the sent record is not reused by a later action.
                Constants.DateIntrare = new DateColete();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Posts one record to the "intrare" endpoint as a form-encoded string, then saves the
        /// record locally, marked through IDServer and Culoare as sent or not sent. Text fields go
        /// through EncodeParameter, numeric IDs are written as plain numbers, and the event time
        /// uses the yyyy-MM-dd HH:mm:ss format.
        /// </summary>
        public async Task SendServer(DateColete dateColet)
        {
            DateColete dateSelected = dateColet;
            try
            {
                string parameter = "idauto=" + dateSelected.IDAuto.ToString() + "&dataeveniment="+ dateSelected.DataOra.ToString("yyyy-MM-dd HH:mm:ss")+ "&idoperator=" + dateSelected.IDOperator.ToString() + "&idlocalitate=" + dateSelected.IDLocalitate.ToString() + "&idsofer=" + dateSelected.IDSofer.ToString() + "&codbara=" + EncodeParameter(dateSelected.CodBare) + "&username=" + EncodeParameter(dateSelected.Username) + "&password=" + EncodeParameter(dateSelected.Password);
                ServerResult rs = APIAlritec.MethodPost("intrare", parameter);
                // The reply is treated as an answer when the call reports no error, or when it
                // still carries a non-empty result; only then is an ID read from it.
                if (rs.IsError == false || !string.IsNullOrEmpty(rs.Result))
                {
                    try
                    {
                        // A reply that parses as ResultID marks the record as sent: IDServer keeps
                        // the returned ID and Culoare takes the sent color.
                        dateSelected.IDServer = JsonConvert.DeserializeObject<ResultID>(rs.Result).ID;
                        dateSelected.Culoare = "#00b894";
                        await App.databaseLocal.SaveDateColete(dateSelected);
                    }
                    catch (Exception)
                    {
                        // The server answered, but its reply was not a ResultID, so the local copy
                        // is kept for resending.
                        dateSelected.IDServer = 0;
                        dateSelected.Culoare = "#74b9ff";
                        await App.databaseLocal.SaveDateColete(dateSelected);
                    }
                }
                else
                {
                    //Adaugare in baza de date 
                    dateSelected.IDServer = 0;
                    // Saved with IDServer 0 and the color used for unsent records, the same state
                    // that ResendUnseded writes when its own retry fails.
                    dateSelected.Culoare = "#74b9ff";
                    await App.databaseLocal.SaveDateColete(dateSelected);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Null becomes an empty value; otherwise reserved characters are percent-encoded, so a
        /// barcode "A&amp;B" is sent as "A%26B" and cannot split off a new parameter.
        /// </summary>
        private static string EncodeParameter(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Retries each locally stored record of this page's direction that GetDateColeteNotServer
        /// returns. Each record is posted to "intrare" or "iesire" according to isIntrare and saved
        /// with the same sent or unsent marking that SendServer uses. The list is read again
        /// afterwards: if it is empty, the all-sent alert is shown; otherwise the loading dialog
        /// just closes and the remaining records stay for another try.
        /// </summary>
        private async void ResendUnseded(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.LoadingData);
                ObservableCollection<DateColete> dateColeteLista = await App.databaseLocal.GetDateColeteNotServer(isIntrare);

                // Nothing to send: the user is told all data is on the server, and the method
                // stops before any request.
                if (dateColeteLista.Count == 0)
                {
                    await DisplayAlert(AppResources.DataInServer, AppResources.AllDataSendServer, "Ok");
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                foreach (var item in dateColeteLista)
                {
                    string parameter = "idauto=" + item.IDAuto.ToString() + "&dataeveniment=" + item.DataOra.ToString("yyyy-MM-dd HH:mm:ss") + "&idoperator=" + item.IDOperator.ToString() + "&idlocalitate=" + item.IDLocalitate.ToString() + "&idsofer=" + item.IDSofer.ToString() + "&codbara=" + EncodeParameter(item.CodBare) + "&username=" + EncodeParameter(item.Username) + "&password=" + EncodeParameter(item.Password);
                    ServerResult rs = APIAlritec.MethodPost(isIntrare ? "intrare" : "iesire", parameter);
                    // Same reply rule as SendServer: no error, or a non-empty result, counts as an
                    // answer to parse.
                    if (rs.IsError == false || !string.IsNullOrEmpty(rs.Result))
                    {
                        try
                        {
                            item.IDServer = JsonConvert.DeserializeObject<ResultID>(rs.Result).ID;
                            item.Culoare = "#00b894";
                            await App.databaseLocal.SaveDateColete(item);
                        }
                        catch (Exception)
                        {
                            item.IDServer = 0;
                            item.Culoare = "#74b9ff";
                            await App.databaseLocal.SaveDateColete(item);
                        }
                    }
                    else
                    {
                        item.IDServer = 0;
                        item.Culoare = "#74b9ff";
                        await App.databaseLocal.SaveDateColete(item);
                    }
                }

                // Re-reading shows whether any records still lack a server ID after this pass.
                var dateNetrimise = await App.databaseLocal.GetDateColeteNotServer(isIntrare);

                if (dateNetrimise.Count == 0)
                {
                    await DisplayAlert(AppResources.DataInServer, AppResources.AllDataSendServer, "Ok");
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                UserDialogs.Instance.HideLoading();
            }
            catch
            {
                // Any failure still closes the loading dialog so it does not stay on screen.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Prints the page's current list over Bluetooth. At least one record and a printer address
        /// are required. The printer name picks the path: a name containing "ZE" prints a ZPL label
        /// through the Zebra SDK, one containing "BTSPP" hands the list to
        /// IFileHelper.CreateListColeteBTSPP, and any other name prints nothing. "ZE" is checked
        /// first, so a name containing both goes to the Zebra path.
        /// </summary>
        private async void PrintClicked(object sender, EventArgs e)
        {
            try
            {
                if (Constants.ObservableCollectionDateColete.Count() < 1)
                {
                    await DisplayAlert(AppResources.Error, AppResources.NoDataToPrint, "Ok");
                    return;
                }

                string zpl = null;
                // Called before the address check, because Constants.BluetoothDevicesData is read
                // right after it.
                FunctionHelper.GetPrinters();

                if (string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                {
                    await DisplayAlert(AppResources.Error, AppResources.NoPrinterConnected, "Ok");
                    return;
                }
                UserDialogs.Instance.ShowLoading(AppResources.PrintingTicket);

                if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                {
                    var connection = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                    // The connection is opened before the printer is detected and closed in the
                    // finally block, so it is released even when building or sending the label
                    // throws.
                    connection.Open();
                    try
                    {
                        ZebraPrinter printer = ZebraPrinterFactory.GetInstance(connection);
                        // CreateZPLBilet returns the path of the file it wrote, not the ZPL text;
                        // SendFileContents sends that file's contents to the printer.
                        zpl = CreateZPLBilet(printer.PrinterControlLanguage);

                        printer.SendFileContents(zpl);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                else if (Constants.BluetoothDevicesData.Name.Contains("BTSPP"))
                {
                    if(DependencyService.Get<IFileHelper>().CreateListColeteBTSPP(Constants.ObservableCollectionDateColete, Constants.UserData.UserName, isIntrare, Constants.BluetoothDevicesData.Address)==false)
                    {
                        // A false result from the platform helper is shown as a processing error;
                        // the loading dialog is then closed below.
                        await DisplayAlert(AppResources.Error, AppResources.ProcessingDataError, "Ok");
                    }
                }
                UserDialogs.Instance.HideLoading();
            }
            catch
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Writes a ZPL label listing every record in the page collection to TEST_ZEBRA.LBL in the
        /// temp folder, replacing any earlier file. It returns the file's full path, or null on any
        /// exception. The text is written as UTF-8 bytes.
        /// </summary>
        private string CreateZPLBilet(PrinterLanguage printerLanguage)
        {
            try
            {
                var tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TEST_ZEBRA.LBL");
                using (var stream = new System.IO.FileStream(tempFile, System.IO.FileMode.Create))
                {
                    string text = "";
                    text += "^XA";  //Start la printresase
                    text += "^MMT";
                    text += "^PW400"; //Sizeul labelului 
                    text += "^LL0609";
                    text += "^LS0";//Labelul nu are nici un offset preset 
                    text += "^FT142,34^A0N,20,19^FH\\^FDPosta Alritec^FS"; //Se seteaza asezarea textului in x si y si forma dimensiunea fontului
                    if (isIntrare == true)
                    {
                        text += "^FT8,73^A0N,20,19^FH\\^FDRaport intrare^FS";
                    }
                    else
                    {
                        text += "^FT8,73^A0N,20,19^FH\\^FDRaport iesire^FS";
                    }
                    // y is the top of each record's box and y2 is the baseline of its first text
                    // line, 22 dots lower; the second and third lines sit 19 and 38 dots below y2.
                    int y = 82;
                    int y2 = 104;
                    for (int i = 0; i < Constants.ObservableCollectionDateColete.Count(); i++)
                    {
                        int numarParcurs = i + 1;
                        // A box 377 wide and 67 tall, with a border of 3, drawn at x 8.
                        text += "^FO8," + (y).ToString() + "^GB377,67,3^FS";
                        text += "^FT13," + y2.ToString() + "^A0N,20,19^FH\\^FDCod bare: " + Constants.ObservableCollectionDateColete[i].CodBare + "^FS";
                        // Position counter at the right of the first line, for example "2/5" for
                        // the second of five records.
                        text += "^FT321," + y2.ToString() + "^A0N,20,19^FH\\^FD" + numarParcurs.ToString() + "/" + Constants.ObservableCollectionDateColete.Count().ToString()+"^FS";
                        text += "^FT13," + (y2 + 19).ToString() + "^A0N,20,19^FH\\^FD" + Constants.ObservableCollectionDateColete[i].Tara + "," + Constants.ObservableCollectionDateColete[i].Localitate + " - " + Constants.ObservableCollectionDateColete[i].DataOra.ToString("dd.MM.yyyy HH:mm") + "^FS";
                        text += "^FT13," + (y2 + 38).ToString() + "^A0N,20,19^FH\\^FD" + Constants.ObservableCollectionDateColete[i].Masina + " - " + Constants.ObservableCollectionDateColete[i].Sofer +"^FS";
                        // Each record moves both positions down 64 dots. The first record's box is
                        // at 82 with text at 104, 123 and 142; the second's box is at 146 with
                        // text at 168.
                        y += 64;
                        y2 += 64;
                    }

                    // After the loop, y2 already points below the last record. With three records
                    // it is 104 + 3 × 64 = 296, so Total and the print time go at 296, Operator at
                    // 320 and Predat at 344.
                    text += "^FT8," + (y2).ToString() + "^A0N,20,19^FH\\^FDTotal: " + Constants.ObservableCollectionDateColete.Count().ToString() +"^FS";
                    text += "^FT256," + (y2).ToString() + "^A0N,20,19^FH\\^FD" + DateTime.Now.ToString("dd.MM.yyyy HH:mm")+ "^FSS";
                    y2 += 24;
                    text += "^FT8," + (y2).ToString() + "^A0N,20,19^FH\\^FDOperator: "+Constants.UserData.UserName+ "^FSS";
                    y2 += 24;
                    text += "^FT8," + (y2).ToString() + "^A0N,20,19^FH\\^FDPredat: ^FSS";

                    // ^PQ1 asks for one copy, and ^XZ ends the label started by ^XA.
                    text += "^PQ1,0,1,Y^XZ";

                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(text);
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Flush();
                }
                // Read after the using block, so the stream is flushed and closed before the path
                // is handed back.
                var fileInfo = new System.IO.FileInfo(tempFile);
                return fileInfo.FullName;
            }
            catch
            {
                return null;
            }
        }

    }
}
