// Stand-in for Xamarin.Forms.Maps' Geocoder and Position: an address for a position is the nearest
// place in places.txt (embedded beside this file), given as the phone's geocoder gives it: one line
// each for the street, town and country it knows (a place out in the country may have no street or town).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Geocoder
    {
        class Place
        {
            public Position Position;
            public string Street, Town, Country;
        }

        static readonly Lazy<List<Place>> places = new Lazy<List<Place>>(Load);

        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            var nearest = places.Value.OrderBy(p => Distance(position, p.Position)).First();
            var lines = new[] { nearest.Street, nearest.Town, nearest.Country }.Where(l => l != "");
            IEnumerable<string> addresses = new[] { string.Join("\n", lines) };
            return Task.FromResult(addresses);
        }

        static List<Place> Load()
        {
            using (var stream = typeof(Geocoder).Assembly.GetManifestResourceStream("places.txt"))
            using (var reader = new StreamReader(stream))
            {
                var list = new List<Place>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                    var f = line.Split(';');
                    list.Add(new Place
                    {
                        Position = new Position(double.Parse(f[0], CultureInfo.InvariantCulture),
                                                double.Parse(f[1], CultureInfo.InvariantCulture)),
                        Street = f[2], Town = f[3], Country = f[4],
                    });
                }
                return list;
            }
        }

        // Great-circle distance in kilometres.
        static double Distance(Position a, Position b)
        {
            double Rad(double d) => d * Math.PI / 180;
            var dLat = Rad(b.Latitude - a.Latitude);
            var dLon = Rad(b.Longitude - a.Longitude);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
