/*
 * End-to-end tests of selling, sending, printing, repricing and station download for tickets on
 * route sheet 1.2.4850, each run on a fresh phone from Telefon.Porneste. Each test feeds Ruleaza a
 * script of UI commands and reads back the text it returns, which shows page headers, list rows
 * and alerts. The phone's local tables come from BazaDeDate, and the server's state comes from
 * Date. The command arrays below are building blocks, so their order matters: logging in and
 * adding the sheet must come before Bilete, and Bilete must come before any ticket page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCalatori.Helpers;
using Xunit;

namespace AppCalatori.Tests
{
    public class BiletTests
    {
        /// <summary>Logs in as maria and adds route sheet 1.2.4850 by hand.</summary>
        static readonly string[] FoaieDeParcurs =
            { "type entryUsercode maria", "type entryPassword bilet2024", "tap @LoginClicked", "tap @ManualFP", "1.2.4850/SB-11-PBX" };

        /// <summary>From the route sheet's passenger button to EmiteBilet.</summary>
        static readonly string[] Bilete = { "swipe listFoiParcurs 0 left", "tap @SeteazaCalator", "Emite bilet" };

        /// <summary>A new ticket Brasov → Madrid on line 101, up to its price page.</summary>
        static readonly string[] BrasovMadrid =
        {
            "tap @BiletNou", "pick cmbTaraPlecare 13", "pick cmbTaraSosire 14", "pick cmbOrasPlecare 0", "pick cmbOrasSosire 2",
            "tap btnSearch", "item listLinii 0",
        };

        /// <summary>
        /// Flattens the command groups in the order given, so Comenzi(FoaieDeParcurs, Bilete,
        /// BrasovMadrid) logs in, opens the issuing page and then starts a ticket.
        /// </summary>
        static string[] Comenzi(params IEnumerable<string>[] parti) => parti.SelectMany(p => p).ToArray();

        /// <summary>A ticket the phone already holds for sheet 1.2.4850 (the server's seeded booking BK000002).</summary>
        static BiletEmis BiletVandut(bool trimis = true) => new BiletEmis
        {
            UserID = 107, FParcurs = "1.2.4850", bookingCode = "BK000002", ticketSeries = "ET", ticketNumber = "100002",
            ticketfull = "ET100002", issuedBy = "Exemplu Trans SRL", Nume = "Lopez Maria", price = 106.25f, currency = "EUR",
            dcity = "Madrid", dcoachStation = "Estacion Sur", ddepartureDate = "12/06/2025", ddepartureTime = "08:00",
            acity = "Sibiu", adepartureDate = "13/06/2025", adepartureTime = "23:30", Discount = 15, Discounttext = "Student",
            DusIntorsText = "Dus", trimis = trimis, color = trimis ? "#55efc4" : "#e17055",
        };

        [Fact]
        public async Task EmiteBilet_RezervaCuReducereSiIlTrimite()
        {
            // Each test gets its own phone, and await using disposes it when the test ends.
            await using var telefon = await Telefon.Porneste();

            // Discount index 1 is the one that shows as Student on the issued row.
            var ecran = telefon.Ruleaza(Comenzi(FoaieDeParcurs, Bilete, BrasovMadrid,
                new[] { "pick cmbReducere 1", "tap btnNext", "tap @FinalizareClicked" }));

            // The fare is the amount the service answered; the discount is taken off it (ro-RO shows a comma).
            Assert.Contains("lblPret: Label \"130.00 EUR\"", ecran);
            // Worked example: 130 less 19.5 gives 110.5, a 15% discount, which the ro-RO culture
            // renders as 110,5.
            Assert.Contains("lblPret: Label \"110,5 EUR\"", ecran);
            // UltimulEcran picks out only the last page shown, so assertions here do not match
            // text from earlier pages in the run.
            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.StartsWith("== EmiteBilet: Călători: 1.2.4850", ultimul);
            Assert.Contains("[0] ET100004 | 110,5 | EUR | Ion Test | Student | Dus | Brasov | Madrid", ultimul);
            // The booking the sale created is the last one the server holds, and its stored price
            // is the discounted amount, not the fare.
            var rezervare = telefon.Date.Bookings.Last();
            Assert.Equal(110.5m, rezervare.Price);
            Assert.Contains(telefon.Date.TicketReports, r => r.BookingCode == rezervare.Code && r.Ticket == "ET100004" && r.Price == 110.5m);
            // After a successful send, exactly one issued ticket row is stored on the phone,
            // already flagged as sent.
            var bilet = Assert.Single(await telefon.BazaDeDate().GetBiletEmis());
            Assert.True(bilet.trimis);
            // Stored on the 24-hour clock.
            Assert.InRange(DateTime.Now - DateTime.Parse(bilet.Dtain), TimeSpan.Zero, TimeSpan.FromMinutes(5));
            // A one-way ticket stores a single ticket row; compare the two rows stored for a
            // return ticket in the next test.
            Assert.Single(await telefon.BazaDeDate().GetTicket());
            // The two pages under DateCalator went with it: back leads to the route sheets.
            Assert.StartsWith("== FoiParcursPage", Telefon.UltimulEcran(telefon.Ruleaza(Comenzi(Bilete, new[] { "back" }))));
        }

        [Fact]
        public async Task BiletNou_CereAlegerileSiCampurile_DusIntorsAreDouaSegmente()
        {
            await using var telefon = await Telefon.Porneste();

            // vasile gets no prefilled passenger: the required fields stop the booking until they are typed.
            var ecran = telefon.Ruleaza(Comenzi(
                new[] { "type entryUsercode vasile", "type entryPassword sofer2024", "tap @LoginClicked", "tap @ManualFP", "1.2.4850/SB-11-PBX" },
                Bilete, new[] { "tap @BiletNou", "tap btnSearch", "OK" }, BrasovMadrid.Skip(1),
                new[] { "pick segmentControl 1", "tap btnNext", "tap @FinalizareClicked" }));

            Assert.Contains("[alert] Eroare: Nu ați selectat țara de plecare", ecran);
            // The return fare is 234, which splits into two legs of 117 each.
            Assert.Contains("lblPret: Label \"234.00 EUR\"", ecran);
            // With the passenger fields left empty, finalising stays on DateCalator and no booking
            // reaches the server.
            Assert.StartsWith("== DateCalator", Telefon.UltimulEcran(ecran));
            Assert.DoesNotContain(telefon.Date.Bookings, b => b.Passenger == "Pop Ana");

            ecran = telefon.Ruleaza(Comenzi(Bilete, BrasovMadrid, new[] { "pick segmentControl 1", "tap btnNext",
                "type entryNume Pop Ana", "type entryNrPasaport RO555", "type entryTelefon 0740", "tap @FinalizareClicked" }));

            Assert.Contains("| 234 | EUR | Pop Ana | Fara discount | Dus-întors | Brasov | Madrid", Telefon.UltimulEcran(ecran));
            var rezervare = Assert.Single(telefon.Date.Bookings, b => b.Passenger == "Pop Ana");
            // A return booking carries two legs, and each is charged half of the 234 total.
            Assert.Equal(new[] { 117m, 117m }, rezervare.Legs.Select(l => l.Amount));
            // One local ticket row is stored per leg.
            Assert.Equal(2, (await telefon.BazaDeDate().GetTicket()).Count);

            // A search the booking service fails says so.
            lock (telefon.Date.Gate)
            {
                // Server data is changed under its Gate lock; with no lines set, the search fails
                // and the app shows its generic error.
                telefon.Date.Lines = null;
            }
            // Take(6) stops after the search tap, before a line is picked.
            ecran = telefon.Ruleaza(Comenzi(Bilete, BrasovMadrid.Take(6), new[] { "OK" }));
            Assert.Contains("[alert] Eroare: Eroare necunoscută.", ecran);
        }

        [Fact]
        public async Task TrimiteBileteleNetrimise_ColoreazaDupaRaspuns()
        {
            await using var telefon = await Telefon.Porneste();
            telefon.Ruleaza(FoaieDeParcurs);
            var baza = telefon.BazaDeDate();
            // Two unsent tickets are seeded: one for the server's known booking and one whose
            // booking code the server does not know.
            await baza.SaveBiletEmis(BiletVandut(trimis: false));
            var necunoscut = BiletVandut(trimis: false);
            necunoscut.bookingCode = "BK999999";
            await baza.SaveBiletEmis(necunoscut);

            telefon.Ruleaza(Comenzi(Bilete, new[] { "tap @ServerSend" }));

            var bilete = await telefon.BazaDeDate().GetBiletEmis();
            Assert.Contains(bilete, b => b.bookingCode == "BK000002" && b.trimis && b.color == "#55efc4");
            // The unknown booking stays unsent and gets an error colour, which differs from the
            // unsent colour it was seeded with.
            Assert.Contains(bilete, b => b.bookingCode == "BK999999" && !b.trimis && b.color == "#ef5555");
            Assert.Contains(telefon.Date.TicketReports, r => r.BookingCode == "BK000002" && r.Ticket == "ET100002" && r.Fp == "1.2.4850");
        }

        [Fact]
        public async Task TiparesteBiletulSiRaportul_PeZebraSiPeBTSPP()
        {
            await using var telefon = await Telefon.Porneste();
            telefon.Ruleaza(FoaieDeParcurs);
            await telefon.BazaDeDate().SaveBiletEmis(BiletVandut());
            // Both prints are issued from the same script; swiping right on the first ticket
            // reveals the print actions.
            var tiparire = Comenzi(Bilete, new[] { "swipe listBilete 0 right", "tap @PrintTicket", "tap @RaportCursa" });

            telefon.Ruleaza(tiparire);
            // With a BTSPP printer configured, the second run goes to that address in TSPL, while
            // the first went to the default printer in ZPL.
            telefon.Bluetooth = "BTSPP-1=AA:BB:CC:DD:EE:FF";
            telefon.Ruleaza(tiparire);

            var zpl = telefon.Imprimanta();
            // In ZPL, ^FD and ^FS bracket field data, and the >: prefix on the ticket number is
            // the ZPL Code 128 subset prefix.
            Assert.Contains("^FD>:ET100002^FS", zpl);
            Assert.Contains("^FD Lopez Maria^FS", zpl);
            Assert.Contains("PRET: 106,25 EURO", zpl);
            Assert.Contains("^FD pentru cursa 1.2.4850^FS", zpl);
            Assert.Contains("^FDTOTAL:^FS", zpl);
            var tspl = telefon.Imprimanta("AA:BB:CC:DD:EE:FF");
            // The TSPL printout carries the ticket number as a Code 128 barcode.
            Assert.Contains("BARCODE 140,130, \"128\",100,1,0,2,2,\"ET100002\"", tspl);
            Assert.Contains("\"106,25 EUR\"", tspl);
            Assert.Contains("\"pentru cursa 1.2.4850\"", tspl);
            // The route report totals the single 106.25 ticket, and the price is printed with a
            // comma.
            Assert.Contains("\"TOTAL - 106,25EUR\"", tspl);
            Assert.Contains("\"Operator: Maria Ionescu\"", tspl);
        }

        [Fact]
        public async Task SchimbaPretul_TrimiteSiSalveaza()
        {
            await using var telefon = await Telefon.Porneste();
            telefon.Ruleaza(FoaieDeParcurs);
            await telefon.BazaDeDate().SaveBiletEmis(BiletVandut());

            // The price is answered at a prompt as 99,5 and is read in the ro-RO culture, so it
            // becomes 99.5.
            var ecran = telefon.Ruleaza(Comenzi(Bilete, new[] { "swipe listBilete 0 left", "tap @EditeazaClicked", "99,5" }));

            Assert.Contains("[0] ET100002 | 99,5 | EUR | Lopez Maria", Telefon.UltimulEcran(ecran));
            Assert.Equal(99.5f, Assert.Single(await telefon.BazaDeDate().GetBiletEmis()).price);
            // The new price is stored on the phone and is also reported to the server against the
            // same booking.
            Assert.Contains(telefon.Date.TicketReports, r => r.BookingCode == "BK000002" && r.Price == 99.5m);
        }

        [Fact]
        public async Task DescarcaStatiile_InlocuiesteListaFaraDubluri()
        {
            await using var telefon = await Telefon.Porneste();
            telefon.Ruleaza(FoaieDeParcurs);
            lock (telefon.Date.Gate)
            {
                // A fifth station is added on the server before the download, so the refreshed
                // list must include it.
                telefon.Date.Stations.Add(new Server.Station { Id = 1005, Country = "Romania", City = "Iasi", CoachStation = "Autogara Iasi" });
            }

            var ecran = telefon.Ruleaza(Comenzi(Bilete, new[] { "tap @LocalitatiClicked", "tap @BiletNou", "pick cmbTaraPlecare 13" }));

            // After the download, stations are indexed 0 to 4 in server order, with the newly
            // added one last.
            Assert.Contains("cmbOrasPlecare: SfAutoComplete (none) [0 Brasov/Autogara 1 Brasov | 1 Sibiu/Autogara Sibiu | "
                + "2 Cluj-Napoca/Autogara Nord | 3 Bucuresti/Autogara Militari | 4 Iasi/Autogara Iasi]", Telefon.UltimulEcran(ecran));
            // Only one Brasov row exists after the download, so downloading replaces the local
            // list rather than appending to it.
            Assert.Single(await telefon.BazaDeDate().GetLocalitati(), l => l.City == "Brasov");
        }
    }
}
