using System.Collections.Generic;

namespace MibeRex.Entities
{
    /// <summary>
    /// Scheme definition for various billing types like gift cards, credit cards and pay in stores.
    /// </summary>
    public class BillingScheme
    {
        /// <summary>
        /// The ID of the billing scheme
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The name of the billing scheme
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The type of the billing scheme
        /// </summary>
        public BillingSchemeType Type { get; set; }

        /// <summary>
        /// The accounts in the scheme.
        /// </summary>
        public IList<BillingAccount> Accounts { get; set; }

        /// <summary>
        /// The fields required for a billing scheme to enter a transaction.
        /// </summary>
        public IList<BillingFieldInput> Fields { get; set; }

        /// <summary>
        /// Indicates if balance can be check from clients
        /// </summary>
        public bool CanCheckBalance { get; set; }

        /// <summary>
        /// Indicates if billing method supports or is required to have save card option for reuse.
        /// </summary>
        public bool SupportsSaveOnFile { get; set; }
    }
}
