/*
 * Starts the app by registering the Syncfusion license, loading the XAML, switching the current
 * thread to Romanian culture and showing a splash page inside a navigation page. It also hands out
 * one shared local database, created on first request in the app's local data folder.
 */
using AppCalatori.Helpers;
using AppCalatori.Main;
using AppCalatori.Resx;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace AppCalatori
{
    public partial class App : Application
    {

        #region Public Static Variables
        /// <summary>
        /// Stays null until databaseLocal is first read, which assigns it.
        /// </summary>
        public static DataBase dbLocal;
        #endregion

        #region Constructors
        public App()
        {
            try
            {
                Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

                InitializeComponent();

                CultureInfo culture = new CultureInfo("ro-RO");
                // Only the formatting culture (dates, numbers) of the current thread changes here;
                // the UI culture is left as it was.
                Thread.CurrentThread.CurrentCulture = culture;

                // Wrapping the splash page in a NavigationPage gives it a navigation stack to push
                // further pages onto.
                MainPage = new NavigationPage(new SplashPage(false));
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Database Local
        public static DataBase databaseLocal
        {
            get
            {
                // Creating the database only on first access means each later read reuses the same
                // instance.
                if (dbLocal == null)
                {
                    dbLocal = new DataBase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalatoriSmart.db"));
                }
                return dbLocal;
            }
        }
        #endregion

        #region Override Methods
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
        #endregion
    }
}
