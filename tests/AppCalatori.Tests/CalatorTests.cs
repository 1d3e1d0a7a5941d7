/*
 * Tests for boarding, disembarking, deleting and searching passengers on the ticket-scanning page
 * of route sheet 1.2.4850. Every script starts with Scanare, which logs in, adds the sheet and
 * opens the scanning page. Ticket codes are entered either at the ManualFP prompt or by a scan
 * after ScaneazaFP. The tests then compare the screen text, the phone's passenger rows and sheet
 * count, and the server's Passengers list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AppCalatori.Tests
{
    public class CalatorTests
    {
        /// <summary>Logs in as maria, adds route sheet 1.2.4850 by hand and opens its ticket scanning page.</summary>
        static readonly string[] Scanare =
        {
            "type entryUsercode maria", "type entryPassword bilet2024", "tap @LoginClicked", "tap @ManualFP", "1.2.4850/SB-11-PBX",
            "swipe listFoiParcurs 0 left", "tap @SeteazaCalator", "Scanează bilet",
        };

        /// <summary>
        /// Puts the shared Scanare prefix in front of the test's own commands.
        /// </summary>
        static string[] Comenzi(params string[] comenzi) => Scanare.Concat(comenzi).ToArray();

        [Fact]
        public async Task ImbarcaCalatori_PrinPromptSiScaner()
        {
            await using var telefon = await Telefon.Porneste();

            // One ticket is typed at the prompt and one is scanned, so both entry paths board a
            // passenger.
            var ecran = telefon.Ruleaza(Comenzi("tap @ManualFP", "ET100001", "tap @ScaneazaFP", "scan ET100002"));

            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.StartsWith("== ScaneazaBilet: Scanează bilet: 1.2.4850", ultimul);
            Assert.Contains("[0] ET100001 | Ionescu Andrei | Brasov | Madrid", ultimul);
            Assert.Contains("[1] ET100002 | Lopez Maria | Madrid | Sibiu", ultimul);
            var baza = telefon.BazaDeDate();
            // The sheet's passenger count rises by one for each boarded ticket.
            Assert.Equal(2, (await baza.GetFoaieParcursByFP("1.2.4850")).CNTCalatori);
            // Each boarded row records a position, so its boarding longitude is never left at 0.
            Assert.All(await baza.GetCalatoriByFP("1.2.4850"), c => Assert.True(c.Imbarcat && c.Longitudein != 0));
            var imbarcat = Assert.Single(telefon.Date.Passengers, p => p.Ticket == "ET100001");
            Assert.Equal("1.2.4850", imbarcat.Fp);
            Assert.NotEqual(0, imbarcat.LatitudeIn);
            // The boarding time goes out on the 24-hour clock.
            Assert.InRange(DateTime.UtcNow - DateTime.Parse(imbarcat.In), TimeSpan.Zero, TimeSpan.FromMinutes(5));
        }

        /// <summary>Where the geocoder knows no street or town, only the country, the position still boards.</summary>
        [Fact]
        public async Task ImbarcaCalator_UndeAdresaAreDoarTara()
        {
            await using var telefon = await Telefon.Porneste();
            // Sets the GPS fix as latitude,longitude.
            telefon.Gps = "45.6040,24.6170";

            var ecran = telefon.Ruleaza(Comenzi("tap @ManualFP", "ET100001", "Ok"));

            Assert.DoesNotContain("[alert]", ecran);
            var calator = Assert.Single(await telefon.BazaDeDate().GetCalatoriByFP("1.2.4850"));
            Assert.True(calator.Imbarcat);
            // The longitude is stored to at least three decimals.
            Assert.Equal(24.617, calator.Longitudein, 3);
        }

        [Fact]
        public async Task BiletDejaImbarcatSauNecunoscut_NuSeImbarca()
        {
            await using var telefon = await Telefon.Porneste();

            // The same ticket is entered twice, and then a ticket the server does not know.
            var ecran = telefon.Ruleaza(Comenzi("tap @ManualFP", "ET100001", "tap @ManualFP", "ET100001", "Ok", "tap @ManualFP", "ET999999", "Ok"));

            Assert.Contains("[alert] Eroare: Codul scanat există deja.", ecran);
            // The ticket the server doesn't know is rolled back: no row, the count as before.
            Assert.Contains("[alert] Eroare: Eroare necunoscută.", ecran);
            var calatori = await telefon.BazaDeDate().GetCalatoriByFP("1.2.4850");
            Assert.Equal("ET100001", Assert.Single(calatori).Bilet);
            // The count stays at 1, which confirms the unknown ticket was undone on the phone as
            // well.
            Assert.Equal(1, (await telefon.BazaDeDate().GetFoaieParcursByFP("1.2.4850")).CNTCalatori);
        }

        [Fact]
        public async Task DebarcaCalator_SalveazaPozitiaOSinguraData()
        {
            await using var telefon = await Telefon.Porneste();

            // Disembarking twice: the second attempt raises the alert that the passenger is
            // already off, and the position is kept from the first attempt.
            var ecran = telefon.Ruleaza(Comenzi("tap @ManualFP", "ET100001", "swipe listBilete 0 right", "tap @DebarcaCalator",
                "swipe listBilete 0 right", "tap @DebarcaCalator", "Ok"));

            Assert.Contains("[alert] Eroare: Călătorul este deja debarcat.", ecran);
            var calator = Assert.Single(await telefon.BazaDeDate().GetCalatoriByFP("1.2.4850"));
            Assert.True(calator.Debarcat);
            // A disembarked row takes this out-colour.
            Assert.Equal("#58B19F", calator.culoareout);
            Assert.NotEqual(0, calator.Longitudeout);
            Assert.NotNull(Assert.Single(telefon.Date.Passengers, p => p.Ticket == "ET100001").Out);
        }

        [Fact]
        public async Task StergeCalator_DinServerSiDePeTelefon()
        {
            await using var telefon = await Telefon.Porneste();

            // Swiping left on a row reveals the delete action.
            var ecran = telefon.Ruleaza(Comenzi("tap @ManualFP", "ET100001", "swipe listBilete 0 left", "tap @StergeCalator"));

            Assert.Contains("[0] ET100001 | Ionescu Andrei", ecran);
            Assert.Contains("listBilete: SfListView 0 items", Telefon.UltimulEcran(ecran));
            Assert.Empty(await telefon.BazaDeDate().GetCalatoriByFP("1.2.4850"));
            // Deleting a passenger lowers the sheet's count back to 0.
            Assert.Equal(0, (await telefon.BazaDeDate().GetFoaieParcursByFP("1.2.4850")).CNTCalatori);
            Assert.DoesNotContain(telefon.Date.Passengers, p => p.Ticket == "ET100001");
        }

        [Fact]
        public async Task Cautare_DupaBiletSauNume()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza(Comenzi("tap @ManualFP", "ET100001", "tap @ManualFP", "ET100002",
                "type entrySearch lopez", "type entrySearch et100001"));

            // Slices the text between the two search commands, so these checks see only the result
            // of the first search.
            var start = ecran.IndexOf("> type entrySearch lopez");
            var dupaNume = ecran.Substring(start, ecran.IndexOf("> type entrySearch et100001") - start);
            Assert.Contains("[0] ET100002 | Lopez Maria", dupaNume);
            // Search is case-insensitive, and here it matches on the passenger name.
            Assert.Contains("listBilete: SfListView 1 item", dupaNume);
            var dupaBilet = Telefon.UltimulEcran(ecran);
            Assert.Contains("listBilete: SfListView 1 item", dupaBilet);
            // It also matches on the ticket code, with lower-case input.
            Assert.Contains("[0] ET100001 | Ionescu Andrei", dupaBilet);
        }
    }
}
