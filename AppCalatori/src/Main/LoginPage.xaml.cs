/*
 * Runs the sign-in screen: the user picks one of two account types, enters a code and password,
 * and StartLogin checks connectivity, validates the fields and asks the server for the user. The
 * account type decides which server call is made. The result is kept in the shared
 * Constants.UserData, saved locally, and then the app moves on to SplashPage. Each time the page
 * appears, the locally saved users are deleted first. General errors appear in errorBorder and
 * lblErrorMessage, while field errors are flagged on tilUsername, tilPassword and tilTip, both on
 * submit and as the text changes.
 */
using AppCalatori.Helpers;
using AppCalatori.Resx;
using Plugin.Connectivity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();


            // The order of this list sets what cmbTip.SelectedIndex means in StartLogin: 0 is
            // AppResources.Travel and uses APIAlritec.Login, and 1 is AppResources.Parcel and uses
            // the generic "login" GET call.
            List<string> list = new List<string>()
            {
                AppResources.Travel,AppResources.Parcel

            };

            cmbTip.DataSource = list;
            // Preselecting index 0 means the combo starts with a valid choice, so the
            // SelectedIndex < 0 check in ValidateEntry fires only if the selection is later
            // cleared.
            cmbTip.SelectedIndex = 0;


        }


        protected override async void OnAppearing()
        {
            try
            {
                // Any failure while clearing the stored users is swallowed, so the page still
                // shows.
                await App.dbLocal.DeleteUtilizatoriAsync();
            }
            catch { }
        }

        private void LoginClicked(object sender, EventArgs e)
        {
            StartLogin();
        }


        public async void StartLogin()
        {
            try
            {
                // The offline check runs before validation, so no field errors appear while there
                // is no connection.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    lblErrorMessage.Text = AppResources.NoInternet;
                    errorBorder.IsVisible = true;
                    return;
                }

                errorBorder.IsVisible = false;
                if (ValidateEntry())
                {
                    // Starts from a fresh object so that a second-type login with an empty or
                    // failed reply never keeps the previous user's data.
                    Constants.UserData = new Helpers.Utilizatori();

                    if (cmbTip.SelectedIndex == 0)
                    {
                        Constants.UserData = APIAlritec.Login(entryUsercode.Text, entryPassword.Text);
                    }
                    else
                    {
                        // Both values are percent-escaped into the query. For example, a user code
                        // "a b&c" becomes "a%20b%26c", so spaces or ampersands cannot split the
                        // parameters.
                        Helpers.ServerResult result = APIAlritec.MethodGet("login", "username=" + Uri.EscapeDataString(entryUsercode.Text) + "&password=" + Uri.EscapeDataString(entryPassword.Text));
                        if (!result.IsError && !string.IsNullOrEmpty(result.Result))
                        {
                            // An error reply is found by a case-insensitive search for "eroare"
                            // anywhere in the body and is read as EroareSalvare. Any other body is
                            // read as ResultIDNume.
                            if (result.Result.ToString().ToLower().Contains("eroare"))
                            {
                                EroareSalvare eroare = JsonConvert.DeserializeObject<EroareSalvare>(result.Result);
                                await DisplayAlert(AppResources.Error, eroare.Eroare, "Ok");
                                return;
                            }

                            ResultIDNume res = JsonConvert.DeserializeObject<ResultIDNume>(result.Result);
                            Constants.UserData.UserID = res.ID;
                            Constants.UserData.UserName = res.Nume;
                            Constants.UserData.UserCode = entryUsercode.Text;
                            Constants.UserData.Password = entryPassword.Text;
                        }

                    }


                    // Stores the selected account type on the user, whichever login path filled
                    // it.
                    Constants.UserData.Tip = cmbTip.SelectedIndex;

                    // UserID > 0 is the only success test for both paths. A zero or negative ID
                    // shows the sign-in error instead of saving and navigating.
                    if (Constants.UserData.UserID > 0)
                    {

                        await App.dbLocal.SaveUtilizatoriAsync(Constants.UserData);
                        await Navigation.PushAsync(new SplashPage(true));

                    }
                    else
                    {

                        lblErrorMessage.Text = AppResources.SignInError + "Datele de conectare sunt invalide sau serverul este indisponibil.";

                        errorBorder.IsVisible = true;
                    }



                }

            }
            catch (Exception ex)
            {

                lblErrorMessage.Text = AppResources.UnknownError;

                errorBorder.IsVisible = true;

            }

        }

        private void UsernameCompleted(object sender, EventArgs e)
        {

            entryPassword.Focus();
        }

        private void PasswordCompleted(object sender, EventArgs e)
        {
            StartLogin();


        }

        /// <summary>
        /// Clears the previous username and password flags and the error banner, then flags each
        /// empty field again. It returns true only when neither field is flagged, and false on any
        /// exception.
        /// </summary>
        public bool ValidateEntry()
        {
            try
            {

                tilUsername.HasError = false;
                tilPassword.HasError = false;

                errorBorder.IsVisible = false;

                if (cmbTip.SelectedIndex < 0)
                {
                    tilTip.ErrorText = AppResources.NoConnectionType;
                    tilTip.HasError = true;

                }

                if (string.IsNullOrEmpty(entryUsercode.Text))
                {
                    tilUsername.ErrorText = AppResources.UsernameNotSet;
                    tilUsername.HasError = true;

                }



                if (string.IsNullOrEmpty(entryPassword.Text))
                {
                    tilPassword.ErrorText = AppResources.PasswordNotSet;
                    tilPassword.HasError = true;



                }

                if (errorBorder.IsVisible || tilUsername.HasError || tilPassword.HasError)
                {
                    return false;
                }

                return true;


            }
            catch (Exception e)
            {

                return false;

            }

        }

        /// <summary>
        /// Re-checks on every keystroke, so the username flag clears as soon as text appears and
        /// returns when the field is emptied.
        /// </summary>
        private void ChangeUsername(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(entryUsercode.Text))
            {
                tilUsername.ErrorText = AppResources.UsernameNotSet;
                tilUsername.HasError = true;

            }
            else
            {
                tilUsername.HasError = false;
            }
        }

        /// <summary>
        /// Same live check as ChangeUsername, applied to the password field.
        /// </summary>
        private void ChangePassword(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(entryPassword.Text))
            {
                tilPassword.ErrorText = AppResources.PasswordNotSet;
                tilPassword.HasError = true;



            }
            else
            {
                tilPassword.HasError = false;
            }
        }

        private void TipSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
        }
    }
}
