/*
 * A single string key and string value pair.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class MetadataItem
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
