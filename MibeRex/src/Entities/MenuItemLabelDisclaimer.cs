/*
 * Disclaimer text for a menu item label, keyed by the label's id, with its name, code, display id,
 * image file name and images.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class MenuItemLabelDisclaimer
    {
        [DataMember]
        public long MenuItemLabelId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string DisplayId { get; set; }

        [DataMember]
        public string Disclaimer { get; set; }

        [DataMember]
        public string ImageFileName { get; set; }

        [DataMember]
        public IList<Image> Images { get; set; }
    }
}
