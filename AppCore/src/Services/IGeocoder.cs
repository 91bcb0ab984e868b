/*
 * Resolves an address string to zero or more MvvmCross coordinates.
 */
using MvvmCross.Plugin.Location;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IGeocoder
    {
        Task<IEnumerable<MvxCoordinates>> GeocodeAddress(string address);
    }
}
