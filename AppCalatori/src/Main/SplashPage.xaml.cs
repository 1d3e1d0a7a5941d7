/*
 * Chooses the app's first real page after start-up. With isLogin false, MakeLogin reloads the
 * saved user, revalidates it with the server when a connection exists, and routes by Tip:
 * FoiParcursPage for 0, MenuColetarie otherwise. With isLogin true, Constants.UserData is taken as
 * already set, and only the data that page needs is loaded before routing. Every path ends by
 * replacing Application.Current.MainPage, and an exception sends the user to LoginPage.
 */
using System;
using System.Threading.Tasks;
using AppCalatori.Coletarie;
using AppCalatori.Helpers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        /// <summary>
        /// Set once by the constructor and read in OnAppearing to choose between restoring a stored
        /// session and continuing the one already in Constants.UserData.
        /// </summary>
        private bool isLogin;
        public SplashPage(bool IsLogin)
        {
            InitializeComponent();
            this.isLogin = IsLogin;
            
        }

        protected override async void OnAppearing()
        {
            try
            {
                if (isLogin == false)
                {
                    // MakeLogin is async void and is not awaited, so OnAppearing returns at once
                    // and errors inside it go to its own catch, not the one below.
                    MakeLogin();                    
                }
                else
                {
                    if (Constants.UserData.Tip == 0)
                    {
                        // Task.Run moves the locality load off the UI thread, and awaiting it
                        // keeps the navigation below from happening before the data is ready.
                        await Task.Run(async() => {
                            await FunctionHelper.GetLocalitati();
                        });
                        Application.Current.MainPage = new NavigationPage(new FoiParcursPage());
                    }
                    else
                    {
                        await Task.Run(async() => {
                            Constants.ListLocalitati = await App.dbLocal.GetLocalitati();
                        });
                        // A Tip other than 0 also needs parcel data, which is fetched before
                        // MenuColetarie is shown.
                        await FunctionHelper.GetDataColete();
                        Application.Current.MainPage = new NavigationPage(new MenuColetarie());
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }

        public async void MakeLogin()
        {
            try
            {
                // A null here means no user is saved locally, which leads to LoginPage at the end.
                Constants.UserData = await App.databaseLocal.GetUtilizator();
                if (Constants.UserData != null)
                {
                    // Localities are loaded before the connectivity check, so the offline branch
                    // also has them.
                    await Task.Run(async() => {
                        Constants.ListLocalitati = await App.dbLocal.GetLocalitati();
                    });
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        if (Constants.UserData.Tip == 0)
                        {
                            // UserData becomes whatever Login returns: the server's user, an empty
                            // object on a failed reply, or null after an exception. In the null
                            // case, setting Tip throws and the catch shows LoginPage. Tip is
                            // written back to 0 so the routing below still picks FoiParcursPage.
                            Constants.UserData = APIAlritec.Login(Constants.UserData.UserCode, Constants.UserData.Password);
                            Constants.UserData.Tip = 0;
                        }
                        else
                        {
                            // Credentials go as escaped query values through MethodGet. A failed
                            // or empty reply skips the block and keeps the saved UserID, so the
                            // check below then relies on the stored value.
                            var reslogin = APIAlritec.MethodGet("login", "username=" + Uri.EscapeDataString(Constants.UserData.UserCode) + "&password=" + Uri.EscapeDataString(Constants.UserData.Password));
                            if (reslogin.IsError == false && !string.IsNullOrEmpty(reslogin.Result))
                            {
                                // A reply containing "eroare" in any letter case is read as an
                                // EroareSalvare; its message is shown and the user is sent to
                                // LoginPage.
                                if (reslogin.Result.ToString().ToLower().Contains("eroare"))
                                {
                                    var eroareLogin = JsonConvert.DeserializeObject<EroareSalvare>(reslogin.Result);
                                    await DisplayAlert(Resx.AppResources.Error, eroareLogin.Eroare, "Ok");
                                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                                    return;
                                }
                                reslogin.Result.Split('^');
                                // Otherwise the reply must parse as a ResultIDNume; its ID and
                                // Nume overwrite the saved ones, and Tip is fixed at 1.
                                var rezultatLogin = JsonConvert.DeserializeObject<ResultIDNume>(reslogin.Result);
                                Constants.UserData.UserID = rezultatLogin.ID;
                                Constants.UserData.UserName = rezultatLogin.Nume;
                                Constants.UserData.Tip = 1;
                                await Task.Run(async() => {
                                    Constants.ListLocalitati = await App.dbLocal.GetLocalitati();
                                });
                            }                            
                        }
                        // Only a positive UserID counts as logged in; zero or a negative value
                        // goes to LoginPage.
                        if (Constants.UserData.UserID > 0)
                        {
                            if (Constants.UserData.Tip == 0)
                            {
                                Application.Current.MainPage = new NavigationPage(new FoiParcursPage());
                            }
                            else
                            {
                                await FunctionHelper.GetDataColete();
                                Application.Current.MainPage = new NavigationPage(new MenuColetarie());
                            }
                            // The refreshed user is saved only after MainPage is set. If saving
                            // fails, the catch still replaces the new page with LoginPage.
                            await App.dbLocal.SaveUtilizatoriAsync(Constants.UserData);
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new LoginPage());
                        }
                    }
                    else
                    {
                        // Offline, the saved user is used as it is and routed by its stored Tip,
                        // without revalidation and without GetDataColete.
                        if (Constants.UserData.Tip == 0)
                        {
                            Application.Current.MainPage = new NavigationPage(new FoiParcursPage());
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new MenuColetarie());
                        }
                    }
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }        
    }
}
