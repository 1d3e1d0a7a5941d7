/*
 * Handles the save and clear buttons of a parcel entry page. Saving first validates, copies the
 * form into createSave through CreateData, and posts sender, recipient and shipment fields with
 * the stored user code and password to the "awb" endpoint. It then keeps the returned ID on
 * createSave. On success the user may choose to print; on failure the server's error text is
 * shown. Clearing resets the form controls and replaces createSave with a new SaveAddColet, so the
 * next save starts empty.
 */
using AppCalatori.Helpers;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie
{
    public partial class AdaugaColet : ContentPage
    {
        private async void SaveClicked(object sender, EventArgs e)
        {
            try
            {
                // When validation fails nothing is sent and this method shows no message of its
                // own.
                if (await ValidateData())
                {
                    // This must run before the body is built, because every field below is read
                    // from createSave.
                    CreateData();

                    // Bucati and Greutate are turned to text with ToString(); the other values are
                    // appended exactly as stored.
                    string data = "username=" + Constants.UserData.UserCode 
                        + "&password=" + Constants.UserData.Password 
                        + "&expnume=" + createSave.Nume 
                        + "&expadresa=" + createSave.Adresa 
                        + "&exptelefon=" + createSave.Telefon
                        + "&exptara=" + createSave.Tara 
                        + "&expjudet=" + createSave.Judet 
                        + "&exporas=" + createSave.Oras 
                        + "&destnume=" + createSave.NumeDestinatar
                        + "&destadresa=" + createSave.AdresaDestinatar
                        + "&desttelefon=" + createSave.TelefonDestinatar 
                        + "&desttara=" + createSave.TaraDestinatar
                        + "&destjudet=" + createSave.JudetDestinatar
                        + "&destoras=" + createSave.OrasDestinatar
                        + "&tiptrimitere=" + createSave.Tip 
                        + "&bucati=" + createSave.Bucati.ToString()
                        + "&greutate=" + createSave.Greutate.ToString()
                        + "&continut=" + createSave.Continut
                        + "&firmabilet=" + createSave.Firma 
                        + "&monedaplata=" + createSave.Moneda;

                    ServerResult result = new ServerResult();
                    result = APIAlritec.MethodPost("awb", data);
                    // Success needs both a clear error flag and a non-empty body; an error-free
                    // empty response goes to the else branch.
                    if (result.IsError == false && string.IsNullOrEmpty(result.Result) == false)
                    {
                        var saveResult = JsonConvert.DeserializeObject<ResultID>(result.Result);
                        createSave.ID = saveResult.ID;
                        // DisplayAlert returns true only for the accept button, labelled Print, so
                        // printing happens only when the user picks it.
                        if (await DisplayAlert(Resx.AppResources.Success, Resx.AppResources.Success, Resx.AppResources.Print, "Close"))
                        {
                            PrintAction();
                        }
                    }
                    else
                    {
                        // This branch expects the response body to be JSON matching EroareSalvare.
                        var saveResult = JsonConvert.DeserializeObject<EroareSalvare>(result.Result);
                        await DisplayAlert(Resx.AppResources.Error, saveResult.Eroare, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures during the save, including JSON parsing, are shown with both the
                // message and the stack trace.
                await DisplayAlert(Resx.AppResources.Error, ex.Message + " -- " + ex.StackTrace, "OK");
            }
        }
        public void CleanData()
        {
            try
            {
                //expeditor
                entryNume.Text = null;
                entryTelefon.Text = null;
                // An index of -1 leaves a Picker with no selection.
                cmbTara.SelectedIndex = -1;
                cmbJudet.SelectedIndex = -1;
                cmbOras.SelectedIndex = -1;
                editorAdresa.Text = null;

                //Destinatar
                entryNumeDestinatar.Text = null;
                entryTelefonDestinatar.Text = null;
                cmbTaraDestinatar.SelectedIndex = -1;
                cmbJudetDestinatar.SelectedIndex = -1;
                cmbOrasDestinatar.SelectedIndex = -1;
                editorAdresaDestinatar.Text = null;

                //awb
                editorContinut.Text = null;
                // Piece count and weight go back to zero rather than to an empty value.
                entryBucati.Value = 0;
                entryGreutate.Value = 0;

                cmbTip.SelectedIndex = -1;
                cmbMoneda.SelectedIndex = -1;
                cmbFirma.SelectedIndex = -1;

                //Createsave
                createSave = new SaveAddColet();
            }
            catch (Exception)
            {
                return;
            }

        }
        private void CleanClicked(object sender, EventArgs e)
        {
            CleanData();
        }

        public async void PrintAction()
        {
        }
        private void PrintClicked(object sender, EventArgs e)
        {
            PrintAction();
        }
    }
}
