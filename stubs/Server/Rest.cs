// Stand-in for the company's REST service at csp/dm/rest/ (the calls of APIAlritec: login, existaFP,
// verificaSofer, debarcaSofer, updateStartCondus, updateEndCondus, setbilet, stergecalator,
// debarccalator, verificcalator). POST bodies are the app's classes as Newtonsoft writes them;
// replies are what APIAlritec parses: JSON objects or plain-text numbers, and a non-success status
// for what the service doesn't know.
using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    static class Rest
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            var rest = app.MapGroup("/csp/dm/rest");

            rest.MapGet("/login/{user}/{password}", (string user, string password) =>
            {
                lock (store.Gate)
                {
                    var found = store.FindUser(user, password, u => u.Travel);
                    if (found == null)
                        return Reply.Status(401, "Utilizator sau parola gresita");
                    return Reply.Json(new { UserID = found.Id, UserName = found.Name, UserCode = found.Code, Password = found.Password, Firma = found.Company });
                }
            });

            rest.MapGet("/existaFP/{nr}", (string nr) =>
            {
                lock (store.Gate)
                {
                    var sheet = store.RouteSheets.FirstOrDefault(f => string.Equals(f.Nr, nr.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (sheet == null)
                        return Reply.Status(404, "Foaia de parcurs " + nr + " nu exista");
                    return Reply.Json(new { ID = sheet.Id, Nume = sheet.Route });
                }
            });

            // Soferi: the driver by CNP, checked onto the sheet FPP.
            rest.MapPost("/verificaSofer", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var cnp = Reply.Str(body, "CNP").Trim();
                    var fp = Reply.Str(body, "FPP").Trim();
                    var driver = store.Drivers.FirstOrDefault(d => d.Cnp == cnp);
                    if (driver == null)
                        return Reply.Status(404, "Soferul cu CNP " + cnp + " nu exista");
                    var onSheet = store.DriversOnSheets.FirstOrDefault(d => d.DriverId == driver.Id && d.Fp == fp);
                    if (onSheet == null)
                        store.DriversOnSheets.Add(onSheet = new DriverOnSheet { DriverId = driver.Id, Fp = fp });
                    onSheet.In = Reply.Str(body, "DataIN");
                    onSheet.Out = null;
                    return Reply.Json(new { ID = driver.Id.ToString(), Judet = driver.County, Localitate = driver.Locality, Nume = driver.Name });
                }
            });

            // Soferi: the driver IDServer leaves the sheet FPP; answers IDServer as plain text.
            rest.MapPost("/debarcaSofer", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var id = Reply.Int(body, "IDServer");
                    var fp = Reply.Str(body, "FPP").Trim();
                    var onSheet = store.DriversOnSheets.FirstOrDefault(d => d.DriverId == id && d.Fp == fp);
                    if (onSheet == null)
                        return Reply.Status(404, "Soferul nu este pe foaia de parcurs " + fp);
                    if (onSheet.Out == null)
                    {
                        onSheet.Out = Reply.Str(body, "DataOUT");
                        onSheet.UserOut = Reply.Int(body, "UserIdOUT");
                        onSheet.LatitudeOut = Reply.Double(body, "LatitudeOUT");
                        onSheet.LongitudeOut = Reply.Double(body, "LongitudeOUT");
                        onSheet.PlaceOut = Reply.Str(body, "LocalitateDebarcare");
                    }
                    return Reply.Text(onSheet.DriverId.ToString());
                }
            });

            // Condus: a driving period starts; answers its id (the same id when the start is sent again).
            rest.MapPost("/updateStartCondus", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var fp = Reply.Str(body, "FPP").Trim();
                    var cnp = Reply.Str(body, "SoferCNP").Trim();
                    var start = Reply.Str(body, "StartDriveS");
                    if (start == "") start = Reply.Str(body, "StartDrive");
                    if (!store.RouteSheets.Any(f => f.Nr == fp))
                        return Reply.Status(404, "Foaia de parcurs " + fp + " nu exista");
                    var driver = store.Drivers.FirstOrDefault(d => d.Cnp == cnp);
                    if (driver == null)
                        return Reply.Status(404, "Soferul cu CNP " + cnp + " nu exista");
                    var period = store.DrivingPeriods.FirstOrDefault(p => p.Fp == fp && p.DriverId == driver.Id && p.Start == start);
                    if (period == null)
                    {
                        period = new DrivingPeriod
                        {
                            Id = Store.NextId(store.DrivingPeriods.Select(p => p.Id)),
                            Fp = fp,
                            DriverId = driver.Id,
                            Start = start,
                            UserIn = Reply.Int(body, "UserIDIN"),
                            LatitudeIn = Reply.Double(body, "LatitudeIN"),
                            LongitudeIn = Reply.Double(body, "LongitudeIN"),
                        };
                        store.DrivingPeriods.Add(period);
                    }
                    return Reply.Text(period.Id.ToString());
                }
            });

            // Condus: the period IDServer ends; answers the period's id.
            rest.MapPost("/updateEndCondus", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var id = Reply.Int(body, "IDServer");
                    var period = store.DrivingPeriods.FirstOrDefault(p => p.Id == id);
                    if (period == null)
                        return Reply.Status(404, "Perioada de condus " + id + " nu exista");
                    var end = Reply.Str(body, "EndDriveS");
                    if (end == "")
                    {
                        end = Reply.Str(body, "EndDrive");
                        if (end.StartsWith("0001-01-01")) end = "";
                    }
                    if (end == "")
                        return Reply.Status(400, "Perioada de condus " + id + " nu are sfarsit");
                    if (period.End == null)
                    {
                        period.End = end;
                        period.UserOut = Reply.Int(body, "UserIDOUT");
                        period.LatitudeOut = Reply.Double(body, "LatitudeOUT");
                        period.LongitudeOut = Reply.Double(body, "LongitudeOUT");
                    }
                    return Reply.Text(period.Id.ToString());
                }
            });

            // BiletEmis: a ticket booked through the booking service, reported (again) by the phone.
            rest.MapPost("/setbilet", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var userId = Reply.Int(body, "UserID");
                    if (!store.Users.Any(u => u.Id == userId && u.Travel))
                        return Reply.Status(403, "Utilizatorul " + userId + " nu exista");
                    var code = Reply.Str(body, "bookingCode").Trim();
                    var booking = store.Bookings.FirstOrDefault(b => b.Code == code);
                    if (booking == null)
                        return Reply.Status(404, "Rezervarea " + code + " nu exista");
                    if (!Store.TryNumber(Reply.Str(body, "price"), out var price) || price < 0)
                        return Reply.Status(400, "Pret invalid");
                    var report = store.TicketReports.FirstOrDefault(r => r.BookingCode == code);
                    if (report == null)
                        store.TicketReports.Add(report = new TicketReport { Id = Store.NextId(store.TicketReports.Select(r => r.Id)), BookingCode = code });
                    report.Ticket = Reply.Str(body, "ticketfull");
                    report.UserId = userId;
                    report.Fp = Reply.Str(body, "FParcurs");
                    report.Price = price;
                    report.Currency = Reply.Str(body, "currency");
                    report.Passenger = Reply.Str(body, "Nume");
                    return Reply.Text(report.Id.ToString());
                }
            });

            rest.MapGet("/stergecalator/{id}", (string id) =>
            {
                lock (store.Gate)
                {
                    var passenger = int.TryParse(id, out var n) ? store.Passengers.FirstOrDefault(p => p.Id == n) : null;
                    if (passenger == null)
                        return Reply.Status(404, "Calatorul " + id + " nu exista");
                    store.Passengers.Remove(passenger);
                    return Reply.Text(passenger.Id.ToString());
                }
            });

            // Calatori: the passenger leaves the bus; answers the ticket and the sheet.
            rest.MapPost("/debarccalator", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var id = Reply.Int(body, "IDServer");
                    var ticket = Reply.Str(body, "Bilet").Trim();
                    var fp = Reply.Str(body, "FPP").Trim();
                    var passenger = store.Passengers.FirstOrDefault(p => p.Id == id)
                        ?? store.Passengers.FirstOrDefault(p => p.Fp == fp && string.Equals(p.Ticket, ticket, StringComparison.OrdinalIgnoreCase));
                    if (passenger == null)
                        return Reply.Status(404, "Calatorul cu biletul " + ticket + " nu este imbarcat");
                    if (passenger.Out == null)
                    {
                        passenger.Out = Reply.Str(body, "dtaout");
                        passenger.UserOut = Reply.Int(body, "useridout");
                        passenger.PlaceOut = Reply.Str(body, "locdebarcare");
                        passenger.LatitudeOut = Reply.Double(body, "Latitudeout");
                        passenger.LongitudeOut = Reply.Double(body, "Longitudeout");
                    }
                    return Reply.Json(new { Bilet = passenger.Ticket, NrFP = passenger.Fp });
                }
            });

            // Calatori: boards the passenger of ticket Bilet on sheet FPP; answers
            // "IDServer^Calator^LocalitatePlecare^LocalitateDestinatie^FPP^Bilet", or "0^reason".
            rest.MapPost("/verificcalator", async (HttpRequest request) =>
            {
                var body = await Reply.Body(request);
                lock (store.Gate)
                {
                    var ticketSent = Reply.Str(body, "Bilet");
                    var fpSent = Reply.Str(body, "FPP");
                    var ticket = ticketSent.Trim();
                    var fp = fpSent.Trim();
                    var booking = store.Bookings.FirstOrDefault(b => b.Legs.Any(l => l.Number != 0 && string.Equals(l.Series + l.Number, ticket, StringComparison.OrdinalIgnoreCase)));
                    if (booking == null)
                        return Reply.Status(404, "Biletul " + ticket + " nu exista");
                    var boarded = store.Passengers.FirstOrDefault(p => p.Out == null && string.Equals(p.Ticket, ticket, StringComparison.OrdinalIgnoreCase));
                    if (boarded != null && boarded.Fp != fp)
                        return Reply.Text("0^Biletul " + ticket + " este deja imbarcat pe foaia de parcurs " + boarded.Fp);
                    if (boarded == null)
                    {
                        boarded = new Passenger
                        {
                            Id = Store.NextId(store.Passengers.Select(p => p.Id)),
                            Ticket = ticket,
                            Fp = fp,
                            UserIn = Reply.Int(body, "useridin"),
                            In = Reply.Str(body, "dtain"),
                            PlaceIn = Reply.Str(body, "locimbarcare"),
                            LatitudeIn = Reply.Double(body, "Latitudein"),
                            LongitudeIn = Reply.Double(body, "Longitudein"),
                        };
                        store.Passengers.Add(boarded);
                    }
                    var from = store.Station(booking.Departure)?.City ?? "";
                    var to = store.Station(booking.Arrival)?.City ?? "";
                    return Reply.Text(string.Join("^", boarded.Id, booking.Passenger, from, to, fpSent, ticketSent));
                }
            });
        }
    }

    /// <summary>Small helpers for reading the app's JSON bodies and writing replies.</summary>
    static class Reply
    {
        static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, JsonOut), "application/json; charset=utf-8");

        public static IResult Text(string text) => Results.Text(text, "text/plain; charset=utf-8");

        public static IResult Status(int status, string text) => Results.Text(text, "text/plain; charset=utf-8", statusCode: status);

        public static async Task<JsonElement> Body(HttpRequest request)
        {
            try
            {
                using var doc = await JsonDocument.ParseAsync(request.Body);
                return doc.RootElement.Clone();
            }
            catch (JsonException)
            {
                return default;
            }
        }

        /// <summary>A property of the body as text ("" when missing or null).</summary>
        public static string Str(JsonElement body, string name)
        {
            if (body.ValueKind != JsonValueKind.Object || !body.TryGetProperty(name, out var value))
                return "";
            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString() ?? "",
                JsonValueKind.Null or JsonValueKind.Undefined => "",
                _ => value.GetRawText(),
            };
        }

        public static int Int(JsonElement body, string name) => int.TryParse(Str(body, name).Trim(), out var n) ? n : 0;

        public static double Double(JsonElement body, string name) => Store.TryNumber(Str(body, name), out var d) ? (double)d : 0;
    }
}
