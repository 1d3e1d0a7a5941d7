/*
 * Collects the consignee's name, phone, country, county, town and address for a parcel, and writes
 * them into the SaveAddColet received from the previous step. On appearing it binds the country
 * list and the error texts, and it prefills the fields when IDMobile is nonzero. Choosing a
 * country filters the county and town lists by that country's Id. Choosing a county narrows the
 * town list further. Next runs ValidateData, then CreateData, then hands the same createSave to
 * the Bunuri page.
 */
using System;
using System.Collections.Generic;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfComboBox.XForms;
using AppCalatori.Resx;
using Syncfusion.XForms.Buttons;
using AppCalatori.Helpers;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.TextInputLayout;
using Acr.UserDialogs;
using SelectionChangedEventArgs = Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs;

namespace AppCalatori.Coletarie.Adauga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Destinatar : ContentPage
    {
        /// <summary>
        /// Replaced by the constructor argument. CreateData writes the consignee values into this
        /// object, and NextClicked passes it on to Bunuri.
        /// </summary>
        SaveAddColet createSave = new SaveAddColet();
        public Destinatar(SaveAddColet dataSaved)
        {
            InitializeComponent();
            createSave = dataSaved;

        }


        /// <summary>
        /// Runs on every appearance, including a return from Bunuri, so the bindings and the
        /// prefill run again. BindCombox is awaited first because BindEdit selects a country from
        /// the DataSource that BindCombox sets.
        /// </summary>
        protected override async void OnAppearing()
        {
            await BindCombox();
            BindError();
            // When IDMobile is zero, no prefill happens and the controls keep whatever they
            // currently show.
            if (createSave.IDMobile != 0)
            {
                BindEdit();
            }

        }

        public void BindEdit()
        {

            try
            {
                // Fill Field
                entryNumeDestinatar.Text = createSave.NumeDestinatar;
                entryTelefonDestinatar.Text = createSave.TelefonDestinatar;
                // FirstOrDefault yields null when no country matches the saved id, which leaves no
                // country selected. County and town are not set here;
                // TaraSelectionChangedDestinatar picks them from the saved IDs once a country is
                // selected.
                cmbTaraDestinatar.SelectedItem = Constants.ObservableCollectionTariColetarie.Where(rs => rs.Id == createSave.TaraDestinatarID).FirstOrDefault();
                editorAdresaDestinatar.Text = createSave.AdresaDestinatar;
            }
            catch
            {

            }

        }

        /// <summary>
        /// The control properties are set inside InvokeOnMainThreadAsync so the work runs on the UI
        /// thread. Only the country combo gets a DataSource here; the county and town combos get
        /// only their display member, and their lists are filled by the selection handlers.
        /// </summary>
        public async Task BindCombox()
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    cmbTaraDestinatar.DisplayMemberPath = "Denumire";
                    cmbTaraDestinatar.DataSource = Constants.ObservableCollectionTariColetarie;
                    cmbOrasDestinatar.DisplayMemberPath = "Localitate";
                    cmbJudetDestinatar.DisplayMemberPath = "Denumire";
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// These texts appear only once the matching HasError becomes true. The country and town
        /// layouts get their error text when the error is raised, because it is built from two
        /// resources.
        /// </summary>
        public void BindError()
        {
            // Asociem placeholderul pentru erori.
            tilNumeDestinatar.ErrorText = AppResources.FieldEmpty;
            tilTelefonDestinatar.ErrorText = AppResources.FieldEmpty;
            tilAdresaDestinatar.ErrorText = AppResources.FieldEmpty;
        }

        /// <summary>
        /// Uses the same empty-or-not rule as NumeTextChangedDestinatar, so the error state is the
        /// same whether the entry is completed or edited.
        /// </summary>
        private void NumeDestinatarCompleted(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(entryNumeDestinatar.Text))
            {
                tilNumeDestinatar.HasError = false;
            }
            else
            {
                tilNumeDestinatar.HasError = true;
            }
        }

        private void TelefonCompletedDestinatar(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefonDestinatar.Text))
            {
                tilTelefonDestinatar.HasError = false;
            }
            else
            {
                tilTelefonDestinatar.HasError = true;
            }
        }


        private void NumeTextChangedDestinatar(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNumeDestinatar.Text))
            {
                tilNumeDestinatar.HasError = false;
            }
            else
            {
                tilNumeDestinatar.HasError = true;
            }
        }
        private void TelefonTextChangedDestinatar(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefonDestinatar.Text))
            {
                tilTelefonDestinatar.HasError = false;
            }
            else
            {
                tilTelefonDestinatar.HasError = true;
            }
        }
        private void AdresaDestinatarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(editorAdresaDestinatar.Text))
            {
                tilAdresaDestinatar.HasError = false;
            }
            else
            {
                tilAdresaDestinatar.HasError = true;
            }
        }

        /// <summary>
        /// County and town are cleared first so that a selection belonging to the previous country
        /// cannot remain next to the new one.
        /// </summary>
        private void TaraSelectionChangedDestinatar(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                cmbJudetDestinatar.SelectedIndex = -1;
                cmbOrasDestinatar.SelectedIndex = -1;

                if (cmbTaraDestinatar.SelectedIndex != -1)
                {
                    TariColetarie taraSelectata = (TariColetarie)cmbTaraDestinatar.SelectedItem;
                    // Filtram lista de judete pentru tara selectata.

                    cmbJudetDestinatar.DataSource = Constants.ObservableJudeteColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();

                    // A saved county id above zero restores that county, so an edit or a return to
                    // this page keeps it. With 0 the county stays empty.
                    if (createSave.JudetDestinatarID > 0)
                    {
                        cmbJudetDestinatar.SelectedItem = Constants.ObservableJudeteColetarie.Where(rs => rs.ID == createSave.JudetDestinatarID).FirstOrDefault();
                    }

                    // The town list is filtered by country, not by county, so a town can be chosen
                    // even when no county is selected.
                    cmbOrasDestinatar.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();

                    if (createSave.OrasDestinatarID > 0)
                    {
                        cmbOrasDestinatar.SelectedItem = Constants.ObservableLocalitatiColetarie.Where(rs => rs.ID == createSave.OrasDestinatarID).FirstOrDefault();
                    }
                    tilCountryDestinatar.HasError = false;
                }
                else
                {
                    // With no country selected, both dependent lists are emptied, so neither a
                    // county nor a town can be picked.
                    cmbJudetDestinatar.DataSource = null;
                    cmbOrasDestinatar.DataSource = null;
                    tilCountryDestinatar.HasError = true;
                    tilCountryDestinatar.ErrorText = AppResources.Country + " (" + AppResources.empty + ")";
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs only when a county is selected. When the county is cleared, for example by the
        /// country handler, the town list keeps its current contents.
        /// </summary>
        private void JudetSelectionChangedDestinatar(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbJudetDestinatar.SelectedIndex != -1)
                {
                    JudeteColetarie judetSelected = (JudeteColetarie)cmbJudetDestinatar.SelectedItem;
                    cmbOrasDestinatar.DisplayMemberPath = "Localitate";
                    // This replaces the country-wide town list with only the towns whose IDJudet
                    // matches the selected county.
                    cmbOrasDestinatar.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDJudet == judetSelected.ID).ToList();

                    if (createSave.OrasDestinatarID > 0)
                    {
                        cmbOrasDestinatar.SelectedItem = Constants.ObservableLocalitatiColetarie.Where(rs => rs.ID == createSave.OrasDestinatarID).FirstOrDefault();
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// The error text is set together with the flag because it is composed from the Town and
        /// empty resources.
        /// </summary>
        private void OrasDestinatarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbOrasDestinatar.SelectedIndex != -1)
            {
                tilTownDestinatar.HasError = false;
            }
            else
            {
                tilTownDestinatar.HasError = true;
                tilTownDestinatar.ErrorText = AppResources.Town + " (" + AppResources.empty + ")";
            }
        }


        /// <summary>
        /// Every field is checked before returning, so all empty fields turn red at once and are
        /// reported in a single alert. County is not checked, so it is optional. Returns true only
        /// when no problem was collected.
        /// </summary>
        public async Task<bool> ValidateData()
        {
            try
            {
                List<string> listaProbleme = new List<string>();

                //Validat nume destinatar
                if (string.IsNullOrEmpty(entryNumeDestinatar.Text))
                {
                    listaProbleme.Add(AppResources.Name + " " + AppResources.Consignee);
                    tilNumeDestinatar.HasError = true;
                }
                else
                {
                    tilNumeDestinatar.HasError = false;
                }

                //Validat telefon destinatar
                if (string.IsNullOrEmpty(entryTelefonDestinatar.Text))
                {
                    listaProbleme.Add(AppResources.Phone + " " + AppResources.Consignee);
                    tilTelefonDestinatar.HasError = true;
                }
                else
                {
                    tilTelefonDestinatar.HasError = false;
                }
                // validate Tara
                if (cmbTaraDestinatar.SelectedIndex == -1)
                {
                    tilCountryDestinatar.ErrorText = AppResources.Country + " (" + AppResources.empty + ")";
                    tilCountryDestinatar.HasError = true;
                    listaProbleme.Add(AppResources.Country + " " + AppResources.Consignee);
                }
                else
                {
                    tilCountryDestinatar.HasError = false;
                }
                // validate Oras

                if (cmbOrasDestinatar.SelectedIndex == -1)
                {
                    tilTownDestinatar.ErrorText = AppResources.City + " (" + AppResources.empty + ")";
                    tilTownDestinatar.HasError = true;
                    listaProbleme.Add(AppResources.City + " " + AppResources.Consignee);
                }
                else
                {
                    tilTownDestinatar.HasError = false;
                }

                //validate Address
                if (string.IsNullOrEmpty(editorAdresaDestinatar.Text))
                {
                    listaProbleme.Add(AppResources.Address + " " + AppResources.Consignee);
                    tilAdresaDestinatar.HasError = true;
                }
                else
                {
                    tilAdresaDestinatar.HasError = false;
                }


                // Example: if only the name and the address are missing, the message is Fields,
                // then "Name Consignee, Address Consignee", then notcompleted, each piece taken
                // from its resource.
                if (listaProbleme.Count() > 0)
                {
                    string message = AppResources.Fields + " ";
                    // The items are separated by ", ", and the last item gets no separator.
                    for (var i = 0; i < listaProbleme.Count(); i++)
                    {
                        if (i == (listaProbleme.Count() - 1))
                        {
                            message += listaProbleme[i];
                        }
                        else
                        {
                            message += listaProbleme[i] + ", ";
                        }
                    }
                    message += " " + AppResources.notcompleted;
                    await DisplayAlert(AppResources.Error, message, "OK");

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception makes validation fail without showing an alert, so NextClicked does
                // not navigate.
                return false;
            }
        }

        /// <summary>
        /// This relies on ValidateData having passed, because the country cast assumes a selected
        /// item. County and town are written only when selected; otherwise their earlier values in
        /// createSave are cleared for the county and kept for the town.
        /// </summary>
        public void CreateData()
        {
            try
            {
                createSave.NumeDestinatar = entryNumeDestinatar.Text;
                createSave.TelefonDestinatar = entryTelefonDestinatar.Text;
                createSave.TaraDestinatar = ((TariColetarie)cmbTaraDestinatar.SelectedItem).Denumire;
                createSave.TaraDestinatarID = ((TariColetarie)cmbTaraDestinatar.SelectedItem).Id;
                if (cmbJudetDestinatar.SelectedIndex != -1)
                {
                    createSave.JudetDestinatar = ((JudeteColetarie)cmbJudetDestinatar.SelectedItem).Denumire;
                    createSave.JudetDestinatarID = ((JudeteColetarie)cmbJudetDestinatar.SelectedItem).ID;
                }
                else
                {
                    createSave.JudetDestinatar = null;
                    createSave.JudetDestinatarID = 0;
                }
                if (cmbOrasDestinatar.SelectedIndex != -1)
                {
                    createSave.OrasDestinatar = ((LocalitatiColetarie)cmbOrasDestinatar.SelectedItem).Localitate;
                    createSave.OrasDestinatarID = ((LocalitatiColetarie)cmbOrasDestinatar.SelectedItem).ID;
                }
                createSave.AdresaDestinatar = editorAdresaDestinatar.Text;
            }
            catch
            {

            }
        }

        /// <summary>
        /// CreateData runs only after validation passes, and before the push, so Bunuri receives
        /// createSave with this page's values already written in.
        /// </summary>
        async void NextClicked(object sender, EventArgs e)
        {
            try
            {
                if (await ValidateData())
                {
                    CreateData();

                    await Navigation.PushAsync(new Bunuri(createSave));
                }
            }
            catch
            {

            }
        }
    }
}
