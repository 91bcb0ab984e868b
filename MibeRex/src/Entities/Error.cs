/*
 * An error number and message. Number serializes under the name num.
 */
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    [DataContract]
    public class Error
    {
        [DataMember(Name = "num")]
        public int Number { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
