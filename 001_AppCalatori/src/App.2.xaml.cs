using System.Globalization;
using System.Threading;
using AppCalatori.Loginn;
using AppCalatori.Logout;
using AppCalatori.Meniu;
using AppCalatori.Resx;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace AppCalatori
{
    public partial class App : Application
    {
        /// <summary>
        /// Culture is set after the XAML resources load, and only for the current thread.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // Number and date formatting on this thread follow Romanian conventions.
            // CurrentUICulture is left unchanged.
            CultureInfo culture = new CultureInfo("ro-RO");
            Thread.CurrentThread.CurrentCulture = culture;
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
