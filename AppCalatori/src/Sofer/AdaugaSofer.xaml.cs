/*
 * Manages the drivers attached to one trip sheet: a list shows them, new drivers are added from a
 * typed or scanned identifier, and swipe buttons start or end driving, disembark or delete a
 * driver. A new driver is checked with the server through APIAlritec.VerificSofer, saved locally
 * and appended to the shared Constants.ObservableSoferi, which is also the list's items source.
 * The swipe handlers store the swiped item and its position in swipedSofer and index, and the
 * button handlers act on that pair, so a swipe must end before a button is used. The scanner page
 * hands its result back through Constants.BarcodeScanned, which OnAppearing reads when this page
 * shows again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppCalatori.Helpers;

namespace AppCalatori.Sofer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdaugaSofer : ContentPage
    {
        /// <summary>
        /// Position of swipedSofer in Constants.ObservableSoferi. It is set when a swipe ends and
        /// reset to 0 when one starts, and the handlers write the updated driver back into this
        /// slot.
        /// </summary>
        private int index;
        /// <summary>
        /// Sets the list templates and keeps the trip sheet whose NrFP scopes every query, every
        /// save and the page title.
        /// </summary>
        public AdaugaSofer(FoaieParcurs fParcurs)
        {
            InitializeComponent();
            listSoferi.ItemTemplate = new DataTemplate(LoadSoferTemplate);
            listSoferi.LeftSwipeTemplate = SablonButoaneCursa();
            // The right-swipe template comes from a separate object that receives this page
            // through root.
            listSoferi.RightSwipeTemplate = new DataTemplate(new s { root = this }.LoadDataTemplate);
            foiParcurs = fParcurs;
            Title = Resx.AppResources.Travellers + ": " +foiParcurs.NrFP ;
        }
        /// <summary>
        /// Reloads the list, then registers any driver the scanner left in Constants.BarcodeScanned
        /// before starting the per-second clock.
        /// </summary>
        protected override async void OnAppearing()
        {
            BindListview();
            try
            {
                if (Constants.BarcodeScanned.BarcodeResult !=null)
                {
                    await CheckSofer(Constants.BarcodeScanned.BarcodeResult);
                    // A fresh object has no BarcodeResult, so the same scan is not processed again
                    // the next time the page appears.
                    Constants.BarcodeScanned = new ParametriiBarCodeScan();
                    // The list loaded above may have been read before the scanned driver was saved.
                    BindListview();
                }
                      
            }
            catch (Exception)
            {

            }
            // Turns the clock back on after OnDisappearing has turned it off.
            runtimer = true;
            try
            {  
                await Task.Run(() =>
                    {
                        // Device.StartTimer repeats every second for as long as the callback
                        // returns true, so clearing runtimer stops it on the next tick. ShowTime
                        // runs on its own task each tick.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                await ShowTime();
                            });
                        return runtimer;
                    });

                });
            }
            catch { }
           
        }
        protected override void OnDisappearing()
        {
            runtimer = false;
        }
        /// <summary>
        /// Reads the sheet's drivers from the local database, replaces the shared
        /// Constants.ObservableSoferi with them and rebinds the list. Because it is async void,
        /// callers carry on before the reload finishes.
        /// </summary>
        public async void BindListview()
        {
            Constants.ObservableSoferi = await App.databaseLocal.GetSoferiByFP(foiParcurs.NrFP);
            listSoferi.ItemsSource = Constants.ObservableSoferi;
        }

        /// <summary>
        /// Trip sheet given to the constructor. Its NrFP keys the driver lookups and saves.
        /// </summary>
        FoaieParcurs foiParcurs = new FoaieParcurs();
        /// <summary>
        /// True while the page is visible. The timer callback returns it to decide whether to keep
        /// running.
        /// </summary>
        bool runtimer = true;
        /// <summary>
        /// Handles typing an identifier by hand: refreshes location, prompts for the value and
        /// passes it to CheckSofer. Empty or cancelled input returns without a message.
        /// </summary>
        async void ManualFP(System.Object sender, System.EventArgs e)
        {      
            try
            {
                string cnpIntrodus = null;
                // A location failure only shows a warning and the prompt still follows. CheckSofer
                // copies coordinates only when Constants.LocationGeolocator is set.
                await Task.Run(async () =>
                {
                    if (!await FunctionHelper.GetLocationData())
                    {
                        await DisplayAlert(Resx.AppResources.Permission,
                                                             Resx.AppResources.CannotSabeStatusNoLocation, "OK");
                    }
                });
                // The prompt caps input at 13 characters, and the length check below rejects
                // anything shorter. Only exactly 13 characters reach CheckSofer.
                cnpIntrodus = await DisplayPromptAsync(Resx.AppResources.CNPDriver, Resx.AppResources.EnterCNPDriver,
                                                                               "OK",
                                                                               "Cancel",
                                                                               null,
                                                                               13,
                                                                               Keyboard.Numeric, "");
                if (string.IsNullOrEmpty(cnpIntrodus))
                {
                    return;
                }
                if (cnpIntrodus.Length < 13)
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.InvalidValue, "OK");
                    return;
                }
                await CheckSofer(cnpIntrodus);
            }
            catch
            {

            }  
        }

        /// <summary>
        /// Adds one driver to the sheet. A CNP already stored for this NrFP is refused with an
        /// alert. Otherwise it builds a Soferi record, raises the sheet's driver count, asks the
        /// server to verify the driver, saves the record whatever the answer and appends it to the
        /// shared list.
        /// </summary>
        public async Task CheckSofer(string cnpSofer)
        {
            try
            {              
                // The lookup and the stored CNP both use the trimmed value, so input with and
                // without surrounding spaces counts as the same driver.
                if (await App.databaseLocal.GetSoferiByCNP(cnpSofer.Trim(), foiParcurs.NrFP) != null)
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DriverAlready, "OK");
                    return;
                }

                Soferi soferi = new Soferi();
                soferi.CNP = cnpSofer.Trim();
                soferi.FPP = foiParcurs.NrFP;
                soferi.UserIdIN = Constants.UserData.UserID;
                soferi.DataIN = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                soferi.Imbarcat = false;
                soferi.CuloareIN = "#FFEC0402";
                soferi.CuloareOUT = "#FFEC0402";
                // Boarding coordinates and locality are copied only when a location is available.
                // Otherwise those fields keep their defaults.
                if (Constants.LocationGeolocator != null)
                {
                    soferi.TimestampIN = Constants.LocationGeolocator.Timestamp;
                    soferi.LatitudeIN = Constants.LocationGeolocator.Latitude;
                    soferi.LongitudeIN = Constants.LocationGeolocator.Longitude;
                    soferi.LocalitateImbarcare = Constants.LocationGeolocator.Localitate;
                }

                // The count rises before the server check, so drivers the server cannot find are
                // counted too. If the sheet is not in Constants.foiObservableCollection, foi is
                // null and the next line throws. The catch then shows the message and no driver is
                // saved.
                var foi = Constants.foiObservableCollection.Where(rs => rs.NrFP == foiParcurs.NrFP).FirstOrDefault();
                foi.CNTSoferi += 1;
                await App.databaseLocal.SaveFoaieParcurs(foi);

                // A non-null result supplies the server ID, name and locality and marks the driver
                // boarded. Null saves the driver as not boarded and shows an alert.
                VerificaSoferResult result = APIAlritec.VerificSofer(soferi);

                if (result != null)
                {
                    soferi.IDServer = result.ID;
                    soferi.Nume = result.Nume;
                    soferi.Localitate = result.Localitate;
                    soferi.Imbarcat = true;
                    soferi.CuloareIN = "#00B526";
                    soferi.BkcColor = "#D0E7D2";
                    soferi.DrivingImage = "\uf508";
                    await App.databaseLocal.SaveSoferi(soferi);
                }
                else
                {
                    soferi.Imbarcat = false;
                    soferi.CuloareIN = "#e17055";
                    soferi.BkcColor = "#e17055";
                    soferi.DrivingImage = "\uf2f1";
                    await App.databaseLocal.SaveSoferi(soferi);
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DontFindDriver, "OK");
                }
                // listSoferi.ItemsSource refers to this same collection, set in BindListview.
                Constants.ObservableSoferi.Add(soferi);
            }
            catch (Exception x)
            {
                await DisplayAlert(Resx.AppResources.Error, x.Message, "OK");
            }
        }     

        /// <summary>
        /// Creates a fresh Constants.BarcodeScanned and opens the scanner page. The scanned value
        /// is read in OnAppearing when this page returns.
        /// </summary>
        async void ScaneazaFP(System.Object sender, System.EventArgs e)
        {
            try
            {
                Constants.ContinueScanning = false;
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
                Constants.BarcodeScanned.EntryName = "entry";
                await Navigation.PushAsync(new Scan.GoogleScanner());
            }
            catch
            {

            }    
        }

        /// <summary>
        /// Reapplies FiltreazaLista on every text change. DataSource is checked because it may not
        /// exist before the list is bound.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (listSoferi.DataSource != null)
                {
                    listSoferi.DataSource.Filter = FiltreazaLista;
                    listSoferi.DataSource.RefreshFilter();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Keeps a driver when the search text appears in its CNP or name, ignoring case. For
        /// example, "ion" keeps Nume "Ionescu". Null or empty search text keeps every row, and a
        /// null Nume is treated as empty.
        /// </summary>
        private bool FiltreazaLista(object obj)
        {
            if (entrySearch.Text == null)
                return true;

            var soferFiltrat = obj as Soferi;

            if (soferFiltrat.CNP.ToString().ToLower().Contains(entrySearch.Text.ToLower())
                ||
                (soferFiltrat.Nume ?? string.Empty).ToLower().Contains(entrySearch.Text.ToLower()))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Hides the keyboard when the user starts scrolling the list.
        /// </summary>
        private void ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            if (entrySearch.IsFocused)
                entrySearch.Unfocus();
        }

        /// <summary>
        /// Driver the last swipe ended on. The swipe button handlers change and save this object.
        /// </summary>
        Soferi swipedSofer = new Soferi();

        /// <summary>
        /// Until the swipe ends, the selection is an empty driver at index 0.
        /// </summary>
        private void SwipeStartedList(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            swipedSofer = new Soferi();
            index = 0;
        }

        private void SwipeEndedList(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            try
            {
                swipedSofer = (Soferi)e.ItemData;
                // IndexOf returns -1 if the item is not in the current collection. A later write
                // at that index then throws into the handler's catch.
                index = Constants.ObservableSoferi.IndexOf(swipedSofer);
            }
            catch
            {
                swipedSofer = new Soferi();
            }
        }

        /// <summary>
        /// Starts driving for the swiped driver. Disembarked drivers and drivers not boarded on the
        /// server are refused, and a fresh location is required. The Condus rows returned for the
        /// sheet are checked in order: any row for another driver is closed and saved, while a row
        /// for this driver stops the method, leaving earlier rows already closed. Otherwise a new
        /// Condus row opens this driver's stint.
        /// </summary>
        async void IncepeCursa(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (swipedSofer.Debarcat)
                {
                    await DisplayAlert(Resx.AppResources.Info, Resx.AppResources.DriverDisembarked, "Ok");
                    return;
                }
                if (!swipedSofer.Imbarcat)
                {
                    await DisplayAlert(Resx.AppResources.Info, Resx.AppResources.DriverNoServer, Resx.AppResources.SyncNow,Resx.AppResources.Cancel);
                    return;
                }

                //get location
                if (!await FunctionHelper.GetLocationData())
                {
                    await DisplayAlert(Resx.AppResources.Error,
                                                                              Resx.AppResources.CannotSabeStatusNoLocation, "Ok");
                    return;
                }
                var condusList = await App.databaseLocal.GetCondusByFP(swipedSofer.FPP);
                foreach (var item in condusList)
                {
                    if (item.SoferCNP == swipedSofer.CNP)
                    {
                        await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.DriverAlreadyDriving, "Ok");
                        return;
                    }
                    // The previous stint closes with the same fix and moment that open the new
                    // one.
                    item.EndDrive = DateTime.UtcNow;
                    // The "u" format gives the universal sortable form ending in Z. Removing Z
                    // leaves yyyy-MM-dd HH:mm:ss.
                    item.EndDriveS = string.Format("{0:u}", DateTime.UtcNow).Replace("Z", "");
                    item.TimestampOUT = Constants.LocationGeolocator.Timestamp;
                    item.LatitudeOUT = Constants.LocationGeolocator.Latitude;
                    item.LongitudeOUT = Constants.LocationGeolocator.Longitude;
                    item.LocalitateDebarcare = Constants.LocationGeolocator.Localitate;
                    item.UserIDOUT = Constants.UserData.UserID;
                    await App.databaseLocal.SaveCondus(item);
                }
                
                swipedSofer.BkcColor = "#D0E7D2";
                swipedSofer.DrivingImage = "\uf207";
                await App.databaseLocal.SaveSoferi(swipedSofer);
                Condus condus = new Condus();
                condus.FPP = swipedSofer.FPP;
                condus.Sofer = swipedSofer.ID;
                condus.SoferCNP = swipedSofer.CNP;
                condus.StartDrive = DateTime.UtcNow;
                condus.StartDriveS = string.Format("{0:u}", DateTime.UtcNow).Replace("Z", "");
                condus.TimestampIN = Constants.LocationGeolocator.Timestamp;
                condus.LatitudeIN = Constants.LocationGeolocator.Latitude;
                condus.LongitudeIN = Constants.LocationGeolocator.Longitude;
                condus.LocalitateImbarcare = Constants.LocationGeolocator.Localitate;
                condus.UserIDIN = Constants.UserData.UserID;
                await App.databaseLocal.SaveCondus(condus);
                // Puts the changed object back into its captured slot, then reloads the whole list
                // from the database.
                Constants.ObservableSoferi[index] = swipedSofer;
                BindListview();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.UnknownError + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Ends driving on the sheet by closing every Condus row returned for swipedSofer.FPP, not
        /// only this driver's rows, then updates the driver's icon. It does not refresh the
        /// location first, so it uses the last stored Constants.LocationGeolocator. If that is
        /// null, the loop throws and the error alert is shown.
        /// </summary>
        async void IncheieCursa(System.Object sender, System.EventArgs e)
        {
            try
            {     
                var cond = await App.databaseLocal.GetCondusByFP(swipedSofer.FPP);
                foreach (var item in cond)
                {
                    item.EndDrive = DateTime.UtcNow;
                    item.EndDriveS = string.Format("{0:u}", DateTime.UtcNow).Replace("Z", "");
                    item.TimestampOUT = Constants.LocationGeolocator.Timestamp;
                    item.LatitudeOUT = Constants.LocationGeolocator.Latitude;
                    item.LongitudeOUT = Constants.LocationGeolocator.Longitude;
                    item.LocalitateDebarcare = Constants.LocationGeolocator.Localitate;
                    item.UserIDOUT = Constants.UserData.UserID;
                    await App.databaseLocal.SaveCondus(item);
                }
                swipedSofer.BkcColor = "#D0E7D2";
                swipedSofer.DrivingImage = "\uf11e";
                await App.databaseLocal.SaveSoferi(swipedSofer);
                Constants.ObservableSoferi[index] = swipedSofer;
                BindListview();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.UnknownError + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows the name, boarding date and boarding and disembark localities in an alert. The
        /// labels are fixed Romanian text rather than resources.
        /// </summary>
        async void SoferItemDoubleTapped(object sender, ItemDoubleTappedEventArgs e)
        {
            try
            {
                var sofer = (Soferi)e.ItemData;
                var _message = "Șofer: " + sofer.Nume + Environment.NewLine +
                                   "Data îmbarcare: " + sofer.DataIN + Environment.NewLine +
                                   "Loc îmbarcare: " + sofer.LocalitateImbarcare + Environment.NewLine +
                                   "Loc debarcare: " + sofer.LocalitateDebarcare;
                await DisplayAlert(sofer.Nume + " " + sofer.CNP, _message, "Ok");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the swiped driver from the local database and reloads the list. No server call
        /// is made here.
        /// </summary>
        async void StergeSofer(System.Object sender, System.EventArgs e)
        {
            try
            {
                await App.databaseLocal.DeleteSoferi(swipedSofer);
                BindListview();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.UnknownError + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Disembarks the swiped driver. It requires a fresh location, stamps the OUT location, UTC
        /// time and user, and sends the driver to the server.
        /// </summary>
        async void DebarcaSofer(System.Object sender, System.EventArgs e)
        {
            try
            {
                //get location
                if (!await FunctionHelper.GetLocationData())
                {
                    await DisplayAlert(Resx.AppResources.Error,
                                                                              Resx.AppResources.CannotSabeStatusNoLocation, "Ok");
                    return;
                }
                swipedSofer.TimestampOUT = Constants.LocationGeolocator.Timestamp;
                swipedSofer.LatitudeOUT = Constants.LocationGeolocator.Latitude;
                swipedSofer.LongitudeOUT = Constants.LocationGeolocator.Longitude;
                swipedSofer.LocalitateDebarcare= Constants.LocationGeolocator.Localitate;
                swipedSofer.DataOUT = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                swipedSofer.UserIdOUT = Constants.UserData.UserID;
                string result = APIAlritec.DebarcaSofer(swipedSofer);
                // Only when the returned string equals the driver's IDServer is the driver marked
                // Debarcat and saved. Otherwise the returned text follows the error prefix,
                // nothing is saved locally, and the OUT fields stay set on the object in memory.
                if (swipedSofer.IDServer == result)
                {
                    swipedSofer.DrivingImage = "\uF60D";
                    swipedSofer.BkcColor = "#40F8FF";
                    swipedSofer.Debarcat = true;
                    swipedSofer.CuloareOUT = "#FF42BB36";
                    await App.databaseLocal.SaveSoferi(swipedSofer);
                    // Only the slot is replaced here; the list is not reloaded from the database.
                    Constants.ObservableSoferi[index] = swipedSofer;             
                }
                else
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.UnknownError + result, "Ok");
                }
            }
            catch (Exception x)
            {

                await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.UnknownError + x.Message, "Ok");
            }
        }
    }
}
