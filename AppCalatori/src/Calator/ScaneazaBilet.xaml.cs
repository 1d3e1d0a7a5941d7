/*
 * Records ticket codes against the FoaieParcurs passed to the constructor: each code is stored in
 * the local database, reported to the server, and shown in a searchable list. A code can be typed
 * into a prompt or come from a separate scanner page, which leaves its result in
 * Constants.BarcodeScanned for OnAppearing to pick up when this page shows again. CheckCalator
 * saves the row and raises the sheet's counter before calling the server, and undoes both when the
 * server returns nothing. Swiping a row keeps it in swipedCalatori, which the Debarcat and delete
 * actions then use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppCalatori.Helpers;
using Syncfusion.DataSource.Extensions;

using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.Essentials;
using AppCalatori.Resx;

namespace AppCalatori.Calator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScaneazaBilet : ContentPage
    {
        /// <summary>
        /// The constructor replaces this with the caller's instance, so every counter and Server
        /// change below is made on that shared object and saved from it.
        /// </summary>
        FoaieParcurs foiParcurs = new FoaieParcurs();
        /// <summary>
        /// Reset to an empty Calatori when a swipe starts, so an action fired before the swipe ends
        /// works on a blank object rather than the previous row.
        /// </summary>
        Calatori swipedCalatori = new Calatori();

        public ScaneazaBilet(FoaieParcurs fParcurs)
        {
            InitializeComponent();
            foiParcurs = fParcurs;
            Title = AppResources.ScanTicket + ": " + foiParcurs.NrFP;


        }

        /// <summary>
        /// Runs on first display and again when the scanner page is popped. BindingListView is not
        /// awaited, so the list loads alongside the scan check. Any exception here is swallowed.
        /// </summary>
        protected async override void OnAppearing()
        {
            BindingListView();
            try
            {
                if (Constants.BarcodeScanned.BarcodeResult  != null)
                {
                    await CheckCalator((Constants.BarcodeScanned.BarcodeResult));
                    // Clearing the result stops the same code from being processed again the next
                    // time the page appears.
                    Constants.BarcodeScanned = new ParametriiBarCodeScan();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and the list is replaced whenever the
        /// query finishes.
        /// </summary>
        public async void BindingListView()
        {
            List<Calatori> calatoriFromDB = await App.databaseLocal.GetCalatoriByFP(foiParcurs.NrFP);
            listBilete.ItemsSource = calatoriFromDB;
        }

        /// <summary>
        /// Fills the shared scan parameters before navigating. OnAppearing reads BarcodeResult back
        /// only when it is non-null.
        /// </summary>
        private async void ScaneazaFP(object sender, EventArgs e)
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
                // A navigation failure is ignored and gives the user no message.
                return;
            }
        }

        private async void ManualFP(object sender, EventArgs e)
        {
            var promptConfig = new PromptConfig
            {
                Title = AppResources.ScanTicket,
                Message = AppResources.EnterSerialTicket,
                CancelText = AppResources.Cancel,
                InputType = InputType.Default,
                OkText = "Ok"
            };

            var result = await UserDialogs.Instance.PromptAsync(promptConfig);

            // Cancel leaves result.Ok false, so nothing happens. Whitespace-only text passes this
            // check and becomes an empty code after the Trim in CheckCalator.
            if (result.Ok == true)
            {
                if ((string.IsNullOrEmpty(result.Text)))
                {
                    await DisplayAlert(AppResources.Error, AppResources.InvalidValue, "OK");
                    return;
                }
                else
                {
                    await CheckCalator((result.Text));
                }
            }
        }

        /// <summary>
        /// Returns false when there is no location fix, when the code is a duplicate, when the
        /// server answers "0", or when an exception occurs. It returns true after the server step,
        /// including the rollback case.
        /// </summary>
        private async Task<bool> CheckCalator(string bilet)
        {
            try
            {
                await FunctionHelper.GetLocationData();
                // A longitude of exactly 0 is taken to mean no location was obtained.
                if (Constants.LocationGeolocator.Longitude == 0)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.CannotSabeStatusNoLocation, "Ok");
                        return false;
                    }

                // Duplicates are checked only within this sheet and use the trimmed code, so " T7"
                // and "T7" count as the same ticket.
                var checkCalatori = await App.databaseLocal.GetCalatoriByCode(foiParcurs.NrFP, bilet.Trim());
                if (checkCalatori != null)
                {
                    await DisplayAlert(AppResources.Error, AppResources.ScannedAlreadyExist, "Ok");
                    return false;
                }

                // The row starts with Imbarcat false and both colours set to "#e17055". Only a
                // server reply with a non-empty id turns it to "#58B19F".
                Calatori createCalator = new Calatori();
                createCalator.Bilet = bilet.Trim();
                createCalator.FPP = foiParcurs.NrFP;
                createCalator.useridin = Constants.UserData.UserID;
                createCalator.dtain = DateTime.UtcNow;
                createCalator.Imbarcat = false;
                createCalator.culoarein = "#e17055";
                createCalator.culoareout = "#e17055";
                createCalator.Timestampin = Constants.LocationGeolocator.Timestamp;
                createCalator.Latitudein = Constants.LocationGeolocator.Latitude;
                createCalator.Longitudein = Constants.LocationGeolocator.Longitude;
                createCalator.locimbarcare = Constants.LocationGeolocator.Localitate;

                await App.databaseLocal.SaveCalatori(createCalator);
               
                // The counter is raised and Server set to false before the server call, so the
                // local state already counts the ticket while the call is pending.
                foiParcurs.CNTCalatori = foiParcurs.CNTCalatori + 1;
                foiParcurs.Server = false;
                foiParcurs.Culoare = "#e17055";
                await App.databaseLocal.SaveFoaieParcurs(foiParcurs);

                // trimitere catre server
                var resultServer = APIAlritec.VerificCalator(createCalator);

                if (!string.IsNullOrEmpty(resultServer))
                {
                    // The reply fields are separated by '^'. Field [0] is the server id, [1] is
                    // Calator, [2] and [3] are the two localities, and [4] and [5] are the sheet
                    // number and ticket used to find the row. For example, "12^N^A^B^FP1^T7"
                    // updates the row FP1/T7 with IDServer "12". A reply with fewer than six
                    // fields throws and ends in the catch alert.
                    string[] splitResult = resultServer.Split('^');
                    if (splitResult[0] == "0")
                    {
                        // This returns before the list is rebound, and the saved row and the
                        // raised counter are left in place.
                        return false;
                    }

                    var calatorDB = await App.databaseLocal.GetCalatoriByCode(splitResult[4], splitResult[5]);
                    if (calatorDB != null)
                    {
                        calatorDB.IDServer = splitResult[0];
                        calatorDB.Calator = splitResult[1];
                        calatorDB.LocalitatePlecare = splitResult[2];
                        calatorDB.LocalitateDestinatie = splitResult[3];

                        // An empty id marks the row as not Imbarcat and keeps the orange colour.
                        if (calatorDB.IDServer != "")
                        {
                            calatorDB.Imbarcat = true;
                            calatorDB.culoarein = "#58B19F";
                        }
                        else
                        {
                            calatorDB.Imbarcat = false;
                            calatorDB.culoarein = "#e17055";
                        }

                        await App.databaseLocal.SaveCalatori(calatorDB);
                    }
                }
                else
                {
                    // A null or empty reply reverses the earlier steps: the counter is lowered,
                    // Server is set to true, and the new row is deleted.
                    foiParcurs.CNTCalatori = foiParcurs.CNTCalatori - 1;
                    foiParcurs.Server = true;
                    foiParcurs.Culoare = "#55efc4";
                    await App.databaseLocal.SaveFoaieParcurs(foiParcurs);

                    await App.databaseLocal.DeleteCalatori(createCalator);

                    await DisplayAlert(AppResources.Error, AppResources.UnknownError+ resultServer, "Ok");
                }



                // The list is not awaited, so the rows may refresh after this method has returned
                // true.
                BindingListView();

                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, AppResources.UnknownError + ex.Message, "Ok");
                return false;
            }
        }

        /// <summary>
        /// The filter delegate is reassigned on every keystroke and then re-run. Nothing happens
        /// until the list has a DataSource.
        /// </summary>
        void TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                if (listBilete.DataSource != null)
                {
                    listBilete.DataSource.Filter = FiltreazaLista;
                    listBilete.DataSource.RefreshFilter();
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// A null search text shows every row. An empty string does too, because Contains("") is
        /// true. Otherwise the match is a case-insensitive substring of Bilet or Calator, with a
        /// null Calator treated as "".
        /// </summary>
        private bool FiltreazaLista(object obj)
        {
            if ((entrySearch.Text) == null)
            {
                return true;
            }
            var calatorFiltrat = obj as Calatori;

            if (calatorFiltrat.Bilet.ToString().ToLower().Contains(entrySearch.Text.ToLower()) || (calatorFiltrat.Calator ?? "").ToString().ToLower().Contains(entrySearch.Text.ToLower()))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Any scroll takes focus away from the search entry.
        /// </summary>
        void ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
            if (entrySearch.IsFocused)
            {
                entrySearch.Unfocus();
            }

        }

        private void SwipeStartedList(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            swipedCalatori = new Calatori();
        }

        private void SwipeEndedList(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            try
            {
                // If ItemData is not a Calatori, the failed cast falls back to an empty object.
                swipedCalatori = (Calatori)e.ItemData;
            }
            catch
            {
                swipedCalatori = new Calatori();
            }
        }

        /// <summary>
        /// Requires a location fix and rejects a row that is already Debarcat before it writes the
        /// out fields.
        /// </summary>
        private async void DebarcaCalator(object sender, EventArgs e)
        {
            try
            {
                await FunctionHelper.GetLocationData();
                if (Constants.LocationGeolocator.Longitude == 0)
                {
                    await DisplayAlert(AppResources.Error, AppResources.CannotSabeStatusNoLocation, "Ok");
                    return;
                }

                if( swipedCalatori.Debarcat == true)
                {
                    await DisplayAlert(AppResources.Error, AppResources.TravellerAlready, "Ok");
                    return;
                }

                swipedCalatori.Timestampout = Constants.LocationGeolocator.Timestamp;
                swipedCalatori.Latitudeout = Constants.LocationGeolocator.Latitude;
                swipedCalatori.Longitudeout = Constants.LocationGeolocator.Longitude;
                swipedCalatori.locdebarcare = Constants.LocationGeolocator.Localitate;
                swipedCalatori.dtaout = DateTime.UtcNow;
                swipedCalatori.useridout = Constants.UserData.UserID;

                // The out time, place and user are saved locally before the server call, so they
                // stay stored even if the server fails.
                await App.databaseLocal.SaveCalatori(swipedCalatori);

                ResultDebarcare resultServer = APIAlritec.DebarcCalator(swipedCalatori);
                // On a null reply, Debarcat remains false and the row can be tried again.
                if (resultServer == null)
                {
                    await DisplayAlert(AppResources.Error, "Eroare din server. Reincercati.", "Ok");
                }
                else
                {
                    // The row is located again from the NrFP and Bilet returned by the server, so
                    // the change is made to that stored row and not to swipedCalatori.
                    Calatori debarcareDB = await App.databaseLocal.GetCalatoriByCode(resultServer.NrFP, resultServer.Bilet);
                    if (debarcareDB != null)
                    {
                        debarcareDB.Debarcat = true;
                        debarcareDB.culoareout = "#58B19F";
                    
                        await App.databaseLocal.SaveCalatori(debarcareDB);
                    }
                    foiParcurs.Server = false;
                    foiParcurs.Culoare = "#55efc4";
                    await App.databaseLocal.SaveFoaieParcurs(foiParcurs);
                }
                BindingListView();
              
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, AppResources.DataProcessingError+ ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The server delete by IDServer comes first, and a result of 0 stops the operation with
        /// nothing changed locally. If nothing was swiped, the empty object's IDServer is sent.
        /// </summary>
        private async void StergeCalator(object sender, EventArgs e)
        {
            try
            {
                if (APIAlritec.StergeCalator(swipedCalatori.IDServer) == 0)
                {
                    await DisplayAlert(AppResources.Error, AppResources.CantDeleteReason, "Ok");
                    return;
                }

                var calatorInDB = await App.databaseLocal.GetCalatoriByCode(swipedCalatori.FPP, swipedCalatori.Bilet);
                // The local delete and the counter decrement happen only when the row still exists
                // locally under its FPP and Bilet.
                if(calatorInDB != null)
                {
                    await App.databaseLocal.DeleteCalatori(swipedCalatori);

                    foiParcurs.CNTCalatori = foiParcurs.CNTCalatori - 1;
                    await App.databaseLocal.SaveFoaieParcurs(foiParcurs);

                    BindingListView();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, AppResources.UnknownError + ex.Message, "Ok");
            }
        }

    }
}
