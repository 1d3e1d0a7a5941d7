/*
 * Holds the app's shared state in static fields that any code can read and replace directly:
 * device, user and location objects, cached lists, scan state and a chosen date, all created once
 * when the class is first touched. The ObservableCollection fields raise change notifications, so
 * views bound to them refresh when items are added or removed. AdresaServer is the one method; it
 * rewrites a server address from an environment setting and uses none of the static fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppCalatori.Helpers
{
    /// <summary>
    /// Every member is static and reached through the class name, so creating an instance gives
    /// access to nothing extra.
    /// </summary>
    class Constants
    {
        public Constants()
        {
        }

        public static BluetoothDevicesClass BluetoothDevicesData = new BluetoothDevicesClass();
        public static Utilizatori UserData = new Utilizatori();
        public static LocationData LocationGeolocator = new LocationData();

        public static List<Localitati> ListLocalitati = new List<Localitati>();
        public static ObservableCollection<FoaieParcurs> foiObservableCollection = new ObservableCollection<FoaieParcurs>();

        public static ObservableCollection<Linie> ListLinie = new ObservableCollection<Linie>();
        public static List<Ticket> ListTickets = new List<Ticket>();

        public static ProgressCreator DataProgressDefault = new ProgressCreator();
        public static ParametriiBarCodeScan BarcodeScanned = new ParametriiBarCodeScan();

        //Pentru Scanarea coletelor

        

        public static List<string> ListTari = new List<string>
      {
        "Albania","Anglia","Austria","Belgia","Cehia","Corsica","Danemarca","Franta",
        "Germania","Grecia","Irlanda","Italia","Olanda","Romania","Spania","Suedia"
      };

        public static ObservableCollection<TariColetarie> ObservableCollectionTariColetarie = new ObservableCollection<TariColetarie>();
        public static ObservableCollection<JudeteColetarie> ObservableJudeteColetarie = new ObservableCollection<JudeteColetarie>();
        public static ObservableCollection<LocalitatiColetarie> ObservableLocalitatiColetarie = new ObservableCollection<LocalitatiColetarie>();

        public static ObservableCollection<AutoColetarie> ObservableAutoColetarie = new ObservableCollection<AutoColetarie>();
        public static ObservableCollection<SoferColetarie> ObservableSoferiColetarie = new ObservableCollection<SoferColetarie>();
        /// <summary>
        /// Starts false at each app start; it is a plain static bool with no locking around it.
        /// </summary>
        public static bool ContinueScanning = false;
        public static DateColete DateIntrare = new DateColete();

        public static ObservableCollection<DateColete> ObservableCollectionDateColete = new ObservableCollection<DateColete>();
        public static ObservableCollection<FirmaColet> ObservableCollectionFirmaColet = new ObservableCollection<FirmaColet>();
        public static ObservableCollection<SaveAddColet> ObservableSaveAddColet = new ObservableCollection<SaveAddColet>();
        public static ObservableCollection<PredareColet> ObservablePredareColet = new ObservableCollection<PredareColet>();

        public static ObservableCollection<string> ScannedBarcode = new ObservableCollection<string>();
        public static ObservableCollection<Soferi> ObservableSoferi = new ObservableCollection<Soferi>();
        /// <summary>
        /// Captured once in UTC when the type initializes, so it keeps that moment until some code
        /// assigns a new value.
        /// </summary>
        public static DateTime SelectedDateTime = DateTime.UtcNow;

        /// <summary>
        /// The APPCALATORI_SERVER setting (for example "http://127.0.0.1:5080;https://127.0.0.1:5443")
        /// points every server address at another machine: the entry with the address's scheme
        /// replaces its scheme, host and port, and the path and query stay. Without the setting the
        /// address is returned as written.
        /// </summary>
        public static string AdresaServer(string adresa)
        {
            // Read on every call, so a changed setting applies from the next call on.
            var setare = Environment.GetEnvironmentVariable("APPCALATORI_SERVER");
            if (string.IsNullOrEmpty(setare))
            {
                return adresa;
            }
            // Precondition once the setting exists: adresa must contain "://", or IndexOf gives -1
            // and Substring throws ArgumentOutOfRangeException.
            var schema = adresa.Substring(0, adresa.IndexOf("://"));
            var server = setare.Split(';').Select(rs => rs.Trim().TrimEnd('/')).FirstOrDefault(rs => rs.StartsWith(schema + "://"));
            if (server == null)
            {
                return adresa;
            }
            var cale = adresa.IndexOf('/', schema.Length + 3);
            return server + (cale < 0 ? "/" : adresa.Substring(cale));
        }
    }
}
