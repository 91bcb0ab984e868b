// Stand-in for Android.Locations.Geocoder: it resolves address text against a small file of places
// (geocoder-places.tsv beside the program: a name or zip code, latitude, longitude); every place whose
// name the address text contains is a result, longest name first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string FeatureName { get; set; }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        static readonly Lazy<List<(string Name, double Latitude, double Longitude)>> Places = new Lazy<List<(string, double, double)>>(() =>
        {
            var path = Path.Combine(AppContext.BaseDirectory, "geocoder-places.tsv");
            return File.Exists(path)
                ? File.ReadAllLines(path).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t'))
                    .Select(p => (p[0], double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture)))
                    .OrderByDescending(p => p.Item1.Length).ToList()
                : new List<(string, double, double)>();
        });

        public Geocoder(Context context) { }

        public static bool IsPresent => true;

        public IList<Address> GetFromLocationName(string locationName, int maxResults)
        {
            var text = (locationName ?? "").ToLowerInvariant();
            return Places.Value.Where(p => text.Contains(p.Name))
                .Take(maxResults)
                .Select(p => new Address { Latitude = p.Latitude, Longitude = p.Longitude, FeatureName = p.Name })
                .ToList();
        }

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults) =>
            Task.FromResult(GetFromLocationName(locationName, maxResults));
    }
}
