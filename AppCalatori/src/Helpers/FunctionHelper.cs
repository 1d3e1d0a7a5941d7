/*
 * Helpers for a ticketing and parcel app. They ask for camera, storage and location permissions,
 * read the paired printer, and download station lists and parcel reference lists into the local
 * databases. They also build Zebra ZPL label text for parcel labels and receipts. Results go to
 * static fields on Constants rather than return values, so callers read Constants after awaiting
 * these methods. The download and lookup methods catch their own exceptions. The label builders
 * return a temp file path, or null when they fail.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.SfAutoComplete.XForms;
using SdkApi.Core;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace AppCalatori.Helpers
{
    /// <summary>
    /// Stateless static helpers apart from the shared geocoder field; every method writes its
    /// results into Constants, the local databases or a temp file.
    /// </summary>
    class FunctionHelper
    {
        /// <summary>
        /// Shared geocoder, replaced with a new instance on each address lookup in GetLocationData.
        /// </summary>
        static Geocoder geoCoder = new Geocoder();

        /// <summary>
        /// Checks the camera permission first and shows the system request only when it is not
        /// already granted. Returns true only if the final status is Granted.
        /// </summary>
        public static async Task<bool> RequestPermissionCamera()
        {
            try
            {
                // Waits 100 ms before checking, while the storage and location requests wait 1000
                // ms.
                await Task.Delay(100);
                var permissionCamera = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (permissionCamera != PermissionStatus.Granted)
                {
                    // RequestPermissionsAsync returns a dictionary keyed by permission, so the
                    // camera entry is read back out of it.
                    permissionCamera = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera))[Permission.Camera];
                }
                if (permissionCamera != PermissionStatus.Granted)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the permission plugin counts as not granted.
                return false;
            }
        }

        /// <summary>
        /// Same check-then-request flow as the camera permission, but for storage, and with a
        /// one-second initial delay.
        /// </summary>
        public static async Task<bool> RequestGalleryPermission()
        {
            try
            {
                await Task.Delay(1000);
                var permissionStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (permissionStorage != PermissionStatus.Granted)
                {
                    permissionStorage = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];
                }
                if (permissionStorage != PermissionStatus.Granted)
                {
                    return false;
                }
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Same check-then-request flow for location while the app is in use. GetLocationData calls
        /// this first and stops if it returns false.
        /// </summary>
        public static async Task<bool> RequestLocationPermission()
        {
            try
            {
                await Task.Delay(1000);
                var permissionLocation = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (permissionLocation != PermissionStatus.Granted)
                {
                    permissionLocation = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse))[Permission.LocationWhenInUse];
                }
                if (permissionLocation != PermissionStatus.Granted)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the printer through the platform IFileHelper service and stores its address and
        /// name in Constants.BluetoothDevicesData.
        /// </summary>
        public static void GetPrinters()
        {
            try
            {
                // Replaced before parsing, so an error reply or a failure leaves an empty
                // BluetoothDevicesClass rather than the previous printer.
                Constants.BluetoothDevicesData = new BluetoothDevicesClass();
                // The reply is '^'-separated, for example "X^00:11:22^Printer1" gives address
                // "00:11:22" and name "Printer1"; a first part of "ERR" means no printer.
                var partiImprimanta = DependencyService.Get<IFileHelper>().GetPrinter().Split('^');
                if (partiImprimanta != null && partiImprimanta[0] != "ERR")
                {
                    foreach (var oneData in partiImprimanta)
                    {
                        // Each pass writes the same two parts, so the loop count does not change
                        // the result. A reply with fewer than three parts throws here, and the
                        // exception is swallowed.
                        Constants.BluetoothDevicesData.Address = partiImprimanta[1];
                        Constants.BluetoothDevicesData.Name = partiImprimanta[2];
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Downloads coach stations for every country in Constants.ListTari, saves them locally and
        /// puts them in Constants.ListLocalitati, where a station already listed is replaced.
        /// </summary>
        public static async Task GetLocalitati()
        {
            try
            {
                string adresaServiciu = "https://booking.example/csp/booking/webServices.WebAPI.interface.cls";
                var endpoint = new EndpointAddress(adresaServiciu);
                // Transport mode makes the binding use HTTPS. The maximum sizes let a large
                // station DataSet arrive in one message.
                var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                {
                    Name = "basicHttpBinding",
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = 2147483647
                };

                // The same 30-second limit applies to opening the channel, sending and receiving.
                var timeout = new TimeSpan(0, 0, 30);
                binding.SendTimeout = timeout;
                binding.OpenTimeout = timeout;
                binding.ReceiveTimeout = timeout;
                // The progress counter starts at 0 and rises by one for each station row read,
                // across all countries.
                Constants.DataProgressDefault = new ProgressCreator { Actual = 0, Max = 840 };
                // Stored stations are loaded once, before any download, and are used only to look
                // up existing IDMobile values.
                var localitatiLocal = await App.dbLocal.GetLocalitati();
                var client = new interfaceSoapClient(binding, endpoint);
                foreach (var oneData in Constants.ListTari)
                {
                    // Each country has its own try, so a failing request or a bad row ends only
                    // that country's rows and the loop moves to the next country.
                    try
                    {
                        // One SOAP call per country. The first table of the returned DataSet holds
                        // one row per station.
                        DataSet dataResult = client.coachStationsList(oneData, "USERNAME_PLACEHOLDER", "PASSWORD_PLACEHOLDER");
                        if (dataResult != null)
                        {
                            DataTable tableLocalitati = dataResult.Tables[0];
                            foreach (DataRow one in tableLocalitati.Rows)
                            {
                                Constants.DataProgressDefault.Actual++;
                                var createLocatie = new Localitati();
                                // Columns are read by position: 0 is the numeric station ID, 2 the
                                // city and 3 the station name.
                                createLocatie.City = one.ItemArray[2].ToString();
                                if (one.ItemArray[3].ToString() != null)
                                {
                                    createLocatie.coachStation = one.ItemArray[3].ToString();
                                }
                                createLocatie.Country = oneData;
                                // Unboxes column 0 as long, which throws if the column holds
                                // another numeric type.
                                createLocatie.LocalitateID = (long)one.ItemArray[0];
                                // Display key of city and station, for example City "Cluj" and
                                // station "Nord" give "Cluj/Nord".
                                createLocatie.CityStation = createLocatie.City + "/" + createLocatie.coachStation;
                                // Copies the IDMobile of the stored station with the same
                                // LocalitateID, so the record passed to SaveLocalitati carries the
                                // stored local key.
                                if (localitatiLocal != null)
                                {
                                    var localitateSalvata = localitatiLocal.FirstOrDefault(rs => rs.LocalitateID == createLocatie.LocalitateID);
                                    if (localitateSalvata != null)
                                    {
                                        createLocatie.IDMobile = localitateSalvata.IDMobile;
                                    }
                                }
                                // A station downloaded again replaces its earlier entry in the list.
                                Constants.ListLocalitati.RemoveAll(rs => rs.LocalitateID == createLocatie.LocalitateID);
                                Constants.ListLocalitati.Add(createLocatie);
                                // Each row is saved as soon as it is read, so an exception later
                                // in the same country keeps the rows already saved.
                                await App.dbLocal.SaveLocalitati(createLocatie);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Fills Constants.LocationGeolocator with the current position and, when available,
        /// street, town and country. Returns true once a position is read, even if no address is
        /// found.
        /// </summary>
        public static async Task<bool> GetLocationData()
        {
            try
            {
                // Cleared first, so every false return leaves an empty LocationData behind.
                Constants.LocationGeolocator = new LocationData();
                if (!await RequestLocationPermission())
                {
                    return false;
                }
                var locator = CrossGeolocator.Current;
                // Fails without asking for a position when location services are off or not
                // present.
                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    locator.DesiredAccuracy = 50;
                    // DesiredAccuracy is in metres. The position request gives up after 5 seconds
                    // and throws, which the catch turns into false.
                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                    if (position != null)
                    {
                        Constants.LocationGeolocator = new LocationData
                        {
                            Timestamp = position.Timestamp.ToString(),
                            Latitude = position.Latitude,
                            Longitude = position.Longitude,
                        };
                        var cultureInfo = new CultureInfo("en");
                        // ToString follows the current culture, so a value such as "46,77" becomes
                        // "46.77" and is parsed with the "en" culture, giving 46.77.
                        double latitude = (double)(double.Parse(position.Latitude.ToString().Replace(",", "."), cultureInfo));
                        double longitude = (double)(double.Parse(position.Longitude.ToString().Replace(",", "."), cultureInfo));
                        geoCoder = new Geocoder();
                        var position1 = new Position(latitude, longitude);
                        var possibleAddresses = await geoCoder.GetAddressesForPositionAsync(position1);
                        if (possibleAddresses.FirstOrDefault() != null)
                        {
                            // Newlines become commas, so a multi-line address splits into parts.
                            // For example "Str. A 1\nCluj\nRomania" gives three parts: street,
                            // city and country. A longer address reads parts 1 to 3 and skips the
                            // first.
                            // A shorter one leaves the street, town and country unset.
                            var partiAdresa = possibleAddresses.FirstOrDefault().Replace("\n", ", ").Split(',');
                            if (partiAdresa.Count() == 3)
                            {
                                Constants.LocationGeolocator.Strada = partiAdresa[0];
                                Constants.LocationGeolocator.Localitate = partiAdresa[1];
                                Constants.LocationGeolocator.Tara = partiAdresa[2];
                            }
                            else if (partiAdresa.Count() > 3)
                            {
                                Constants.LocationGeolocator.Strada = partiAdresa[1];
                                Constants.LocationGeolocator.Localitate = partiAdresa[2];
                                Constants.LocationGeolocator.Tara = partiAdresa[3];
                            }
                        }
                        // True is returned even when reverse geocoding finds no address, leaving
                        // the address fields unset.
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                // On any exception, partial coordinates are discarded.
                Constants.LocationGeolocator = new LocationData();
                return false;
            }
        }

        /// <summary>
        /// Refreshes six parcel reference lists: countries, counties, localities, vehicles, drivers
        /// and ticket firms. Each list is merged into the local database and then reloaded into its
        /// Constants collection.
        /// </summary>
        public static async Task GetDataColete()
        {
            try
            {
                // All six GET requests run one after another before any response is processed.
                var tariResult = APIAlritec.MethodGet("tari");
                var judeteResult = APIAlritec.MethodGet("judete");
                var localitatiResult = APIAlritec.MethodGet("localitati");
                var autoResult = APIAlritec.MethodGet("auto");
                var soferiResult = APIAlritec.MethodGet("soferi");
                var firmabiletResult = APIAlritec.MethodGet("firmabilet");
                // Each list is handled only when its request succeeded and returned a body. Its
                // own try keeps a bad payload from blocking the other lists.
                if (!tariResult.IsError && tariResult.Result != null)
                {
                    try
                    {
                        var tariData = JsonConvert.DeserializeObject<TariColetarieClassMain>(tariResult.Result);
                        var tariLocal = await App.databaseLocal.GetTariColetarie();
                        // For each item from the server, the IDMobile of the stored row with the
                        // same Id is copied onto the new record before saving it.
                        foreach (var oneData in tariData.Children)
                        {
                            var createTari = new TariColetarie();
                            var tariLocal1 = tariLocal.Where(rs => rs.Id == oneData.Id).FirstOrDefault();
                            if (tariLocal1 != null)
                            {
                                createTari.IDMobile = tariLocal1.IDMobile;
                            }
                            createTari.Id = oneData.Id;
                            createTari.Denumire = oneData.Denumire;
                            await App.databaseLocal.SaveTariColetarie(createTari);
                        }
                        // The collection is reloaded from the database after all saves, so it also
                        // keeps stored rows that the server no longer returned.
                        Constants.ObservableCollectionTariColetarie = await App.databaseLocal.GetTariColetarie();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (!judeteResult.IsError && judeteResult.Result != null)
                {
                    try
                    {
                        var judeteData = JsonConvert.DeserializeObject<JudeteColetarieClassMain>(judeteResult.Result);
                        var judeteLocal = await App.databaseLocal.GetJudeteColetarie();
                        foreach (var oneData in judeteData.Children)
                        {
                            var createJudet = new JudeteColetarie();
                            var judeteLocal1 = judeteLocal.Where(rs => rs.ID == oneData.Id).FirstOrDefault();
                            if (judeteLocal1 != null)
                            {
                                createJudet.IDMobile = judeteLocal1.IDMobile;
                            }
                            createJudet.ID = oneData.Id;
                            createJudet.IDTara = oneData.IDTara;
                            createJudet.Denumire = oneData.Denumire;
                            await App.databaseLocal.SaveJudeteColetarie(createJudet);
                        }
                        Constants.ObservableJudeteColetarie = await App.databaseLocal.GetJudeteColetarie();
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (!localitatiResult.IsError && localitatiResult.Result != null)
                {
                    try
                    {
                        var localitatiData = JsonConvert.DeserializeObject<LocalitatiColetarieClassMain>(localitatiResult.Result);
                        var localitatiColetarieLocal = await App.databaseLocal.GetLocalitatiColetarie();
                        foreach (var oneData in localitatiData.Children)
                        {
                            var createLocalitateColetarie = new LocalitatiColetarie();
                            var localitateColetarieLocal = localitatiColetarieLocal.Where(rs => rs.ID == oneData.ID).FirstOrDefault();
                            if (localitateColetarieLocal != null)
                            {
                                createLocalitateColetarie.IDMobile = localitateColetarieLocal.IDMobile;
                            }
                            createLocalitateColetarie.ID = oneData.ID;
                            createLocalitateColetarie.IDTara = oneData.IDTara;
                            createLocalitateColetarie.IDJudet = oneData.IDJudet;
                            createLocalitateColetarie.Localitate = oneData.Localitate;
                            await App.databaseLocal.SaveLocalitatiColetarie(createLocalitateColetarie);
                        }
                        Constants.ObservableLocalitatiColetarie = await App.databaseLocal.GetLocalitatiColetarie();
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (!autoResult.IsError && autoResult.Result != null)
                {
                    try
                    {
                        var autoData = JsonConvert.DeserializeObject<AutoColetarieClassMain>(autoResult.Result);
                        var autoLocal = await App.databaseLocal.GetAutoColetarie();
                        foreach (var oneData in autoData.Children)
                        {
                            var createAuto = new AutoColetarie();
                            var autoLocal1 = autoLocal.Where(rs => rs.IDAuto == oneData.IDAuto).FirstOrDefault();
                            if (autoLocal1 != null)
                            {
                                createAuto.IDMobile = autoLocal1.IDMobile;
                            }
                            createAuto.IDAuto = oneData.IDAuto;
                            // Plate numbers are trimmed only when present. An empty or null value
                            // leaves the field at its default.
                            if(!string.IsNullOrEmpty(oneData.NrInmatriculare))
                            {
                                createAuto.NrInmatriculare = oneData.NrInmatriculare.Trim();
                            }
                            await App.databaseLocal.SaveAutoColetarie(createAuto);
                        }
                        Constants.ObservableAutoColetarie = await App.databaseLocal.GetAutoColetarie();
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (!soferiResult.IsError && soferiResult.Result != null)
                {
                    try
                    {
                        var soferiData = JsonConvert.DeserializeObject<SoferColetarieClassMain>(soferiResult.Result);
                        var soferiLocal = await App.databaseLocal.GetSoferColetarie();
                        foreach (var oneData in soferiData.Children)
                        {
                            var createSofer = new SoferColetarie();
                            var soferiLocal1 = soferiLocal.Where(rs => rs.IDSofer == oneData.IDSofer).FirstOrDefault();
                            if (soferiLocal1 != null)
                            {
                                createSofer.IDMobile = soferiLocal1.IDMobile;
                            }
                            createSofer.IDSofer = oneData.IDSofer;
                            if (!string.IsNullOrEmpty(oneData.NumeSofer))
                            {
                                // Driver names are trimmed the same way as plate numbers.
                                createSofer.NumeSofer = oneData.NumeSofer.Trim();
                            }
                            await App.databaseLocal.SaveSoferColetarie(createSofer);
                        }
                        Constants.ObservableSoferiColetarie = await App.databaseLocal.GetSoferColetarie();
                    }
                    catch (Exception ex)
                    {
                    }
                }

                if (!firmabiletResult.IsError && firmabiletResult.Result != null)
                {
                    try
                    {
                        // The firm list is read with the same container type as the countries
                        // list, taking its Id and Denumire fields.
                        var tariData = JsonConvert.DeserializeObject<TariColetarieClassMain>(firmabiletResult.Result);
                        var tariLocal = await App.databaseLocal.GetFirmaColet();
                        foreach (var oneData in tariData.Children)
                        {
                            var createTari = new FirmaColet();
                            var tariLocal1 = tariLocal.Where(rs => rs.ID == oneData.Id).FirstOrDefault();
                            if (tariLocal1 != null)
                            {
                                createTari.IDMobile = tariLocal1.IDMobile;
                            }
                            createTari.ID = oneData.Id;
                            createTari.Denumire = oneData.Denumire;
                            await App.databaseLocal.SaveFirmaColet(createTari);
                        }
                        Constants.ObservableCollectionFirmaColet = await App.databaseLocal.GetFirmaColet();
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Builds one ZPL label per barcode in barcodeList.CoduribaraFix and writes all of them
        /// into a single temp file. Returns the file's full path, or null if the file step fails.
        /// </summary>
        public static async Task<string> CreateAWBZPL(PrinterLanguage printerLanguage, AWBInfo barcodeList, SaveAddColet createSave)
        {
            try
            {
                // The fixed file name, opened with FileMode.Create, means each call overwrites the
                // file from the previous label or receipt.
                string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TEST_ZEBRA.LBL");
                using (var tempFileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create))
                {
                    const string labelWidth = "400";
                    var textZPL = "";
                    // The weight rows for this parcel are matched to barcodes by position: barcode
                    // i prints grutateBuc[i].
                    var grutateBuc = await App.databaseLocal.GetGrutatiByColet(createSave.ID);
                    // Each pass emits a complete ^XA...^XZ label. If a pass throws, the loop goes
                    // on to the next barcode, and the text already added for the failed label
                    // stays in the output.
                    for (int i = 0; i < barcodeList.CoduribaraFix.Count(); i++)
                    {
                        try
                        {
                            // ^MMT selects tear-off mode, ^PW400 sets the print width in dots,
                            // ^LL0959 the label length and ^LS0 no label shift.
                            textZPL += "^XA";
                            textZPL += "^MMT";
                            textZPL += "^PW" + labelWidth;
                            textZPL += "^LL0959";
                            textZPL += "^LS0";

                            // ^FT sets the baseline position in dots and ^A0N the font size. ^FH\
                            // enables backslash hex escapes inside the ^FD data that follows.
                            textZPL += "^FT20,158^A0N,25,24^FH\\^FD" + createSave.Firma + "^FS";
                            textZPL += "^FT20,189^A0N,25,24^FH\\^FDValoare: " + barcodeList.Suma + barcodeList.Monedaplata + "^FS";
                            // ^BY sets the barcode module width and height, and ^BCN prints Code
                            // 128 with the text line below. The ">;" prefix starts Code 128 subset
                            // C.
                            textZPL += "^BY3,3,65^FT48,96^BCN,,Y,N";
                            textZPL += "^FD>;" + barcodeList.CoduribaraFix[i] + "^FS";

                            textZPL += "^FT144,228^A0N,28,28^FB112,1,0,C^FH\\^FDExpeditor^FS";
                            textZPL += "^FT20,257^A0N,25,24^FH\\^FDNume: " + createSave.Nume + "^FS";
                            textZPL += "^FT20,288^A0N,25,24^FH\\^FDTelefon: " + createSave.Telefon + "^FS";
                            textZPL += "^FT20,318^A0N,25,24^FH\\^FDTara: " + createSave.Tara + "^FS";
                            textZPL += "^FT20,348^A0N,25,24^FH\\^FDJudet: " + createSave.Judet + "^FS";
                            textZPL += "^FT20,378^A0N,25,24^FH\\^FDOras: " + createSave.Oras + "^FS";

                            if (!string.IsNullOrEmpty(createSave.Adresa))
                            {
                                // Long addresses are split at 30 characters: a 45-character
                                // address prints its first 30 after "Adresa:" and the remaining 15
                                // on the next line, 31 dots lower.
                                if (createSave.Adresa.Length > 30)
                                {
                                    textZPL += "^FT20,408^A0N,25,24^FH\\^FDAdresa: " + createSave.Adresa.Substring(0, 30).ToString() + "^FS";
                                    textZPL += "^FT20,439^A0N,25,24^FH\\^FD" + createSave.Adresa.Substring(30, createSave.Adresa.Length - 30).ToString() + "^FS";
                                }
                                else
                                {
                                    textZPL += "^FT20,408^A0N,25,24^FH\\^FDAdresa: " + createSave.Adresa + "^FS";
                                }
                            }
                            // ^GB with zero height draws a 360-dot horizontal rule, and here marks
                            // the end of the header.
                            textZPL += "^FO20,200^GB360,0,1^FS";

                            textZPL += "^FT140,478^A0N,28,28^FB120,1,0,C^FH\\^FDDestinatar^FS";
                            textZPL += "^FT20,507^A0N,25,24^FH\\^FDNume: " + createSave.NumeDestinatar + "^FS";
                            textZPL += "^FT20,538^A0N,25,24^FH\\^FDTelefon: " + createSave.TelefonDestinatar + "^FS";
                            textZPL += "^FT20,569^A0N,25,24^FH\\^FDTara: " + createSave.TaraDestinatar + "^FS";
                            textZPL += "^FT20,600^A0N,25,24^FH\\^FDJudet: " + createSave.JudetDestinatar + "^FS";
                            textZPL += "^FT20,633^A0N,26,24^FH\\^FDOras: " + createSave.OrasDestinatar + "^FS";

                            if (!string.IsNullOrEmpty(createSave.AdresaDestinatar))
                            {
                                if (createSave.AdresaDestinatar.Length > 30)
                                {
                                    textZPL += "^FT20,664^A0N,25,24^FH\\^FDAdresa: " + createSave.AdresaDestinatar.Substring(0, 30).ToString() + "^FS";
                                    textZPL += "^FT20,695^A0N,25,24^FH\\^FD" + createSave.AdresaDestinatar.Substring(30, createSave.AdresaDestinatar.Length - 30).ToString() + "^FS";
                                }
                                else
                                {
                                    textZPL += "^FT20,664^A0N,25,24^FH\\^FDAdresa: " + createSave.AdresaDestinatar + "^FS";
                                }
                            }
                            textZPL += "^FO20,447^GB360,0,1^FS";

                            textZPL += "^FO20,703^GB360,0,1^FS";

                            textZPL += "^FT162,732^A0N,28,28^FB77,1,0,C^FH\\^FDDetalii^FS";
                            textZPL += "^FT20,752^A0N,25,24^FH\\^FDContinut: " + createSave.Continut + "^FS";
                            textZPL += "^FT20,783^A0N,25,24^FH\\^FDTip: " + createSave.Tip + "^FS";
                            textZPL += "^FT20,814^A0N,25,24^FH\\^FDBucati: " + createSave.Bucati.ToString() + "^FS";
                            // Throws when there are fewer weight rows than barcodes, which
                            // abandons the rest of this label.
                            textZPL += "^FT20,845^A0N,25,24^FH\\^FDGreutate: " + grutateBuc[i].Cantitate.ToString() + " kg^FS";
                            // The barcode is printed again at the bottom of the label.
                            textZPL += "^BY3,3,65^FT48,924^BCN,,Y,N";
                            textZPL += "^FD>;" + barcodeList.CoduribaraFix[i] + "^FS";
                            // ^PQ1 prints one copy, and ^XZ closes this label's format.
                            textZPL += "^PQ1,0,1,Y^XZ";
                        }
                        catch
                        {

                        }
                    }
                    // The text is written as UTF-8, so diacritics in names or addresses take more
                    // than one byte each.
                    var octetiZPL = Encoding.UTF8.GetBytes(textZPL);
                    tempFileStream.Write(octetiZPL, 0, octetiZPL.Length);
                    tempFileStream.Flush();
                }
                // Read after the using block has closed the stream, so the file is complete when
                // the path is returned.
                System.IO.FileInfo file1 = new System.IO.FileInfo(tempFilePath);
                string filePath = file1.FullName;
                return filePath;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a single receipt label covering all barcodes of the parcel and writes it to the
        /// same temp file used for labels. Returns its full path, or null on failure.
        /// </summary>
        public static async Task<string> CreateZPLChitanta(PrinterLanguage printerLanguage, AWBInfo barcodeList, SaveAddColet createSave)
        {
            try
            {
                string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TEST_ZEBRA.LBL");
                using (var tempFileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create))
                {
                    const string labelWidth = "400";
                    var textZPL = "";
                    var grutateBuc = await App.databaseLocal.GetGrutatiByColet(createSave.ID);
                    try
                    {
                        textZPL += "^XA";
                        textZPL += "^MMT";
                        textZPL += "^PW" + labelWidth;

                        // Label length grows with the barcode count: one barcode keeps 1039 dots,
                        // while three give 1039 + 3 × 22 = 1105.
                        int offset = 1039;
                        if (barcodeList.CoduribaraFix.Count() > 1)
                        {
                            offset += barcodeList.CoduribaraFix.Count() * 22;
                        }
                        textZPL += "^LL" + offset.ToString();
                        textZPL += "^LS0";

                        // The header holds the firm, title, series, receipt number and amount with
                        // currency, above a 2-dot rule at y 182.
                        textZPL += "^FT16,80^A0N,25,24^FH\\^FD" + createSave.Firma + "^FS";
                        textZPL += "^FT147,49^A0N,28,28^FH\\^FDCHITANA^FS";
                        textZPL += "^FT16,111^A0N,25,24^FH\\^FDSerie: " + barcodeList.Serie + " ^FS";
                        textZPL += "^FT16,143^A0N,25,24^FH\\^FDNumar: " + barcodeList.Chitanta + " ^FS";
                        textZPL += "^FT17,175^A0N,25,24^FH\\^FDValoare: " + barcodeList.Suma + " " + barcodeList.Monedaplata + " ^FS";

                        textZPL += "^FO20,182^GB360,0,2^FS";


                        // Recipient fields are added before sender fields, but their y positions
                        // (470 and up against 215 and up) print them below the sender.
                        textZPL += "^FT140,470^A0N,28,28^FB120,1,0,C^FH\\^FDDestinatar^FS";
                        textZPL += "^FT20,501^A0N,25,24^FH\\^FDNume: " + createSave.NumeDestinatar + " ^FS";
                        textZPL += "^FT20,531^A0N,25,24^FH\\^FDTelefon: " + createSave.TelefonDestinatar + " ^FS";
                        textZPL += "^FT20,562^A0N,25,24^FH\\^FDTara: " + createSave.TaraDestinatar + " ^FS";
                        textZPL += "^FT20,593^A0N,25,24^FH\\^FDJudet: " + createSave.JudetDestinatar + " ^FS";
                        textZPL += "^FT20,624^A0N,25,24^FH\\^FDOras: " + createSave.OrasDestinatar + " ^FS";
                        if (!string.IsNullOrEmpty(createSave.AdresaDestinatar))
                        {
                            if (createSave.AdresaDestinatar.Length > 30)
                            {
                                textZPL += "^FT20,654^A0N,25,24^FH\\^FDAdresa: " + createSave.AdresaDestinatar.Substring(0, 30).ToString() + "^FS";
                                textZPL += "^FT20,685^A0N,25,24^FH\\^FD" + createSave.AdresaDestinatar.Substring(30, createSave.AdresaDestinatar.Length - 30).ToString() + "^FS";
                            }
                            else
                            {
                                textZPL += "^FT20,654^A0N,25,24^FH\\^FDAdresa: " + createSave.AdresaDestinatar + "^FS";
                            }
                        }

                        textZPL += "^FT144,215^A0N,28,28^FB112,1,0,C^FH\\^FDExpeditor^FS";
                        textZPL += "^FT20,246^A0N,25,24^FH\\^FDNume: " + createSave.Nume + " ^FS";
                        textZPL += "^FT20,277^A0N,25,24^FH\\^FDTelefon: " + createSave.Telefon + " ^FS";
                        textZPL += "^FT20,308^A0N,25,24^FH\\^FDTara: " + createSave.Tara + " ^FS";
                        textZPL += "^FT20,339^A0N,25,24^FH\\^FDJudet: " + createSave.Judet + " ^FS";
                        textZPL += "^FT20,370^A0N,25,24^FH\\^FDOras: " + createSave.Oras + " ^FS";
                        if (!string.IsNullOrEmpty(createSave.Adresa))
                        {
                            if (createSave.Adresa.Length > 30)
                            {
                                textZPL += "^FT20,401^A0N,25,24^FH\\^FDAdresa: " + createSave.Adresa.Substring(0, 30).ToString() + "^FS";
                                textZPL += "^FT20,432^A0N,25,24^FH\\^FD" + createSave.Adresa.Substring(30, createSave.Adresa.Length - 30).ToString() + "^FS";
                            }
                            else
                            {
                                textZPL += "^FT20,401^A0N,25,24^FH\\^FDAdresa: " + createSave.Adresa + "^FS";
                            }
                        }
                        textZPL += "^FO20,439^GB360,0,2^FS";

                        textZPL += "^FO20,693^GB360,0,2^FS";


                        textZPL += "^FT161,723^A0N,28,28^FB77,1,0,C^FH\\^FDDetalii^FS";
                        textZPL += "^FT20,754^A0N,25,24^FH\\^FDContinut: " + createSave.Continut + "^FS";
                        textZPL += "^FT20,784^A0N,25,24^FH\\^FDTip: " + createSave.Tip + "^FS";
                        textZPL += "^FT20,813^A0N,25,24^FH\\^FDBucati:  " + createSave.Bucati.ToString() + " ^FS";

                        // All piece weights go into one text field that is broken into new fields
                        // at fixed points. Pieces 1–4 sit at y 843, 5–10 at y 874 and the rest at
                        // y 905.
                        textZPL += "^FT20,843^A0N,25,24^FH\\^FDGreutate:";
                        for (int i = 0; i < barcodeList.CoduribaraFix.Count(); i++)
                        {
                            if (i != barcodeList.CoduribaraFix.Count() - 1)
                            {
                                // Every weight but the last is followed by ", ". For example
                                // weights 2, 3 and 1 print "1: 2, 2: 3, 3: 1 kg".
                                textZPL += (i + 1).ToString() + ": " + grutateBuc[i].Cantitate.ToString() + ", ";
                            }
                            else
                            {
                                textZPL += (i + 1).ToString() + ": " + grutateBuc[i].Cantitate.ToString() + " ";
                            }
                            // After the 4th and 10th weight the field is closed and a new one
                            // opened on the next line, so with exactly 4 or 10 pieces the "kg"
                            // suffix lands alone on the next line.
                            if (i == 3)
                            {
                                textZPL += "^FS";
                                textZPL += "^FT20,874^A0N,25,24^FH\\^FD";
                            }
                            if (i == 9)
                            {
                                textZPL += "^FS";
                                textZPL += "^FT20,905^A0N,25,24^FH\\^FD";
                            }
                        }
                        // Closes whichever weight field is open at that point.
                        textZPL += "kg^FS";

                        // One AWB line per barcode, showing the code and barcodeList.Data,
                        // starting at y 931 and moving down 25 dots each time. Three barcodes
                        // print at 931, 956 and 981.
                        var offset2 = 931;
                        for (int i = 0; i < barcodeList.CoduribaraFix.Count(); i++)
                        {
                            textZPL += "^FT16," + offset2.ToString() + "^A0N,25,24^FH\\^FDAWB " + (i + 1).ToString() + ": " + barcodeList.CoduribaraFix[i] + "/" + barcodeList.Data + "^FS";
                            offset2 = offset2 + 25;
                        }

                        // If anything above throws, the catch keeps the text built so far, and
                        // that text is still written to the file without ^XZ.
                        textZPL += "^PQ1,0,1,Y^XZ";
                    }
                    catch
                    {

                    }
             

                    var octetiZPL = Encoding.UTF8.GetBytes(textZPL);
                    tempFileStream.Write(octetiZPL, 0, octetiZPL.Length);
                    tempFileStream.Flush();
                }
                System.IO.FileInfo file1 = new System.IO.FileInfo(tempFilePath);
                string filePath = file1.FullName;
                return filePath;
            }
            catch (Exception e)
            {
                // Null tells the caller no receipt file is available.
                return null;
            }
        }
    }
}
