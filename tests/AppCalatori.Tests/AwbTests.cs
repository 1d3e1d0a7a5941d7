/*
 * Drives the app end to end through a simulated phone: each test starts one with Telefon.Porneste,
 * feeds it text commands through Ruleaza, and checks the returned screen transcript, the phone's
 * local database, the server's data in Date and what reached the printer. Shared command scripts
 * are joined by Comenzi, and Dupa cuts one command's screen out of the transcript so that an
 * assertion cannot match text from another step. ColeteleZilei writes parcels straight into the
 * phone's database, so the list and printing tests skip the wizard. A phone keeps its login
 * between Ruleaza calls, so a later call continues where the previous one ended.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCalatori.Helpers;
using Xunit;

namespace AppCalatori.Tests
{
    /// <summary>A new parcel (AWB), the day's parcels, their labels, receipts and report.</summary>
    public class AwbTests
    {
        /// <summary>
        /// Login script; every test runs it before any other screen, either inside its first
        /// command list or on its own.
        /// </summary>
        static readonly string[] Logare = { "pick cmbTip 1", "type entryUsercode george", "type entryPassword colet2024", "tap @LoginClicked" };

        /// <summary>
        /// The three wizard steps for a new parcel: sender then btnNext, recipient then btnNext,
        /// then goods with 2 pieces and weight 5. It stops before saving, so each test adds its own
        /// save and answers. Its first two commands open the add screen and start a new parcel,
        /// which the first test drops with Skip(2) because it has already tapped them.
        /// </summary>
        static readonly string[] ExpeditorSiDestinatar =
        {
            "tap @AdaugaClicked", "tap @CreateNew",
            "type entryNume Ion Pop", "type entryTelefon 0744111222", "pick cmbTara 0", "pick cmbJudet 0", "pick cmbOras 0",
            "type editorAdresa Str. Morii 5", "tap btnNext",
            "type entryNumeDestinatar Ana Garcia", "type entryTelefonDestinatar 0034611222333", "pick cmbTaraDestinatar 3",
            "pick cmbOrasDestinatar 0", "type editorAdresaDestinatar Calle Mayor 1", "tap btnNext",
            "type editorContinut Haine", "type entryBucati 2", "type entryGreutate 5", "pick cmbTip 0", "pick cmbMoneda 1", "pick cmbFirma 0",
        };

        /// <summary>
        /// Flattens the parts in order: an array is spliced in whole and any other part is cast to
        /// a single string, so Comenzi(Logare, "OK") gives five commands; a part of any other type
        /// throws on the cast.
        /// </summary>
        static string[] Comenzi(params object[] parti) =>
            parti.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

        /// <summary>The screen a command printed: from its "> command" line to the next command.</summary>
        static string Dupa(string transcript, string comanda)
        {
            // Matches the command as a whole transcript line, so "type entryBucati " is not found
            // inside "type entryBucati 1". Only the first run of a repeated command is found, and
            // a command missing from the transcript gives -1, which makes Substring throw.
            var i = transcript.IndexOf("> " + comanda + "\n", StringComparison.Ordinal);
            // Searches past the command's own "> " for the next command line; when there is none,
            // the screen runs to the end of the transcript.
            var j = transcript.IndexOf("\n> ", i + 1, StringComparison.Ordinal);
            return transcript.Substring(i, (j < 0 ? transcript.Length : j) - i);
        }

        /// <summary>The phone's copy of the server's AWB 500001 (two pieces), a parcel to Munchen and one of yesterday.</summary>
        static async Task ColeteleZilei(Telefon telefon)
        {
            // Written straight to the phone's database, so neither the wizard nor the server's
            // save is involved.
            var db = telefon.BazaDeDate();
            // Midnight UTC of today, the same day the tests later query with DateTime.UtcNow; the
            // third parcel is dated one day earlier, so only the date picker shows it.
            var azi = DateTime.UtcNow.Date;
            // No county or town for the sender, no county for the recipient.
            await db.SaveSaveAddColet(new SaveAddColet
            {
                GUID = "a", ID = 500001, CreateDate = azi, Barcode = "50000101", Nume = "Pop Ana", Telefon = "0744555666",
                Tara = "Romania", Adresa = "Str. Republicii nr. 45, bl. A2, ap. 7", NumeDestinatar = "Pop Ioan", TelefonDestinatar = "0034611222333",
                TaraDestinatar = "Spania", OrasDestinatar = "Madrid", AdresaDestinatar = "Calle Mayor 5", Continut = "Haine",
                Bucati = 2, Greutate = 7.5, Tip = "Colet", Moneda = "EUR", Firma = "Exemplu Trans SRL", Suma = 25,
            });
            // One weight row per piece, in piece order: 3 and 4.5 add up to the parcel's 7.5 kg,
            // and the labels print them as the first and the second piece's weights.
            await db.SaveGreutateAWB(new GreutateAWB { IDColet = 500001, Cantitate = 3 });
            await db.SaveGreutateAWB(new GreutateAWB { IDColet = 500001, Cantitate = 4.5 });
            // Has no Firma and a LEI price, so the day's report ends up with one total in each
            // currency.
            await db.SaveSaveAddColet(new SaveAddColet
            {
                GUID = "b", ID = 500002, CreateDate = azi, Barcode = "50000201", Nume = "Stan Dan", Telefon = "0722000111",
                Tara = "Romania", Judet = "Brasov", Oras = "Brasov", Adresa = "Str. Lunga 1", NumeDestinatar = "Hans Berg",
                TelefonDestinatar = "0049170000", TaraDestinatar = "Germania", JudetDestinatar = "Bavaria", OrasDestinatar = "Munchen",
                AdresaDestinatar = "Hauptstr. 2", Continut = "Carti", Bucati = 1, Greutate = 2, Tip = "Colet", Moneda = "LEI", Suma = 70,
            });
            // Yesterday's parcel, with an empty recipient county and no barcode; it must stay out
            // of today's list and report.
            await db.SaveSaveAddColet(new SaveAddColet
            {
                GUID = "c", ID = 500003, CreateDate = azi.AddDays(-1), Nume = "Radu Ion", Telefon = "0733000222", Tara = "Romania",
                Judet = "Cluj", Oras = "Cluj-Napoca", Adresa = "Str. Noua 3", NumeDestinatar = "Luca Rossi", TelefonDestinatar = "0039300",
                TaraDestinatar = "Italia", JudetDestinatar = "", OrasDestinatar = "Milano", AdresaDestinatar = "Via Roma 4",
                Continut = "Acte", Bucati = 1, Greutate = 1, Tip = "Plic", Moneda = "EUR", Suma = 5,
            });
        }

        [Fact]
        public async Task ColetNou_CuDouaBucati_SeSalveazaSeTiparesteSiApareInLista()
        {
            await using var telefon = await Telefon.Porneste();

            // Tapping btnNext on the empty form raises the missing-fields alert, which "OK"
            // closes. After saving, "2,5" and "3" answer the weight of each of the two pieces, and
            // the last two answers choose to print.
            var ecran = telefon.Ruleaza(Comenzi(Logare, "tap @AdaugaClicked", "tap @CreateNew", "tap btnNext", "OK",
                ExpeditorSiDestinatar.Skip(2).ToArray(), "tap @SaveClicked", "2,5", "3", "Tipărește", "yes"));

            Assert.Contains("Câmpurile Nume, Telefon, Țara, Oraș, Adresa nu sunt completate.", ecran);
            // Picking the town takes its own field's error away.
            Assert.Contains("tilTown: SfTextInputLayout\n", Dupa(ecran, "pick cmbOras 0"));
            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.StartsWith("== ListColeteAdaugate", ultimul);
            Assert.Contains("Ion Pop | 0744111222 | Sibiu | Sibiu | Calle Mayor 1 | Ana Garcia", ultimul);
            // The server numbers the new AWB 500002, the next after the one it already holds; its
            // weight of 5.5 is 2.5 + 3 from the two prompts.
            var awb = Assert.Single(telefon.Date.Awbs, a => a.Id == 500002);
            Assert.Equal((2, 5.5m, "Madrid"), (awb.Pieces, awb.Weight, awb.RecipientTown));
            // GetSaveAddColet takes a date and returns that day's parcels; exactly one was saved
            // today.
            var colet = Assert.Single(await telefon.BazaDeDate().GetSaveAddColet(DateTime.UtcNow));
            // The sum is the server's: 10 EUR + 2 EUR a kilogram.
            Assert.Equal((500002, "50000201", 21.0), (colet.ID, colet.Barcode, colet.Suma));
            // The weight rows keep the order in which the prompts were answered.
            Assert.Equal(new[] { 2.5, 3 }, (await telefon.BazaDeDate().GetGrutatiByColet(500002)).Select(g => g.Cantitate));
            var zpl = telefon.Imprimanta();
            // One label per piece, with barcodes ending in 01 and 02; the weights print with a
            // decimal comma.
            Assert.Contains("^FD>;50000201^FS", zpl);
            Assert.Contains("^FD>;50000202^FS", zpl);
            Assert.Contains("Greutate: 2,5 kg", zpl);
            Assert.Contains("Nume: Ana Garcia", zpl);
        }

        /// <summary>
        /// A country changed on a step gone back to, with its optional county left empty, takes no county of
        /// the old country with it, on either side.
        /// </summary>
        [Fact]
        public async Task ColetNou_TaraSchimbataFaraJudet_NuPastreazaJudetulVechi()
        {
            await using var telefon = await Telefon.Porneste();

            // The sender first gets country 0 with a county and a town, then goes back and
            // switches to country 1, picking only a town. The recipient goes the same way, from
            // country 1 with a county to country 3. After the save, "no" declines printing.
            telefon.Ruleaza(Comenzi(Logare, "tap @AdaugaClicked", "tap @CreateNew",
                "type entryNume Ion Pop", "type entryTelefon 0744111222", "pick cmbTara 0", "pick cmbJudet 0", "pick cmbOras 0",
                "type editorAdresa Str. Morii 5", "tap btnNext", "back", "pick cmbTara 1", "pick cmbOras 1", "tap btnNext",
                "type entryNumeDestinatar Ana Garcia", "type entryTelefonDestinatar 0034611222333", "pick cmbTaraDestinatar 1",
                "pick cmbJudetDestinatar 0", "pick cmbOrasDestinatar 0", "type editorAdresaDestinatar Calle Mayor 1", "tap btnNext",
                "back", "pick cmbTaraDestinatar 3", "pick cmbOrasDestinatar 0", "tap btnNext",
                "type editorContinut Haine", "type entryBucati 1", "type entryGreutate 5", "pick cmbTip 0", "pick cmbMoneda 1", "pick cmbFirma 0",
                "tap @SaveClicked", "no"));

            var awb = Assert.Single(telefon.Date.Awbs, a => a.Id == 500002);
            // Both counties must come out empty rather than keep the county picked before the
            // country changed.
            Assert.Equal(("Germania", "", "Stuttgart"), (awb.SenderCountry, awb.SenderCounty, awb.SenderTown));
            Assert.Equal(("Spania", "", "Madrid"), (awb.RecipientCountry, awb.RecipientCounty, awb.RecipientTown));
        }

        [Fact]
        public async Task ColeteleZilei_PeDataSiCautateDupaOriceCamp()
        {
            await using var telefon = await Telefon.Porneste();
            await ColeteleZilei(telefon);
            // The date command takes its date as yyyy-MM-dd.
            var ieri = DateTime.UtcNow.Date.AddDays(-1).ToString("yyyy-MM-dd");

            var ecran = telefon.Ruleaza(Comenzi(Logare, "tap @AdaugaClicked", "type entryComanda madrid", "type entryComanda carti",
                "type entryComanda ", "date datePicker " + ieri));

            // Opening the list shows today's two parcels and not yesterday's.
            Assert.Contains("listData: SfListView 2 items", Dupa(ecran, "tap @AdaugaClicked"));
            // The parcel to Madrid has no county and no sender town, and is found all the same.
            var madrid = Dupa(ecran, "type entryComanda madrid");
            // The lower-case "madrid" finds the recipient town Madrid, so the search is expected
            // to ignore case.
            Assert.Contains("listData: SfListView 1 item", madrid);
            Assert.Contains("Pop Ioan", madrid);
            // "carti" matches the second parcel only through its contents, so the search covers
            // that field too.
            Assert.Contains("Hans Berg", Dupa(ecran, "type entryComanda carti"));
            // Emptying the search box brings back the whole day's list.
            Assert.Contains("listData: SfListView 2 items", Dupa(ecran, "type entryComanda "));
            var ieriEcran = Dupa(ecran, "date datePicker " + ieri);
            // Picking yesterday swaps the list to the one parcel of that day.
            Assert.Contains("listData: SfListView 1 item", ieriEcran);
            Assert.Contains("Luca Rossi", ieriEcran);
        }

        [Fact]
        public async Task TiparireZebra_EtichetaChitantaSiRaportulZilei()
        {
            await using var telefon = await Telefon.Porneste();
            await ColeteleZilei(telefon);

            // With no BTSPP printer set, the output read by Imprimanta() is ZPL. Each print starts
            // by swiping the first row, AWB 500001, left to reach its actions.
            telefon.Ruleaza(Comenzi(Logare, "tap @AdaugaClicked", "swipe listData 0 left", "tap @PrintClicked",
                "swipe listData 0 left", "tap @PrintRecepitClicked", "tap @PrintRaportZi"));

            var zpl = telefon.Imprimanta();
            // Two labels, one per barcode, each with its piece's weight.
            Assert.Contains("^FD>;50000101^FS", zpl);
            // Each label's weight is followed by its own barcode: 3 kg with piece 01 and 4.5 kg
            // with piece 02, taken from the weight rows in order.
            Assert.Contains("Greutate: 3 kg^FS^BY3,3,65^FT48,924^BCN,,Y,N^FD>;50000101", zpl);
            Assert.Contains("Greutate: 4,5 kg^FS^BY3,3,65^FT48,924^BCN,,Y,N^FD>;50000102", zpl);
            Assert.Contains("Nume: Pop Ioan", zpl);
            // An address over 30 characters goes on two lines, the second to its last character.
            Assert.Contains("^FDAdresa: Str. Republicii nr. 45, bl. A2^FS^FT20,439^A0N,25,24^FH\\^FD, ap. 7^FS", zpl);
            // The receipt: the server's series and number, both AWBs.
            Assert.Contains("CHITANA", zpl);
            Assert.Contains("Serie: ETC", zpl);
            Assert.Contains("AWB 2: 50000102/10.06.2025", zpl);
            // The report: both parcels of the day and their totals.
            Assert.Contains("RAPORT COLETARIE", zpl);
            // Each parcel is priced in its own currency, and the last line totals per currency, 25
            // EUR and 70 LEI, leaving out yesterday's 5 EUR.
            Assert.Contains("Pret: 25 EUR", zpl);
            Assert.Contains("Pret: 70 LEI", zpl);
            Assert.Contains("25 EURO 70 LEI", zpl);
        }

        [Fact]
        public async Task TiparireBtspp_EtichetaChitantaSiRaportulZilei()
        {
            await using var telefon = await Telefon.Porneste();
            // Naming a BTSPP device sends printing to that address in TSPL instead of ZPL;
            // Imprimanta with the address reads what that device received.
            telefon.Bluetooth = "BTSPP-1=AA:BB:CC:DD:EE:FF";
            await ColeteleZilei(telefon);

            telefon.Ruleaza(Comenzi(Logare, "tap @AdaugaClicked", "swipe listData 0 left", "tap @PrintClicked",
                "swipe listData 0 left", "tap @PrintRecepitClicked", "tap @PrintRaportZi"));

            var tspl = telefon.Imprimanta("AA:BB:CC:DD:EE:FF");
            // The second piece's barcode, numbered 01/02 as on the ZPL labels.
            Assert.Contains("\"128\",100,4,0,2,6,\"50000102\"", tspl);
            Assert.Contains("\"Bucati:2     Greutate: 4,5kg\"", tspl);
            Assert.Contains("\"Nume:Pop Ioan\"", tspl);
            Assert.Contains("\"CHITANTA\"", tspl);
            Assert.Contains("\"AWB 50000101/10.06.2025\"", tspl);
            // The receipt lists each piece's weight, here piece 2's 4.5 kg.
            Assert.Contains("\"Greutate « Colet- (2):4,5 kg\"", tspl);
            Assert.Contains("\"RAPORT COLETARIE\"", tspl);
            Assert.Contains("\"Pret: 70LEI\"", tspl);
            // The same day totals as in the ZPL report, with a trailing space inside the quotes.
            Assert.Contains("\"25 EURO 70 LEI \"", tspl);

            // With a weight row gone, the receipt can't be laid out, and that is shown.
            var db = telefon.BazaDeDate();
            // Removes the 4.5 kg row, leaving two pieces with one weight. No new login is needed,
            // since the phone is still logged in, and "Ok" closes the alert.
            await db.DeleteGreutateAWB((await db.GetGrutatiByColet(500001))[1]);
            var faraGreutate = telefon.Ruleaza("tap @AdaugaClicked", "swipe listData 0 left", "tap @PrintRecepitClicked", "Ok");
            Assert.Contains("[alert] Eroare: Eroare la procesarea datelor.", faraGreutate);
        }

        [Fact]
        public async Task ColetSalvat_SeDeschideDinListaSiSeTipareste()
        {
            await using var telefon = await Telefon.Porneste();
            // Saves a one-piece parcel without printing ("no"), then leaves the wizard and
            // confirms with "yes".
            telefon.Ruleaza(Comenzi(Logare, ExpeditorSiDestinatar, "type entryBucati 1", "tap @SaveClicked", "no", "tap @RenuntaClicked", "yes"));

            // Reopening the first list row refills the wizard; saving again only shows the
            // already-saved message. Each print choice is followed by a question that is answered
            // "no".
            var ecran = telefon.Ruleaza("tap @AdaugaClicked", "item listData 0", "tap btnNext", "tap btnNext",
                "tap @SaveClicked", "Ok", "tap @PrintClicked", "Tipărește", "no", "tap @PrintClicked", "Tipărește chitanța", "no");

            var expeditor = Dupa(ecran, "item listData 0");
            Assert.Contains("entryNume: Entry \"Ion Pop\"", expeditor);
            // The county and the town come back as the names picked at index 0 when the parcel was
            // created.
            Assert.Contains("cmbJudet: SfAutoComplete \"Sibiu\"", expeditor);
            Assert.Contains("cmbOras: SfAutoComplete \"Sibiu\"", expeditor);
            Assert.Contains("cmbOrasDestinatar: SfAutoComplete \"Madrid\"", Dupa(ecran, "tap btnNext"));
            // The weight box shows the stored 5 as a number.
            Assert.Contains("entryGreutate: SfNumericUpDown 5", ecran);
            Assert.Contains("Coletul este salvat și nu mai poate fi modificat.", ecran);
            Assert.Contains("^FD>;50000201^FS", telefon.Imprimanta());
            Assert.Contains("CHITANA", telefon.Imprimanta());
        }

        /// <summary>
        /// The pieces field checks itself (its XAML names the weight's check), and an AWB the server refuses
        /// is shown in the server's words and not kept.
        /// </summary>
        [Fact]
        public async Task Bunuri_BucatiGoaleSiAwbRefuzat()
        {
            await using var telefon = await Telefon.Porneste();
            telefon.Ruleaza(Logare);
            // Removing the company picked by cmbFirma 0 makes the server refuse the AWB at save;
            // the list is changed while holding Date.Gate.
            lock (telefon.Date.Gate)
            {
                telefon.Date.Companies.RemoveAll(c => c.Name == "Exemplu Trans SRL");
            }

            // The goods script types 2 pieces; emptying the field and then typing 1 shows the
            // empty-field check before the save.
            var ecran = telefon.Ruleaza(Comenzi(ExpeditorSiDestinatar, "type entryBucati ", "type entryBucati 1", "tap @SaveClicked"));

            var bucatiGoale = Dupa(ecran, "type entryBucati ");
            Assert.Contains("tilBucati: SfTextInputLayout error", bucatiGoale);
            // The weight's field shows no error while the pieces field is empty.
            Assert.Contains("tilGreutate: SfTextInputLayout\n", bucatiGoale);
            Assert.Contains("[alert] Eroare: Firma Exemplu Trans SRL nu exista", ecran);
            // After the refusal the goods screen stays open.
            Assert.StartsWith("== Bunuri", Telefon.UltimulEcran(ecran));
            // Nothing is saved on the phone, and the server still has only the AWB it held before.
            Assert.Empty(await telefon.BazaDeDate().GetSaveAddColet(DateTime.UtcNow));
            Assert.Single(telefon.Date.Awbs);
        }
    }
}
