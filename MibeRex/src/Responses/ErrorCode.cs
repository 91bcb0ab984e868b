namespace MibeRex.Responses
{
    /// <summary>
    /// Error numbers of the API. Codes of 100 or less are internal; 2XX codes carry a message for
    /// the customer.
    /// </summary>
    public enum ErrorCode
    {
        MellaniaInternalError = 1,
        SessionExpired = 2,
        CreditCardTransactionFailed = 201,
        CreditCardValidationFailed = 202,
        CreditCardMissingFields = 203,
        CreditCardInvalidCvv = 204,
        CreditCardInvalidZip = 205
    }
}
