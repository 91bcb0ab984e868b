namespace MibeRex.Entities
{
    /// <summary>
    /// Check Success before trusting Balance, which stays 0 when the check fails.
    /// </summary>
    public class BillingBalance
    {
        /// <summary>
        /// The balance of the account
        /// </summary>
        public decimal Balance { get; set; }

        /// <summary>
        /// Whether the balance check was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// A message in case the balance check wasn't successful
        /// </summary>
        public string Message { get; set; }
    }
}
