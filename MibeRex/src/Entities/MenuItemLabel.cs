/*
 * A menu item label with code, name and images that flags sodium warning codes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    public class MenuItemLabel
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Image> Images { get; set; }

        [DataMember]
        internal string ImageFileName { get; set; }

        internal static List<string> SodiumCodes = new List<string> { "nychighsodium", "PHLSodiumWarning" };
        /// <summary>
        /// Compares case-insensitively by lowercasing both sides, so "NYCHighSodium" matches. A
        /// null Code never matches and gives false.
        /// </summary>
        public bool IsHighSodium => SodiumCodes.Any(code => code.ToLowerInvariant() == Code?.ToLowerInvariant());
    }
}
