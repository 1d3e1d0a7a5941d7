/*
 * Tests for the route sheets page on the travel side: adding sheets by scan or typed answer,
 * searching, the details dialog that syncs with the server, wiping data, and opening drivers or
 * tickets by swipe. Logat logs in and then appends the test's commands. A typed sheet is answered
 * as number/car, and a scanned one as FP|number|car. Sheets and drivers the server knows get its
 * id and data; unknown ones are saved locally with ServerID 0 and are filled in later when the
 * details dialog is confirmed after the server learns them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Server;
using Xunit;

namespace AppCalatori.Tests
{
    public class FoiParcursTests
    {
        /// <summary>Logs maria in on the Travel side (the route sheets page), then types the commands.</summary>
        internal static string[] Logat(params string[] comenzi) =>
            new[] { "type entryUsercode maria", "type entryPassword bilet2024", "tap @LoginClicked" }.Concat(comenzi).ToArray();

        [Fact]
        public async Task ScanareFP_SalveazaFoaiaCuTraseulDinServer()
        {
            await using var telefon = await Telefon.Porneste();

            // A continuous scan on the Parcel side first: this scanner still reads one code.
            var ecran = telefon.Ruleaza(ColetarieTests.Comenzi(ColetarieTests.Logare, "tap @IntrareClicked", ColetarieTests.Alegeri,
                "tap @ScanContinuClicked", "back", "back", "tap @LogOut", Logat("tap @ScaneazaFP", "scan FP|1.2.4850|SB-11-PBX")));

            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.StartsWith("== FoiParcursPage", ultimul);
            Assert.Contains("[0] 1.2.4850 | SB-11-PBX | 0 | Calatori | Brasov - Madrid", ultimul);
            Assert.DoesNotContain("[crash]", ecran);
            var foaie = await telefon.BazaDeDate().GetFoaieParcursByFP("1.2.4850");
            // A sheet the server knows gets the sent colour and the server's id, 4850.
            Assert.Equal(("#55efc4", 4850), (foaie.Culoare, foaie.ServerID));
        }

        [Fact]
        public async Task ManualFP_FoaieNecunoscutaSeSalveaza_ADouaOaraEsteRefuzata()
        {
            await using var telefon = await Telefon.Porneste();

            // The same unknown sheet is typed twice; the second time is refused and Ok dismisses
            // the alert.
            var ecran = telefon.Ruleaza(Logat("tap @ManualFP", "9.9.9999/B-1-XX", "tap @ManualFP", "9.9.9999/B-1-XX", "Ok"));

            Assert.Contains("Foaia de parcurs există deja: 9.9.9999", ecran);
            Assert.Contains("SfListView 1 item\n  [0] 9.9.9999 | B-1-XX | 0 | Calatori\n", Telefon.UltimulEcran(ecran));
            var foaie = await telefon.BazaDeDate().GetFoaieParcursByFP("9.9.9999");
            // An unknown sheet keeps ServerID 0 and the same colour that BiletVandut gives an
            // unsent ticket.
            Assert.Equal(("#e17055", 0), (foaie.Culoare, foaie.ServerID));
        }

        [Fact]
        public async Task Cautare_DupaTraseuSauMasina()
        {
            await using var telefon = await Telefon.Porneste();

            var dupaTraseu = Telefon.UltimulEcran(telefon.Ruleaza(Logat("tap @ManualFP", "1.2.4850/SB-11-PBX",
                "tap @ManualFP", "1.2.4900/B-200-ACT", "type entrySearch STUTTGART")));
            // A second Ruleaza continues the same session; the lower-case car prefix still
            // matches, so search is case-insensitive.
            var dupaMasina = Telefon.UltimulEcran(telefon.Ruleaza("type entrySearch sb-11"));

            // The route text comes from the server, which is how STUTTGART matches sheet 1.2.4900.
            Assert.Contains("SfListView 1 item\n  [0] 1.2.4900 | B-200-ACT", dupaTraseu);
            Assert.Contains("SfListView 1 item\n  [0] 1.2.4850 | SB-11-PBX", dupaMasina);
        }

        [Fact]
        public async Task Detalii_TrimiteInServerFoaiaSoferiiSiPerioadeleDeCondus()
        {
            await using var telefon = await Telefon.Porneste();
            // Sheet 1.2.5000 and driver 1850101123456 are not known to the server yet: the sheet stays
            // unmatched and the driver unnamed; Popescu Ion drives one period.
            telefon.Ruleaza(Logat("tap @ManualFP", "1.2.5000/CJ-05-XYZ", "swipe listFoiParcurs 0 right", "tap @SeteazaSofer",
                "tap @ManualFP", "1780512324568", "tap @ManualFP", "1850101123456", "OK",
                "swipe listSoferi 0 right", "tap @IncepeCursa", "swipe listSoferi 0 right", "tap @IncheieCursa"));
            lock (telefon.Date.Gate)
            {
                // Server data is added only after the phone has saved the sheet and drivers, so
                // the next step must pull it in.
                telefon.Date.RouteSheets.Add(new RouteSheet { Id = 5000, Nr = "1.2.5000", Route = "Cluj - Milano", Car = "CJ-05-XYZ" });
                telefon.Date.Drivers.Add(new Driver { Id = 5, Cnp = "1850101123456", Name = "Ilie Dan", County = "Cluj", Locality = "Dej" });
            }

            // Double-tapping the sheet opens its details, and yes confirms the send.
            var ecran = telefon.Ruleaza("double listFoiParcurs 0", "yes");

            Assert.Contains("[alert] Informații foaie de parcurs: Data FP:", ecran);
            var db = telefon.BazaDeDate();
            Assert.Equal(5000, (await db.GetFoaieParcursByFP("1.2.5000")).ServerID);
            Assert.Equal("Ilie Dan", (await db.GetSoferiByCNP("1850101123456", "1.2.5000")).Nume);
            var condus = Assert.Single(await db.GetCondus());
            var perioada = Assert.Single(telefon.Date.DrivingPeriods);
            // Both the start id and the end id of the local period equal the id of the server's
            // period, and the end time matches.
            Assert.Equal((perioada.Id, perioada.Id, 1, condus.EndDriveS), (condus.IDServer, condus.IDServerEND, perioada.DriverId, perioada.End));
        }

        [Fact]
        public async Task StergereDate_StergeFisierulSiInchideAplicatia()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza(Logat("tap @ManualFP", "1.2.4850/SB-11-PBX", "tap @DeleteDatabase", "show"));

            // Nothing is printed after the delete, not even for show, because the app has closed.
            Assert.EndsWith("> tap @DeleteDatabase\n", ecran);
            Assert.False(File.Exists(Path.Combine(telefon.Folder, "date", "CalatoriSmart.db")));
            // Running no commands shows the app's first page again, which is the login page.
            Assert.StartsWith("== LoginPage", Telefon.UltimulEcran(telefon.Ruleaza()));
        }

        [Fact]
        public async Task Glisare_DeschideSoferiiSauBiletele()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza(Logat("tap @ManualFP", "1.2.4850/SB-11-PBX",
                "swipe listFoiParcurs 0 right", "tap @SeteazaSofer", "back",
                "swipe listFoiParcurs 0 left", "tap @SeteazaCalator", "Scanează bilet"));

            Assert.Contains("swiped right: @SeteazaSofer\n", ecran);
            Assert.Contains("== AdaugaSofer: Călători: 1.2.4850 ==", ecran);
            Assert.Contains("swiped left: @SeteazaCalator\n", ecran);
            Assert.StartsWith("== ScaneazaBilet", Telefon.UltimulEcran(ecran));
        }

        [Fact]
        public async Task ManualFP_RaspunsGolSauGresit_PrimesteMesajulLui()
        {
            await using var telefon = await Telefon.Porneste();

            // The cases are: an empty answer, a value without a slash and so without a car, an
            // unknown short value, and finally Cancel.
            var ecran = telefon.Ruleaza(Logat("tap @ManualFP", "", "Ok", "tap @ManualFP", "abc", "Ok",
                "tap @ManualFP", "1.2/X", "Ok", "tap @ManualFP", "Cancel"));

            Assert.Contains("? \n[alert] Foaie de parcurs: Câmp obligatoriu [Ok]", ecran);
            Assert.Contains("? abc\n[alert] Foaie de parcurs: Nu ați introdus mașina. [Ok]", ecran);
            Assert.Contains("? 1.2/X\n[alert] Foaie de parcurs: Eroare necunoscută.", ecran);
            // None of the invalid answers adds a sheet.
            Assert.Contains("listFoiParcurs: SfListView 0 items", Telefon.UltimulEcran(ecran));
        }

        [Fact]
        public async Task ScanareGresita_NuAjungeSoferPeFoaie()
        {
            await using var telefon = await Telefon.Porneste();

            // A ticket's code read on the route sheets page has no "|NrFP|Masina": it is dropped and
            // the drivers page opens with no driver.
            var ecran = telefon.Ruleaza(Logat("tap @ManualFP", "1.2.4850/SB-11-PBX", "tap @ScaneazaFP", "scan ET100001",
                "swipe listFoiParcurs 0 right", "tap @SeteazaSofer"));

            // The rejected scan adds no driver, either on the page or in the phone's table.
            Assert.Contains("listSoferi: SfListView 0 items", Telefon.UltimulEcran(ecran));
            Assert.Empty(await telefon.BazaDeDate().GetSoferi());
        }
    }
}
