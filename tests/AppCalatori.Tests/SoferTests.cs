/*
 * Drives a simulated phone through scripted commands on the drivers page of route sheet 1.2.4850,
 * then checks the printed screens and the local database. Each test starts its own Telefon, which
 * `await using` disposes at the end. PeFoaie puts the login and sheet setup from
 * FoiParcursTests.Logat before the test's own commands. Assertions read either the whole
 * transcript or only the last screen, via Telefon.UltimulEcran.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace AppCalatori.Tests
{
    public class SoferTests
    {
        /// <summary>Logs in, adds route sheet 1.2.4850, opens its drivers page, then types the commands.</summary>
        static string[] PeFoaie(params string[] comenzi) => FoiParcursTests.Logat(
            new[] { "tap @ManualFP", "1.2.4850/SB-11-PBX", "swipe listFoiParcurs 0 right", "tap @SeteazaSofer" }.Concat(comenzi).ToArray());

        [Fact]
        public async Task AdaugaSofer_PrinScanareSauCnp_ApareCuNumeleDinServer()
        {
            await using var telefon = await Telefon.Porneste();

            // Three scans and one manual entry each add a driver, and the name in each row must
            // come from the server.
            var ecran = telefon.Ruleaza(PeFoaie("tap @ScaneazaFP", "scan 1780512324568", "tap @ScaneazaFP", "scan 2800915321234",
                "tap @ScaneazaFP", "scan 1751120087653", "tap @ManualFP", "1690304123457"));

            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.StartsWith("== AdaugaSofer", ultimul);
            // The rows keep the order in which drivers were added, so the first scanned driver is
            // at index 0.
            Assert.Contains("SfListView 4 items\n  [0] 1780512324568 | Popescu Ion | 00:00:00 | Sibiu\n  [1] 2800915321234 | Marin Elena",
                ultimul);
            Assert.Contains("  [2] 1751120087653 | Stan Gheorghe", ultimul);
            Assert.Contains("  [3] 1690304123457 | Radu Mihai", ultimul);
            // The stored sheet counts all four drivers, not just the rows on screen.
            Assert.Equal(4, (await telefon.BazaDeDate().GetFoaieParcursByFP("1.2.4850")).CNTSoferi);
        }

        [Fact]
        public async Task Condus_PornireaInchidePerioadeleCelorlalti_OprireaLeInchidePeToate()
        {
            await using var telefon = await Telefon.Porneste();

            // The second start on driver 0 is refused with an alert that "Ok" dismisses. Starting
            // driver 1 must close driver 0's open period, and ending the trip closes driver 1's.
            var ecran = telefon.Ruleaza(PeFoaie("tap @ManualFP", "1780512324568", "tap @ManualFP", "2800915321234",
                "swipe listSoferi 0 right", "tap @IncepeCursa", "swipe listSoferi 0 right", "tap @IncepeCursa", "Ok",
                "swipe listSoferi 1 right", "tap @IncepeCursa", "swipe listSoferi 1 right", "tap @IncheieCursa"));

            Assert.Contains("[alert] Eroare: Șoferul conduce deja. [Ok]", ecran);
            var db = telefon.BazaDeDate();
            var perioade = await db.GetCondus();
            // Exactly one period per start that was accepted, in start order; the refused start
            // adds none.
            Assert.Equal(new[] { "1780512324568", "2800915321234" }, perioade.Select(c => c.SoferCNP));
            // An EndDrive still at DateTime.MinValue would mean the period was left open.
            Assert.All(perioade, c => Assert.NotEqual(DateTime.MinValue, c.EndDrive));
            // The first period ended when the second driver started, not when driving ended.
            Assert.True(perioade[0].EndDrive <= perioade[1].StartDrive);
            var soferi = await db.GetSoferiByFP("1.2.4850");
            Assert.All(soferi, s => Assert.Equal("#1dd1a1", s.BkcColor));
            // The driver's TimpCondus must equal the length of their closed period, to three
            // decimal places.
            Assert.Equal((perioade[0].EndDrive - perioade[0].StartDrive).TotalSeconds, soferi[0].TimpCondus.TotalSeconds, 3);
        }

        [Fact]
        public async Task Debarcare_InServer_SiStergere_DePeTelefon()
        {
            await using var telefon = await Telefon.Porneste();

            // A left swipe shows the row actions. Driver 0 is disembarked and stays listed; driver
            // 1 is deleted.
            var ecran = telefon.Ruleaza(PeFoaie("tap @ManualFP", "1780512324568", "tap @ManualFP", "2800915321234",
                "swipe listSoferi 0 left", "tap @DebarcaSofer", "swipe listSoferi 1 left", "tap @StergeSofer"));

            Assert.Contains("swiped left: @StergeSofer, @DebarcaSofer", ecran);
            // Only the disembarked driver remains, and the row now shows a second place.
            Assert.Contains("SfListView 1 item\n  [0] 1780512324568 | Popescu Ion | 00:00:00 | Sibiu | Sibiu\n", Telefon.UltimulEcran(ecran));
            var sofer = Assert.Single(await telefon.BazaDeDate().GetSoferi());
            Assert.True(sofer.Debarcat);
            // telefon.Date is checked here, separate from the phone's own database, so the
            // disembarking must also reach the server's DriversOnSheets.
            var peFoaie = telefon.Date.DriversOnSheets.Single(d => d.DriverId == 1 && d.Fp == "1.2.4850");
            // The server's Out time must match the local DataOUT exactly.
            Assert.Equal(sofer.DataOUT, peFoaie.Out);
        }

        [Fact]
        public async Task Detalii_DublaAtingereArataSoferul()
        {
            await using var telefon = await Telefon.Porneste();

            // A double tap opens the details alert, and "Ok" closes it.
            var ecran = telefon.Ruleaza(PeFoaie("tap @ManualFP", "1780512324568", "double listSoferi 0", "Ok"));

            Assert.Contains("[alert] Popescu Ion 1780512324568: Șofer: Popescu Ion\nData îmbarcare: ", ecran);
            // The disembarking place is still empty because this driver was never disembarked.
            Assert.Contains("Loc îmbarcare:  Sibiu\nLoc debarcare:  [Ok]", ecran);
        }

        [Fact]
        public async Task Titlu_ArataTimpulDeCondusAlSoferului()
        {
            await using var telefon = await Telefon.Porneste();

            // The clock ticks each second while the screen takes commands.
            var ecran = telefon.Ruleaza(PeFoaie(new[] { "tap @ManualFP", "1780512324568", "swipe listSoferi 0 right", "tap @IncepeCursa" }
                .Concat(Enumerable.Repeat("show", 80)).ToArray()));

            // The 80 "show" commands give the clock time to tick, so the title shows a nonzero but
            // small elapsed time.
            Assert.Matches(new Regex(@"== AdaugaSofer: Popescu Ion 00:00:0[1-9] =="), ecran);
        }

        [Fact]
        public async Task Sofer_CnpScurtDublatSauNecunoscut_EsteSemnalat()
        {
            await using var telefon = await Telefon.Porneste();

            // A short value, a repeated driver and an unknown driver are each rejected with an
            // alert. Then a start is tried on the unknown driver and its prompt is answered "no".
            var ecran = telefon.Ruleaza(PeFoaie("tap @ManualFP", "12345", "OK", "tap @ManualFP", "1780512324568",
                "tap @ManualFP", "1780512324568", "OK", "tap @ManualFP", "1111111111111", "OK",
                "swipe listSoferi 1 right", "tap @IncepeCursa", "no"));

            Assert.Contains("? 12345\n[alert] Eroare: Valoare invalidă [OK]", ecran);
            Assert.Contains("[alert] Eroare: Șoferul este deja adăugat pe această foaie. [OK]", ecran);
            Assert.Contains("? 1111111111111\n[alert] Eroare: Șoferul nu a fost găsit în server. [OK]", ecran);
            // A driver the server doesn't know is kept, but may not drive.
            Assert.Contains("[alert] Informație: Șoferul nu este confirmat de server.", ecran);
            // No driving period may exist, because the only start attempted was on the unconfirmed
            // driver.
            Assert.Empty(await telefon.BazaDeDate().GetCondus());
            // Two drivers are counted: the valid one and the unknown one that was kept.
            Assert.Equal(2, (await telefon.BazaDeDate().GetFoaieParcursByFP("1.2.4850")).CNTSoferi);
        }
    }
}
