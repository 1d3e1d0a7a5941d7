/*
 * Lists the tickets issued for one route sheet and lets the user add tickets, push unsent ones to
 * the server, change a ticket's price, and print a single ticket or a summary report on a
 * Bluetooth printer. The list is reloaded from the local database by BindListView each time the
 * page appears and after every send or edit. The swipe handlers store the swiped list item in
 * swipedBilet, which PrintTicket and EditeazaClicked then use, so those actions depend on a swipe
 * having ended first. Printing takes a path based on the device name. Names containing "ZE" get
 * ZPL text written to a temp file and sent over a Zebra connection. Names containing "BTSPP" are
 * handed to the platform IFileHelper service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppCalatori.Helpers;
using Plugin.Connectivity;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;

namespace AppCalatori.Calator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmiteBilet : ContentPage
    {
        /// <summary>
        /// Route sheet whose tickets are shown; the constructor replaces this default instance, and
        /// its NrFP keys every database query, the page title and the report heading.
        /// </summary>
        FoaieParcurs foiParcurs = new FoaieParcurs();
        /// <summary>
        /// Ticket from the last completed swipe. It is reset to an empty BiletEmis when a swipe
        /// starts and set to the swiped item when it ends, so printing or editing without a
        /// finished swipe works on an empty object.
        /// </summary>
        BiletEmis swipedBilet = new BiletEmis();
        public EmiteBilet(FoaieParcurs fParcurs)
        {
            InitializeComponent();
            foiParcurs = fParcurs;
            Title = Resx.AppResources.Travellers + ": " + foiParcurs.NrFP;
        }

        /// <summary>
        /// Reloading on every appearance makes tickets added on the AdaugaBilet page show up when
        /// the user navigates back.
        /// </summary>
        protected override void OnAppearing()
        {
            BindListView();
        }

        async void BiletNou(object sender, EventArgs e)
        {
            try
            {
                // Opens the ticket entry page for the same route sheet; a navigation exception is
                // swallowed.
                await Navigation.PushAsync(new AdaugaBilet(foiParcurs));
            }
            catch (Exception) { }
        }

        async void ServerSend(object sender, EventArgs e)
        {
            try
            {
                // Only tickets the local database returns as not yet sent are retried, one at a
                // time in list order.
                List<BiletEmis> itemsNesalvate = await App.databaseLocal.GetBiletEmisNetrimis();

                foreach (var item in itemsNesalvate)
                {
                    // A return of 0 from SetBilet counts as failure: the ticket stays unsent with
                    // the red color string. Any other value marks it sent with green. The color is
                    // stored on the ticket itself.
                    if (APIAlritec.SetBilet(item) == 0)
                    {
                        item.trimis = false;
                        item.color = "#ef5555";
                    }
                    else
                    {
                        item.trimis = true;
                        item.color = "#55efc4";
                    }
                    // Each ticket is saved right after its own send, so if a later item throws,
                    // the results already stored for earlier items are kept.
                    await App.databaseLocal.SaveBiletEmis(item);

                }
                BindListView();
            }
            catch (Exception ex)
            {
                // Any exception stops the loop, so the remaining tickets are neither sent nor
                // saved, and the list is not rebound.
                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DataProcessingError, "Ok");
            }
        }


        /// <summary>
        /// Replaces ItemsSource with a fresh query by NrFP. On an exception the previous list stays
        /// bound and nothing is shown to the user.
        /// </summary>
        public async void BindListView()
        {
            try
            {
                List<BiletEmis> itemsEmise = await App.databaseLocal.GetBiletEmisByIdFP(foiParcurs.NrFP);
                listBilete.ItemsSource = itemsEmise;
            }
            catch (Exception ex) { }
        }
        async void RaportCursa(object sender, EventArgs e)
        {
            try
            {
                string path = null;
                // The printer address is read right after GetPrinters; an empty address means no
                // printer, so the user is warned before any loading indicator appears.
                FunctionHelper.GetPrinters();
                if (String.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.NoPrinterConnected, "Ok");
                    return;
                }
                
                UserDialogs.Instance.ShowLoading(Resx.AppResources.PrintingReport);

                // "ZE" is tested before "BTSPP", so a name containing both takes the Zebra path. A
                // name containing neither only shows and hides the loader.
                if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                {
                    Zebra.Sdk.Comm.Connection connection = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                    // The connection is opened before the try, so the finally closes it even when
                    // building or sending the label fails.
                    connection.Open();
                    try
                    {
                        Zebra.Sdk.Printer.ZebraPrinter printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(connection);
                        // Writes the report label to a temp file and returns its path, which
                        // SendFileContents then streams to the printer.
                        path = await CreateZPLRaportBilete(printer.PrinterControlLanguage, swipedBilet);
                        printer.SendFileContents(path);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                else if (Constants.BluetoothDevicesData.Name.Contains("BTSPP"))
                {
                    // On this path the ticket list is fetched here and passed, with the route
                    // number, user name and printer address, to the platform helper. A false
                    // result shows the generic error.
                    List<BiletEmis> itemsEmise = await App.databaseLocal.GetBiletEmisByIdFP(foiParcurs.NrFP);
                    if (itemsEmise == null) { return; }

                    if (! DependencyService.Get<IFileHelper>().CreateRaportBTSPP(itemsEmise, foiParcurs.NrFP, Constants.UserData.UserName, Constants.BluetoothDevicesData.Address))
                    {
                        await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DataProcessingError, "Ok");
                    }

                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
            }

        }
        /// <summary>
        /// Builds a ZPL report of every priced ticket on the route sheet, plus a total and a
        /// footer. It writes the text to a fixed temp file, overwritten on each call, and returns
        /// the file's full path. It returns null when the query gives null or anything throws.
        /// </summary>
        async Task<string> CreateZPLRaportBilete(Zebra.Sdk.Printer.PrinterLanguage printerLanguage, BiletEmis dateCursa)
        {
            try
            {
                List<BiletEmis> itemsEmise = await App.databaseLocal.GetBiletEmisByIdFP(foiParcurs.NrFP);
                if (itemsEmise == null) { return null; }

                string filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TEST_ZEBRA.LBL");
                using (FileStream file = new FileStream(filename, FileMode.Create))
                {
                    // Label length in dots grows with the ticket count: for 3 tickets it is 3 * 60
                    // + 450 = 630.
                    int rowNumber = (itemsEmise.Count * 60) + 450;
                    string etichetZPL = "^XA^POI^PW400^MNN^LL" + rowNumber.ToString() + "^LH0,0\r\n" +
                    "^FO10,50\r\n" +
                    "^A0,N,40,40\r\n" +
                    "^FD RAPORT BILETE^FS\r\n" +
                    "^FO10,130\r\n" +
                    "^A0,N,35,35\r\n" +
                    "^FD pentru cursa " + foiParcurs.NrFP + "^FS\r\n";

                    // rowNumber is reused from here as the vertical cursor, starting at 150, just
                    // below the heading lines at 50 and 130.
                    rowNumber = 150;
                    float valoareTotala = 0;
                    int nrBilete = 1;
                    foreach (BiletEmis item in itemsEmise)
                    {
                        // Tickets with a zero price are skipped entirely: they are neither printed
                        // nor added to the total.
                        if (item.price != 0)
                        {
                            // Each priced ticket takes two lines, name with series and number at
                            // cursor + 30, then the route 25 lower. The cursor therefore moves 55
                            // per ticket: the first ticket prints at 180 and 205, the second at
                            // 235 and 260.
                            rowNumber += 30;
                            // Names longer than 13 characters are cut to their first 12 to leave
                            // room for the price column at x = 270; a name of exactly 13
                            // characters prints whole.
                            if (item.Nume.Length > 13)
                            {
                                etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                                    "^A0,N,25,25\r\n" +
                                                    "^FD" + item.Nume.Substring(0, 12) + " " + item.ticketSeries + item.ticketNumber + "^FS\r\n" +
                                                    "^FO270," + rowNumber.ToString() + "\r\n" +
                                                    "^A0,N,25,25\r\n" +
                                                    "^FD" + item.price.ToString() + " " + item.currency + "^FS\r\n";
                            }
                            else
                            {
                                etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                                "^A0,N,25,25\r\n" +
                                                "^FD" + item.Nume + " " + item.ticketSeries + item.ticketNumber + "^FS\r\n" +
                                                "^FO270," + rowNumber.ToString() + "\r\n" +
                                                "^A0,N,25,25\r\n" +
                                                "^FD" + item.price.ToString() + " " + item.currency + "^FS\r\n";
                            }

                            rowNumber += 25;
                            etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                                "^A0,N,25,25\r\n" +
                                                "^FD" + item.dcity + " - " + item.acity + "^FS\r\n";

                            // The total adds only the priced tickets that were printed above.
                            valoareTotala += item.price;
                            nrBilete++;
                        }
                    }
                    // A 540-wide bar, 5 dots thick, is drawn 50 dots below the last route line.
                    // The newlines inside the command are just whitespace in the ZPL stream.
                    rowNumber += 50;
                    etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "^GB540,5,5,B,0^FS\r\n";

                    // The total sits 50 dots below the first bar, with the amount at x = 200. With
                    // two priced tickets the last route line is at 260, so the bar is at 310, the
                    // total at 360, the second bar at 410 and the footer at 460.
                    rowNumber += 50;
                    etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                        "^A0,N,35,35\r\n" +
                                        "^FDTOTAL:^FS\r\n" +
                                        "^FO200," + rowNumber.ToString() + "\r\n" +
                                        "^A0,N,35,35\r\n" +
                                        "^FD" + valoareTotala.ToString() + " " + "EUR" + "^FS\r\n";

                    rowNumber += 50;
                    etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "\n" +
                                        "^GB540,5,5,B,0^FS\r\n";

                    rowNumber += 50;
                    // The footer carries the print time and the logged-in user name, and ^XZ
                    // closes the label.
                    etichetZPL += "^FO10," + rowNumber.ToString() + "\r\n" +
                                        "^A0,N,20,20\r\n" +
                                        "^FD data " + DateTime.Now.ToString() + " de " + Constants.UserData.UserName + "^FS" +
                                        "^XZ";

                    byte[] encodedFileContents = System.Text.Encoding.UTF8.GetBytes(etichetZPL);
                    file.Write(encodedFileContents, 0, encodedFileContents.Length);
                    file.Flush();
                }
                // The path is taken after the using block has closed the file, so the printer
                // receives the complete contents.
                return new FileInfo(filename).FullName;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        void SwipeStartedList(object sender, SwipeStartedEventArgs e)
        {
            // Clearing the selection at swipe start keeps a cancelled or failed swipe from acting
            // on the previous ticket.
            swipedBilet = new BiletEmis();
        }

        void SwipeEndedList(object sender, SwipeEndedEventArgs e)
        {
            try
            {
                // The cast throws if the swiped item is not a BiletEmis, and the catch then falls
                // back to an empty ticket.
                swipedBilet = (BiletEmis)e.ItemData;
            }
            catch { swipedBilet = new BiletEmis(); }
        }

        /// <summary>
        /// Same printer checks, loader handling and device-name branching as RaportCursa, but
        /// prints only swipedBilet, and the ZPL file is built synchronously.
        /// </summary>
        async void PrintTicket(object sender, EventArgs e)
        {
            try
            {
                string path = null;
                FunctionHelper.GetPrinters();
                if (String.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.NoPrinterConnected, "Ok");
                    return;
                }
                
                UserDialogs.Instance.ShowLoading(Resx.AppResources.PrintingTicket);


                if (Constants.BluetoothDevicesData.Name.Contains("ZE"))
                {
                    Zebra.Sdk.Comm.Connection connection = DependencyService.Get<IFileHelper>().GetBluetoothConnection(Constants.BluetoothDevicesData.Address);
                    connection.Open();
                    try
                    {
                        Zebra.Sdk.Printer.ZebraPrinter printer = Zebra.Sdk.Printer.ZebraPrinterFactory.GetInstance(connection);
                        path = CreateZPLBilet(printer.PrinterControlLanguage, swipedBilet);
                        printer.SendFileContents(path);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                else if (Constants.BluetoothDevicesData.Name.Contains("BTSPP"))
                {
                    // The BTSPP helper receives the ticket, the user name and the printer address;
                    // a false result shows the generic error.
                    if (! DependencyService.Get<IFileHelper>().CreateBiletBTSPP(swipedBilet, Constants.UserData.UserName, Constants.BluetoothDevicesData.Address))
                    {
                        await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DataProcessingError, "Ok");
                    }

                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Lays out one ticket on a fixed 400 by 1039 dot label. It writes the text to the same
        /// temp file the report uses and returns the full path, or null on any exception. ^FH\ lets
        /// field data carry hex escapes introduced by a backslash.
        /// </summary>
        string CreateZPLBilet(Zebra.Sdk.Printer.PrinterLanguage printerLanguage, BiletEmis dateCursa)
        {
            try
            {
                string ZPLfile = "";
                string filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TEST_ZEBRA.LBL");
                using (FileStream file = new FileStream(filename, FileMode.Create))
                {
                    string dus_intors = null;
                    // Only a RoundTrip value of exactly 1 prints "DA"; any other value, including
                    // 0, prints "NU".
                    if (dateCursa.RoundTrip == 1) dus_intors = "DA"; else dus_intors = "NU";

                    ZPLfile += "^XA";
                    ZPLfile += "^MMT";
                    ZPLfile += "^PW400";
                    ZPLfile += "^LL1039";
                    ZPLfile += "^LS0";
                    // In ZPL, the >: prefix in the field data below starts the Code 128 barcode in
                    // subset B. The series and number are encoded as the barcode, with its text
                    // shown underneath.
                    ZPLfile += "^BY2,3,74^FT22,244^BCN,,Y,N";
                    ZPLfile += "^FD>:" + dateCursa.ticketSeries + dateCursa.ticketNumber + "^FS";
                    ZPLfile += "^FT13,105^A0N,28,28^FH\\^FDOrasExemplu^FS";
                    ZPLfile += "^FO9,152^GB381,0,2^FS";
                    ZPLfile += "^FT13,139^A0N,28,28^FH\\^FDStr. Exemplului Nr. 1^FS";
                    ZPLfile += "^FO9,268^GB381,0,2^FS";
                    ZPLfile += "^FT54,310^A0N,34,33^FB291,1,0,C^FH\\^FDBILET DE CALATORIE^FS";
                    ZPLfile += "^FT13,346^A0N,28,28^FH\\^FD " + dateCursa.Nume + "^FS";
                    ZPLfile += "^FT13,377^A0N,25,24^FH\\^FDPlecare:^FS";
                    ZPLfile += "^FT13,408^A0N,25,24^FH\\^FDData:^FS";
                    ZPLfile += "^FT13,439^A0N,25,24^FH\\^FDOra:^FS";
                    ZPLfile += "^FO103,444^GB290,0,2^FS";
                    ZPLfile += "^FT101,377^A0N,25,24^FH\\^FD" + dateCursa.dcity + "^FS";
                    ZPLfile += "^FT101,408^A0N,25,24^FH\\^FD" + dateCursa.ddepartureDate + "^FS";
                    ZPLfile += "^FT101,439^A0N,25,24^FH\\^FD" + dateCursa.ddepartureTime + "^FS";
                    ZPLfile += "^FT13,475^A0N,25,24^FH\\^FDSosire:^FS";
                    ZPLfile += "^FT13,506^A0N,25,24^FH\\^FDData:^FS";
                    ZPLfile += "^FT13,537^A0N,25,24^FH\\^FDOra:^FS";
                    ZPLfile += "^FT101,475^A0N,25,24^FH\\^FD" + dateCursa.acity + "^FS";
                    ZPLfile += "^FT101,506^A0N,25,24^FH\\^FD" + dateCursa.adepartureDate + "^FS";
                    ZPLfile += "^FT101,537^A0N,25,24^FH\\^FD" + dateCursa.adepartureTime + "^FS";
                    ZPLfile += "^FT86,577^A0N,34,33^FB228,1,0,C^FH\\^FDPRET: " + dateCursa.price.ToString() + " EURO^FS";
                    // These four ^GB lines draw a rectangle from x 6 to 394 and y 317 to 541,
                    // framing the departure and arrival block.
                    ZPLfile += "^FO6,317^GB388,0,2^FS";
                    ZPLfile += "^FO6,318^GB0,223,2^FS";
                    ZPLfile += "^FO6,539^GB388,0,2^FS";
                    ZPLfile += "^FO392,318^GB0,223,2^FS";
                    ZPLfile += "^FT13,605^A0N,25,24^FH\\^FDReducere:" + dateCursa.Discounttext + "^FS";
                    ZPLfile += "^FT13,636^A0N,25,24^FH\\^FDBilet DUS/INTORS: " + dus_intors + "^FS";
                    ZPLfile += "^FT13,667^A0N,25,24^FH\\^FDAdresa imbarcare:^FS";
                    ZPLfile += "^FT13,698^A0N,25,24^FH\\^FD" + dateCursa.dcoachStation + "^FS";
                    ZPLfile += "^FO9,706^GB381,0,2^FS";
                    ZPLfile += "^FO9,820^GB381,0,2^FS";
                    ZPLfile += "^FT13,851^A0N,25,24^FH\\^FDConform HG 831/1997^FS";
                    ZPLfile += "^FT13,882^A0N,25,24^FH\\^FDOMFP 989/2002, 1775/2003^FS";
                    ZPLfile += "^FT13,913^A0N,25,24^FH\\^FDCodPRINTER 14-4-1/A4^FS";
                    ZPLfile += "^FT13,946^A0N,20,19^FH\\^FDData si ora:" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "^FS";
                    ZPLfile += "^FT13,970^A0N,20,19^FH\\^FDOperator: " + Constants.UserData.UserName + "^FS";
                    ZPLfile += "^FT25,55^A0N,25,24^FB372,1,0,C^FH\\^FD" + dateCursa.issuedBy + "^FS";
                    // The same series and number barcode is printed a second time near the bottom,
                    // at y 795.
                    ZPLfile += "^BY2,3,74^FT22,795^BCN,,Y,N";
                    ZPLfile += "^FD>:" + dateCursa.ticketSeries + dateCursa.ticketNumber + "^FS";
                    ZPLfile += "^PQ1,0,1,Y^XZ";

                    byte[] encodedFileContents = System.Text.Encoding.UTF8.GetBytes(ZPLfile);
                    file.Write(encodedFileContents, 0, encodedFileContents.Length);
                    file.Flush();
                }
                return new FileInfo(filename).FullName;
            }
            catch { return null; }
        }

        private async void EditeazaClicked(object sender, EventArgs e)
        {
            try
            {
                // Editing is limited to a single hard-coded user ID; for anyone else the handler
                // returns without feedback.
                if (Constants.UserData.UserID != 107) return;

                PromptConfig promptConfig = new PromptConfig();
                promptConfig.Title = Resx.AppResources.ChangeValue;
                promptConfig.Message = Resx.AppResources.TicketNewValue;
                promptConfig.CancelText = Resx.AppResources.Cancel;
                promptConfig.OkText = "Ok";

                PromptResult input = await UserDialogs.Instance.PromptAsync(promptConfig);
                if (input.Ok)
                {
                    // float.Parse uses the current culture and throws on empty or non-numeric
                    // text. In that case the catch below ends the handler before the price is set,
                    // so nothing is sent or saved.
                    swipedBilet.price = float.Parse(input.Text.ToString());

                    // Uses the same send-and-mark rule as ServerSend. The ticket is saved locally
                    // with its new price even when the send fails, and is then marked unsent with
                    // the red color.
                    if (APIAlritec.SetBilet(swipedBilet) == 0)
                    {
                        swipedBilet.trimis = false;
                        swipedBilet.color = "#ef5555";
                    }
                    else
                    {
                        swipedBilet.trimis = true;
                        swipedBilet.color = "#55efc4";
                    }
                    await App.databaseLocal.SaveBiletEmis(swipedBilet);
                    BindListView();
                }
            }
            catch (Exception ex) { }
        }

        private async void LocalitatiClicked(object sender, EventArgs e)
        {
            // The loading indicator covers the locality download in FunctionHelper.GetLocalitati
            // and is hidden once that call completes.
            UserDialogs.Instance.ShowLoading(Resx.AppResources.LoadingData);
            await FunctionHelper.GetLocalitati();
            UserDialogs.Instance.HideLoading();
        }
    }
}
