// Stand-in for the data behind the company's three services (the REST service at csp/dm/rest, the
// parcel service at api/ and the booking SOAP service): one in-memory store, loaded from seed.json
// (embedded beside this file) or from the file the server keeps it in (ServerHost). Every reply is
// computed from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public class Store
    {
        /// <summary>Every request locks this while it reads or changes the store.</summary>
        public readonly object Gate = new object();

        // users and the Travel side
        public List<User> Users { get; set; } = new();
        public List<RouteSheet> RouteSheets { get; set; } = new();
        public List<Driver> Drivers { get; set; } = new();
        public List<DriverOnSheet> DriversOnSheets { get; set; } = new();
        public List<DrivingPeriod> DrivingPeriods { get; set; } = new();
        public List<Passenger> Passengers { get; set; } = new();
        public List<TicketReport> TicketReports { get; set; } = new();

        // booking service
        public List<Station> Stations { get; set; } = new();
        public List<Line> Lines { get; set; } = new();
        public decimal ReturnReduction { get; set; }
        public List<DiscountRate> Discounts { get; set; } = new();
        public string TicketSeries { get; set; } = "ET";
        public string IssuedBy { get; set; } = "";
        public List<Booking> Bookings { get; set; } = new();

        // parcel service
        public List<Country> Countries { get; set; } = new();
        public List<County> Counties { get; set; } = new();
        public List<Locality> Localities { get; set; } = new();
        public List<Car> Cars { get; set; } = new();
        public List<Company> Companies { get; set; } = new();
        public List<ParcelTariff> ParcelTariffs { get; set; } = new();
        public List<Currency> Currencies { get; set; } = new();
        public string ReceiptSeries { get; set; } = "";
        public List<Awb> Awbs { get; set; } = new();
        public List<Scan> Scans { get; set; } = new();
        public List<Handover> Handovers { get; set; } = new();

        static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        public static Store LoadSeed()
        {
            using var stream = typeof(Store).Assembly.GetManifestResourceStream("Server.seed.json")
                ?? throw new InvalidOperationException("seed.json is not embedded in the server assembly");
            return JsonSerializer.Deserialize<Store>(stream, JsonOptions)!;
        }

        /// <summary>A store saved with ToJson.</summary>
        public static Store Load(string file)
        {
            using var stream = File.OpenRead(file);
            return JsonSerializer.Deserialize<Store>(stream, JsonOptions)!;
        }

        /// <summary>Every list and setting of the store (not Gate), as LoadSeed and Load read them.</summary>
        public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);

        public static string Resource(string name)
        {
            using var stream = typeof(Store).Assembly.GetManifestResourceStream("Server." + name)
                ?? throw new InvalidOperationException(name + " is not embedded in the server assembly");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        public static int NextId(IEnumerable<int> ids, int first = 1) => Math.Max(first, ids.DefaultIfEmpty(0).Max() + 1);

        public User? FindUser(string? code, string? password, Func<User, bool> side) =>
            Users.FirstOrDefault(u => side(u) && string.Equals(u.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);

        public Station? Station(long id) => Stations.FirstOrDefault(s => s.Id == id);

        /// <summary>Parses a number written in either culture's decimal separator ("5,5" or "5.5").</summary>
        public static bool TryNumber(string? text, out decimal value) =>
            decimal.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        public static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public class User
    {
        public int Id { get; set; }
        public string Code { get; set; } = "";
        public string Password { get; set; } = "";
        public string Name { get; set; } = "";
        public string Company { get; set; } = "";
        public bool Travel { get; set; }
        public bool Parcel { get; set; }
    }

    public class RouteSheet
    {
        public int Id { get; set; }
        public string Nr { get; set; } = "";
        public string Route { get; set; } = "";
        public string Car { get; set; } = "";
    }

    public class Driver
    {
        public int Id { get; set; }
        public string Cnp { get; set; } = "";
        public string Name { get; set; } = "";
        public string County { get; set; } = "";
        public string Locality { get; set; } = "";
    }

    /// <summary>A driver checked onto a route sheet (verificaSofer) and maybe off it (debarcaSofer).</summary>
    public class DriverOnSheet
    {
        public int DriverId { get; set; }
        public string Fp { get; set; } = "";
        public string? In { get; set; }
        public string? Out { get; set; }
        public int UserOut { get; set; }
        public double LatitudeOut { get; set; }
        public double LongitudeOut { get; set; }
        public string? PlaceOut { get; set; }
    }

    public class DrivingPeriod
    {
        public int Id { get; set; }
        public string Fp { get; set; } = "";
        public int DriverId { get; set; }
        public string Start { get; set; } = "";
        public string? End { get; set; }
        public int UserIn { get; set; }
        public int UserOut { get; set; }
        public double LatitudeIn { get; set; }
        public double LongitudeIn { get; set; }
        public double LatitudeOut { get; set; }
        public double LongitudeOut { get; set; }
    }

    /// <summary>A passenger boarded on a route sheet by ticket code (verificcalator).</summary>
    public class Passenger
    {
        public int Id { get; set; }
        public string Ticket { get; set; } = "";
        public string Fp { get; set; } = "";
        public int UserIn { get; set; }
        public string? In { get; set; }
        public string? PlaceIn { get; set; }
        public double LatitudeIn { get; set; }
        public double LongitudeIn { get; set; }
        public string? Out { get; set; }
        public int UserOut { get; set; }
        public string? PlaceOut { get; set; }
        public double LatitudeOut { get; set; }
        public double LongitudeOut { get; set; }
    }

    /// <summary>A ticket the phone reported as issued (setbilet).</summary>
    public class TicketReport
    {
        public int Id { get; set; }
        public string BookingCode { get; set; } = "";
        public string Ticket { get; set; } = "";
        public int UserId { get; set; }
        public string Fp { get; set; } = "";
        public decimal Price { get; set; }
        public string Currency { get; set; } = "";
        public string Passenger { get; set; } = "";
    }

    public class Station
    {
        public long Id { get; set; }
        public string Country { get; set; } = "";
        public string City { get; set; } = "";
        public string CoachStation { get; set; } = "";
    }

    public class Line
    {
        public long Id { get; set; }
        public string Code { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>Running days of the first stop, Monday first: "1010100".</summary>
        public string Days { get; set; } = "1111111";
        public string StartDate { get; set; } = "";
        public string EndDate { get; set; } = "";
        public string Currency { get; set; } = "EUR";
        public List<Stop> Stops { get; set; } = new();
    }

    public class Stop
    {
        public long Station { get; set; }
        /// <summary>Days after the run's start at the first stop.</summary>
        public int Day { get; set; }
        public string Time { get; set; } = "";
        /// <summary>Fare from the first stop; a fare between two stops is the difference.</summary>
        public decimal Fare { get; set; }
    }

    public class DiscountRate
    {
        public string Description { get; set; } = "";
        public decimal Percentage { get; set; }
    }

    public class Booking
    {
        public string Code { get; set; } = "";
        public long Line { get; set; }
        public long Departure { get; set; }
        public long Arrival { get; set; }
        public string Date { get; set; } = "";
        public bool RoundTrip { get; set; }
        public decimal Discount { get; set; }
        public decimal Price { get; set; }
        public string Currency { get; set; } = "";
        public int PassengerId { get; set; }
        public string Passenger { get; set; } = "";
        public string Passport { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Address { get; set; } = "";
        public string Cnp { get; set; } = "";
        public string BirthDate { get; set; } = "";
        public string Notes { get; set; } = "";
        public List<BookingLeg> Legs { get; set; } = new();
    }

    public class BookingLeg
    {
        public int TicketId { get; set; }
        public string Series { get; set; } = "";
        /// <summary>0 for the legs after the first: the booking's ticket is the first leg's.</summary>
        public long Number { get; set; }
        public long Departure { get; set; }
        public long Arrival { get; set; }
        public string Date { get; set; } = "";
        public decimal Amount { get; set; }
    }

    public class Country { public int Id { get; set; } public string Name { get; set; } = ""; }
    public class County { public int Id { get; set; } public int CountryId { get; set; } public string Name { get; set; } = ""; }
    public class Locality { public int Id { get; set; } public int CountryId { get; set; } public int? CountyId { get; set; } public string Name { get; set; } = ""; }
    public class Car { public int Id { get; set; } public string Plate { get; set; } = ""; }
    public class Company { public int Id { get; set; } public string Name { get; set; } = ""; }
    public class ParcelTariff { public string Type { get; set; } = ""; public decimal Base { get; set; } public decimal PerKg { get; set; } }
    public class Currency { public string Name { get; set; } = ""; public decimal PerEur { get; set; } }

    public class Awb
    {
        public int Id { get; set; }
        public string Date { get; set; } = "";
        public int User { get; set; }
        public string SenderName { get; set; } = "";
        public string SenderAddress { get; set; } = "";
        public string SenderPhone { get; set; } = "";
        public string SenderCountry { get; set; } = "";
        public string SenderCounty { get; set; } = "";
        public string SenderTown { get; set; } = "";
        public string RecipientName { get; set; } = "";
        public string RecipientAddress { get; set; } = "";
        public string RecipientPhone { get; set; } = "";
        public string RecipientCountry { get; set; } = "";
        public string RecipientCounty { get; set; } = "";
        public string RecipientTown { get; set; } = "";
        public string Type { get; set; } = "";
        public int Pieces { get; set; }
        public decimal Weight { get; set; }
        public string Contents { get; set; } = "";
        public string Company { get; set; } = "";
        public string Currency { get; set; } = "";
        public decimal Sum { get; set; }
        public int Receipt { get; set; }
        public List<string> Barcodes { get; set; } = new();
    }

    /// <summary>A parcel code scanned in (intrare) or out (iesire).</summary>
    public class Scan
    {
        public int Id { get; set; }
        public bool Incoming { get; set; }
        public string Code { get; set; } = "";
        public string When { get; set; } = "";
        public int Operator { get; set; }
        public int Car { get; set; }
        public int Driver { get; set; }
        public int Locality { get; set; }
    }

    public class Handover
    {
        public int Id { get; set; }
        public string Code { get; set; } = "";
        public int User { get; set; }
        public string When { get; set; } = "";
    }
}
