/*
 * Records parcel barcodes (typed, or scanned on a separate page), keeps them in the local database
 * and the shared Constants.ObservablePredareColet collection bound to the list, and uploads the
 * unsent ones to the server. ScanBarcode stores the name of the entry that should receive the scan
 * in Constants.BarcodeScanned, and OnAppearing later copies BarcodeResult into that entry.
 * SendServer posts each unsent record, marks the successful ones, and offers to wipe everything
 * once all are sent. Deleting relies on the swipe handlers having stored the swiped item before
 * the delete action fires.
 */
using AppCalatori.Helpers;
using AppCalatori.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.ListView.XForms;
using Newtonsoft.Json;
using AppCalatori.Scan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;

namespace AppCalatori.Coletarie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Predare : ContentPage
    {
        /// <summary>
        /// Item picked by the last swipe; DeleteItem removes this object, so Remove must match it
        /// against an item held in the list.
        /// </summary>
        PredareColet swipedData = new PredareColet();
        public Predare()
        {
            InitializeComponent();
            BindListView();
        }

        protected override void OnAppearing()
        {
            try {
                // A set EntryName means a scan was requested from this page; resetting
                // BarcodeScanned afterwards stops the same result being applied on a later
                // appearance.
                if (Constants.BarcodeScanned.EntryName != null) {
                    ((Entry)Content.FindByName(Constants.BarcodeScanned.EntryName)).Text = Constants.BarcodeScanned.BarcodeResult;
                    Constants.BarcodeScanned = new ParametriiBarCodeScan();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public async void BindListView()
        {
            try
            {
                // The shared collection is replaced with the database contents; the send button is
                // only ever shown here, never hidden, and appears when at least one record is
                // unsent.
                Constants.ObservablePredareColet = await App.databaseLocal.GetPredareColet();
                listData.ItemsSource = Constants.ObservablePredareColet;
                if (Constants.ObservablePredareColet.Count(rs => rs.SendServer == false) > 0)
                {
                    btnSendServer.IsVisible = true;
                }
            }
            catch
            {
            }
        }

        public async void SaveClicked()
        {
            try
            {
                // An empty entry saves nothing but still re-checks whether the send button should
                // show.
                if (!string.IsNullOrEmpty(entryBarcode.Text))
                {
                    PredareColet createData = new PredareColet
                    {
                        Code = entryBarcode.Text,
                        Date = System.DateTime.Now
                    };
                    await App.databaseLocal.SavePredareColet(createData);
                    Constants.ObservablePredareColet.Add(createData);
                    // Clearing the text fires BarcodeTextChanged, which hides the save button
                    // until a new code is entered.
                    entryBarcode.Text = null;
                }
                if (Constants.ObservablePredareColet.Count(rs => rs.SendServer == false) > 0)
                {
                    btnSendServer.IsVisible = true;
                }
            }
            catch
            {
            }
        }

        private async void ScanBarcode(object sender, EventArgs e)
        {
            try
            {
                Constants.ContinueScanning = false;
                Constants.BarcodeScanned = new ParametriiBarCodeScan();
                // nameof yields the control name that OnAppearing passes to FindByName.
                Constants.BarcodeScanned.EntryName = nameof(entryBarcode);
                await Navigation.PushAsync(new GoogleScanner());
            }
            catch (System.Exception)
            {

            }
        }

        private void BarcodeTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryBarcode.Text))
            {
                btnSave.IsVisible = true;
            }
            else
            {
                btnSave.IsVisible = false;
            }
        }

        private void ScanCompleted(object sender, EventArgs e)
        {
            // Scan completion and the keyboard Done action both go through the same save path.
            SaveClicked();
        }

        private void DoneClicked(object sender, EventArgs e)
        {
            SaveClicked();
        }

        private async void SendServer(object sender, EventArgs e)
        {
            try
            {
                // Both buttons are disabled so a save cannot add to the collection during the
                // foreach below, which would throw on a modified collection.
                btnSave.IsEnabled = false;
                btnSendServer.IsEnabled = false;
                foreach (PredareColet detail in Constants.ObservablePredareColet)
                {
                    if (detail.SendServer == false)
                    {
                        // Form-encoded body; escaping keeps an & or = inside a value from
                        // splitting fields, and a null value is sent as empty.
                        var data = "username=" + Uri.EscapeDataString(Constants.UserData.UserCode ?? string.Empty)
                            + "&password=" + Uri.EscapeDataString(Constants.UserData.Password ?? string.Empty)
                            + "&codbara=" + Uri.EscapeDataString(detail.Code ?? string.Empty);
                        ServerResult call = new ServerResult();
                        call = APIAlritec.MethodPost("predare", data);
                        // Any reply containing "eroare" is treated as a failure and parsed as
                        // error JSON; the record stays unsent, so the next send retries it.
                        if (call.Result.Contains("eroare"))
                        {
                            var result = JsonConvert.DeserializeObject<EroareSalvare>(call.Result);
                            await DisplayAlert(AppResources.Error, result.Eroare + "\nCodul: " + detail.Code, "OK");
                        }
                        else
                        {
                            detail.SendServer = true;
                            await App.databaseLocal.SavePredareColet(detail);
                        }
                    }
                }
                // True when every record is sent; an empty list also passes (0 equals 0), so the
                // prompt appears even then, and only Yes clears the database and list.
                if (Constants.ObservablePredareColet.Count(rs => rs.SendServer == true) == Constants.ObservablePredareColet.Count())
                {
                    if (await DisplayAlert(AppResources.Info, AppResources.AllSended, AppResources.Yes, AppResources.No))
                    {
                        await App.databaseLocal.DeleteAllPredareColet();
                        Constants.ObservablePredareColet.Clear();
                    }

                }
                // If anything throws above, these lines are skipped and both buttons stay
                // disabled until the catch below enables them.
                btnSave.IsEnabled = true;
                btnSendServer.IsEnabled = true;
            }
            catch
            {
                btnSave.IsEnabled = true;
                btnSendServer.IsEnabled = true;
            }
        }

        private void ListSwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // Reset at swipe start so that if the cast in ListSwipeEnded fails, an empty record is
            // used rather than the previously swiped item.
            swipedData = new PredareColet();
        }

        private void ListSwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            try
            {
                swipedData = (PredareColet)e.ItemData;
            }
            catch
            {
                swipedData = new PredareColet();
            }

        }

        private async void DeleteItem(object sender, EventArgs e)
        {
            try
            {
                // The list is updated before the database; if the delete throws, the record
                // remains stored and returns on the next BindListView.
                Constants.ObservablePredareColet.Remove(swipedData);
                await App.databaseLocal.DeletePredareColet(swipedData);

            }
            catch
            {

            }
        }

    }
}
