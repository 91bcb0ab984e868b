using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MibeRex.Entities
{
    /// <summary>
    /// Only DataMember properties take part in DataContract serialisation.
    /// </summary>
    [DataContract]
    public class Brand
    {
        /// <summary>
        /// The number of days a restaurant will process advance order times.
        /// </summary>
        [DataMember]
        public int AdvanceOrderDays { get; set; }

        /// <summary>
        /// Whether the brand supports push notifications for users.
        /// </summary>
        [DataMember]
        public PushNotifications PushNotifications { get; set; }

        /// <summary>
        /// The various delivery modes for the brand.
        /// </summary>
        [DataMember]
        public IEnumerable<DeliveryModeInfo> DeliveryModes { get; set; }

        /// <summary>
        /// The various time modes for the brand.
        /// </summary>
        [DataMember]
        public IEnumerable<TimeModeInfo> TimeModes { get; set; }

        /// <summary>
        /// Maximum number of allowed delivery instruction characters.
        /// </summary>
        [DataMember]
        public int DeliveryInstructionsMaxLength { get; set; }

        /// <summary>
        /// List of login providers to be used in login screen.
        /// </summary>
        [DataMember]
        public IEnumerable<LoginProvider>  LoginProviders { get; set; }
    }
}
