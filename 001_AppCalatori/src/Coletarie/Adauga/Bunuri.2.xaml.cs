using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AppCalatori.Manager.Entitati;
using AppCalatori.Resx;
using AppCalatori.Sabloane;
using AppCalatori.Utilitati;
using Dorvator.Utilitare.Managers.StringCalc;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie.Adauga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bunuri : ContentPage
    {
        #region - Campuri -

        private readonly PreluareFirmeCalatoriei _preluareFirme;

        #endregion

        #region - Constructor -

        public Bunuri()
        {
            InitializeComponent();

            _preluareFirme = new PreluareFirmeCalatoriei();
        }

        #endregion

        #region - Metode private - Handler events -

        #region - Page events -

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await PreluareFirme();
                await PreluareMoneda();
                await PreluareTipMarfa();
                
                // Runs only after the three combo boxes are filled, so a stored draft for the
                // goods list fills just the content editor. A null list or null text leaves the
                // editor as it is.
                var listaAsteptare = await App.BazaDate.Listari.PreluareTipListaAsync((int)Persistenta.TipLista.BagajeMarfuri);

                if (listaAsteptare == null)
                    return;
                
                if (listaAsteptare.Text != null)
                    editorContinut.Text = listaAsteptare.Text;
            }
            catch (Exception ex)
            {
                // Failures are reported and not rethrown. An exception escaping an async void
                // handler would otherwise bring down the app.
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        protected override void OnDisappearing()
        {
             base.OnDisappearing();
        }

        #endregion

        #region - Biluttoane events -

        private async void PrintClicked(object sender, EventArgs e)
        {
            try
            {
                string continutEditor = editorContinut.Text;
                int? idPersonalAutentificat = App.CurrentUser.Id;

                // Printing goes ahead only when the same validation used by Save passes. The
                // weight is cast from the control's value, and the currency text is converted to a
                // double first.
                if (!await VerificariDate.VerificaDateBagajeMarfuriAsync(new Listari(), idPersonalAutentificat, (int)Persistenta.TipLista.BagajeMarfuri, continutEditor, cmbTip.Text, (double)entryGreutate.Value, Utile.ConvertireInDouble(cmbMoneda.Text)))
                    return;

                Printare printare = new Printare();

                // The thermal print model is sent with every reference field set to null. Only the
                // goods collection type passed below selects what gets printed.
                ColetariiColeteInregistrareTermica listaInregistrariColeteSiSenatura = new ColetariiColeteInregistrareTermica
                {
                        SauExpediere = null,
                        Eticheta = new EtichetaColetarieColetaInregistrareTermica
                        {
                            ListCUIDuplicate = null,
                    },
                     SerieSauSiruri = null,
                     SenaturaOriginal = null,
                     SenaturiDuplicate = null
                };

                await printare.PrinteazaMarfaInregsitrareTermica(null, listaInregistrariColeteSiSenatura, (int)Colectari.BagajeMarfuri);
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            try
            {
                // This is awaited before validation, so it always runs, even when the entry is
                // then rejected.
                await MeniuSabloaneVizuale.FunctieSave();
                
                string continutEditor = editorContinut.Text;
                int? idPersonalAutentificat = App.CurrentUser.Id;

                bool validareInregistrare = await VerificariDate.VerificaDateBagajeMarfuriAsync(new Listari(), idPersonalAutentificat, (int)Persistenta.TipLista.BagajeMarfuri, continutEditor, cmbTip.Text, (double)entryGreutate.Value, Utile.ConvertireInDouble(cmbMoneda.Text));

                if (!validareInregistrare)
                    return;

                // The page closes only after validation succeeds. A failed validation keeps the
                // user here with their input.
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private async void RenuntaClicked(object sender, EventArgs e)
        {
            try
            {
                // Asks for confirmation only when company, currency or content holds a value.
                // Pieces, weight and type are not checked.
                if (cmbFirma.Text != null || cmbMoneda.Text != null || editorContinut.Text != null)
                    await MeniuSabloaneVizuale.FunctieRenuntare(async () => { await Navigation.PopAsync(); });
                else
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private async void BackClicked(object sender, EventArgs e)
        {
            try
            {
                // Same leave rule as Cancel. Both buttons pop the page only through the
                // confirmation callback when data is present.
                if (cmbFirma.Text != null || cmbMoneda.Text != null || editorContinut.Text != null)
                    await MeniuSabloaneVizuale.FunctieRenuntare(async () => { await Navigation.PopAsync(); });
                else
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        #endregion

        private async void MonedaSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            try
            {
                if (e.Value?.ToString() == AppResources.Other)
                {
                    string result = await App.DisplayPrompt(AppResources.Currency, AppResources.InsertCurrency, $"{AppResources.Insert}...");

                    if (!string.IsNullOrEmpty(result))
                    {
                        // The typed currency text is evaluated as an expression. The selection
                        // stays only when the result parses as a double. Otherwise the combo goes
                        // back to the Select placeholder and its text is cleared.
                        StringCalculator calculator = new StringCalculator();
                        var valueCalculated = calculator.Execute(result);

                        if (!double.TryParse(valueCalculated, out double outValue))
                        {
                            cmbMoneda.SelectedItem = AppResources.Select;
                            cmbMoneda.Text = null;
                        }
                    }
                    else
                    {
                        // An empty or cancelled prompt resets the currency combo the same way as a
                        // non-numeric result.
                        cmbMoneda.SelectedItem = AppResources.Select;
                        cmbMoneda.Text = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private async void FirmaSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            try
            {
                if (e.Value?.ToString() == AppResources.Other)
                {
                    // Typed text replaces the combo text. An empty or cancelled prompt resets the
                    // combo to the Select placeholder.
                    string result = await App.DisplayPromptInutCompanie();

                    if (!string.IsNullOrEmpty(result))
                        cmbFirma.Text = result;
                    else
                    {
                        cmbFirma.SelectedItem = AppResources.Select;
                        cmbFirma.Text = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private async void TipSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            try
            {
                if (e.Value?.ToString() == AppResources.Other)
                {
                    // Same rule as the company prompt: typed text becomes the type, and an empty
                    // answer resets to Select.
                    string result = await App.DisplayPromptInutTipMarfa();

                    if (!string.IsNullOrEmpty(result))
                        cmbTip.Text = result;
                    else
                    {
                        cmbTip.SelectedItem = AppResources.Select;
                        cmbTip.Text = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private void ContinutTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                StringBuilder continut = new StringBuilder(editorContinut.Text);
                int count = 0;

                if (!string.IsNullOrEmpty(editorContinut.Text))
                {
                    // Counts characters one by one. The text is reassigned only when this count
                    // differs from Length. When Text is null, count 0 never equals null, so Text
                    // is set to an empty string, because a StringBuilder built from null is empty.
                    unchecked
                    {
                        foreach (var _ in editorContinut.Text)
                        {
                            count = count + 1;
                        }
                    }
                }

                if (!count.Equals(editorContinut.Text?.Length))
                    editorContinut.Text = continut.ToString();
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        private void GreutateValueChanged(object sender, ValueEventArgs e)
        {
            try
            {
                // Both numeric controls share this handler. Any change to pieces or weight resets
                // the weight maximum to 15, matching the pieces control declared in XAML.
                entryGreutate.Maximum = 15;
            }
            catch (Exception ex)
            {
                Utile.TrimiteExceptieInRaport(ex);
            }
        }

        #endregion

        #region - Metode private - Handler date -

        private async Task PreluareFirme()
        {
            var lstDenFirme = await _preluareFirme.PreluareDenFirmeAsync();

            cmbFirma.ItemsSource = lstDenFirme;
            cmbFirma.FontFamily = "Montserrat-Medium";
            // "Other" goes into the autocomplete items, not ItemsSource. Choosing it opens the
            // custom-entry prompt in the selection handlers.
            cmbFirma.AutoCompleteCollectionItems.Add(AppResources.Other);
            cmbFirma.DropDownCloseTapAlreadySelectedItem = true;
            // Set after ItemsSource so the combo shows the Select placeholder. The selection
            // handlers reset to this same value.
            cmbFirma.SelectedItem = AppResources.Select;
        }

        private async Task PreluareMoneda()
        {
            List<string> lstMonede = new List<string>();
            // With internet the currency list is fetched online. Without it an offline list is
            // used, so the combo is never left without a source.
            if (await Utile.PreluareInternetAsync())
                lstMonede = await Utile.PreluareMonedaAnafAsync();
            else
                lstMonede = Utile.PreluareMonedaOffline();

            cmbMoneda.ItemsSource = lstMonede;
            cmbMoneda.FontFamily = "Montserrat-Medium";
            cmbMoneda.AutoCompleteCollectionItems.Add(AppResources.Other);
            cmbMoneda.DropDownCloseTapAlreadySelectedItem = true;
            // The selection handler compares against AppResources.Other, so a localized list must
            // keep these resource strings identical.
            cmbMoneda.SelectedItem = AppResources.Select;
        }

        private async Task PreluareTipMarfa()
        {
            var lstTipMarfa = await Utile.PreluareTipColetareAsync();

            cmbTip.ItemsSource = lstTipMarfa;
            cmbTip.FontFamily = "Montserrat-Medium";
            cmbTip.AutoCompleteCollectionItems.Add(AppResources.Other);
            cmbTip.DropDownCloseTapAlreadySelectedItem = true;
            cmbTip.SelectedItem = AppResources.Select;
        }


        #endregion
    }
}
