/*
 * Drives a parcel entry page with a sender section, a recipient section and a goods section, each
 * of which can be collapsed. On construction it sets the title, fills the country, type, currency
 * and company pickers from shared lists in Constants, and assigns the empty-field error texts.
 * Event handlers keep each field's error flag and label colour in step with the input, and the
 * country and county selections filter the county and locality pickers beneath them. ValidateData
 * checks the required fields and then the email and phone formats, alerting on the first failure.
 * CreateData copies the current field values into createSave and does no checks of its own.
 */
using AppCalatori.Resx;
using AppCalatori.Helpers;
using AppCalatori.ServicesInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdaugaColet : ContentPage
    {
        /// <summary>
        /// Holds the record built by CreateData. Each CreateData call replaces it with a fresh
        /// instance, so values from an earlier build never carry over into a later one.
        /// </summary>
        SaveAddColet createSave = new SaveAddColet();
        public AdaugaColet()
        {
            InitializeComponent();
            // The title joins the localized Add text with the version string from the platform
            // file helper in parentheses, so a version of 1.2 gives a title such as "Add (1.2)".
            this.Title = AppResources.Add + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
            // BindCombox is async void, so the constructor does not wait for it and goes straight
            // on to BindError. Any exception raised while binding is swallowed inside BindCombox.
            BindCombox();
            BindError();
        }

        /// <summary>
        /// Sets the display member and data source of each picker inside a Task.Run delegate and
        /// awaits it. The sender and recipient country pickers are given the same shared
        /// collection.
        /// </summary>
        public async void BindCombox()
        {
            try
            {
                await Task.Run(() =>
                {
                    cmbTara.DisplayMemberPath = "Denumire";
                    cmbTara.DataSource = Constants.ObservableCollectionTariColetarie;
                    cmbTaraDestinatar.DisplayMemberPath = "Denumire";
                    cmbTaraDestinatar.DataSource = Constants.ObservableCollectionTariColetarie;
                    // The type and currency pickers hold plain strings rather than objects, which
                    // is why CreateData reads them with ToString instead of a cast.
                    cmbTip.DataSource = new List<string>() { "Colet", "Plic" };
                    cmbMoneda.DataSource = new List<string>() { "LEI", "EUR" };
                    cmbFirma.DisplayMemberPath = "Denumire";
                    cmbFirma.DataSource = Constants.ObservableCollectionFirmaColet;
                });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only sets the message each input layout can show. Whether the message appears depends on
        /// HasError, which the handlers below switch on and off.
        /// </summary>
        public void BindError()
        {
            tilNume.ErrorText = AppResources.FieldEmpty;
            tilTelefon.ErrorText = AppResources.FieldEmpty;
            tilAdresa.ErrorText = AppResources.FieldEmpty;
            tilNumeDestinatar.ErrorText = AppResources.FieldEmpty;
            tilTelefonDestinatar.ErrorText = AppResources.FieldEmpty;
            tilAdresaDestinatar.ErrorText = AppResources.FieldEmpty;
            tilContinut.ErrorText = AppResources.FieldEmpty;
            tilBucati.ErrorText = AppResources.FieldEmpty;
            tilGreutate.ErrorText = AppResources.FieldEmpty;
            tilTip.ErrorText = AppResources.FieldEmpty;
            tilFirma.ErrorText = AppResources.FieldEmpty;
        }


        /// <summary>
        /// The Completed and TextChanged handlers share one rule: null or empty text sets HasError
        /// and any other text clears it, so the flag always reflects the latest content.
        /// </summary>
        void NumeCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNume.Text)){ tilNume.HasError = false; } else { tilNume.HasError = true; }
        }
        void NumeDestinatarCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNumeDestinatar.Text)) { tilNumeDestinatar.HasError = false; } else { tilNumeDestinatar.HasError = true; }
        }
        void TelefonCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefon.Text)) { tilTelefon.HasError = false; } else { tilTelefon.HasError = true; }
        }
        void TelefonCompletedDestinatar(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefonDestinatar.Text)) { tilTelefonDestinatar.HasError = false; } else { tilTelefonDestinatar.HasError = true; }
        }
        /// <summary>
        /// A numeric field counts as filled whenever Value is non-null, so a value of zero still
        /// clears the error.
        /// </summary>
        void GreutateCompleted(object sender, EventArgs e)
        {
            if (entryGreutate.Value != null) { tilGreutate.HasError = false; } else { tilGreutate.HasError = true; }
        }



        void NumeTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNume.Text)){ tilNume.HasError = false; } else { tilNume.HasError = true; }
        }
        void TelefonTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefon.Text)){ tilTelefon.HasError = false; } else { tilTelefon.HasError = true; }
        }
        void NumeTextChangedDestinatar(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNumeDestinatar.Text)){ tilNumeDestinatar.HasError = false; } else { tilNumeDestinatar.HasError = true; }
        }
        void TelefonTextChangedDestinatar(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefonDestinatar.Text)){ tilTelefonDestinatar.HasError = false; } else { tilTelefonDestinatar.HasError = true; }
        }
        /// <summary>
        /// Runs on every change of the piece-count spinner, so clearing the spinner raises the
        /// error at once.
        /// </summary>
        void BucatiValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            if (entryBucati.Value != null){ tilBucati.HasError = false; }else{ tilBucati.HasError = true; }
        }
        void GreutateValueChanged(object sender,Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
            if (entryGreutate.Value != null){ tilGreutate.HasError = false; }else{ tilGreutate.HasError = true; }
        }
        /// <summary>
        /// Address and contents editors follow the same empty-text rule as the single-line entries.
        /// </summary>
        void AdresaTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(editorAdresa.Text)){ tilAdresa.HasError = false; } else { tilAdresa.HasError = true; }
        }
        void AdresaDestinatarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(editorAdresaDestinatar.Text)) { tilAdresaDestinatar.HasError = false; } else { tilAdresaDestinatar.HasError = true; }
        }
        void ContinutTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(editorContinut.Text)){ tilContinut.HasError = false; } else { tilContinut.HasError = true; }

        }
        /// <summary>
        /// Choosing a sender country narrows the county list to counties with that country's Id. It
        /// narrows the locality list to every locality of the same country, so a city can be picked
        /// without first choosing a county.
        /// </summary>
        void TaraSelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                // A SelectedIndex of -1 means nothing is chosen. Both dependent lists are then
                // emptied, and the label turns red with the empty suffix.
                if (cmbTara.SelectedIndex != -1)
                {
                    // The cast relies on the picker holding TariColetarie items, as bound in
                    // BindCombox. Any exception in this handler is caught and dropped, leaving the
                    // lists unchanged.
                    var taraSelectata = (TariColetarie)cmbTara.SelectedItem;
                    cmbJudet.DisplayMemberPath = "Denumire";
                    cmbJudet.DataSource = Constants.ObservableJudeteColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();
                    cmbOras.DisplayMemberPath = "Localitate";
                    cmbOras.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();
                    lblTara.Text = AppResources.Country;
                    lblTara.TextColor = Color.FromHex("#1B9CFC");
                }
                else { cmbJudet.DataSource = null; cmbOras.DataSource = null;  lblTara.Text = AppResources.Country + " (" + AppResources.empty + ")"; lblTara.TextColor = Color.Red; }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Choosing a county replaces the locality list with that county's localities only. For
        /// example, after a country has listed all its towns, picking one county leaves just the
        /// towns whose IDJudet matches.
        /// </summary>
        void JudetSelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbJudet.SelectedIndex != -1)
                {
                    var judetSelected = (JudeteColetarie)cmbJudet.SelectedItem;
                    cmbOras.DisplayMemberPath = "Localitate";
                    cmbOras.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDJudet == judetSelected.ID).ToList();   
                    lblJudet.Text = AppResources.City;
                    lblJudet.TextColor = Color.FromHex("#1B9CFC");
                }
                else  { lblJudet.Text = AppResources.City + " (" + AppResources.empty + ")"; lblJudet.TextColor = Color.Red; }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Changes only the label text and colour. The locality is required, but that is enforced
        /// in ValidateData, not here.
        /// </summary>
        void OrasSelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            if (cmbOras.SelectedIndex != -1)
            {
                lblOras.Text = AppResources.City;
                lblOras.TextColor = Color.FromHex("#1B9CFC");
            }
            else
            {
                lblOras.Text = AppResources.City + " (" + AppResources.empty + ")";
                lblOras.TextColor = Color.Red;
            }
        }

        /// <summary>
        /// Recipient counterpart of TaraSelectionChanged. It drives the recipient county and
        /// locality pickers from the same shared lists.
        /// </summary>
        void TaraSelectionChangedDestinatar(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbTaraDestinatar.SelectedIndex != -1)
                {
                    var taraSelectata = (TariColetarie)cmbTaraDestinatar.SelectedItem;
                    cmbJudetDestinatar.DisplayMemberPath = "Denumire";
                    cmbJudetDestinatar.DataSource = Constants.ObservableJudeteColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();
                    cmbOrasDestinatar.DisplayMemberPath = "Localitate";
                    cmbOrasDestinatar.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();
                    lblTaraDestinatar.Text = AppResources.Country;
                    lblTaraDestinatar.TextColor = Color.FromHex("#1B9CFC");
                }
                else { cmbJudetDestinatar.DataSource = null; cmbOrasDestinatar.DataSource = null; lblTaraDestinatar.Text = AppResources.Country + " (" + AppResources.empty + ")"; lblTaraDestinatar.TextColor = Color.Red; }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Recipient counterpart of JudetSelectionChanged. It narrows the recipient locality list
        /// by the county's ID.
        /// </summary>
        void JudetSelectionChangedDestinatar(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbJudetDestinatar.SelectedIndex != -1)
                {
                    var judetSelected = (JudeteColetarie)cmbJudetDestinatar.SelectedItem;
                    cmbOrasDestinatar.DisplayMemberPath = "Localitate";
                    cmbOrasDestinatar.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDJudet == judetSelected.ID).ToList();       
                    lblJudetDestinatar.Text = AppResources.City;
                    lblJudetDestinatar.TextColor = Color.FromHex("#1B9CFC");
                }
                else
                {lblJudetDestinatar.Text = AppResources.City + " (" + AppResources.empty + ")";lblJudetDestinatar.TextColor = Color.Red;}
            }
            catch
            {
            }

        }
        /// <summary>
        /// Recipient counterpart of OrasSelectionChanged. It only updates the label.
        /// </summary>
        void OrasDestinatarSelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            if (cmbOrasDestinatar.SelectedIndex != -1)
            {
                lblOrasDestinatar.Text = AppResources.City;
                lblOrasDestinatar.TextColor = Color.FromHex("#1B9CFC");
            }
            else
            {
                lblOrasDestinatar.Text = AppResources.City + " (" + AppResources.empty + ")";
                lblOrasDestinatar.TextColor = Color.Red;
            }
        }
        /// <summary>
        /// Each combo-box handler flags an error when SelectedIndex is -1, which happens when the
        /// selection is cleared.
        /// </summary>
        void TipSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (cmbTip.SelectedIndex == -1){ tilTip.HasError = true; }else{ tilTip.HasError = false; }
        }
        void MonedaSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (cmbMoneda.SelectedIndex == -1){ tilMoneda.HasError = true; }else{ tilMoneda.HasError = false; }
        }
        void FirmaSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (cmbFirma.SelectedIndex == -1){ tilFirma.HasError = true; }else{ tilFirma.HasError = false; }
        }
        /// <summary>
        /// Shows or hides the sender grid. The label text swaps between two icon characters so that
        /// it reflects whether the section is open.
        /// </summary>
        void HideExpeditor(object sender, EventArgs e)
        {
            if (  gridExpeditor.IsVisible) {
                lblHideExpeditor.Text = "\uF063";
                gridExpeditor.IsVisible = false;
            }else {
                lblHideExpeditor.Text = "\uF062";
                gridExpeditor.IsVisible = true;
            }
        }
        /// <summary>
        /// Same toggle for the recipient grid.
        /// </summary>
        void HideDestinatar(object sender, EventArgs e)
        {
            if (gridDestinatar.IsVisible){
                lblHideDestinatar.Text = "\uF063";
                gridDestinatar.IsVisible = false;
            }else
            {
                lblHideDestinatar.Text = "\uF062";
                gridDestinatar.IsVisible = true;
            }
        }
        /// <summary>
        /// Same toggle for the goods grid.
        /// </summary>
        void HideBunuri(object sender, EventArgs e)
        {
            if (gridBunuri.IsVisible) {
                lblHideBunuri.Text = "\uF063";
                gridBunuri.IsVisible = false;
            }else
            {
                lblHideBunuri.Text = "\uF062";
                gridBunuri.IsVisible = true;
            }
        }
        /// <summary>
        /// County and locality are copied only when selected and otherwise stay unset. Country,
        /// type, currency and company are read without a check.
        /// </summary>
        public void CreateData()
        {
            try
            {
                createSave = new SaveAddColet();
                createSave.Nume = entryNume.Text;
                createSave.Telefon = entryTelefon.Text;
                // With no country selected, the cast yields null and the Denumire access throws.
                // The catch then leaves createSave holding only the name and phone assigned above.
                createSave.Tara = ((TariColetarie)cmbTara.SelectedItem).Denumire;
                if (cmbJudet.SelectedIndex != -1){createSave.Judet = ((JudeteColetarie)cmbJudet.SelectedItem).Denumire;}
                if (cmbOras.SelectedIndex != -1) { createSave.Oras = ((LocalitatiColetarie)cmbOras.SelectedItem).Localitate; }
                createSave.Adresa = editorAdresa.Text;
                createSave.NumeDestinatar = entryNumeDestinatar.Text;
                createSave.TelefonDestinatar = entryTelefonDestinatar.Text;
                createSave.TaraDestinatar = ((TariColetarie)cmbTaraDestinatar.SelectedItem).Denumire;
                if (cmbJudetDestinatar.SelectedIndex != -1){createSave.JudetDestinatar = ((JudeteColetarie)cmbJudetDestinatar.SelectedItem).Denumire;}
                if (cmbOrasDestinatar.SelectedIndex != -1) { createSave.OrasDestinatar = ((LocalitatiColetarie)cmbOrasDestinatar.SelectedItem).Localitate; }
                createSave.AdresaDestinatar = editorAdresaDestinatar.Text;
                createSave.Continut = editorContinut.Text;
                // p and g start at zero. TryParse also writes zero when the text does not parse,
                // so Bucati or Greutate fall back to 0.
                double p = 0;
                double g = 0;
                // Value is converted through its string form, so a Value of 3 gives Bucati 3. A
                // null Value makes ToString throw, and the catch ends the build before Greutate
                // and the later fields are set.
                Double.TryParse(entryBucati.Value.ToString(), out p);
                createSave.Bucati = p;
                Double.TryParse(entryGreutate.Value.ToString(), out g);
                createSave.Greutate = g;
                // A missing type or currency selection throws here in the same way. The fields
                // after it stay unset.
                createSave.Tip = cmbTip.SelectedItem.ToString();
                createSave.Moneda = cmbMoneda.SelectedItem.ToString();
                createSave.Firma = ((FirmaColet)cmbFirma.SelectedItem).Denumire;
            }
            catch { }
        }
        /// <summary>
        /// Returns true only when every required input is present and all four format checks pass.
        /// Each failure shows one alert and returns false at once, so the user sees only the first
        /// problem found.
        /// </summary>
        public async Task<bool> ValidateData()
        {
            try
            {
                // County pickers are not in this list, so a chosen locality satisfies the location
                // requirement without a county. The numeric fields only need a non-null Value.
                if (string.IsNullOrEmpty(entryNume.Text) || string.IsNullOrEmpty(entryNume.Text) || string.IsNullOrEmpty(entryTelefon.Text)
                || cmbTara.SelectedIndex == -1|| cmbOras.SelectedIndex == -1|| string.IsNullOrEmpty(editorAdresa.Text)
                || string.IsNullOrEmpty(entryNumeDestinatar.Text) || string.IsNullOrEmpty(entryTelefonDestinatar.Text)
                || cmbTaraDestinatar.SelectedIndex == -1 || cmbOrasDestinatar.SelectedIndex == -1 || string.IsNullOrEmpty(editorAdresaDestinatar.Text)
                || string.IsNullOrEmpty(editorContinut.Text) || entryBucati.Value ==null ||entryGreutate.Value ==null || cmbTip.SelectedIndex ==-1 ||
                cmbMoneda.SelectedIndex ==-1 || cmbFirma.SelectedIndex ==-1)
                {
                    await DisplayAlert(AppResources.Error, AppResources.FieldEmpty, AppResources.Ok);
                    return false;
                }
                else
                {
                    // The format checks run in a fixed order: sender name text through
                    // ValidateEmail, sender phone, recipient name text through ValidateEmail, then
                    // recipient phone. The helper reports each result as a string, and only
                    // Invalid or Empty count as a failure.
                    string isValidEmailNume = DependencyService.Get<IValidationHelper>().ValidateEmail(entryNume.Text);
                    if (isValidEmailNume == "Invalid" || isValidEmailNume == "Empty")
                    {
                        await DisplayAlert(AppResources.Error, AppResources.EmailInvalid, AppResources.Ok);
                        return false;
                    }
                    else
                    {
                        string isValidPhoneNume = DependencyService.Get<IValidationHelper>().ValidatePhone(entryTelefon.Text);
                        if (isValidPhoneNume == "Invalid" || isValidPhoneNume == "Empty")
                        {
                            await DisplayAlert(AppResources.Error, AppResources.PhoneInvalid, AppResources.Ok);
                            return false;
                        }
                        else
                        {
                            string isValidEmailDestinatar = DependencyService.Get<IValidationHelper>().ValidateEmail(entryNumeDestinatar.Text);
                            if (isValidEmailDestinatar == "Invalid" || isValidEmailDestinatar == "Empty")
                            {
                                await DisplayAlert(AppResources.Error, AppResources.EmailInvalid, AppResources.Ok);
                                return false;
                            }
                            else
                            {
                                string isValidPhoneDestinatar = DependencyService.Get<IValidationHelper>().ValidatePhone(entryTelefonDestinatar.Text);
                                if (isValidPhoneDestinatar == "Invalid" || isValidPhoneDestinatar == "Empty")
                                {
                                    await DisplayAlert(AppResources.Error, AppResources.PhoneInvalid, AppResources.Ok);
                                    return false;
                                }
                                else
                                {
                                    // Reached only after all four checks have returned something
                                    // other than Invalid or Empty.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This alert is not awaited, so false is returned while the exception message may
                // still be on screen.
                DisplayAlert("Exception", ex.Message, "OK");
                return false;
            }
        }
    }
}
