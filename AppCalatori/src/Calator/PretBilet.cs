/*
 * Shows the fare for one chosen line and route, as read from a SOAP booking service for the picked
 * date and trip type, then hands a filled ticket record to the next page. The constructor stores
 * the line, the route selection and the trip sheet. OnAppearing fills the city labels and calls
 * GetCursa, which runs again whenever the date or the one-way/round-trip segment changes. GetCursa
 * sets the base price, currency, leg count and discount list, and rebuilds Constants.ListTickets.
 * SelectareReducere works out the discounted price, and NextStep copies the labels and these
 * fields into a BiletEmis.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using AppCalatori.Helpers;
using Plugin.Connectivity;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SdkApi.Core;

namespace AppCalatori.Calator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PretBilet : ContentPage
    {
        Linie LinieData = new Linie();
        FoaieParcurs foiParcurs = new FoaieParcurs();
        /// <summary>
        /// Holds the total amount parsed from the last service reply; every discount is taken from
        /// this value.
        /// </summary>
        float pretInitial;
        /// <summary>
        /// Price after the chosen discount, or equal to pretInitial when there is none; NextStep
        /// sends this value on.
        /// </summary>
        float pretCalculat;
        /// <summary>
        /// False for segment index 0 and true for index 1; it is sent to the service and stored as
        /// 0/1 on tickets.
        /// </summary>
        bool dusIntors;
        /// <summary>
        /// Leg count read from the service reply's noOfLegs element and passed through to
        /// BiletEmis.
        /// </summary>
        int noOfLegs;
        string currencyName;
        CreateBiletClass SelectieBilet = new CreateBiletClass();
        public PretBilet(Linie linieData, CreateBiletClass selectieBilet, FoaieParcurs fParcurs)
        {
            InitializeComponent();
			CreateData();
			// The picker date is set before the fields are assigned; OnAppearing later reads
			// SelectieBilet and LinieData to fill labels and query the service.
			Title = linieData.Description;
            datePicker.Date = DateTime.Now;
            SelectieBilet = selectieBilet;
            foiParcurs = fParcurs;
            LinieData = linieData;
        }
		public void CreateData()
		{
			// Segment order matters: index 0 means one-way and index 1 round trip, matching the
			// switch in SelectionChangedSegment.
			ObservableCollection<SfSegmentItem> segments = new ObservableCollection<SfSegmentItem>();
            segments.Add(new SfSegmentItem() { Text = Resx.AppResources.Going, IconFont = "\xF60D", });
            segments.Add(new SfSegmentItem() { Text = Resx.AppResources.Roadtrip, IconFont = "\xF277", });
			segmentControl.ItemsSource = segments;
		}
        protected override void OnAppearing()
        {
            cmbReducere.DisplayMemberPath = "Descriere";
            lblTaraPlecare.Text = SelectieBilet.TaraPlecare;
            lblTaraSosire.Text = SelectieBilet.TaraSosire;
            lblOrasPlecare.Text = SelectieBilet.OrasPlecare.CityStation;
            lblOrasSosire.Text = SelectieBilet.OrasSosire.CityStation;
            BindDisabledDate();
            GetCursa();
        }
        public void BindDisabledDate()
        {
            // The lower bound is the first day of the current month, so on the 15th the days from
            // the 1st onward can still be picked.
            datePicker.MinimumDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        }
		private void SelectareReducere(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
		{
			// Resetting to pretInitial first keeps discounts from stacking across selections. For
			// example, with 100 and Procent 15, the cut is 15 and the result is 85.
			pretCalculat = pretInitial;
			if(cmbReducere.SelectedIndex != -1)
			{
				Discount selectedDiscount = (Discount)cmbReducere.SelectedItem;
				pretCalculat = pretInitial * selectedDiscount.Procent / 100;
				pretCalculat = pretInitial - pretCalculat;
                lblPret.Text = pretCalculat.ToString() + " " + currencyName;
			}
			else
			{
				lblPret.Text = pretInitial.ToString() + " " + currencyName;
			}
		}
        private async void NextStep(object sender, EventArgs e)
        {
            try
            {
                // datePlecare is hidden by GetCursa when the reply reported an error, so the step
                // is blocked until a valid fare has loaded.
                if (datePlecare.IsVisible == false)
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.CantNextStep, "OK");
                }
                else
                {
					BiletEmis dateBilet = new BiletEmis();
                    dateBilet.acity = lblOrasSosire.Text;
                    // Station fields are filled only when GetCursa found a coachStation element
                    // and made the label visible; otherwise they stay unset.
                    if (lblCoatchStationSosire.IsVisible)
                    {
                        dateBilet.acoachStation = lblCoatchStationSosire.Text;
                    }
                    dateBilet.adepartureDate = lblDataSosire.Text;
                    dateBilet.adepartureTime = lblTimeSosire.Text;
                    dateBilet.dcity = lblOrasPlecare.Text;
                    if (lblCoatchStationPlecare.IsVisible)
                    {
                        dateBilet.dcoachStation = lblCoatchStationPlecare.Text;
                    }
                    dateBilet.ddepartureDate = lblDataPlecare.Text;
                    dateBilet.ddepartureTime = lblTimePlecare.Text;
                    // Either the discounted value from SelectareReducere or the undiscounted
                    // amount from GetCursa.
                    dateBilet.price = pretCalculat;
                    dateBilet.currency = currencyName;
                    dateBilet.departure = SelectieBilet.OrasPlecare.LocalitateID;
                    dateBilet.arrival = SelectieBilet.OrasSosire.LocalitateID;
                    dateBilet.line = LinieData.ID;
                    if(dusIntors)
                    {
                        dateBilet.RoundTrip = 1;
                    }
                    else
                    {
                        dateBilet.RoundTrip = 0;
                    }
                    // With no discount chosen, Discount and Discounttext are left at their
                    // defaults.
                    if(cmbReducere.SelectedIndex != -1)
                    {
                        Discount selectedDiscount = (Discount)cmbReducere.SelectedItem;
                        dateBilet.Discount = selectedDiscount.Procent;
                        dateBilet.Discounttext = selectedDiscount.Descriere;
                    }
                    dateBilet.noOfLegs = noOfLegs;
                    // The same trip sheet received in the constructor is passed along unchanged.
                    await Navigation.PushAsync(new DateCalator(dateBilet, foiParcurs));
                }
            }
            catch (Exception)
            {
            }
        }

        private async void RenuntaClicked(object sender, EventArgs e)
        {
			await Navigation.PopAsync();
        }

        private void DataPlecareDateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                DateTime BiletData = datePicker.Date;
                string[] OrarPlecari = LinieData.Schedule.Split(',');
                // GetCursa reads datePicker.Date itself, so the new date reaches the service
                // through that call.
                GetCursa();
            }
            catch (Exception)
            { 
            }
        }
        public async void GetCursa()
		{
			// Allows up to three attempts. Only exceptions whose message contains "timed out" set
			// retry while tryTimes is below 3, and continue then jumps to the while test.
			int tryTimes = 0;
			bool retry;
			do {
				retry = false;
				tryTimes++;
				try {
					if (CrossConnectivity.Current.IsConnected) {
						// The discount box is emptied before each query, so choices from an
						// earlier date or trip type do not remain.
						cmbReducere.Clear ();
						var ep = new System.ServiceModel.EndpointAddress ("https://booking.example/csp/booking/webServices.WebAPI.interface.cls");
						// Transport security with 30-second send, open and receive timeouts;
						// exceeding them leads to the timeout retry path below.
						var b = new System.ServiceModel.BasicHttpBinding (System.ServiceModel.BasicHttpSecurityMode.Transport) {
							Name = "basicHttpBinding",
							MaxBufferSize = int.MaxValue,
							MaxReceivedMessageSize = 2147483647,
							SendTimeout = new TimeSpan (0, 0, 30),
							OpenTimeout = new TimeSpan (0, 0, 30),
							ReceiveTimeout = new TimeSpan (0, 0, 30)
						};
						var service = new interfaceSoapClient (b, ep);
						DateTime BiletData = datePicker.Date;
						// In a custom format "/" stands for the culture's date separator, so a
						// culture that uses dots would output them; Replace turns those back into
						// slashes.
						string date = BiletData.ToString ("dd/MM/yyyy").Replace (".", "/");
						var data = service.ratesPromosDiscounts (date, SelectieBilet.OrasPlecare.LocalitateID, SelectieBilet.OrasSosire.LocalitateID, LinieData.ID, dusIntors, "YOUR_SERVICE_USER", "YOUR_SERVICE_PASSWORD");
						service.Close ();
						if (data != null) {
							var documentXml = XDocument.Parse (data);
							string msgDescription = documentXml.Root.Value;
							// Any occurrence of "Error" in the whole XML text counts as a failure.
							// The root's text is then shown, and the three panels are hidden.
							if (documentXml.ToString ().Contains ("Error")) {
								datePlecare.IsVisible = false;
								dateSosire.IsVisible = false;
								pretData.IsVisible = false;
								await DisplayAlert (Resx.AppResources.Error, msgDescription, "OK");
							} else {
								datePlecare.IsVisible = true;
								dateSosire.IsVisible = true;
								pretData.IsVisible = true;
								var discountsMainList = new List<Discount> ();
								XElement discounts = documentXml.Root.Element ("discounts");
								// Descriptions and percentages are paired by position, and the
								// number of description elements sets the loop count.
								var descriptionElements = discounts.Elements ("description").ToArray ();
								var procentElements = discounts.Elements ("percentage").ToArray ();

								for (int i = 0; i < descriptionElements.Count (); i++) {
									var dd = new Discount {
										Descriere = descriptionElements [i].Value,
										Procent = float.Parse (procentElements [i].Value)
									};
									discountsMainList.Add (dd);
								}
								cmbReducere.DataSource = discountsMainList;
								noOfLegs = int.Parse (documentXml.Root.Element ("noOfLegs").Value);
								// Element("route") returns the first route, whose totalRate is the
								// full price shown and used as pretInitial.
								XElement rate = documentXml.Root.Element ("rate");

								lblOrasPlecare.Text = rate.Element ("route").Element ("departure").Element ("city").Value;
								lblOrasSosire.Text = rate.Element ("route").Element ("arrival").Element ("city").Value;

								// float.Parse uses the current culture, so the decimal separator
								// would follow the device; the service's dot is read as invariant.
								pretInitial = float.Parse (rate.Element ("route").Element ("totalRate").Element ("amount").Value, System.Globalization.CultureInfo.InvariantCulture);
								pretCalculat = float.Parse (rate.Element ("route").Element ("totalRate").Element ("amount").Value, System.Globalization.CultureInfo.InvariantCulture);
								// The label shows the amount string exactly as received, not the
								// parsed float.
								lblPret.Text = rate.Element ("route").Element ("totalRate").Element ("amount").Value + " " + rate.Element ("route").Element ("totalRate").Element ("currency").Value;
								currencyName = rate.Element ("route").Element ("totalRate").Element ("currency").Value;
								lblDataPlecare.Text = rate.Element ("route").Element ("departure").Element ("departureDate").Value;
								lblDataSosire.Text = rate.Element ("route").Element ("arrival").Element ("arrivalDate").Value;
								lblTimePlecare.Text = rate.Element ("route").Element ("departure").Element ("departureTime").Value;
								lblTimeSosire.Text = rate.Element ("route").Element ("arrival").Element ("arrivalTime").Value;

								// Each station label is set or cleared on every reply, so a
								// station from an earlier query does not stay visible.
								if (rate.Element ("route").Element ("departure").Element ("coachStation") != null) {
									lblCoatchStationPlecare.Text = rate.Element ("route").Element ("departure").Element ("coachStation").Value;
									lblCoatchStationPlecare.IsVisible = true;
								} else {
									lblCoatchStationPlecare.Text = null;
									lblCoatchStationPlecare.IsVisible = false;
								}
								if (rate.Element ("route").Element ("arrival").Element ("coachStation") != null) {
									lblCoatchStationSosire.Text = rate.Element ("route").Element ("arrival").Element ("coachStation").Value;
									lblCoatchStationSosire.IsVisible = true;
								} else {
									lblCoatchStationSosire.Text = null;
									lblCoatchStationSosire.IsVisible = false;
								}
								// k counts route elements. The first route (k = 0) is the overall
								// trip and is skipped. Each later route gets a Ticket whose amount
								// comes from "legRate" plus k, so the second route reads legRate1.
								int k = 0;
								// The shared static list is replaced on every successful reply, so
								// it holds only legs of the latest query.
								Constants.ListTickets = new List<Ticket> ();
								foreach (XElement element in rate.Elements("route")) {
									if (k != 0) {
										Ticket final = new Ticket ();
										final.departure = element.Element ("departure").Element("ID").Value;
										final.arrival = element.Element ("arrival").Element ("ID").Value;
										final.amount = float.Parse (element.Element ("legRate" + k.ToString ()).Element ("amount").Value, System.Globalization.CultureInfo.InvariantCulture);
										if (!dusIntors) {
											final.DusIntors = 0;
										} else {
											final.DusIntors = 1;
										}
										final.dcity = element.Element ("departure").Element ("city").Value;
										if (element.Element ("departure").Element ("coachStation") != null) {
											final.dcoachStation = element.Element ("departure").Element ("coachStation").Value;
										}
										final.ddepartureDate = element.Element ("departure").Element ("departureDate").Value;
										final.ddepartureTime = element.Element ("departure").Element ("departureTime").Value;
										final.acity = element.Element ("arrival").Element ("city").Value;
										if (element.Element ("arrival").Element ("coachStation") != null) {
											final.acoachStation = element.Element ("arrival").Element ("coachStation").Value;
										}
										final.adepartureDate = element.Element ("arrival").Element ("arrivalDate").Value;
										final.adepartureTime = element.Element ("arrival").Element ("arrivalTime").Value;
										Constants.ListTickets.Add (final);
									}
									k++;
								}
							}
						}
					} else {
						// Without a connection only an alert is shown, and no retry happens.
						await DisplayAlert (Resx.AppResources.Error, Resx.AppResources.NoInternet, "OK");
					}
				} catch (Exception ex) {
					if (ex.Message.Contains ("timed out") && tryTimes < 3) {
						retry = true;
						continue;
					}
					// Reached after the third timeout, or for any other exception; timeouts get a
					// fixed message and other errors show ex.Message.
					if (ex.Message.Contains ("timed out")) {
						await DisplayAlert (Resx.AppResources.Error, "Serverul nu raspunde in timp util. Reincercati.", "OK");
					} else {
						await DisplayAlert (Resx.AppResources.Error, ex.Message, "OK");
					}
				}
			} while(retry);
		}

		private void SelectionChangedSegment(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
		{
			// An index outside 0 and 1 leaves the flag as it was, but the fare is still queried
			// again.
			switch (e.Index)
			{
				case 0:
					dusIntors = false;
                    break;
				case 1:
                    dusIntors = true;
                    break;
			}
			GetCursa();
		}
    }
}
