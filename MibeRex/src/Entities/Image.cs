using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    /// <summary>
    /// An image attached to a menu entry; FileName is internal but still a data member.
    /// </summary>
    [DataContract]
    public class Image
    {
        [DataMember]
        public string GroupName { get; set; }

        /// <summary>
        /// Being internal, it is visible only inside this library.
        /// </summary>
        [DataMember]
        internal string FileName { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        /// <summary>
        /// The automatically generated url where this image
        /// was hosted by Mellania
        /// </summary>
        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Describes what the image is about
        /// </summary>
        /// <example>
        /// Holiday Picture Showing Food
        /// </example>
        [DataMember]
        public string Description { get; set; }
    }
}
