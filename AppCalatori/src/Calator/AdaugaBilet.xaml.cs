/*
 * Lets the user add a ticket to a given FoaieParcurs by choosing a departure and an arrival
 * country and city, searching for coach lines between the two cities, and tapping a line to
 * continue. Country pickers are filled when the page appears, and each country choice narrows its
 * own city picker. The search calls a SOAP service and turns the returned table into Linie items
 * in the shared Constants.ListLinie, which the list view shows. Tapping a line copies the current
 * selections into creazaBilet and opens PretBilet with that line and the FoaieParcurs.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ServiceModel;
using AppCalatori.Helpers;
using AppCalatori.Resx;
using SdkApi.Core;

namespace AppCalatori.Calator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdaugaBilet : ContentPage
    {
        /// <summary>
        /// One instance for the page's lifetime; each tap overwrites its four fields and passes
        /// this same object on to PretBilet.
        /// </summary>
        CreateBiletClass creazaBilet = new CreateBiletClass();
        /// <summary>
        /// Replaced by the constructor argument, so the page always works on the caller's
        /// FoaieParcurs.
        /// </summary>
        FoaieParcurs foiParcurs = new FoaieParcurs();
        public AdaugaBilet(FoaieParcurs fParcurs)
        {
            InitializeComponent();
            foiParcurs = fParcurs;
            Title = AppResources.AddTicket + ": " + foiParcurs.NrFP;
        }
        /// <summary>
        /// Runs each time the page is shown, so the country sources are reassigned on every return
        /// to this page.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                cmbTaraPlecare.DataSource = Constants.ListTari;
                cmbTaraSosire.DataSource = Constants.ListTari;
                // City pickers display the CityStation member of each Localitati item.
                cmbOrasPlecare.DisplayMemberPath = nameof(Localitati.CityStation);
                cmbOrasSosire.DisplayMemberPath = nameof(Localitati.CityStation);
            }
            catch (Exception ex)
            { }
        }
        private void SelectionChangedTPlecare(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbTaraPlecare.SelectedItem != null)
                {
                    // Keeps localities whose Country text contains the selected country's text, so
                    // any country that contains the selected name as a substring also matches.
                    cmbOrasPlecare.DataSource = Constants.ListLocalitati.Where(rs => rs.Country.Contains(cmbTaraPlecare.SelectedItem.ToString())).ToList();
                }
                else
                {
                    // With no country chosen, the city picker is emptied and its selection cleared
                    // so no stale city from a previous country remains selected.
                    cmbOrasPlecare.DataSource = null;
                    cmbOrasPlecare.SelectedItem = null;
                }
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Same as the departure handler, applied to the arrival country and city pickers.
        /// </summary>
        private void SelectionChangedTSosire(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbTaraSosire.SelectedItem != null)
                {
                    cmbOrasSosire.DataSource = Constants.ListLocalitati.Where(rs => rs.Country.Contains(cmbTaraSosire.SelectedItem.ToString())).ToList();
                }
                else
                {
                    cmbOrasSosire.DataSource = null;
                    cmbOrasSosire.SelectedItem = null;
                }
            }
            catch (Exception ex)
            { }
        }
        async void SearchClicked(object sender, EventArgs e)
        {
            // The shared list is replaced before any check, so an early return still leaves it
            // empty.
            Constants.ListLinie = new System.Collections.ObjectModel.ObservableCollection<Linie>();
            if (cmbTaraPlecare.SelectedIndex < 0)
            {
                await DisplayAlert(AppResources.Error, AppResources.DepartureCountryNoSelect, "OK"); return;
            }
            if (cmbTaraSosire.SelectedIndex < 0)
            {
                await DisplayAlert(AppResources.Error, AppResources.NoSelectedCountryArrival, "OK"); return;
            }
            if (cmbOrasPlecare.SelectedIndex < 0)
            {
                await DisplayAlert(AppResources.Error, AppResources.NoSelectedTownDeparture, "OK"); return;
            }
            if (cmbOrasSosire.SelectedIndex < 0)
            {
                await DisplayAlert(AppResources.Error, AppResources.NoSelectedTownArrival, "OK"); return;
            }
            // When the device reports no connection, the method ends without any message.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                Localitati orasPlecare = (Localitati)cmbOrasPlecare.SelectedItem, orasSosire = (Localitati)cmbOrasSosire.SelectedItem;
                EndpointAddress address = new EndpointAddress("https://booking.example/csp/booking/webServices.WebAPI.interface.cls");
                // Transport security means HTTPS; each phase of the call has a 30 second limit and
                // message size is capped at int.MaxValue bytes.
                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                {
                    Name = "basicHttpBinding",
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = 2147483647,
                    SendTimeout = new TimeSpan(0, 0, 30),
                    OpenTimeout = new TimeSpan(0, 0, 30),
                    ReceiveTimeout = new TimeSpan(0, 0, 30)
                };
                interfaceSoapClient x = new interfaceSoapClient(binding, address);
                try
                {
                    // Blocking call that asks the service for coach lines between the two selected
                    // locality IDs.
                    System.Data.DataSet rez = x.coachLinesList(orasPlecare.LocalitateID, orasSosire.LocalitateID, "USERNAME_PLACEHOLDER", "PASSWORD_PLACEHOLDER");
                    // Closed only after a completed call; the failure path uses Abort instead.
                    x.Close();
                    if (rez != null)
                    {
                        System.Data.DataTable dt = rez.Tables[0];

                        // The service signals failure with a first column named Error; in that
                        // case no rows are read and the list view is not rebound.
                        if (dt.Columns[0].ColumnName != "Error")
                        {
                            foreach (System.Data.DataRow row in dt.Rows)
                            {
                                Linie linie = new Linie();
                                // Columns are read by position: 0 id, 1 code, 2 description, 3 day
                                // flags, 4 departure time, 6 start date, 7 end date. Column 5 is
                                // not read. A value that fails to convert throws and is reported
                                // by the catch below, so rows already added stay in ListLinie but
                                // the list view is not rebound.
                                linie.ID = Convert.ToInt64(row.ItemArray[0].ToString());
                                linie.Code = row.ItemArray[1].ToString();
                                linie.Description = row.ItemArray[2].ToString();
                                linie.DepartureTime = DateTime.Parse(row.ItemArray[4].ToString());
                                linie.StartDate = row.ItemArray[6].ToString();
                                linie.EndDate = row.ItemArray[7].ToString();
                                // The day flags are one digit per weekday from Monday; for example
                                // "0110000" becomes "0 1 1 0 0 0 0 ", splits into seven digits
                                // plus a trailing empty entry, and gives Schedule "Ma,Mi," with
                                // its trailing comma kept.
                                string[] days = row.ItemArray[3].ToString().Replace("0", "0 ").Replace("1", "1 ").Split(' ');
                                for (int i = 0; i < days.Length; i++)
                                {
                                    if (days[i] == "1")
                                    {
                                        if (i == 0) linie.Schedule += "L,";
                                        if (i == 1) linie.Schedule += "Ma,";
                                        if (i == 2) linie.Schedule += "Mi,";
                                        if (i == 3) linie.Schedule += "J,";
                                        if (i == 4) linie.Schedule += "V,";
                                        if (i == 5) linie.Schedule += "S,";
                                        if (i == 6) linie.Schedule += "D,";
                                    }
                                }
                                Constants.ListLinie.Add(linie);
                            }
                            // Rebinding is needed because ItemsSource still refers to the
                            // collection replaced at the start of the search.
                            listLinii.ItemsSource = Constants.ListLinie;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Abort rather than Close, since the channel may be in a faulted state after
                    // an exception.
                    x.Abort();
                    await DisplayAlert(AppResources.Error, AppResources.UnknownError + ex.Message, "OK");
                }
            }
        }
        async void RenuntaClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        /// The selections are checked again because the user can change them after searching and
        /// before tapping a line.
        /// </summary>
        async void NextStep(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                if (cmbTaraPlecare.SelectedIndex < 0)
                {
                    await DisplayAlert(AppResources.Error, AppResources.NoSelectedCountryDeparture, "OK"); return;
                }
                if (cmbTaraSosire.SelectedIndex < 0)
                {
                    await DisplayAlert(AppResources.Error, AppResources.NoSelectedCountryArrival, "OK"); return;
                }
                if (cmbOrasPlecare.SelectedIndex < 0)
                {
                    await DisplayAlert(AppResources.Error, AppResources.NoSelectedTownDeparture, "OK"); return;
                }
                if (cmbOrasSosire.SelectedIndex < 0)
                {
                    await DisplayAlert(AppResources.Error, AppResources.NoSelectedTownArrival, "OK"); return;
                }
                creazaBilet.TaraPlecare = cmbTaraPlecare.SelectedItem.ToString();
                creazaBilet.TaraSosire = cmbTaraSosire.SelectedItem.ToString();
                creazaBilet.OrasPlecare = (Localitati)cmbOrasPlecare.SelectedItem;
                creazaBilet.OrasSosire = (Localitati)cmbOrasSosire.SelectedItem;
                // The tapped row's data is cast to Linie and handed on together with the filled
                // creazaBilet and the page's FoaieParcurs.
                await Navigation.PushAsync(new PretBilet((Linie)e.ItemData, creazaBilet, foiParcurs));
            }
            catch { }
        }
    }
}
