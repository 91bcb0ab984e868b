/*
 * Each method returns the builder so that calls chain, ending in SubmitAsync, which yields the
 * submitted order's OrderStatus.
 */
using System;
using System.Threading.Tasks;
using MibeRex.Entities;

namespace MibeRex
{
    /// <summary>
    /// Fluent builder for an order submission; the order is sent only by SubmitAsync.
    /// </summary>
    public interface IOrderSubmissionBuilder
    {
        IOrderSubmissionBuilder ForUser(string authToken);

        IOrderSubmissionBuilder ForGuest(string firstName, string lastName, string emailAddress, string contactNumber, string reference);

        IOrderSubmissionBuilder WithContactNumber(string contactNumber);

        /// <summary>
        /// Every payment method takes the amount and the tip as separate decimals.
        /// </summary>
        IOrderSubmissionBuilder PayWithBillingAccount(long accountId, Decimal amount, Decimal tip);

        IOrderSubmissionBuilder PayWithCreditCard(string cardNumber, int expiryYear, int expiryMonth, string cvv, string zipCode, bool saveOnFile, Decimal amount, Decimal tip, string country);

        IOrderSubmissionBuilder PayInStore(Decimal amount, Decimal tip);

        IOrderSubmissionBuilder PayWithLevelUp(string token, Decimal amount, Decimal tip);

        /// <summary>
        /// pin is optional and defaults to null; IOloClient.CheckCardPinRequiredAsync takes the
        /// same scheme id and card number.
        /// </summary>
        IOrderSubmissionBuilder PayWithGiftCard(string cardNumber, long schemeId, Decimal amount, Decimal tip, bool saveOnFile, string pin = null);

        IOrderSubmissionBuilder WithOrderReference(string reference);

        Task<OrderStatus> SubmitAsync();
    }
}
