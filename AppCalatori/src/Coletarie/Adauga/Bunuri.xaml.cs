/*
 * Collects the goods details of a parcel (content, pieces, weight, type, currency, company),
 * checks them, posts the parcel as a waybill to the server, stores it locally and prints a label
 * or receipt over Bluetooth. The page gets a SaveAddColet from its caller and fills that one
 * record step by step. OnAppearing binds the pickers first, then the error texts, then reloads an
 * existing record. Saving runs ValidateData, then CreateData, then optional per-piece weight
 * prompts, the post, a waybill-info fetch, the local database writes and the shared collection
 * update. Printing needs the record to have a server ID.
 */
using AppCalatori.Helpers;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie.Adauga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bunuri : ContentPage
    {
        /// <summary>
        /// The parcel record this page works on. The constructor replaces this empty instance with
        /// the one passed in, and every later step reads and writes this field.
        /// </summary>
        SaveAddColet createSave = new SaveAddColet();
        /// <summary>
        /// Server waybill info that the print routines pass on to the label and receipt builders.
        /// It stays an empty instance until BindEdit or a successful save fills it.
        /// </summary>
        AWBInfo barcodeInfo = new AWBInfo();
        /// <summary>
        /// Takes the record built so far; the goods fields on this page are added to it.
        /// </summary>
        public Bunuri(SaveAddColet dataSaved)
        {
            InitializeComponent();
            createSave = dataSaved;
        }
        /// <summary>
        /// The pickers are bound before BindEdit runs, so its SelectedItem assignments find
        /// matching items in the data sources. A non-zero IDMobile is what makes the page load the
        /// record's values back into the controls. This runs each time the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            await BindCombox();
            BindError();
            if (createSave.IDMobile != 0)
            {
                BindEdit();
            }
        }
        public void BindEdit()
        {
            try
            {
                // Tip and Moneda are selected by their stored strings. These match the picker
                // items only if they were saved from the same lists.
                editorContinut.Text = createSave.Continut;
                entryBucati.Value = createSave.Bucati;
                entryGreutate.Value = createSave.Greutate;
                cmbTip.SelectedItem = createSave.Tip;
                cmbMoneda.SelectedItem = createSave.Moneda;
                // The company is matched by ID against the shared collection. If no company has
                // that ID, FirstOrDefault gives null and nothing is selected.
                cmbFirma.SelectedItem = Constants.ObservableCollectionFirmaColet.Where(rs => rs.ID == createSave.FirmaID).FirstOrDefault();
                // A saved parcel prints from the waybill info the server keeps under its ID.
                barcodeInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AWBInfo>(APIAlritec.MethodGet("getawbinfo", "id=" + createSave.ID).Result);
                // Coduribara holds a JSON array as text, so it is parsed a second time into a list
                // of strings for the printers.
                barcodeInfo.CoduribaraFix = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(barcodeInfo.Coduribara);
            }
            catch { }
        }
        /// <summary>
        /// Runs on the main thread because it sets data sources on UI controls. OnAppearing awaits
        /// it so the items exist before anything is selected.
        /// </summary>
        public async Task BindCombox()
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // These fixed strings are what CreateData stores in Tip and Moneda, and what
                    // BindEdit selects back.
                    this.cmbTip.DataSource = new List<string>() { "Colet", "Plic" };
                    this.cmbMoneda.DataSource = new List<string>() { "LEI", "EUR" };
                    // The picker shows each company's Denumire, but SelectedItem stays the
                    // FirmaColet object that CreateData casts.
                    this.cmbFirma.DisplayMemberPath = "Denumire";
                    this.cmbFirma.DataSource = Constants.ObservableCollectionFirmaColet;
                    
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only sets the messages. They show when a handler or ValidateData sets HasError.
        /// </summary>
        public void BindError()
        {
            tilContinut.ErrorText = Resx.AppResources.FieldEmpty;
            tilBucati.ErrorText = Resx.AppResources.FieldEmpty;
            tilGreutate.ErrorText = Resx.AppResources.FieldEmpty;
            tilTip.ErrorText = Resx.AppResources.FieldEmpty;
            tilFirma.ErrorText = Resx.AppResources.FieldEmpty;
        }
        /// <summary>
        /// Each change handler repeats one ValidateData check, so a field's error clears or shows
        /// as the user edits it.
        /// </summary>
        private void ContinutTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(editorContinut.Text))
            {
                tilContinut.HasError = false;
            }
            else
            {
                tilContinut.HasError = true;
            }
        }
        private void BucatiValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            // Only a null Value counts as missing. A value of zero clears the error.
            if (entryBucati.Value != null)
            {
                tilBucati.HasError = false;
            }
            else
            {
                tilBucati.HasError = true;
            }
        }
        private void GreutateValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            if (entryGreutate.Value != null)
            {
                tilGreutate.HasError = false;
            }
            else
            {
                tilGreutate.HasError = true;
            }
        }
        private void TipSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected.
            if (cmbTip.SelectedIndex == -1)
            {
                tilTip.HasError = true;
            }
            else
            {
                tilTip.HasError = false;
            }
        }
        private void MonedaSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (cmbMoneda.SelectedIndex == -1)
            {
                tilMoneda.HasError = true;
            }
            else
            {
                tilMoneda.HasError = false;
            }
        }
        private void FirmaSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (cmbFirma.SelectedIndex == -1)
            {
                tilFirma.HasError = true;
            }
            else
            {
                tilFirma.HasError = false;
            }
        }
        /// <summary>
        /// All six checks run without stopping at the first failure. Each one sets its field's
        /// error flag and, when it fails, adds that field's label to a list. Any failure shows one
        /// alert and returns false. An exception also returns false, with no alert.
        /// </summary>
        public async Task<bool> ValidateData()
        {
            try
            {
                var validate = new List<string>();
                if (string.IsNullOrEmpty(editorContinut.Text))
                {
                    validate.Add(Resx.AppResources.Content);
                    tilContinut.HasError = true;
                }
                else
                {
                    tilContinut.HasError = false;
                }
                if (entryBucati.Value == null)
                {
                    validate.Add(Resx.AppResources.Pices);
                    tilBucati.HasError = true;
                }
                else
                {
                    tilBucati.HasError = false;
                }
                if (entryGreutate.Value == null)
                {
                    validate.Add(Resx.AppResources.Weight);
                    tilGreutate.HasError = true;
                }
                else
                {
                    tilGreutate.HasError = false;
                }
                if (cmbTip.SelectedIndex == -1)
                {
                    validate.Add(Resx.AppResources.Type);
                    tilTip.HasError = true;
                }
                else
                {
                    tilTip.HasError = false;
                }
                if (cmbMoneda.SelectedIndex == -1)
                {
                    validate.Add(Resx.AppResources.Currency);
                    tilMoneda.HasError = true;
                }
                else
                {
                    tilMoneda.HasError = false;
                }
                if (cmbFirma.SelectedIndex == -1)
                {
                    validate.Add(Resx.AppResources.Company);
                    tilFirma.HasError = true;
                }
                else
                {
                    tilFirma.HasError = false;
                }
                // The message is built as the Fields text, a space, the labels joined by ", ", a
                // space and the notcompleted text. For example, with content and weight missing it
                // reads Fields, Content, Weight and then notcompleted, each in its localized text.
                if(validate.Count() > 0)
                {
                    var validateMsg = Resx.AppResources.Fields + " ";
                    for (var i = 0; i < validate.Count(); i++)
                    {
                        // The last label gets no trailing comma.
                        if (i == validate.Count() - 1)
                        {
                            validateMsg += validate[i];
                        }
                        else
                        {
                            validateMsg += validate[i] + ", ";
                        }
                    }
                    validateMsg += " " + Resx.AppResources.notcompleted;

                    await DisplayAlert(Resx.AppResources.Error, validateMsg, "OK");
                    return false;
                }
                else
                {
                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Copies the control values into createSave, so ValidateData must pass first. Any
        /// exception, such as a null selection, returns false, and SaveClicked then stops with no
        /// message.
        /// </summary>
        public bool CreateData()
        {
            try
            {
                createSave.Continut = editorContinut.Text;
                double bucati = 0;
                double greutate = 0;
                // The numeric values go through ToString and TryParse in the current culture. A
                // value that does not parse leaves the result at 0.
                double.TryParse(entryBucati.Value.ToString(), out bucati);
                double.TryParse(entryGreutate.Value.ToString(), out greutate);
                createSave.Bucati = bucati;
                createSave.Greutate = greutate;
                // Stores today's date in UTC with the time part cleared.
                createSave.CreateDate = DateTime.UtcNow.Date;
                createSave.Tip = cmbTip.SelectedItem.ToString();
                createSave.Moneda = cmbMoneda.SelectedItem.ToString();
                // The cast relies on the company picker being bound to FirmaColet items.
                createSave.Firma = ((FirmaColet)cmbFirma.SelectedItem).Denumire;
                createSave.FirmaID = ((FirmaColet)cmbFirma.SelectedItem).ID;
                return true;
            }
            catch
            {
                return false;
            }
        }
        private async void SaveClicked(object sender, EventArgs e)
        {

            try
            {
                // A positive ID means the parcel was already posted, so saving again is refused.
                if(createSave.ID > 0)
                {
                    await DisplayAlert(Resx.AppResources.Info, Resx.AppResources.PackageSavedCannotEdit, "Ok");
                }
                else
                {
                    if (await ValidateData())
                    {
                        if (CreateData())
                        {
                            // Holds one weight per piece when several pieces are entered. It stays
                            // empty for a single piece, and then the weight typed on the page is
                            // used.
                            List<double> greutateFinala = new List<double>();
                            // Cleared so the per-piece text is built fresh on each save. Appending
                            // to null in C# starts from an empty string.
                            createSave.TextGreutate = null;
                            if (createSave.Bucati > 1)
                            {
                                // The loop bound is the double Bucati. For example, Bucati 3 asks
                                // for pieces 1, 2 and 3, while Bucati 2.5 also gives three prompts
                                // (i = 0, 1, 2).
                                for (int i = 0; i < createSave.Bucati; i++)
                                {
                                    try
                                    {
                                        var raspunsGreutate = await UserDialogs.Instance.PromptAsync(new PromptConfig()
                                        {
                                            Title = Resx.AppResources.SetQuantity,
                                            Message = Resx.AppResources.PleaseQuantity + " - " + createSave.Tip + " " + (i + 1),
                                            CancelText = Resx.AppResources.Cancel,
                                            InputType = InputType.Number,
                                            OkText = "Ok"
                                        });
                                        var greutatePiesa = 0.0;
                                        // Text that does not parse leaves the weight at 0, so it
                                        // is treated like a non-positive entry.
                                        double.TryParse(raspunsGreutate.Text.ToString(), out greutatePiesa);
                                        if (greutatePiesa > 0.0)
                                        {
                                            greutateFinala.Add(greutatePiesa);
                                            // Builds a readable list. Weights 2.5 and 3 give "[1]:
                                            // 2.5 [2]: 3 ".
                                            createSave.TextGreutate = createSave.TextGreutate + "[" + (i + 1) + "]: " + greutatePiesa + " ";
                                        }
                                        else
                                        {
                                            // Stepping i back asks for the same piece again. The
                                            // loop ends only after every piece has a positive
                                            // weight, and the same happens if the prompt throws.
                                            i--;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        i--;
                                    }


                                }
                            }
                            if (greutateFinala.Count() > 0)
                            {
                                // The sum of the piece weights replaces the total typed on the
                                // page. For example, 2.5 and 3 give 5.5.
                                createSave.Greutate = greutateFinala.Sum();
                            }

                            // A total below 0.1 blocks the post, whether it comes from the prompts
                            // or from the page field.
                            if (createSave.Greutate < 0.1)
                            {
                                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.CannotSaveWitoutWeigth, "OK");
                            }
                            else
                            {
                                // The body is form-encoded with each value escaped by EncodeParam.
                                // The sender fields come from earlier pages through createSave.
                                // Bucati and Greutate are turned into text with the current
                                // culture's number format.
                                var parameters = "username=" + EncodeParam(Constants.UserData.UserCode) + "&password=" + EncodeParam(Constants.UserData.Password) + "&expnume=" + EncodeParam(createSave.Nume) + "&expadresa=" + EncodeParam(createSave.Adresa) + "&exptelefon=" + EncodeParam(createSave.Telefon) + "&exptara=" + EncodeParam(createSave.Tara) + "&expjudet=" + EncodeParam(createSave.Judet) + "&exporas=" + EncodeParam(createSave.Oras) + "&destnume=" + EncodeParam(createSave.NumeDestinatar) + "&destadresa=" + EncodeParam(createSave.AdresaDestinatar) + "&desttelefon=" + EncodeParam(createSave.TelefonDestinatar) + "&desttara=" + EncodeParam(createSave.TaraDestinatar) + "&destjudet=" + EncodeParam(createSave.JudetDestinatar) + "&destoras=" + EncodeParam(createSave.OrasDestinatar) + "&tiptrimitere=" + EncodeParam(createSave.Tip) + "&bucati=" + EncodeParam(createSave.Bucati.ToString()) + "&greutate=" + EncodeParam(createSave.Greutate.ToString()) + "&continut=" + EncodeParam(createSave.Continut) + "&firmabilet=" + EncodeParam(createSave.Firma) + "&monedaplata=" + EncodeParam(createSave.Moneda);
                                var postDataResult = new ServerResult();
                                postDataResult = APIAlritec.MethodPost("awb", parameters);
                                // A reply containing "eroare" is read as an error object, and its
                                // Eroare text is shown instead of continuing.
                                if (postDataResult.Result.Contains("eroare"))
                                {
                                    var errorResultMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<EroareSalvare>(postDataResult.Result);
                                    await DisplayAlert(Resx.AppResources.Error, errorResultMsg.Eroare, "OK");
                                }
                                else
                                {
                                    var rezultatId = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultID>(postDataResult.Result);
                                    // The waybill exists on the server from here on, so its ID is kept
                                    // at once and a failure below cannot lead to posting it again.
                                    createSave.ID = rezultatId.ID;
                                    // After the post, the waybill info is fetched by the new ID.
                                    // It supplies the barcodes and the amount used for printing.
                                    var parametersAWB = "id=" + rezultatId.ID;
                                    var rezultatAwbInfo = APIAlritec.MethodGet("getawbinfo", parametersAWB);
                                    this.barcodeInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AWBInfo>(rezultatAwbInfo.Result);
                                    barcodeInfo.CoduribaraFix = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(barcodeInfo.Coduribara);
                                    // The first barcode becomes the record's barcode, or null if
                                    // the list is empty.
                                    createSave.Barcode = barcodeInfo.CoduribaraFix.FirstOrDefault();
                                    var suma = 0.0;
                                    // An amount that does not parse is stored as 0.
                                    double.TryParse(barcodeInfo.Suma, out suma);
                                    createSave.Suma = suma;
                                    if (postDataResult.IsError == false || !string.IsNullOrEmpty(postDataResult.Result))
                                    {
                                        // Sets the shared selected date to today's local date.
                                        Constants.SelectedDateTime = DateTime.Now.Date;
                                        var getResultId = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultID>(postDataResult.Result);
                                        createSave.ID = getResultId.ID;
                                        // The record is written locally only after it has a server
                                        // ID.
                                        await App.databaseLocal.SaveSaveAddColet(createSave);
                                        
                                        // One weight row is saved per piece when more than one
                                        // weight was prompted. Otherwise a single row holds the
                                        // total, so each saved parcel gets at least one weight
                                        // row.
                                        if (greutateFinala.Count() > 1)
                                        {
                                            foreach (var greutate in greutateFinala)
                                            {
                                                var greutateAWB = new GreutateAWB()
                                                {
                                                    IDColet = createSave.ID,
                                                    Cantitate = greutate
                                                };
                                                await App.databaseLocal.SaveGreutateAWB(greutateAWB);
                                            }
                                        }
                                        else
                                        {
                                            var greutateAWB = new GreutateAWB()
                                            {
                                                IDColet = createSave.ID,
                                                Cantitate = createSave.Greutate
                                            };
                                            await App.databaseLocal.SaveGreutateAWB(greutateAWB);
                                        }
                                        // Creates the shared collection on first use.
                                        if (Constants.ObservableSaveAddColet == null)
                                        {
                                            Constants.ObservableSaveAddColet = new System.Collections.ObjectModel.ObservableCollection<SaveAddColet>();
                                        }
                                        // Matched by GUID, so saving a record already in the list
                                        // replaces it in place instead of adding a duplicate.
                                        var coletExistent = Constants.ObservableSaveAddColet.Where(c => c.GUID == createSave.GUID).FirstOrDefault();
                                        if (coletExistent == null)
                                        {
                                            Constants.ObservableSaveAddColet.Add(createSave);
                                        }
                                        else
                                        {
                                            Constants.ObservableSaveAddColet[Constants.ObservableSaveAddColet.IndexOf(coletExistent)] = createSave;
                                        }
                                        // The alert returns true when the Print button is chosen.
                                        if (await DisplayAlert(Resx.AppResources.Success, Resx.AppResources.Success, Resx.AppResources.Print, "Close"))
                                        {
                                            PrintAction();
                                        }
                                    }
                                    else
                                    {
                                        var getResultId = Newtonsoft.Json.JsonConvert.DeserializeObject<EroareSalvare>(postDataResult.Result);
                                        await DisplayAlert(Resx.AppResources.Error, getResultId.Eroare, "OK");
                                    }
                                }
                            }
                        }
                    }
                }
                

            }
            catch (Exception ex)
            {
                // Any exception in the save flow is shown with its message and stack trace.
                await DisplayAlert(Resx.AppResources.Error, ex.Message + " -- " + ex.StackTrace, "OK");
            }

        }

        /// <summary>
        /// Prints the waybill label. It needs the server ID, because barcodeInfo is filled only
        /// after a successful post or, for a saved parcel, by BindEdit.
        /// </summary>
        public async void PrintAction()
        {
            try
            {
                // GetPrinters is called before Constants.BluetoothDevicesData is read. An empty
                // address stops printing with a message.
                if (createSave.ID > 0)
                {
                    FunctionHelper.GetPrinters();
                    if (string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                    {
                        await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.NoPrinterConnected, "Ok");

                    }
                    else
                    {
                        string caleZPL = null;
                        UserDialogs.Instance.ShowLoading(Resx.AppResources.PrintingTicket);
                        // The print path is chosen from the device name. A name containing "ZE"
                        // uses the Zebra SDK even if it also contains "BTSPP". A name with neither
                        // prints nothing but still goes on to the navigation question.
                        if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                        {
                            //ZEBRA
                            var connectionBluetooth = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                            // The connection is opened before the printer object is created from
                            // it. The finally block closes it even if building or sending the ZPL
                            // throws.
                            connectionBluetooth.Open();
                            try
                            {
                                var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(connectionBluetooth);
                                // The label is built for the printer's own control language from
                                // the waybill info and the record.
                                caleZPL = await FunctionHelper.CreateAWBZPL(printer.PrinterControlLanguage, this.barcodeInfo, createSave);
                                printer.SendFileContents(caleZPL);
                            }
                            finally
                            {
                                connectionBluetooth.Close();
                            }
                        }
                        else if (Constants.BluetoothDevicesData.Name.Contains("BTSPP"))
                        {
                            if (!await DependencyService.Get<IFileHelper>().CreateAWBBTSPP(createSave, Constants.BluetoothDevicesData.Address, this.barcodeInfo))
                            {
                                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DataProcessingError, "Ok");
                            }
                        }
                        // The loading overlay is hidden after either branch. The catch below hides
                        // it too, so a failure does not leave it on screen.
                        UserDialogs.Instance.HideLoading();
                        if (await DisplayAlert(Resx.AppResources.MainPage, Resx.AppResources.GoToMainPage, Resx.AppResources.Yes, Resx.AppResources.No))
                        {
                            // Each call removes the page just under this one. Together with
                            // PopAsync, this goes back three pages in total.
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                            await Navigation.PopAsync();
                        }
                    }
                }
                else
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.FirstSaveData, "OK");
                }

            }
            catch
            {
                // Exceptions only hide the overlay, with no message to the user.
                UserDialogs.Instance.HideLoading();
            }
        }
        private async void PrintClicked(object sender, EventArgs e)
        {

            // Cancel returns the cancel text, which matches neither branch, so nothing happens.
            var printSelect = await DisplayActionSheet(Resx.AppResources.PrintMode, Resx.AppResources.Cancel, null, new string[] { Resx.AppResources.Print, Resx.AppResources.PrintReceipt });
            if (printSelect == Resx.AppResources.Print)
            {
                // Prints the label through the same routine offered after saving.
                PrintAction();
            }
            else if (printSelect == Resx.AppResources.PrintReceipt)
            {
                try
                {
                    // The receipt path follows PrintAction but uses the receipt builders. Any
                    // printer whose name lacks "ZE" is sent to the BTSPP receipt routine, with no
                    // check of its name.
                    if (createSave.ID > 0)
                    {
                        FunctionHelper.GetPrinters();
                        if (string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                        {
                            await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.NoPrinterConnected, "Ok");

                        }
                        else
                        {
                            string caleZPL = null;
                            UserDialogs.Instance.ShowLoading(Resx.AppResources.PrintingTicket);
                            if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                            {
                                //ZEBRA
                                var connectionBluetooth = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                        connectionBluetooth.Open();
                                try
                                {
                                    var printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(connectionBluetooth);
                                    // Builds the receipt in the printer's control language from
                                    // the waybill info and the record.
                                    caleZPL = await FunctionHelper.CreateZPLChitanta(printer.PrinterControlLanguage, this.barcodeInfo, createSave);
                                    printer.SendFileContents(caleZPL);
                                }
                                finally
                                {
                                    connectionBluetooth.Close();
                                }
                            }
                            else
                            {
                                //BTSPP
                                if (!await DependencyService.Get<IFileHelper>().CreateRecepitBTSPP(createSave, Constants.BluetoothDevicesData.Address, this.barcodeInfo))
                                {
                                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DataProcessingError, "Ok");
                                }
                            }
                            UserDialogs.Instance.HideLoading();
                            if (await DisplayAlert(Resx.AppResources.MainPage, Resx.AppResources.GoToMainPage, Resx.AppResources.Yes, Resx.AppResources.No))
                            {
                                // The stack needs at least three pages under this one. With A, B,
                                // C and this page, the two removals leave A and this page, and the
                                // pop leaves A.
                                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                await Navigation.PopAsync();
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.FirstSaveData, "OK");
                    }

                }
                catch
                {
                    UserDialogs.Instance.HideLoading();
                }
            }

        }

        /// <summary>
        /// Percent-encodes a value for the form body. "a&amp;b c" becomes "a%26b%20c", and null
        /// becomes an empty string.
        /// </summary>
        private static string EncodeParam(object value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value.ToString());
        }

        /// <summary>
        /// On yes, goes back three pages in the same way as the print paths, with no exception
        /// handling here.
        /// </summary>
        private async void RenuntaClicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(Resx.AppResources.MainPage, Resx.AppResources.GoToMainPage, Resx.AppResources.Yes, Resx.AppResources.No))
            {
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Same navigation as RenuntaClicked, but any exception from it is caught and ignored.
        /// </summary>
        private async void BackClicked(object sender, EventArgs e)
        {
            try
            {
                if (await DisplayAlert(Resx.AppResources.MainPage, Resx.AppResources.GoToMainPage, Resx.AppResources.Yes, Resx.AppResources.No))
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    await Navigation.PopAsync();
                }
            }
            catch { }

        }
    }
}
