/*
 * Main menu of the parcel-collection section. The constructor labels the page with the user's name
 * in capitals and the app version, and every appearance asks for camera and gallery permissions.
 * Buttons open the other section pages, reload server data, clear the section's local tables or
 * log out, and their exceptions are caught and dropped.
 */
using AppCalatori.Helpers;
using AppCalatori.Main;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuColetarie : ContentPage
    {
        public MenuColetarie()
        {
            InitializeComponent();

            // For example, user name "ana" and version "1.2" give "ANA (1.2)". UserData and its
            // UserName must be non-null here, or the constructor throws.
            lblNume.Text = Constants.UserData.UserName.ToUpper() + " (" + DependencyService.Get<IFileHelper>().GetVersion() + ")";
        }

        protected override void OnAppearing()
        {
            // This runs again whenever a pushed page is popped back to this one, so the permission
            // requests repeat.
            GetPermissions();
        }

        private async void GetServerDataClicked(object sender, EventArgs e)
        {
            await FunctionHelper.GetDataColete();
        }

        private void DeleteDatabase(object sender, EventArgs e)
        {
            try
            {
                DeleteLocalDB();

            }
            catch
            {

            }
        }

        private async void LogOut(object sender, EventArgs e)
        {
            try
            {
                // DeleteLocalDB is async void, so its table deletions carry on while the user rows
                // are deleted and the login page is set.
                DeleteLocalDB();
                await App.databaseLocal.DeleteUtilizatoriAsync();
                // A new MainPage drops this menu and every page above it, so Back cannot return
                // here.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            catch
            {

            }
        }

        public async void DeleteLocalDB()
        {
            try
            {
                // Tables are cleared one after another, and a throw skips the rest.
                await App.databaseLocal.DeleteAllJudeteColetarie();
                await App.databaseLocal.DeleteAllLocalitatiColetarie();
                await App.databaseLocal.DeleteAllAutoColetarie();
                await App.databaseLocal.DeleteAllSoferColetarie();
                await App.databaseLocal.DeleteAllSaveAddColet();
                await App.databaseLocal.DeleteAllGreutateAWB();
            }
            catch (Exception)
            {
            }
        }

        private async void IntrareClicked(object sender, EventArgs e)
        {
            try
            {
                // IntrareClicked and IesireClicked open the same page type, differing only in this
                // flag: true here, false there.
                await Navigation.PushAsync(new Intrare(true));
            }
            catch (Exception)
            {
            }

        }

        private async void IesireClicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Intrare(false));
            }
            catch (Exception)
            {
            }
        }

        private async void AdaugaClicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Adauga.ListColeteAdaugate());
            }
            catch (Exception)
            {
            }
        }

        private async void DeliveryClicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Predare());
            }
            catch (Exception)
            {
            }
        }

        private async void GetPermissions()
        {
            // Gallery permission is asked only after the camera request completes.
            await FunctionHelper.RequestPermissionCamera();

            await FunctionHelper.RequestGalleryPermission();
        }

        async void OpenCompanySite(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync("https://vendor.example/");
            }
            catch
            {

            }
        }
    }
}
