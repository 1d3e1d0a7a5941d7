/*
 * Shows the FoaieParcurs records stored on the device, registers new ones from a scanned or typed
 * code, and sends unsynced data to the server through APIAlritec. The constructor loads the list
 * from App.databaseLocal into the shared Constants.foiObservableCollection, which backs
 * listFoiParcurs. ScaneazaFP opens the scanner page, and OnAppearing reads the code it leaves in
 * Constants.BarcodeScanned. ManualFP parses typed text, and both paths end in CheckFP, which saves
 * the record and reloads the list. The swipe handlers keep the touched item in swipedFoaie, which
 * the driver and traveller actions pass to the next page. SendServer walks every sheet, its
 * drivers and their Condus rows, and saves the server IDs it gets back.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppCalatori.Helpers;
using AppCalatori.Resx;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using AppCalatori.Scan;
using AppCalatori.Sofer;

namespace AppCalatori.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoiParcursPage : ContentPage
    {
        /// <summary>
        /// The item from the last finished swipe. The swipe handlers only ever set it to an
        /// instance, never null, so the driver and traveller pages always receive an object, which
        /// is empty if no swipe completed.
        /// </summary>
        FoaieParcurs swipedFoaie = new FoaieParcurs();
        public FoiParcursPage()
        {
            try
            {
                InitializeComponent();
                listFoiParcurs.LeftSwipeTemplate = CreateDriverTemplate();
                listFoiParcurs.RightSwipeTemplate = new DataTemplate(LoadTravellerTemplate);
                // The title joins the logged-in user name with the version string from the
                // platform IFileHelper.
                this.Title = Constants.UserData.UserName + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
                // LoadData is async void and is not awaited, so the constructor returns before the
                // list is filled. Its own errors are shown as an alert, not caught here.
                LoadData();
            }
            catch (Exception ex)
            {
            }
        }

        public async void LoadData()
        {
            try
            {
                // GetPermissions is async void, so the permission prompts run alongside the
                // database read rather than before it.
                GetPermissions();
                // The shared collection is replaced with a fresh read, and ItemsSource is set
                // again so the list shows the new instance.
                Constants.foiObservableCollection = await App.databaseLocal.GetFoaieParcurs();                
                 listFoiParcurs.ItemsSource = Constants.foiObservableCollection;
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, AppResources.UnknownError + ex.Message, "Ok");
            }
        }

        protected override async void OnAppearing()
        {
            try
            {                
                if (Constants.BarcodeScanned.BarcodeResult != null) 
                {                    
                    // The scanned text is expected as at least three '|' parts: index 1 is the
                    // sheet number and index 2 is the car. Fewer parts throw here, and the catch
                    // discards the scan.
                    var scan = Constants.BarcodeScanned.BarcodeResult.Split('|');
                    await CheckFP(scan[1], scan[2]);
                    // The scan is cleared only after CheckFP finishes, so the page showing again
                    // does not process the same code twice. If CheckFP throws, the catch below
                    // clears it.
                    Constants.BarcodeScanned = new ParametriiBarCodeScan();
                }

            }
            catch (Exception ex)
            {
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
            }
        }


        /// <summary>
        /// A sheet number already stored locally is refused. A new one is saved only when a
        /// location is available. It starts with colour "#e17055" and switches to "#55efc4" with
        /// ServerID and Traseu filled when the server already knows the number; otherwise ServerID
        /// keeps its default, and SendServer retries records whose ServerID is 0.
        /// </summary>
        public async Task CheckFP(string nrFP, string masina)
        {
            try
            {

                // The spinner is hidden again on every exit: the early return, the normal end and
                // the catch.
                activityLoading.IsRunning = true;
                activityLoading.IsVisible = true;


                var existaFP = await App.databaseLocal.GetFoaieParcursByFP(nrFP);
                if (existaFP == null)
                {
                    // The location fields below come from Constants.LocationGeolocator, so without
                    // a successful GetLocationData nothing is saved and the user is told why.
                    if (!await FunctionHelper.GetLocationData())
                    {
                        activityLoading.IsRunning = false;
                        activityLoading.IsVisible = false;
                        await DisplayAlert(AppResources.Permission, AppResources.CannotSabeStatusNoLocation, "OK");
                        return;
                    }
                    FoaieParcurs foaiep = new FoaieParcurs();
                    foaiep.NrFP = nrFP;
                    foaiep.Masina = masina;
                    foaiep.Dtain = DateTime.Now;
                    foaiep.UserId = Constants.UserData.UserID;
                    foaiep.Culoare = "#e17055";
                    foaiep.Timestamp = Constants.LocationGeolocator.Timestamp;
                    foaiep.Latitude = Constants.LocationGeolocator.Latitude;
                    foaiep.Longitude = Constants.LocationGeolocator.Longitude;
                    foaiep.Localitate = Constants.LocationGeolocator.Localitate;
                    // A null result means the server has no sheet with this number; the record is
                    // still saved locally.
                    var existaServer = APIAlritec.ExistaFP(nrFP);                    
                    if (existaServer != null)
                    {  
                        foaiep.Culoare = "#55efc4";
                        foaiep.ServerID = existaServer.ID;
                        foaiep.Traseu = existaServer.Nume;
                    }
                    
                    await App.databaseLocal.SaveFoaieParcurs(foaiep);
                    // The list is reloaded from the database instead of adding the one item, so it
                    // mirrors the stored rows.
                    Constants.foiObservableCollection = await App.databaseLocal.GetFoaieParcurs();
                    listFoiParcurs.ItemsSource = Constants.foiObservableCollection;
                }
                else
                {
                    await DisplayAlert(AppResources.Error, AppResources.RoadMapAlreadyExists + nrFP, "OK");
                }
                activityLoading.IsRunning = false;
                activityLoading.IsVisible = false;

            }
            catch (Exception ex)
            {                
                activityLoading.IsRunning = false;
                activityLoading.IsVisible = false;
                // Any failure in lookup, location or saving shows the same scan message.
                await DisplayAlert(AppResources.Error, AppResources.ScanRoadMap, "OK");
            }
        }

        /// <summary>
        /// Printers are looked up first, then camera, gallery and location permissions are
        /// requested one after another. The location check comes last, so it runs after the
        /// location permission request.
        /// </summary>
        async void GetPermissions()
        {
            FunctionHelper.GetPrinters();
            await FunctionHelper.RequestPermissionCamera();
            await FunctionHelper.RequestGalleryPermission();
            await FunctionHelper.RequestLocationPermission();
            if (!await FunctionHelper.GetLocationData())
            {
                await DisplayAlert(AppResources.Permission, AppResources.CannotSabeStatusNoLocation, "OK");
            }
        }


        /// <summary>
        /// Removing the stored users and replacing MainPage with a new NavigationPage discards the
        /// whole page stack and returns to login.
        /// </summary>
        async void LogOut(System.Object sender, System.EventArgs e)
        {
            try
            {
                await App.databaseLocal.DeleteUtilizatoriAsync();
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            catch
            {

            }
        }

        async void LocalitatiClicked(System.Object sender, System.EventArgs e)
        {
            UserDialogs.Instance.ShowLoading(AppResources.LoadingData);
            await FunctionHelper.GetLocalitati();
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Every table is emptied first, then the CalatoriSmart.db file in local app data is
        /// deleted and the app is closed. Any exception stops the sequence quietly, leaving
        /// whatever steps already ran.
        /// </summary>
        async void DeleteDatabase(System.Object sender, System.EventArgs e)
        {
            try
            {
                await App.databaseLocal.DeleteUtilizatoriAsync();
                await App.databaseLocal.DeleteAllFoaieParcurs();
                await App.databaseLocal.DeleteAllLocalitati();
                await App.databaseLocal.DeleteAllBiletEmis();
                await App.databaseLocal.DeleteAllTicket();
                await App.databaseLocal.DeleteAllSoferi();
                await App.databaseLocal.DeleteAllCondus();
                await App.databaseLocal.DeleteAllCalatori();
                DependencyService.Get<IFileHelper>().DeleteLocalFilePath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalatoriSmart.db"));
                DependencyService.Get<IFileHelper>().CloseApp();
            }
            catch
            {

            }
        }



        /// <summary>
        /// The filter delegate is assigned on each keystroke and refreshed. This is skipped while
        /// the list has no DataSource yet.
        /// </summary>
        void TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if (this.listFoiParcurs.DataSource != null)
                {
                    this.listFoiParcurs.DataSource.Filter = FiltreazaLista;
                    this.listFoiParcurs.DataSource.RefreshFilter();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Null search text lets every item through, and so does empty text, since every string
        /// contains "". Otherwise the match is a case-insensitive substring test on Masina or on
        /// Traseu, which is null for sheets the server did not recognise. For example, "sb" matches
        /// Masina "SB-11-PBX".
        /// </summary>
        private bool FiltreazaLista(object obj)
        {
            if (this.entrySearch.Text == null)
                return true;

            var details = obj as FoaieParcurs;
            if (details.Masina.ToString().ToLower().Contains(this.entrySearch.Text.ToLower()) ||
                (details.Traseu != null && details.Traseu.ToString().ToLower().Contains(this.entrySearch.Text.ToLower())))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Scrolling the list takes focus away from the search entry.
        /// </summary>
        void ScrollStateChanged(System.Object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
            if (this.entrySearch.IsFocused)
                this.entrySearch.Unfocus();
        }

        /// <summary>
        /// A null result means the prompt was cancelled. The text is split on '/' or, if there is
        /// no '/', on '|'. "1.2.4850/SB-11-PBX" becomes ["1.2.4850", "SB-11-PBX"], the number
        /// splits on '.' into ["1", "2", "4850"], and CheckFP("1.2.4850", "SB-11-PBX") runs. A
        /// number with fewer than three dot parts throws at FP[2] and ends in the UnknownError
        /// alert.
        /// </summary>
        async void ManualFP(System.Object sender, System.EventArgs e)
        {
            var result = await DisplayPromptAsync(AppResources.Roadmap, "Exemplu:  1.2.4850/SB-11-PBX", "OK", "Cancel", initialValue: "");            
            if (result == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(result))
            {
                await DisplayAlert(AppResources.Roadmap, AppResources.EmptyField, "Ok");                
            }
            else
            {
                try
                {
                    string[] partiIntroduse;
                    if (result.Contains("/"))
                    {

                        partiIntroduse = result.Split(new char[] { '/' });
                        if (string.IsNullOrEmpty(partiIntroduse[1]))
                        {
                            await DisplayAlert(AppResources.Roadmap, AppResources.CarNotInserted, "Ok");
                            return;
                        }
                    }
                    else if (result.Contains("|"))
                    {
                        partiIntroduse = result.Split(new char[] { '|' });
                        if (string.IsNullOrEmpty(partiIntroduse[1]))
                        {
                            await DisplayAlert(AppResources.Roadmap, AppResources.CarNotInserted, "Ok");
                            return;
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Roadmap, AppResources.CarNotInserted, "Ok");
                        return;
                    }
                    

                    string[] FP = null;
                    // More than two parts means a leading element, as in scanned codes, so the
                    // number is at index 1 and the car at index 2.
                    if (partiIntroduse.Count() > 2) 
                    { 
                        FP = partiIntroduse[1].Split('.');
                    }
                    else
                    {
                        FP = partiIntroduse[0].Split('.');
                    }
                    if (string.IsNullOrEmpty(FP[2]))
                    {
                        await DisplayAlert(AppResources.Roadmap, AppResources.InvalidRoadMap, "Ok");
                        return;
                    }

                    if (partiIntroduse.Count() > 2)
                    {
                        await CheckFP(partiIntroduse[1], partiIntroduse[2]);
                    }
                    else
                    {
                        await CheckFP(partiIntroduse[0], partiIntroduse[1]);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(AppResources.Roadmap, AppResources.UnknownError, "Ok");
                }
            }
        }

        /// <summary>
        /// The shared scan state is reset before the scanner page is pushed. When this page appears
        /// again, OnAppearing picks up whatever result was written.
        /// </summary>
        async void ScaneazaFP(System.Object sender, System.EventArgs e)
        {
            try
            {
                Constants.ContinueScanning = false;
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
                Constants.BarcodeScanned.EntryName = "entrySearch";
                await Navigation.PushAsync(new GoogleScanner());
            }
            catch (Exception ex)
            {
            }
        }

        void SwipeStartedList(System.Object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // The field is cleared at swipe start so that a swipe whose item cannot be cast leaves
            // an empty record, not the previous one.
            swipedFoaie = new FoaieParcurs();
        }

        void SwipeEndedList(System.Object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            try
            {
                swipedFoaie = (FoaieParcurs)e.ItemData;
            }
            catch
            {
                swipedFoaie = new FoaieParcurs();
            }
        }

        async void SeteazaSofer(System.Object sender, System.EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new AdaugaSofer(swipedFoaie));
            }
            catch
            {

            }
        }

        async void SeteazaCalator(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The action sheet returns the text of the chosen button. Cancel or dismissing
                // matches neither branch, so nothing happens.
                var optiuneAleasa = await DisplayActionSheet(AppResources.Travellers, AppResources.Cancel, null, AppResources.IssueTicket, AppResources.ScanTicket);
                if (optiuneAleasa == AppResources.IssueTicket)
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.InitializePrinter);
                        // The printer lookup is followed by a fixed one-second wait before the
                        // Bluetooth address is read. The ticket page opens only when an address is
                        // present, and the loading dialog is hidden on every path.
                        FunctionHelper.GetPrinters();
                        await Task.Delay(1000);
                        if (!string.IsNullOrEmpty(Constants.BluetoothDevicesData.Address))
                        {
                            await Navigation.PushAsync(new Calator.EmiteBilet(swipedFoaie));
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Error, AppResources.NoPrinterSet, "Ok");
                        }
                        UserDialogs.Instance.HideLoading();
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(AppResources.Error, AppResources.UnknownError + ex.Message, "Ok");
                    }
                }
                else if (optiuneAleasa == AppResources.ScanTicket)
                {
                    await Navigation.PushAsync(new Calator.ScaneazaBilet(swipedFoaie));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A double tap shows the sheet's summary. Confirming starts SendServer, which is async
        /// void and not awaited, so the sync runs after the dialog closes.
        /// </summary>
        async void ViewFPDetails(System.Object sender, Syncfusion.ListView.XForms.ItemDoubleTappedEventArgs e)
        {
            try
            {
                var oneData = (FoaieParcurs)e.ItemData;

                var message = "Data FP: " + oneData.DataFP.ToString()
                    + "\nMasina: " + oneData.Masina
                    + "\nCalatori: " + oneData.CNTCalatori
                    + "\nData: " + oneData.Dtain.ToString()
                    + "\nTrimis in server: " + oneData.Server.ToString();

                var checkServer = await this.DisplayAlert(AppResources.InfoRoadmap, message, AppResources.SentToServer, AppResources.Cancel);
                if (checkServer)
                {
                    SendServer();
                }
            }
            catch
            {

            }


        }

        /// <summary>
        /// For each sheet, the server number is retried if ServerID is 0. Then each of its drivers
        /// with no Nume is checked against the server, and each Condus row of that driver has its
        /// start and end uploaded when still missing. Every change is saved locally right away, so
        /// an exception, which ends the whole run quietly, keeps the rows already updated.
        /// </summary>
        public async void SendServer()
        {
            try
            {
                var dataFoi = await App.dbLocal.GetFoaieParcurs();
                foreach (var oneData in dataFoi)
                {
                    if (oneData.ServerID == 0)
                    {
                        var existaServer = APIAlritec.ExistaFP(oneData.NrFP);
                        if (existaServer != null)
                        {
                            oneData.Culoare = "#55efc4";
                            oneData.ServerID = existaServer.ID;
                            oneData.Traseu = existaServer.Nume;
                            await App.databaseLocal.SaveFoaieParcurs(oneData);
                        }
                    }
                        // The drivers are processed even when the sheet itself was not found on
                        // the server.
                        var soferiFoaie = await App.databaseLocal.GetSoferiByFPOnly(oneData.NrFP);
                    foreach (var oneSofer in soferiFoaie)
                    {
                        if (string.IsNullOrEmpty(oneSofer.Nume))
                        {
                            var sofer = APIAlritec.VerificSofer(oneSofer);
                            if (sofer != null)
                            {
                                oneSofer.IDServer = sofer.ID;
                                oneSofer.Nume = sofer.Nume;
                                oneSofer.Localitate = sofer.Localitate;
                                oneSofer.Imbarcat = true;
                                oneSofer.CuloareIN = "#00B526";
                                oneSofer.BkcColor = "#D0E7D2";
                                oneSofer.DrivingImage = ((char)0xf508).ToString();
                                await App.databaseLocal.SaveSoferi(oneSofer);
                            }
                            else
                            {
                                // A driver the server does not recognise is marked as not boarded,
                                // with the "#e17055" colours, and saved so the list reflects it.
                                // The awaited alert pauses the sync until the user dismisses it.
                                oneSofer.Imbarcat = false;
                                oneSofer.CuloareIN = "#e17055";
                                oneSofer.BkcColor = "#e17055";
                                oneSofer.DrivingImage = ((char)0xf2f1).ToString();
                                await App.databaseLocal.SaveSoferi(oneSofer);
                                await DisplayAlert(AppResources.Error, AppResources.DontFindDriver, "OK");
                            }
                        }
                        var listaCondus = await App.databaseLocal.GetCondusBySofer(oneData.NrFP, oneSofer.ID);


                        foreach (var oneCondus in listaCondus)
                        {
                            if (oneCondus.IDServer == 0)
                            {
                                var idServerStart = APIAlritec.UpdateStartCondus(oneCondus);
                                oneCondus.IDServer = idServerStart;
                                await App.databaseLocal.SaveCondus(oneCondus);
                            }
                            // A row is sent as ended only after its start has a server ID and once
                            // EndDrive differs from DateTime.MinValue. For a finished row with
                            // IDServer 0, the start upload above runs first, and if it returns an
                            // ID above 0 the end goes in the same pass. If it returns 0, both are
                            // retried on the next sync.
                            if (oneCondus.IDServer > 0 && oneCondus.IDServerEND == 0 && oneCondus.EndDrive != DateTime.MinValue)
                            {
                                var idServerEnd = APIAlritec.UpdateEndCondus(oneCondus);
                                oneCondus.IDServerEND = idServerEnd;
                                await App.databaseLocal.SaveCondus(oneCondus);
                            }
                        }


                    }

                }
            }
            catch
            {

            }
        }
    }
}
