/*
 * Collects a sender's name, phone, country, county, town and address into the SaveAddColet passed
 * to the constructor, then opens a Destinatar page with that object. On appearing it fills the
 * country list from Constants, sets the empty-field error texts and, when IDMobile is non-zero,
 * loads the saved values back into the controls. Picking a country filters the county and town
 * lists and reselects any saved county and town. Picking a county narrows the towns further. The
 * Next button validates the fields, copies them into the object and moves on.
 */
using AppCalatori.Helpers;
using AppCalatori.Resx;
using Syncfusion.SfAutoComplete.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs;

namespace AppCalatori.Coletarie.Adauga
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Expeditor : ContentPage
	{
		/// <summary>
		/// Every read and write in the page goes through this field. The constructor replaces the
		/// instance created here with the caller's object.
		/// </summary>
		SaveAddColet createSave = new SaveAddColet();
		public Expeditor (SaveAddColet saveAddColet)
		{
			InitializeComponent ();
            createSave = saveAddColet;
            // Only an empty or missing GUID is replaced, so a record that already has one keeps
            // it.
            if (string.IsNullOrEmpty(saveAddColet.GUID))
            {
                createSave.GUID = Guid.NewGuid().ToString();
            }
        }
        protected override async void OnAppearing()
        {
            // OnAppearing also runs when the user comes back from Destinatar, so these steps
            // repeat each time the page is shown.
            await BindCombox();
            BindError();
            // A non-zero IDMobile means an existing record is being edited, so its saved values
            // are loaded into the controls.
            if (createSave.IDMobile != 0)
            {
                BindEdit();
            }
        }

        public void BindEdit()
        {
            try
            {
                entryNume.Text = createSave.Nume;
                entryTelefon.Text = createSave.Telefon;
                editorAdresa.Text = createSave.Adresa;
                // Only the country is selected here. FirstOrDefault gives null when no country
                // matches TaraID. County and town are selected later, from JudetID and OrasID, in
                // TaraSelectionChanged once their lists are filtered.
                cmbTara.SelectedItem = Constants.ObservableCollectionTariColetarie.Where(rs => rs.Id == createSave.TaraID).FirstOrDefault();
            }
            catch { }
        }

        /// <summary>
        /// OnAppearing waits for this, so the countries are there before BindEdit selects the saved
        /// one.
        /// </summary>
        public async Task BindCombox()
        {
            try
            {
                // The control properties are set through the main thread because they belong to UI
                // elements.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    cmbTara.DisplayMemberPath = "Denumire";
                    cmbJudet.DisplayMemberPath = "Denumire";
                    cmbOras.DisplayMemberPath = "Localitate";
                    // Only the country list gets its source here. The county and town lists stay
                    // empty until a country is picked.
                    cmbTara.DataSource = Constants.ObservableCollectionTariColetarie;
                });
            }
            catch { }
        }

        public void BindError()
        {
            tilNume.ErrorText = AppResources.FieldEmpty;
            tilTelefon.ErrorText = AppResources.FieldEmpty;
            tilAdresa.ErrorText = AppResources.FieldEmpty;
        }

        /// <summary>
        /// Completed and TextChanged apply the same rule, so the error state stays correct whether
        /// the user types or confirms the entry.
        /// </summary>
        private void NumeCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNume.Text))
            {
                tilNume.HasError = false;
            }
            else
            {
                tilNume.HasError = true;
            }
        }
        private void TelefonCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefon.Text))
            {
                tilTelefon.HasError = false;
            }
            else
            {
                tilTelefon.HasError = true;
            }
        }

        private void NumeTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryNume.Text))
            {
                tilNume.HasError = false;
            }
            else
            {
                tilNume.HasError = true;
            }
        }

        private void TelefonTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(entryTelefon.Text))
            {
                tilTelefon.HasError = false;
            }
            else
            {
                tilTelefon.HasError = true;
            }
        }

        /// <summary>
        /// The address has no Completed handler. Only its text changes and Validate update its
        /// error.
        /// </summary>
        private void AdresaTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(editorAdresa.Text))
            {
                tilAdresa.HasError = false;
            }
            else
            {
                tilAdresa.HasError = true;
            }
        }

        private void TaraSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both selections are cleared first, so a county or town from the previous country
                // cannot stay selected under the new one.
                cmbJudet.SelectedIndex = -1;
                cmbOras.SelectedIndex = -1;
                if (cmbTara.SelectedIndex != -1)
                {
                    var taraSelectata = (TariColetarie)cmbTara.SelectedItem;
                    // The county list is filtered by country. For example, picking the country
                    // with Id 3 lists only the counties whose IDTara is 3.
                    cmbJudet.DataSource = Constants.ObservableJudeteColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();

                    // A JudetID of 0 means no county was saved. A positive value is looked up by
                    // ID in the full county collection.
                    if (createSave.JudetID > 0)
                    {
                        cmbJudet.SelectedItem = Constants.ObservableJudeteColetarie.Where(rs => rs.ID == createSave.JudetID).FirstOrDefault();
                    }

                    // Until a county is picked, the town list holds every town of the country, so
                    // the user can choose a town without choosing a county.
                    cmbOras.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDTara == taraSelectata.Id).ToList();

                    if (createSave.OrasID > 0)
                    {
                        cmbOras.SelectedItem = Constants.ObservableLocalitatiColetarie.Where(rs => rs.ID == createSave.OrasID).FirstOrDefault();
                    }

                    tilCountry.HasError = false;

                }
                else
                {
                    // With no country selected, both dependent lists are emptied and the country
                    // field shows its empty-field error.
                    cmbJudet.DataSource = null;
                    cmbOras.DataSource = null;
                    tilCountry.ErrorText = AppResources.Country + " (" + AppResources.empty +")";
                    tilCountry.HasError = true;
                }
            }
            catch
            {
            }
        }
        private void JudetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbJudet.SelectedIndex != -1)
                {
                    var judetSelected = (JudeteColetarie)cmbJudet.SelectedItem;
                    // The town list is narrowed to the county's towns. There is no else branch, so
                    // clearing the county keeps whatever town list is currently shown.
                    cmbOras.DataSource = Constants.ObservableLocalitatiColetarie.Where(rs => rs.IDJudet == judetSelected.ID).ToList();
                }
            }
            catch
            {
            }
        }
        private void OrasSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbOras.SelectedIndex != -1)
            {
                tilTown.HasError = false;
            }
            else
            {
                // The error text is rebuilt each time, because ErrorText is not set for the town
                // field in BindError.
                tilTown.ErrorText = AppResources.Town + " (" + AppResources.empty +")";
                tilTown.HasError = true;
            }
        }
        /// <summary>
        /// Name, phone, country, town and address are required; the county is not. Every field is
        /// checked and flagged, so all errors show at once. The alert and the false result come
        /// only when at least one field is missing.
        /// </summary>
        public async Task<bool> Validate()
        {
            try
            {
                List<string> lista = new List<string>();
                if (string.IsNullOrEmpty(entryNume.Text))
                {
                    lista.Add(AppResources.Name);
                    tilNume.HasError = true;
                }
                else
                {
                    tilNume.HasError = false;
                }
                if (string.IsNullOrEmpty(entryTelefon.Text))
                {
                    lista.Add(AppResources.Phone);
                    tilTelefon.HasError = true;
                }
                else
                {
                    tilTelefon.HasError = false;
                }

                if (cmbTara.SelectedIndex == -1)
                {
                    tilCountry.ErrorText = AppResources.Country + " (" + AppResources.empty + ")";
                    tilCountry.HasError = true;
                    lista.Add(AppResources.Country);
                }
                else
                {
                    tilCountry.HasError = false;
                }
                if (cmbOras.SelectedIndex == -1)
                {
                    // The text under the field uses the City resource, while the alert lists the
                    // field under Town.
                    tilTown.ErrorText = AppResources.City + " (" + AppResources.empty + ")";
                    tilTown.HasError = true;
                    lista.Add(AppResources.Town);
                }
                else
                {
                    tilTown.HasError = false;
                }
                if (string.IsNullOrEmpty(editorAdresa.Text))
                {
                    lista.Add(AppResources.Address);
                    tilAdresa.HasError = true;
                }
                else
                {
                    tilAdresa.HasError = false;
                }

                // For example, if name and address are empty, the message is the Fields text, then
                // "Name, Address", then the notcompleted text.
                if (lista.Count() > 0)
                {
                    var textMessage = AppResources.Fields + " ";
                    for (int i = 0; i < lista.Count(); i++)
                    {
                        // The last item gets no separator after it, so the list never ends with a
                        // comma.
                        if (i == lista.Count() - 1)
                        {
                            textMessage += lista[i];
                        }
                        else
                        {
                            textMessage += lista[i] + ", ";
                        }
                    }
                    textMessage += " " + AppResources.notcompleted;

                    await DisplayAlert(AppResources.Error, textMessage, "OK");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch { return true; }
        }

        /// <summary>
        /// Meant to run only after Validate returns true. The country casts assume a country is
        /// selected; with none, the exception is caught and the fields after it are not copied.
        /// </summary>
        public void CreateData()
        {
            try
            {
                createSave.Nume = entryNume.Text;
                createSave.Telefon = entryTelefon.Text;
                // Both the display name and the Id are stored, so the next page can show the
                // country and BindEdit can reselect it by Id.
                createSave.Tara = ((TariColetarie)cmbTara.SelectedItem).Denumire;
                createSave.TaraID = ((TariColetarie)cmbTara.SelectedItem).Id;
                // County and town are copied only when selected; otherwise the earlier values in
                // createSave are cleared for the county and kept for the town.
                if (cmbJudet.SelectedIndex != -1)
                {
                    createSave.Judet = ((JudeteColetarie)cmbJudet.SelectedItem).Denumire;
                    createSave.JudetID = ((JudeteColetarie)cmbJudet.SelectedItem).ID;
                }
                else
                {
                    createSave.Judet = null;
                    createSave.JudetID = 0;
                }
                if (cmbOras.SelectedIndex != -1)
                {
                    // The town's Localitate text is stored, because the town list displays that
                    // property.
                    createSave.Oras = ((LocalitatiColetarie)cmbOras.SelectedItem).Localitate;
                    createSave.OrasID = ((LocalitatiColetarie)cmbOras.SelectedItem).ID;
                }
                // The address is copied last, so a failure in an earlier cast leaves it unsaved.
                createSave.Adresa = editorAdresa.Text;
            }
            catch { }
        }
        /// <summary>
        /// CreateData runs before the push, so Destinatar gets the current values. When validation
        /// fails, the page stays open with the alert shown.
        /// </summary>
        private async void NextClicked(object sender, EventArgs e)
        {
            try
            {
                if (await Validate())
                {
                    CreateData();
                    // A new Destinatar is created on each valid Next, and it is given the same
                    // createSave object this page edited.
                    await Navigation.PushAsync(new Destinatar(createSave));
                }
            }
            catch { }
        }
    }
}
