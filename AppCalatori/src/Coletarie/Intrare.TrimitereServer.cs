/*
 * Sends one scanned parcel record to the server, records the outcome locally, and wires the page's
 * named XAML controls. TrimiteDateColet form-encodes the record and posts it to the entry or exit
 * endpoint. It then stamps the record with the server ID or 0 and a hex colour, adds it to the
 * shared Constants.ObservableCollectionDateColete and saves it to App.databaseLocal, so failed
 * sends are kept alongside successful ones. A toast reports the outcome on the three handled
 * paths.
 */
namespace AppCalatori.Coletarie
{
    using Acr.UserDialogs;
    using AppCalatori.Helpers;
    using AppCalatori.Resx;
    using Newtonsoft.Json;
    using System;
    using System.Drawing;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class Intrare : ContentPage
    {
        /// <summary>
        /// Loads the page's XAML and then looks up each named control. The lookups must follow
        /// LoadFromXaml because the names exist only after the markup has been parsed.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml((global::Xamarin.Forms.ContentPage)this, typeof(global::AppCalatori.Coletarie.Intrare));
            lblTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblTitle");
            cmbTara = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfAutoComplete.XForms.SfAutoComplete>(this, "cmbTara");
            cmbLocalitate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfAutoComplete.XForms.SfAutoComplete>(this, "cmbLocalitate");
            cmbAuto = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfAutoComplete.XForms.SfAutoComplete>(this, "cmbAuto");
            cmbSofer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.SfAutoComplete.XForms.SfAutoComplete>(this, "cmbSofer");
            entryBarcode = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entryBarcode");
            errorBorder = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Border.SfBorder>(this, "errorBorder");
            lblEroare = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblEroare");
            listCodeScanned = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView>(this, "listCodeScanned");
        }

        private async Task TrimiteDateColet(DateColete dateColet)
        {
            try
            {
                // Builds a form-style body. Only the three text fields are escaped, and null ones
                // are sent as empty values, so a barcode "A B&C" goes out as "codbara=A%20B%26C"
                // and cannot break the key=value pairs. The event time uses a 24-hour clock with
                // no time zone.
                string parametri = "idauto=" + dateColet.IDAuto.ToString()
                    + "&dataeveniment=" + dateColet.DataOra.ToString("yyyy-MM-dd HH:mm:ss")
                    + "&idoperator=" + dateColet.IDOperator.ToString()
                    + "&idlocalitate=" + dateColet.IDLocalitate.ToString()
                    + "&idsofer=" + dateColet.IDSofer.ToString()
                    + "&codbara=" + Uri.EscapeDataString(dateColet.CodBare ?? string.Empty)
                    + "&username=" + Uri.EscapeDataString(dateColet.Username ?? string.Empty)
                    + "&password=" + Uri.EscapeDataString(dateColet.Password ?? string.Empty);

                ServerResult rezultat = new ServerResult();
                // IsIntrare selects the endpoint, "intrare" or "iesire"; the parameters are
                // identical for both.
                if (dateColet.IsIntrare)
                {
                    rezultat = APIAlritec.MethodPost("intrare", parametri);
                }
                else
                {
                    rezultat = APIAlritec.MethodPost("iesire", parametri);
                }

                // Only an error with an empty body is treated as a failed send here. An error that
                // still carries a body falls through to the JSON parse below.
                if (rezultat.IsError && string.IsNullOrEmpty(rezultat.Result))
                {
                    // IDServer 0 with the red colour marks the record as not confirmed by the
                    // server. It is still added to the list and saved so it is kept.
                    dateColet.IDServer = 0;
                    dateColet.Culoare = "#C70039";
                    Constants.ObservableCollectionDateColete.Add(dateColet);
                    await App.databaseLocal.SaveDateColete(dateColet);

                    ToastConfig toastLocal = new ToastConfig(AppResources.SendServerErrorDataLocal);
                    toastLocal.BackgroundColor = (System.Drawing.Color)Xamarin.Forms.Color.FromHex("#e5383b");
                    toastLocal.Position = ToastPosition.Top;
                    toastLocal.MessageTextColor = (System.Drawing.Color)Xamarin.Forms.Color.FromHex("#660708");
                    toastLocal.Duration = TimeSpan.FromSeconds(5);
                    UserDialogs.Instance.Toast(toastLocal);
                    return;
                }

                try
                {
                    // The body must deserialise to ResultID. A body that fails to parse throws
                    // into the catch below, where the record is stored as failed.
                    dateColet.IDServer = JsonConvert.DeserializeObject<ResultID>(rezultat.Result).ID;
                    dateColet.Culoare = "#618264";
                    Constants.ObservableCollectionDateColete.Add(dateColet);
                    await App.databaseLocal.SaveDateColete(dateColet);

                    ToastConfig toastSucces = new ToastConfig(AppResources.SendSuccessfully);
                    toastSucces.BackgroundColor = (System.Drawing.Color)Xamarin.Forms.Color.FromHex("#d2fbd0");
                    toastSucces.Position = ToastPosition.Top;
                    toastSucces.MessageTextColor = (System.Drawing.Color)Xamarin.Forms.Color.FromHex("#0d5f07");
                    toastSucces.Duration = TimeSpan.FromSeconds(5);
                    UserDialogs.Instance.Toast(toastSucces);
                }
                catch (Exception)
                {
                    dateColet.IDServer = 0;
                    dateColet.Culoare = "#C70039";
                    // Removing before adding keeps the record in the list only once, even when the
                    // exception came after the Add above, for example from the save or the toast.
                    Constants.ObservableCollectionDateColete.Remove(dateColet);
                    Constants.ObservableCollectionDateColete.Add(dateColet);
                    await App.databaseLocal.SaveDateColete(dateColet);

                    ToastConfig toastEroare = new ToastConfig(AppResources.SendServerError);
                    toastEroare.BackgroundColor = (System.Drawing.Color)Xamarin.Forms.Color.FromHex("#e5383b");
                    toastEroare.Position = ToastPosition.Top;
                    toastEroare.MessageTextColor = (System.Drawing.Color)Xamarin.Forms.Color.FromHex("#660708");
                    toastEroare.Duration = TimeSpan.FromSeconds(5);
                    UserDialogs.Instance.Toast(toastEroare);
                }
            }
            catch (Exception)
            {
                // Marks the record as unsent in memory only. Unlike the other paths, it is neither
                // added to the list nor saved here, and no toast is shown.
                dateColet.IDServer = 0;
                dateColet.Culoare = "#C70039";
            }
        }
    }
}
