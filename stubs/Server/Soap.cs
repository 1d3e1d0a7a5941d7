// Stand-in for the booking SOAP service (interfaceSoap, namespace http://127.0.0.1) that
// SdkApi.Core.interfaceSoapClient calls over BasicHttpBinding (SOAP 1.1, XmlSerializerFormat):
// coachStationsList and coachLinesList answer DataSets (XML schema + diffgram), ratesPromosDiscounts
// and saveTicket answer XML text that AdaugaBilet, PretBilet and DateCalator parse. Served at both
// paths the app names: csp/booking/… and csp/app/webServices.WebAPI.interface.cls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    static class Soap
    {
        const string Ns = "http://127.0.0.1";
        const string Envelope11 = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            foreach (var path in new[] { "/csp/booking/webServices.WebAPI.interface.cls", "/csp/app/webServices.WebAPI.interface.cls" })
            {
                app.MapPost(path, async (HttpRequest request) =>
                {
                    XElement operation;
                    try
                    {
                        var doc = await XDocument.LoadAsync(request.Body, LoadOptions.None, default);
                        var body = doc.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Body");
                        operation = body?.Elements().FirstOrDefault() ?? throw new XmlException("no SOAP body");
                    }
                    catch (XmlException ex)
                    {
                        return Fault("soap:Client", ex.Message);
                    }
                    string Arg(string name) => operation.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";
                    long Long(string name) => long.TryParse(Arg(name).Trim(), NumberStyles.Integer, Inv, out var n) ? n : 0;

                    var name = operation.Name.LocalName;
                    lock (store.Gate)
                    {
                        return name switch
                        {
                            "coachStationsList" => Respond(name, StationsList(store, Arg("country"))),
                            "coachLinesList" => Respond(name, LinesList(store, Long("departure"), Long("arrival"))),
                            "ratesPromosDiscounts" => Respond(name, Rates(store, Arg("boardingDate"), Long("departure"), Long("arrival"), Long("line"),
                                Arg("tripType").Trim() is "true" or "1")),
                            "saveTicket" => Respond(name, SaveTicket(store, Arg("listCal"), Arg("listBilC"), Arg("listBilPTr"))),
                            _ => Fault("soap:Client", "Operatia " + name + " nu este oferita"),
                        };
                    }
                });
            }
        }

        // ---- operations ----

        static DataSet StationsList(Store store, string country)
        {
            var set = new DataSet("coachStations");
            var table = set.Tables.Add("coachStation");
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("Country", typeof(string));
            table.Columns.Add("City", typeof(string));
            table.Columns.Add("CoachStation", typeof(string));
            foreach (var s in store.Stations.Where(s => string.Equals(s.Country, country.Trim(), StringComparison.OrdinalIgnoreCase)))
                table.Rows.Add(s.Id, s.Country, s.City, s.CoachStation);
            return set;
        }

        /// <summary>The lines stopping at departure and later at arrival; or a table whose first column is "Error".</summary>
        static DataSet LinesList(Store store, long departure, long arrival)
        {
            var from = store.Station(departure);
            var to = store.Station(arrival);
            string? error = from == null ? "Statia " + departure + " nu exista"
                : to == null ? "Statia " + arrival + " nu exista"
                : null;
            var lines = error != null ? new List<(Line line, Stop from, Stop to)>() : store.Lines
                .Select(l => (line: l, from: l.Stops.FindIndex(s => s.Station == departure), to: l.Stops.FindIndex(s => s.Station == arrival)))
                .Where(x => x.from >= 0 && x.to > x.from)
                .Select(x => (x.line, x.line.Stops[x.from], x.line.Stops[x.to]))
                .ToList();
            if (error == null && lines.Count == 0)
                error = "Nu exista linii intre " + from!.City + " si " + to!.City;

            var set = new DataSet("coachLines");
            if (error != null)
            {
                var errorTable = set.Tables.Add("coachLine");
                errorTable.Columns.Add("Error", typeof(string));
                errorTable.Rows.Add(error);
                return set;
            }
            var table = set.Tables.Add("coachLine");
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("Code", typeof(string));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("Days", typeof(string));
            table.Columns.Add("DepartureTime", typeof(string));
            table.Columns.Add("ArrivalTime", typeof(string));
            table.Columns.Add("StartDate", typeof(string));
            table.Columns.Add("EndDate", typeof(string));
            foreach (var (line, stopFrom, stopTo) in lines)
                table.Rows.Add(line.Id, line.Code, line.Description, line.Days, stopFrom.Time, stopTo.Time, line.StartDate, line.EndDate);
            return set;
        }

        /// <summary>
        /// The fare of a trip on a date: route 1 is the whole trip with totalRate, the next routes are
        /// its legs (legRate1, legRate2 …); a return adds the way back on a line running the other way.
        /// </summary>
        static string Rates(Store store, string boardingDate, long departure, long arrival, long lineId, bool roundTrip)
        {
            var error = Plan(store, boardingDate, departure, arrival, lineId, roundTrip, out var legs);
            if (error != null)
                return ErrorXml(error);
            var first = legs[0];
            var currency = first.Line.Currency;
            var root = new XElement("ratesPromosDiscounts",
                new XElement("noOfLegs", legs.Count),
                new XElement("rate",
                    new XElement("route",
                        Point("departure", store, first.From, first.RunDate, "departureDate", "departureTime"),
                        Point("arrival", store, first.To, first.RunDate, "arrivalDate", "arrivalTime"),
                        new XElement("totalRate", new XElement("amount", Store.Money(legs.Sum(l => l.Amount))), new XElement("currency", currency))),
                    legs.Select((leg, i) => new XElement("route",
                        Point("departure", store, leg.From, leg.RunDate, "departureDate", "departureTime"),
                        Point("arrival", store, leg.To, leg.RunDate, "arrivalDate", "arrivalTime"),
                        new XElement("legRate" + (i + 1), new XElement("amount", Store.Money(leg.Amount)), new XElement("currency", leg.Line.Currency))))),
                new XElement("discounts",
                    store.Discounts.SelectMany(d => new[]
                    {
                        new XElement("description", d.Description),
                        new XElement("percentage", d.Percentage.ToString("0.##", Inv)),
                    })));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        static XElement Point(string name, Store store, Stop stop, DateTime runDate, string dateName, string timeName)
        {
            var station = store.Station(stop.Station)!;
            return new XElement(name,
                new XElement("ID", station.Id),
                new XElement("city", station.City),
                new XElement("coachStation", station.CoachStation),
                new XElement(dateName, runDate.AddDays(stop.Day).ToString("dd/MM/yyyy", Inv)),
                new XElement(timeName, stop.Time));
        }

        /// <summary>
        /// Books a ticket. listCal: the passenger, "Adresa##CNP##Nastere##Emitent##Email##Tara##Localitate##Nume##Observatii##Pasaport####Telefon";
        /// listBilC: "0##noOfLegs##line##date##roundTrip##0##0##departure##arrival##1##0##notes##discount##0";
        /// listBilPTr: the legs "amount##price##departure##arrival" joined by "||", the booking's price in the first.
        /// The legs and the price must be what ratesPromosDiscounts computes for them.
        /// </summary>
        static string SaveTicket(Store store, string listCal, string listBilC, string listBilPTr)
        {
            var passenger = listCal.Split("##");
            var ticket = listBilC.Split("##");
            if (passenger.Length < 12 || passenger[7].Trim() == "")
                return ErrorXml("Datele calatorului sunt incomplete");
            if (ticket.Length < 14
                || !int.TryParse(ticket[1], out var noOfLegs)
                || !long.TryParse(ticket[2], out var lineId)
                || !long.TryParse(ticket[7], out var departure)
                || !long.TryParse(ticket[8], out var arrival)
                || !Store.TryNumber(ticket[12], out var discount))
                return ErrorXml("Datele biletului sunt invalide");
            bool roundTrip = ticket[4].Trim() == "1";
            var error = Plan(store, ticket[3], departure, arrival, lineId, roundTrip, out var legs);
            if (error != null)
                return ErrorXml(error);
            if (discount != 0 && !store.Discounts.Any(d => d.Percentage == discount))
                return ErrorXml("Reducerea de " + discount.ToString("0.##", Inv) + "% nu exista");

            var sent = listBilPTr.Split("||", StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split("##")).ToList();
            if (noOfLegs != legs.Count || sent.Count != legs.Count)
                return ErrorXml("Calatoria are " + legs.Count + " segmente, nu " + sent.Count);
            decimal total = legs.Sum(l => l.Amount);
            decimal price = Math.Round(total * (100 - discount) / 100, 2);
            for (int i = 0; i < legs.Count; i++)
            {
                var s = sent[i];
                if (s.Length < 4 || !Store.TryNumber(s[0], out var amount) || !Store.TryNumber(s[1], out var sentPrice)
                    || s[2].Trim() != legs[i].From.Station.ToString(Inv) || s[3].Trim() != legs[i].To.Station.ToString(Inv))
                    return ErrorXml("Segmentul " + (i + 1) + " este invalid");
                if (Math.Abs(amount - legs[i].Amount) > 0.05m)
                    return ErrorXml("Tariful segmentului " + (i + 1) + " este " + Store.Money(legs[i].Amount) + ", nu " + s[0]);
                if (i == 0 && Math.Abs(sentPrice - price) > 0.05m)
                    return ErrorXml("Pretul biletului este " + Store.Money(price) + ", nu " + s[1]);
            }

            int nextTicketId = Store.NextId(store.Bookings.SelectMany(b => b.Legs).Select(l => l.TicketId));
            long nextNumber = Math.Max(100001, store.Bookings.SelectMany(b => b.Legs).Where(l => l.Series == store.TicketSeries)
                .Select(l => l.Number).DefaultIfEmpty(0).Max() + 1);
            var booking = new Booking
            {
                Code = "BK" + (store.Bookings.Count + 1).ToString("000000", Inv),
                Line = lineId,
                Departure = departure,
                Arrival = arrival,
                Date = legs[0].RunDate.AddDays(legs[0].From.Day).ToString("dd/MM/yyyy", Inv),
                RoundTrip = roundTrip,
                Discount = discount,
                Price = price,
                Currency = legs[0].Line.Currency,
                PassengerId = Store.NextId(store.Bookings.Select(b => b.PassengerId)),
                Address = passenger[0],
                Cnp = passenger[1],
                BirthDate = passenger[2],
                Passenger = passenger[7].Trim(),
                Notes = passenger[8],
                Passport = passenger[9],
                Phone = passenger[11],
                Legs = legs.Select((leg, i) => new BookingLeg
                {
                    TicketId = nextTicketId + i,
                    Series = store.TicketSeries,
                    // One ticket for the booking: the legs after the first carry number 0.
                    Number = i == 0 ? nextNumber : 0,
                    Departure = leg.From.Station,
                    Arrival = leg.To.Station,
                    Date = leg.RunDate.AddDays(leg.From.Day).ToString("dd/MM/yyyy", Inv),
                    Amount = leg.Amount,
                }).ToList(),
            };
            while (store.Bookings.Any(b => b.Code == booking.Code))
                booking.Code = "BK" + (int.Parse(booking.Code[2..], Inv) + 1).ToString("000000", Inv);
            store.Bookings.Add(booking);

            return new XElement("Success",
                new XElement("bookingCode", booking.Code),
                booking.Legs.Select((leg, i) => new XElement("leg" + (i + 1),
                    new XElement("ticketID", leg.TicketId),
                    new XElement("ticketSeries", leg.Series),
                    new XElement("ticketNumber", leg.Number),
                    new XElement("issuedBy", store.IssuedBy),
                    new XElement("PassengerID", booking.PassengerId))))
                .ToString(SaveOptions.DisableFormatting);
        }

        static string ErrorXml(string message) => new XElement("Error", message).ToString(SaveOptions.DisableFormatting);

        // ---- fares ----

        record Leg(Line Line, Stop From, Stop To, DateTime RunDate, decimal Amount);

        /// <summary>The legs of a trip boarding on boardingDate (dd/MM/yyyy), or why there are none.</summary>
        static string? Plan(Store store, string boardingDate, long departure, long arrival, long lineId, bool roundTrip, out List<Leg> legs)
        {
            legs = new List<Leg>();
            if (!DateTime.TryParseExact(boardingDate.Trim(), new[] { "dd/MM/yyyy", "dd.MM.yyyy" }, Inv, DateTimeStyles.None, out var boarding))
                return "Data " + boardingDate + " este invalida";
            var from = store.Station(departure);
            var to = store.Station(arrival);
            if (from == null || to == null)
                return "Statia " + (from == null ? departure : arrival) + " nu exista";
            if (boarding < DateTime.Today)
                return "Data de plecare " + boarding.ToString("dd/MM/yyyy", Inv) + " a trecut";
            var line = store.Lines.FirstOrDefault(l => l.Id == lineId);
            if (line == null)
                return "Linia " + lineId + " nu exista";
            int i = line.Stops.FindIndex(s => s.Station == departure), j = line.Stops.FindIndex(s => s.Station == arrival);
            if (i < 0 || j <= i)
                return "Linia " + line.Code + " nu leaga " + from.City + " de " + to.City;
            var runDate = boarding.AddDays(-line.Stops[i].Day);
            if (!Runs(line, runDate))
                return "Linia " + line.Code + " nu circula din " + from.City + " in data de " + boarding.ToString("dd/MM/yyyy", Inv);
            var reduction = roundTrip ? store.ReturnReduction : 0;
            legs.Add(new Leg(line, line.Stops[i], line.Stops[j], runDate, Reduce(line.Stops[j].Fare - line.Stops[i].Fare, reduction)));
            if (!roundTrip)
                return null;

            // The way back: the first run of a line from arrival to departure after the day of arrival.
            var arrivalDay = runDate.AddDays(line.Stops[j].Day);
            for (int day = 1; day <= 14; day++)
            {
                var backBoarding = arrivalDay.AddDays(day);
                foreach (var back in store.Lines)
                {
                    int k = back.Stops.FindIndex(s => s.Station == arrival), m = back.Stops.FindIndex(s => s.Station == departure);
                    if (k < 0 || m <= k)
                        continue;
                    var backRun = backBoarding.AddDays(-back.Stops[k].Day);
                    if (!Runs(back, backRun))
                        continue;
                    legs.Add(new Leg(back, back.Stops[k], back.Stops[m], backRun, Reduce(back.Stops[m].Fare - back.Stops[k].Fare, reduction)));
                    return null;
                }
            }
            legs.Clear();
            return "Nu exista cursa de intoarcere din " + to.City + " in " + from.City;
        }

        static decimal Reduce(decimal fare, decimal percent) => Math.Round(fare * (100 - percent) / 100, 2);

        static bool Runs(Line line, DateTime runDate)
        {
            if (DateTime.TryParseExact(line.StartDate, "dd/MM/yyyy", Inv, DateTimeStyles.None, out var start) && runDate < start)
                return false;
            if (DateTime.TryParseExact(line.EndDate, "dd/MM/yyyy", Inv, DateTimeStyles.None, out var end) && runDate > end)
                return false;
            int day = ((int)runDate.DayOfWeek + 6) % 7; // Monday first
            return day < line.Days.Length && line.Days[day] == '1';
        }

        // ---- SOAP 1.1 envelopes ----

        static IResult Respond(string operation, object result)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("soap", "Envelope", Envelope11);
                writer.WriteStartElement("soap", "Body", Envelope11);
                writer.WriteStartElement(operation + "Response", Ns);
                writer.WriteStartElement(operation + "Result", Ns);
                if (result is DataSet set)
                    ((IXmlSerializable)set).WriteXml(writer); // the schema, then the diffgram
                else
                    writer.WriteString((string)result);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + text, "text/xml; charset=utf-8", Encoding.UTF8);
        }

        static IResult Fault(string code, string message)
        {
            var envelope = new XElement(XName.Get("Envelope", Envelope11),
                new XAttribute(XNamespace.Xmlns + "soap", Envelope11),
                new XElement(XName.Get("Body", Envelope11),
                    new XElement(XName.Get("Fault", Envelope11),
                        new XElement("faultcode", code),
                        new XElement("faultstring", message))));
            return Results.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", Encoding.UTF8, 500);
        }
    }
}
