/*
 * Collects a passenger's personal details for a ticket chosen earlier, checks the required ones
 * and books the ticket through a SOAP web service. The constructor receives the ticket and
 * route-sheet objects. On finish, the form values are copied into the ticket and, together with
 * the legs in Helpers.Constants.ListTickets, built into "##"-delimited strings for saveTicket. A
 * successful XML reply supplies the booking code and per-leg ticket data, which are written to
 * each leg and to the ticket, saved locally and reported through SetBilet. The pages beneath are
 * then removed from the stack. Text-changed and date handlers keep four required-field warnings in
 * step, and completed handlers move focus from field to field.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Linq;
using AppCalatori.Resx;
using Syncfusion.XForms.Buttons;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SdkApi.Core;

namespace AppCalatori.Calator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateCalator : ContentPage
    {
        /// <summary>
        /// Replaced in the constructor by the caller's ticket; FinalizareClicked fills it from the
        /// form and saves it, so its route, price and discount fields must already be set.
        /// </summary>
        private Helpers.BiletEmis dateBilet = new Helpers.BiletEmis();
        /// <summary>
        /// Only its NrFP is read, and it is copied onto the ticket and every leg after a successful
        /// booking.
        /// </summary>
        private Helpers.FoaieParcurs foiParcurs = new Helpers.FoaieParcurs();
        public DateCalator (Helpers.BiletEmis DateBilet,Helpers.FoaieParcurs fParcurs)
		{
			// Must come first, because the two calls below touch controls that the XAML creates
			// here.
			InitializeComponent();
            dateBilet = DateBilet;
            foiParcurs = fParcurs;
            ColoreazaAvertizari();
            SetDefault();
        }

        public void SetDefault()
        {
            // Prefills the form with sample values only for user ID 107; for any other user the
            // form starts empty.
            if (Helpers.Constants.UserData.UserID == 107)
            {
                entryNume.Text = "Ion Test";
                entryAdresa.Text = "Sibiu, Strada Exemplu, 1";
                entryCNP.Text = "22222222";
                dataNastere.Date = DateTime.Now.AddYears(-25);
                entryEmis.Text = "politia sibiu";
                entryLocalitatea.Text = "Sibiu"; 
                entryObservatii.Text = "fara";
                entryNrPasaport.Text = "323232";
                entryTelefon.Text = "898989";
            }
        }

        /// <summary>
        /// Runs on every appearance, so returning to this page resets the sex picker to its first
        /// option.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                List<string> optiuniSex = new List<string>();
                optiuniSex.Add("Masculin");
                optiuniSex.Add("Feminin");
                // FinalizareClicked keeps only the first letter of the chosen item, so these two
                // options map to "M" and "F".
                entrySex.DataSource = optiuniSex;
                entrySex.SelectedIndex = 0;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only the colour is set here. The warnings stay hidden until ShowHelperText is turned on
        /// by the validation in FinalizareClicked or by the change handlers.
        /// </summary>
        public void ColoreazaAvertizari()
        {
            tilNume.HelperLabelStyle.Color = Color.Red;
            tilDataNasterii.HelperLabelStyle.Color = Color.Red;
            tilNrPasaport.HelperLabelStyle.Color = Color.Red;
            tilTelefon.HelperLabelStyle.Color = Color.Red;
        }

        private async void RenuntaClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Makes at most three attempts. Only an exception whose message contains "timed out"
        /// starts another attempt; every other path ends the loop through break or return.
        /// </summary>
        private async void FinalizareClicked (object sender, EventArgs e)
        {
            int tryTimes = 0;
            while (tryTimes < 3)
            {
                try
                {
                    tryTimes++;
                    // These checks only switch warnings on; the change handlers switch them off. A
                    // warning still showing from an earlier edit therefore blocks the booking here
                    // as well.
                    if (String.IsNullOrEmpty(entryNume.Text))
                    {
                        tilNume.ShowHelperText = true;
                    }
                    if (String.IsNullOrEmpty(entryNrPasaport.Text))
                    {
                        tilNrPasaport.ShowHelperText = true;
                    }
                    if (String.IsNullOrEmpty(entryTelefon.Text))
                    {
                        tilTelefon.ShowHelperText = true;
                    }
                    // A birth date later than now is invalid; the date handler uses the opposite
                    // test to clear the warning.
                    if (dataNastere.Date > DateTime.Now)
                    {
                        tilDataNasterii.ShowHelperText = true;
                    }
                    if (tilNume.ShowHelperText || tilNrPasaport.ShowHelperText || tilTelefon.ShowHelperText || tilDataNasterii.ShowHelperText)
                    {
                        return;
                    }

                    dateBilet.UserID = Helpers.Constants.UserData.UserID;
                    dateBilet.Nume = entryNume.Text;
                    dateBilet.Adresa = entryAdresa.Text;
                    dateBilet.CNP = entryCNP.Text;
                    dateBilet.DataNastere = dataNastere.Date;
                    dateBilet.Emitent = entryEmis.Text;
                    dateBilet.Localitate = entryLocalitatea.Text;
                    dateBilet.Observatii = entryObservatii.Text;
                    dateBilet.NumarPasaport = entryNrPasaport.Text;
                    dateBilet.Telefon = entryTelefon.Text;
                    dateBilet.Sex = entrySex.SelectedItem.ToString().Substring(0, 1);
                    // Only the zero-discount case gets a label here; a non-zero discount keeps
                    // whatever Discounttext the ticket already had.
                    if (dateBilet.Discount == 0)
                    {
                        dateBilet.Discounttext = "Fara discount";
                    }

                    string comanda;
                    // The customer record is one string of fields separated by "##" and includes
                    // some fixed literal segments. The empty field between passport and phone is
                    // what produces "####", so the field positions must not be reordered.
                    comanda = entryAdresa.Text + "##" + entryCNP.Text + "##" + dataNastere.Date.ToString("dd/MM/yyyy") + "##" + entryEmis.Text + "##traveler@mail.example##Romania##" + entryLocalitatea.Text + "##" + entryNume.Text + "##" +
                            entryObservatii.Text + "##" + entryNrPasaport.Text + "####" + entryTelefon.Text;
                    string bilet;
                    // The ticket header also uses "##" separators, and Observatii here comes from
                    // the ticket after it was set from the form above.
                    bilet = "0##" + dateBilet.noOfLegs + "##" + dateBilet.line + "##" + dateBilet.ddepartureDate + "##" + dateBilet.RoundTrip + "##0##0##" + dateBilet.departure + "##" + dateBilet.arrival + "##1##0##" + dateBilet.Observatii +
                        "##" + dateBilet.Discount + "##0";
                    string bilete;
                    bilete = "";
                    int i = 0;
                    foreach (Helpers.Ticket tick in Helpers.Constants.ListTickets)
                    {
                        // Only the first leg sends the ticket price as its second value; later
                        // legs repeat their own amount. For example, legs with amounts 50 and 30
                        // and a price of 45 give "50##45##X##Y||30##30##Z##W||", which is then
                        // trimmed below.
                        if (i == 0)
                        {
                            bilete = bilete + tick.amount + "##" + dateBilet.price + "##" + tick.departure + "##" + tick.arrival + "||";
                        }
                        else
                        {
                            bilete = bilete + tick.amount + "##" + tick.amount + "##" + tick.departure + "##" + tick.arrival + "||";
                        }
                        i++;
                    }

                    if (bilete != "")
                    {
                        // Drops the trailing "||" so that legs are only separated, not terminated;
                        // with no legs the string stays empty.
                        bilete = bilete.Substring(0, bilete.Length - 2);
                    }

                    if (CrossConnectivity.Current.IsConnected)
                    {
                        EndpointAddress endpoint = new EndpointAddress("https://booking.example/csp/app/webServices.WebAPI.interface.cls");
                        // Transport mode makes the binding use HTTPS. The send, open and receive
                        // timeouts are set to 30 seconds, and exceeding them raises the "timed
                        // out" exceptions that the catch block retries.
                        BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                        binding.Name = "basicHttpBinding";
                        binding.MaxBufferSize = 2147483647;
                        binding.MaxReceivedMessageSize = 2147483647;
                        TimeSpan timespan = new TimeSpan(0, 0, 30);
                        binding.SendTimeout = timespan;
                        binding.OpenTimeout = timespan;
                        binding.ReceiveTimeout = timespan;
                        interfaceSoapClient client = new interfaceSoapClient(binding, endpoint);
                        string raspunsSaveTicket = client.saveTicket(comanda, bilet, bilete, "<WEBSERVICE_USER>", "<WEBSERVICE_PASSWORD>");
                        if (raspunsSaveTicket != null)
                        {
                            XDocument documentResult = XDocument.Parse(raspunsSaveTicket);
                            var mesajEroare = documentResult.Root.Value;
                            // Any occurrence of "Error" anywhere in the reply XML counts as
                            // failure. The root's text content, with the word removed, is shown as
                            // the message.
                            if (documentResult.ToString().Contains("Error"))
                            {
                                await DisplayAlert(AppResources.Error, mesajEroare.Replace("Error", ""), "renunta");
                            }
                            else
                            {
                                var success = documentResult.Root.Element("Success");
                                int numarBilete = 0;
                                dateBilet.FParcurs = foiParcurs.NrFP;
                                // Element on the document returns the root only when the root is
                                // named Success, so a successful reply must have that root with a
                                // bookingCode child.
                                dateBilet.bookingCode = documentResult.Element("Success").Element("bookingCode").Value;
                                // Legs are matched to reply elements by position: the first ticket
                                // reads leg1, the second leg2, and so on, so the reply must
                                // contain one legN element for each entry in ListTickets.
                                foreach (Helpers.Ticket tick in Helpers.Constants.ListTickets)
                                {
                                    numarBilete += 1;
                                    if (numarBilete == 1)
                                    {
                                        // Mirrors the request, where the first leg was sent with
                                        // the ticket price, so the stored amount matches what was
                                        // booked.
                                        tick.amount = dateBilet.price;
                                    }
                                    tick.Bilet = dateBilet.ID.ToString();
                                    tick.NumarPasaport = dateBilet.NumarPasaport;
                                    tick.Nume = dateBilet.Nume;
                                    tick.Emitent = dateBilet.Emitent;
                                    tick.currency = dateBilet.currency;
                                    tick.Discount = dateBilet.Discount;
                                    tick.Discounttext = dateBilet.Discounttext;
                                    tick.coachStation = dateBilet.coachStation;
                                    tick.ticketID = documentResult.Element("Success").Element("leg" + numarBilete.ToString()).Element("ticketID").Value;
                                    tick.ticketSeries = documentResult.Element("Success").Element("leg" + numarBilete.ToString()).Element("ticketSeries").Value;
                                    tick.ticketNumber = documentResult.Element("Success").Element("leg" + numarBilete.ToString()).Element("ticketNumber").Value;
                                    tick.issuedBy = documentResult.Element("Success").Element("leg" + numarBilete.ToString()).Element("issuedBy").Value;
                                    // PassengerID is optional in the reply; when it is missing,
                                    // the leg keeps its previous value.
                                    if (documentResult.Element("Success").Element("leg" + numarBilete.ToString()).Element("PassengerID") != null)
                                    {
                                        tick.PassengerID = documentResult.Element("Success").Element("leg" + numarBilete.ToString()).Element("PassengerID").Value;
                                    }
                                    tick.FParcurs = dateBilet.FParcurs;
                                    // The ticket's number, series and issuer are taken from the
                                    // last leg whose number is not "0"; if every leg returns "0",
                                    // these fields are left unchanged.
                                    if (tick.ticketNumber != "0")
                                    {
                                        dateBilet.ticketNumber = tick.ticketNumber;
                                        dateBilet.ticketSeries = tick.ticketSeries;
                                        dateBilet.ticketfull = tick.ticketSeries + tick.ticketNumber;
                                        dateBilet.issuedBy = tick.issuedBy;
                                    }
                                    dateBilet.trimis = false; dateBilet.color = "#e17055";
                                    if (dateBilet.RoundTrip == 1)
                                    {
                                        dateBilet.DusIntorsText = AppResources.Roadtrip;
                                    }
                                    else
                                    {
                                        dateBilet.DusIntorsText = AppResources.Going;
                                    }
                                    // The ticket is saved inside the loop with the not-yet-sent
                                    // colour, once per leg, so a local record exists even if the
                                    // report below fails.
                                    await App.databaseLocal.SaveBiletEmis(dateBilet);
                                    await App.databaseLocal.SaveTicket(tick);
                                }
                                dateBilet.Dtain = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                // A return value of 0 from SetBilet marks the ticket as not sent;
                                // any other value marks it as sent. Either way it is saved again
                                // with the matching colour.
                                if (Helpers.APIAlritec.SetBilet(dateBilet) == 0)
                                {
                                    dateBilet.trimis = false; dateBilet.color = "#ef5555";
                                }
                                else
                                {
                                    dateBilet.trimis = true; dateBilet.color = "#55efc4";
                                }
                                await App.databaseLocal.SaveBiletEmis(dateBilet);
                            }
                        }
                        // Removing the page below this one twice and then popping takes the user
                        // back three levels. This also happens when the reply is null and nothing
                        // was saved.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Error, AppResources.NoInternet, "OK");
                    }
                    break;
                }
                catch (Exception ex)
                {
                    // A timeout on the first or second attempt runs the whole body again,
                    // including validation and string building; a timeout on the third attempt
                    // falls through to the message below.
                    if (ex.Message.Contains("timed out") && tryTimes < 3)
                    {
                        continue;
                    }
                    if (ex.Message.Contains("timed out"))
                    {
                        await DisplayAlert(AppResources.Error, "Serverul nu raspunde in timp util. Reincercati.", "OK");
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Error, ex.Message, "OK");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Pressing return moves focus in order from name to address, CNP, birth date, issuer,
        /// locality, remarks, passport and phone. The date handler carries the chain on past the
        /// picker.
        /// </summary>
        private void NumeCompleted (object sender, EventArgs e)
        {
            entryAdresa.Focus();
        }

        private void AdresaCompleted(object sender, EventArgs e)
        {
            entryCNP.Focus();
        }

        private void CNPCompleted(object sender, EventArgs e)
        {
            dataNastere.Focus();
        }

        private void SelectedDataNastere(object sender, DateChangedEventArgs e)
        {
            // A date equal to or after now keeps the warning shown, matching the check made in
            // FinalizareClicked.
            if (dataNastere.Date < DateTime.Now)
            {
                tilDataNasterii.ShowHelperText = false;
            }
            else
            {
                tilDataNasterii.ShowHelperText = true;
            }
            entryEmis.Focus();
        }

        private void EmisCompleted(object sender, EventArgs e)
        {
            entryLocalitatea.Focus();
        }

        private void LocalitateaCompleted(object sender, EventArgs e)
        {
            entryObservatii.Focus();
        }

        private void ObservatiiCompleted (object sender, EventArgs e)
        {
            entryNrPasaport.Focus();
        }

        private void NrPasaportCompleted(object sender, EventArgs e)
        {
            entryTelefon.Focus();
        }

        /// <summary>
        /// This handler and the two below it are the only places that hide their warnings, so
        /// FinalizareClicked can proceed once each field has text again.
        /// </summary>
        private void NumeTextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(entryNume.Text))
            {
                tilNume.ShowHelperText = true;
            }
            else
            {
                tilNume.ShowHelperText = false;
            }
        }

        private void NrPasaportTextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(entryNrPasaport.Text))
            {
                tilNrPasaport.ShowHelperText = true;
            }
            else
            {
                tilNrPasaport.ShowHelperText = false;
            }
        }

        private void TelefonTextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(entryTelefon.Text))
            {
                tilTelefon.ShowHelperText = true;
            }
            else
            {
                tilTelefon.ShowHelperText = false;
            }
        }
    }
}
