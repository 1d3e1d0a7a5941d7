// Stand-in for the company's parcel service at api/{class}?appid=…&params (APIAlritec.MethodGet and
// MethodPost): login, the reference lists (tari, judete, localitati, auto, soferi, firmabilet), parcel
// scans in and out (intrare, iesire), new parcels (awb, getawbinfo) and hand-overs (predare).
// Parameters come in the query string. Replies are JSON: {"Children":[…]} lists in the shapes of
// ClaseDB.cs, {"ID":…} for what was stored, and {"eroare":"…"} for what the service refuses (the
// callers look for "eroare": Predare and Bunuri case-sensitively, LoginPage in lower case).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    static class Api
    {
        static readonly HashSet<string> PostClasses = new() { "intrare", "iesire", "awb", "predare" };

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapMethods("/api/{cls}", new[] { "GET", "POST" }, async (string cls, HttpRequest request) =>
            {
                cls = cls.ToLowerInvariant();
                var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var q in request.Query)
                    p[q.Key] = q.Value.ToString();
                if (request.HasFormContentType)
                    foreach (var f in await request.ReadFormAsync())
                        p[f.Key] = f.Value.ToString();

                if (string.IsNullOrEmpty(Get(p, "appid")))
                    return Error("appid lipsa");
                bool post = HttpMethods.IsPost(request.Method);
                if (post != PostClasses.Contains(cls) && IsKnown(cls))
                    return Results.StatusCode(405);

                lock (store.Gate)
                {
                    return cls switch
                    {
                        "login" => Login(store, p),
                        "tari" => List(store.Countries.Select(c => new { Id = c.Id, Denumire = c.Name })),
                        "judete" => List(store.Counties.Select(c => new { Id = c.Id, IDTara = c.CountryId, Denumire = c.Name })),
                        "localitati" => List(store.Localities.Select(l => new
                        {
                            ID = l.Id,
                            IDTara = l.CountryId,
                            IDJudet = l.CountyId,
                            Localitate = l.Name,
                            Judet = store.Counties.FirstOrDefault(c => c.Id == l.CountyId)?.Name,
                        })),
                        "auto" => List(store.Cars.Select(c => new { IDAuto = c.Id, NrInmatriculare = c.Plate })),
                        "soferi" => List(store.Drivers.Select(d => new { IDSofer = d.Id, NumeSofer = d.Name })),
                        "firmabilet" => List(store.Companies.Select(c => new { Id = c.Id, Denumire = c.Name })),
                        "intrare" => ScanCode(store, p, true),
                        "iesire" => ScanCode(store, p, false),
                        "awb" => NewAwb(store, p),
                        "getawbinfo" => AwbInfo(store, p),
                        "predare" => HandOver(store, p),
                        _ => Results.NotFound(),
                    };
                }
            });
        }

        static bool IsKnown(string cls) => cls is "login" or "tari" or "judete" or "localitati" or "auto" or "soferi" or "firmabilet"
            or "intrare" or "iesire" or "awb" or "getawbinfo" or "predare";

        static string Get(Dictionary<string, string> p, string name) => p.TryGetValue(name, out var v) ? v.Trim() : "";

        static IResult Error(string message) => Reply.Json(new Dictionary<string, string> { ["eroare"] = message });

        static IResult List<T>(IEnumerable<T> children) => Reply.Json(new { Children = children.ToList() });

        static User? ParcelUser(Store store, Dictionary<string, string> p) =>
            store.FindUser(Get(p, "username"), p.TryGetValue("password", out var pw) ? pw : null, u => u.Parcel);

        static IResult Login(Store store, Dictionary<string, string> p)
        {
            var user = ParcelUser(store, p);
            return user == null ? Error("Utilizator sau parola gresita") : Reply.Json(new { ID = user.Id, Nume = user.Name });
        }

        /// <summary>intrare / iesire: one parcel code scanned in or out, with car, driver and place.</summary>
        static IResult ScanCode(Store store, Dictionary<string, string> p, bool incoming)
        {
            var user = ParcelUser(store, p);
            if (user == null)
                return Error("Utilizator sau parola gresita");
            var code = Get(p, "codbara");
            if (code == "")
                return Error("Codul de bare lipseste");
            if (!DateTime.TryParseExact(Get(p, "dataeveniment"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var when))
                return Error("Data evenimentului este invalida");
            int.TryParse(Get(p, "idauto"), out var car);
            int.TryParse(Get(p, "idsofer"), out var driver);
            int.TryParse(Get(p, "idlocalitate"), out var locality);
            if (!store.Cars.Any(c => c.Id == car))
                return Error("Masina " + car + " nu exista");
            if (!store.Drivers.Any(d => d.Id == driver))
                return Error("Soferul " + driver + " nu exista");
            if (!store.Localities.Any(l => l.Id == locality))
                return Error("Localitatea " + locality + " nu exista");

            var whenText = when.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Sent again after a lost reply: the same scan, the same id.
            var scan = store.Scans.FirstOrDefault(s => s.Incoming == incoming && s.Code == code && s.When == whenText && s.Operator == user.Id);
            if (scan == null)
            {
                scan = new Scan
                {
                    Id = Store.NextId(store.Scans.Select(s => s.Id)),
                    Incoming = incoming,
                    Code = code,
                    When = whenText,
                    Operator = user.Id,
                    Car = car,
                    Driver = driver,
                    Locality = locality,
                };
                store.Scans.Add(scan);
            }
            return Reply.Json(new { ID = scan.Id });
        }

        /// <summary>awb: a new parcel; numbers it, one barcode per piece, the sum from weight and type.</summary>
        static IResult NewAwb(Store store, Dictionary<string, string> p)
        {
            var user = ParcelUser(store, p);
            if (user == null)
                return Error("Utilizator sau parola gresita");
            string[] required = { "expnume", "exptara", "destnume", "desttara", "tiptrimitere", "firmabilet", "monedaplata" };
            var missing = required.FirstOrDefault(r => Get(p, r) == "");
            if (missing != null)
                return Error("Campul " + missing + " lipseste");
            foreach (var field in new[] { "exptara", "desttara" })
                if (!store.Countries.Any(c => string.Equals(c.Name, Get(p, field), StringComparison.OrdinalIgnoreCase)))
                    return Error("Tara " + Get(p, field) + " nu exista");
            var tariff = store.ParcelTariffs.FirstOrDefault(t => string.Equals(t.Type, Get(p, "tiptrimitere"), StringComparison.OrdinalIgnoreCase));
            if (tariff == null)
                return Error("Tipul de trimitere " + Get(p, "tiptrimitere") + " nu exista");
            var currency = store.Currencies.FirstOrDefault(c => string.Equals(c.Name, Get(p, "monedaplata"), StringComparison.OrdinalIgnoreCase));
            if (currency == null)
                return Error("Moneda " + Get(p, "monedaplata") + " nu exista");
            var company = store.Companies.FirstOrDefault(c => string.Equals(c.Name, Get(p, "firmabilet"), StringComparison.OrdinalIgnoreCase));
            if (company == null)
                return Error("Firma " + Get(p, "firmabilet") + " nu exista");
            if (!Store.TryNumber(Get(p, "bucati"), out var piecesNumber) || piecesNumber < 1)
                return Error("Numarul de bucati este invalid");
            if (!Store.TryNumber(Get(p, "greutate"), out var weight) || weight <= 0)
                return Error("Greutatea este invalida");

            int pieces = (int)Math.Ceiling(piecesNumber);
            int id = Store.NextId(store.Awbs.Select(a => a.Id), 500001);
            // The tariff is in EUR; the sum is in the chosen currency, rounded up to a whole unit.
            var sum = Math.Ceiling((tariff.Base + tariff.PerKg * weight) * currency.PerEur);
            var awb = new Awb
            {
                Id = id,
                Date = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                User = user.Id,
                SenderName = Get(p, "expnume"),
                SenderAddress = Get(p, "expadresa"),
                SenderPhone = Get(p, "exptelefon"),
                SenderCountry = Get(p, "exptara"),
                SenderCounty = Get(p, "expjudet"),
                SenderTown = Get(p, "exporas"),
                RecipientName = Get(p, "destnume"),
                RecipientAddress = Get(p, "destadresa"),
                RecipientPhone = Get(p, "desttelefon"),
                RecipientCountry = Get(p, "desttara"),
                RecipientCounty = Get(p, "destjudet"),
                RecipientTown = Get(p, "destoras"),
                Type = tariff.Type,
                Pieces = pieces,
                Weight = weight,
                Contents = Get(p, "continut"),
                Company = company.Name,
                Currency = currency.Name,
                Sum = sum,
                Receipt = Store.NextId(store.Awbs.Select(a => a.Receipt)),
                // Even-length digits: the labels print them as Code 128 subset C.
                Barcodes = Enumerable.Range(1, pieces).Select(i => id.ToString(CultureInfo.InvariantCulture) + i.ToString("00", CultureInfo.InvariantCulture)).ToList(),
            };
            store.Awbs.Add(awb);
            return Reply.Json(new { ID = awb.Id });
        }

        /// <summary>getawbinfo: the parcel as AWBInfo (AWBClass.cs); Coduribara is a JSON array inside a string.</summary>
        static IResult AwbInfo(Store store, Dictionary<string, string> p)
        {
            int.TryParse(Get(p, "id"), out var id);
            var a = store.Awbs.FirstOrDefault(x => x.Id == id);
            if (a == null)
                return Error("AWB-ul " + Get(p, "id") + " nu exista");
            string n(decimal d) => d.ToString("0.##", CultureInfo.InvariantCulture);
            return Reply.Json(new
            {
                Data = a.Date,
                Suma = n(a.Sum),
                Monedaplata = a.Currency,
                Tiptrimitere = a.Type,
                Expnume = a.SenderName,
                Expadresa = a.SenderAddress,
                Bucati = a.Pieces.ToString(CultureInfo.InvariantCulture),
                Exporas = a.SenderTown,
                Exptelefon = a.SenderPhone,
                Expjudet = a.SenderCounty,
                Exptara = a.SenderCountry,
                Expemail = "",
                Destnume = a.RecipientName,
                Destoras = a.RecipientTown,
                Destadresa = a.RecipientAddress,
                Desttelefon = a.RecipientPhone,
                Destjudet = a.RecipientCounty,
                Desttara = a.RecipientCountry,
                Destemail = "",
                Greutate = n(a.Weight),
                Continut = a.Contents,
                Sumaramburs = "0",
                Serie = store.ReceiptSeries,
                Chitanta = a.Receipt.ToString(CultureInfo.InvariantCulture),
                Firmabilet = a.Company,
                Coduribara = JsonSerializer.Serialize(a.Barcodes),
            });
        }

        /// <summary>predare: a parcel code handed over; the code must be a known parcel, handed over once.</summary>
        static IResult HandOver(Store store, Dictionary<string, string> p)
        {
            var user = ParcelUser(store, p);
            if (user == null)
                return Error("Utilizator sau parola gresita");
            var code = Get(p, "codbara");
            bool known = store.Awbs.Any(a => a.Barcodes.Contains(code)) || store.Scans.Any(s => s.Code == code);
            if (code == "" || !known)
                return Error("Coletul nu exista");
            if (store.Handovers.Any(h => h.Code == code))
                return Error("Coletul a fost deja predat");
            var handover = new Handover
            {
                Id = Store.NextId(store.Handovers.Select(h => h.Id)),
                Code = code,
                User = user.Id,
                When = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            };
            store.Handovers.Add(handover);
            return Reply.Json(new { ID = handover.Id });
        }
    }
}
