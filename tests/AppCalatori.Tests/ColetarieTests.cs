/*
 * Tests for the parcel side: its menu actions, incoming and outgoing barcode scans, printed
 * reports, and hand-over of codes to the server. Each script logs in through Logare, which picks
 * the parcel type, and fills in country, locality, car and driver through Alegeri before scanning.
 * Server failures are simulated by nulling lists in Date under its Gate lock and restored by
 * assigning new empty lists. Checks cover the phone's tables, the server's Scans and Handovers,
 * and the printer output.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Server;
using Xunit;

namespace AppCalatori.Tests
{
    /// <summary>The Parcel side's menu, incoming and outgoing scans, and hand-over.</summary>
    public class ColetarieTests
    {
        /// <summary>
        /// Picking type 1 switches the login to the parcel side.
        /// </summary>
        internal static readonly string[] Logare = { "pick cmbTip 1", "type entryUsercode george", "type entryPassword colet2024", "tap @LoginClicked" };
        /// <summary>
        /// Chooses the first entry in each of the four selectors that must be set before any scan.
        /// </summary>
        internal static readonly string[] Alegeri = { "pick cmbTara 0", "pick cmbLocalitate 0", "pick cmbAuto 0", "pick cmbSofer 0" };

        /// <summary>
        /// Each argument is either a string array or a single string, and they are flattened in
        /// order; any other argument type throws on the cast.
        /// </summary>
        internal static string[] Comenzi(params object[] parti) =>
            parti.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

        [Fact]
        public async Task StergereSiReimprospatare_ListeleRevinDinServer()
        {
            await using var telefon = await Telefon.Porneste();
            var db = telefon.BazaDeDate();
            // Seeds a parcel dated today in UTC, with one weight entry, so the clear has something
            // to remove.
            await db.SaveSaveAddColet(new Helpers.SaveAddColet { GUID = "g1", ID = 7, CreateDate = DateTime.UtcNow.Date });
            await db.SaveGreutateAWB(new Helpers.GreutateAWB { IDColet = 7, Cantitate = 2 });

            // The data is cleared, then refreshed from the server, and the vendor site is then
            // opened in the browser.
            var ecran = telefon.Ruleaza(Comenzi(Logare, "tap @DeleteDatabase", "tap @GetServerDataClicked", "tap @OpenCompanySite"));

            Assert.Contains("[browser] https://vendor.example/", ecran);
            // The clear took the day's parcels and their weights; the refresh brought the lists back.
            Assert.Empty(await db.GetSaveAddColet(DateTime.UtcNow));
            Assert.Empty(await db.GetGrutatiByColet(7));
            // After the refresh, the county and car lists match the server's counts exactly.
            Assert.Equal(telefon.Date.Counties.Count, (await db.GetJudeteColetarie()).Count);
            Assert.Equal(telefon.Date.Cars.Count, (await db.GetAutoColetarie()).Count);
        }

        [Fact]
        public async Task Intrare_CodurileScrisaScanateSiContinuuAjungLaServerSiSeTiparesc()
        {
            await using var telefon = await Telefon.Porneste();

            // The first AddToList runs before anything is chosen, so it fails; then four codes are
            // added: one typed, one single scan, and two in continuous mode until back.
            var ecran = telefon.Ruleaza(Comenzi(Logare, "tap @IntrareClicked", "tap @AddToList", Alegeri,
                "type entryBarcode 50000101", "tap @AddToList", "tap @ScanClicked", "scan 50000102",
                "tap @ScanContinuClicked", "scan 777", "scan 778", "back", "tap @PrintClicked", "tap @PrintClicked"));

            // The message lists every missing field, including the empty barcode.
            Assert.Contains("Nu ați selectat: Țara Localitate Mașina Șofer Cod de bare", ecran);
            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.Contains("listCodeScanned: SfListView 4 items", ultimul);
            Assert.Contains("Popescu Ion | Romania | Sibiu | 778", ultimul);
            // The server receives the incoming codes in the order they were entered.
            Assert.Equal(new[] { "50000101", "50000102", "777", "778" }, telefon.Date.Scans.Where(s => s.Incoming).Select(s => s.Code));
            var zpl = telefon.Imprimanta();
            // Printed twice: the printer's link is free again after the first.
            Assert.Equal(2, zpl.Split("Raport intrare").Length - 1);
            Assert.Contains("Cod bare: 778^FS", zpl);
            // 4/4 is the count line for the four codes.
            Assert.Contains("4/4^FS", zpl);
            Assert.Contains("SB-11-PBX - Popescu Ion", zpl);
        }

        [Fact]
        public async Task Predare_TrimiteCodurileStergeUnulSiGolesteLista()
        {
            await using var telefon = await Telefon.Porneste();

            // A continuous scan on Intrare first: hand-over's scanner still reads one code.
            var ecran = telefon.Ruleaza(Comenzi(Logare, "tap @IntrareClicked", Alegeri, "tap @ScanContinuClicked", "back", "back",
                "tap @DeliveryClicked", "type entryBarcode 50000101", "tap btnSave",
                "type entryBarcode 99999", "enter entryBarcode", "tap @ScanBarcode", "scan 50000102", "tap btnSave",
                "tap btnSendServer", "OK", "swipe listData 1 left", "tap @DeleteItem", "tap btnSendServer", "yes"));

            Assert.Contains("[alert] Eroare: Coletul nu exista\nCodul: 99999", ecran);
            // The server keeps exactly the two codes from the first send; the row deleted
            // afterwards is not sent again, and the confirmed second send only empties the list.
            Assert.Equal(new[] { "50000101", "50000102" }, telefon.Date.Handovers.Select(h => h.Code));
            Assert.Contains("listData: SfListView 0 items", Telefon.UltimulEcran(ecran));
            Assert.Empty(await telefon.BazaDeDate().GetPredareColet());
        }

        /// <summary>
        /// When the server fails (here on its scan and hand-over lists), the outgoing scan stays on the
        /// phone, red, and the hand-over codes stay unsent; resend sends them again, the scan as outgoing.
        /// </summary>
        [Fact]
        public async Task ServerulCade_ScanarileRamanPeTelefonSiSeRetrimit()
        {
            await using var telefon = await Telefon.Porneste();
            // Output is sent to the BTSPP printer, so the report is produced in TSPL.
            telefon.Bluetooth = "BTSPP-1=AA:BB:CC:DD:EE:FF";
            telefon.Ruleaza(Logare);
            lock (telefon.Date.Gate)
            {
                // With both lists null, the server fails every scan and hand-over it receives.
                telefon.Date.Scans = null;
                telefon.Date.Handovers = null;
            }

            // The outgoing scan is printed while the server is down, and the hand-over is sent
            // twice, which shows the button still works after a failure.
            var cazut = telefon.Ruleaza(Comenzi("tap @IesireClicked", Alegeri, "type entryBarcode 50000101", "tap @AddToList", "tap @PrintClicked", "back",
                "tap @DeliveryClicked", "type entryBarcode 50000102", "tap btnSave", "tap btnSendServer", "tap btnSendServer"));

            Assert.Contains("[toast] Serverul nu răspunde; datele au rămas pe telefon.", cazut);
            Assert.Contains(await telefon.BazaDeDate().GetPredareColet(), p => p.Code == "50000102" && !p.SendServer);
            // The failed send leaves its button working for another try.
            Assert.DoesNotContain("btnSendServer is disabled", cazut);
            // The single outgoing scan that was not delivered is kept on the phone.
            var pastrat = Assert.Single(await telefon.BazaDeDate().GetDateColeteNotServer(false));
            Assert.Equal("50000101", pastrat.CodBare);
            var tspl = telefon.Imprimanta("AA:BB:CC:DD:EE:FF");
            Assert.Contains("\"Raport iesire\"", tspl);
            Assert.Contains("Cod bare: 50000101", tspl);

            lock (telefon.Date.Gate)
            {
                telefon.Date.Scans = new();
                telefon.Date.Handovers = new();
            }
            // ResendUnseded and a new hand-over send run after the server is restored.
            var refacut = telefon.Ruleaza(Comenzi("tap @IesireClicked", "tap @ResendUnseded", "Ok", "back",
                "tap @DeliveryClicked", "tap btnSendServer", "yes"));

            Assert.Contains("Toate datele au fost trimise la server.", refacut);
            var scanare = Assert.Single(telefon.Date.Scans);
            // The resent scan reaches the server marked as outgoing.
            Assert.Equal(("50000101", false), (scanare.Code, scanare.Incoming));
            Assert.Equal("50000102", Assert.Single(telefon.Date.Handovers).Code);
            // Once resent, no unsent scans remain on the phone.
            Assert.Empty(await telefon.BazaDeDate().GetDateColeteNotServer(false));
        }
    }
}
