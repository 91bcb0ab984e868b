/*
 * Data-contract shape for a menu category: its id, name and description, plus its products,
 * metadata pairs and images, all marked for serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Category
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public IList<Product> Products { get; set; }

        [DataMember]
        public IList<MetadataItem> Metadata { get; set; }

        [DataMember]
        public IList<Image> Images { get; set; }
    }
}
