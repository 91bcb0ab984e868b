namespace MibeRex.Entities
{
    public class BillingAccount
    {
        /// <summary>
        /// The ID of the account
        /// </summary>
        /// <remarks>
        /// Used for orders that have already been created previously to retrieve the balance
        /// </remarks>
        public long AccountId { get; set; }
        
        /// <summary>
        /// The type of the account, see BillingSchemeType for possible values
        /// </summary>
        public string AccountType { get; set; }

        /// <summary>
        /// The type of card (VISA|MC|AMEX/AMERICANEXPRESS)
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        /// The last 4 digits of card number
        /// </summary>
        public string CardSuffix { get; set; }

        /// <summary>
        /// Description of the account
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The expiration date, in MM/yy format
        /// </summary>
        public string Expiration { get; set; }

        /// <summary>
        /// The billing balance object.
        /// </summary>
        public BillingBalance Balance { get; set; }
    }
}
