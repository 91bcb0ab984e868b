using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MibeRex.Entities;

namespace MibeRex
{
    /// <summary>
    /// Collects order fields and payment lines, then hands the whole SubmissionData object to the
    /// submitter delegate. Each Pay method appends a new payment line, so calling several splits
    /// one order across multiple payments.
    /// </summary>
    internal class OrderSubmissionBuilder : IOrderSubmissionBuilder
    {
        /// <summary>
        /// Supplied by the caller. It receives the SubmissionData as a plain object and decides how
        /// to send it.
        /// </summary>
        private readonly Func<object, Task<OrderStatus>> _submitter;
        /// <summary>
        /// Created once per builder. Every fluent call mutates this same instance, so a builder
        /// should not be reused for a second order.
        /// </summary>
        private readonly OrderSubmissionBuilder.SubmissionData _submission;

        public OrderSubmissionBuilder(Func<object, Task<OrderStatus>> submitter)
        {
            _submitter = submitter;
            _submission = new OrderSubmissionBuilder.SubmissionData();
        }

        /// <summary>Submits an order for an order that belongs to a user logged in with the specified
        /// authentication token. All orders submitted with this method will be visible in the user's order
        /// history.</summary>
        public IOrderSubmissionBuilder ForUser(string authToken)
        {
            // Guest fields set earlier by ForGuest are not cleared here. Only usertype is switched
            // back to "user".
            _submission.authtoken = authToken;
            _submission.usertype = "user";
            return this;
        }

        /// <summary>Submits an order for an order that doesn't belong to a logged-in user. These orders are
        /// not visible in any user's order history.</summary>
        public IOrderSubmissionBuilder ForGuest(
            string firstName,
            string lastName,
            string emailAddress,
            string contactNumber,
            string reference)
        {
            // authtoken set earlier by ForUser is left in place. Only usertype changes.
            _submission.usertype = "guest";
            _submission.firstname = firstName;
            _submission.lastname = lastName;
            _submission.emailaddress = emailAddress;
            _submission.contactnumber = contactNumber;
            _submission.reference = reference;
            return this;
        }

        /// <summary>Sets the contact number for the order.</summary>
        public IOrderSubmissionBuilder WithContactNumber(string contactNumber)
        {
            // This overwrites any contact number given to ForGuest, because the last call wins.
            _submission.contactnumber = contactNumber;
            return this;
        }

        /// <summary>Sets the payment for this order to be via a billing account.</summary>
        /// <param name="accountId">The billing account to use for payment</param>
        /// <param name="amount">In dollars</param>
        /// <param name="tip">In dollars</param>
        public IOrderSubmissionBuilder PayWithBillingAccount(long accountId, Decimal amount, Decimal tip)
        {
            // A line is appended rather than replaced, so repeated calls add further payment
            // lines.
            var list = _submission.billingaccounts;
            var billingAccountData = new OrderSubmissionBuilder.BillingAccountData();
            billingAccountData.billingmethod = "billingaccount";
            billingAccountData.billingaccountid = accountId;
            // The amount sent is the total including tip, and tipportion says how much of it is
            // tip. For example, amount 20.00 and tip 3.00 send amount 23.00 with tipportion 3.00.
            billingAccountData.amount = amount + tip;
            billingAccountData.tipportion = tip;
            list.Add(billingAccountData);
            return this;
        }

        /// <summary>Sets the payment for this order to be by credit card.</summary>
        /// <param name="cardNumber">The creditcard number for payment</param>
        /// <param name="expiryYear">Expiry in the form of 2009</param>
        /// <param name="expiryMonth">Expiry month in the form of 01..12</param>
        /// <param name="cvv">CVV/ airmiles security code</param>
        /// <param name="zipCode">The card billing zip code</param>
        /// <param name="saveOnFile">Whether to save the card on file for 1-Click checkout</param>
        /// <param name="amount">The amount to total to pay</param>
        /// <param name="tip">The tip amount to pay</param>
        /// <param name="country">The country where the credit card has billed. Example: CA, US.</param>
        public IOrderSubmissionBuilder PayWithCreditCard(
            string cardNumber,
            int expiryYear,
            int expiryMonth,
            string cvv,
            string zipCode,
            bool saveOnFile,
            Decimal amount,
            Decimal tip,
            string country)
        {
            // This adds a further payment line and does not replace any earlier one.
            var list = _submission.billingaccounts;
            var billingAccountData = new OrderSubmissionBuilder.BillingAccountData();
            billingAccountData.billingmethod = "creditcard";
            billingAccountData.cardnumber = cardNumber;
            billingAccountData.expirymonth = expiryMonth;
            billingAccountData.expiryyear = expiryYear;
            billingAccountData.cvv = cvv;
            billingAccountData.zip = zipCode;
            billingAccountData.saveonfile = saveOnFile;
            // Tip is folded into the charged amount. For example, 10.00 plus a 1.50 tip charges
            // 11.50 with tipportion 1.50.
            billingAccountData.amount = amount + tip;
            billingAccountData.tipportion = tip;
            billingAccountData.country = country;
            list.Add(billingAccountData);
            return this;
        }

        /// <summary>Sets the payment for this order to be to be with cash or by gift card in store.</summary>
        /// <param name="amount">The amount to total to pay</param>
        /// <param name="tip">The tip amount to pay</param>
        public IOrderSubmissionBuilder PayInStore(Decimal amount, Decimal tip)
        {
            var list = _submission.billingaccounts;
            var billingAccountData = new OrderSubmissionBuilder.BillingAccountData();
            // The in-store method is sent as "cash" even though the summary also covers gift card
            // in store.
            billingAccountData.billingmethod = "cash";
            billingAccountData.amount = amount + tip;
            billingAccountData.tipportion = tip;
            list.Add(billingAccountData);
            return this;
        }

        /// <summary>Set the payment for this order to be by the LevelUp token.</summary>
        /// <param name="token">The token provided by LevelUp</param>
        /// <param name="amount">the total dollar amount to pay (BaseCost + Tip + Coupon Amount)</param>
        /// <param name="tip">The tip amount to pay</param>
        public IOrderSubmissionBuilder PayWithLevelUp(string token, Decimal amount, Decimal tip)
        {
            var list = _submission.billingaccounts;
            var billingAccountData = new OrderSubmissionBuilder.BillingAccountData();
            billingAccountData.billingmethod = "levelup";
            billingAccountData.leveluptoken = token;
            // The tip is added again on top of the amount given here.
            billingAccountData.amount = amount + tip;
            billingAccountData.tipportion = tip;
            list.Add(billingAccountData);
            return this;
        }

        /// <summary>Sets the payment for this order to be by gift card.</summary>
        /// <param name="cardNumber">The card number for payment</param>
        /// <param name="schemeId">The scheme id of the card provider</param>
        /// <param name="amount">The amount to total to pay</param>
        /// <param name="tip">The tip amount to pay</param>
        /// <param name="saveOnFile">Whether the card should be saved on user file</param>
        /// <param name="pin">A pin for the gift card account (if required)</param>
        public IOrderSubmissionBuilder PayWithGiftCard(
            string cardNumber,
            long schemeId,
            Decimal amount,
            Decimal tip,
            bool saveOnFile,
            string pin = null)
        {
            // The card number travels as a named billing field, not in cardnumber, and the scheme
            // id selects the card provider.
            var billingAccountData = new OrderSubmissionBuilder.BillingAccountData()
            {
                billingmethod = "storedvalue",
                billingschemeid = schemeId,
                billingfields = new List<BillingFieldData>()
                {
                    new BillingFieldData()
                    {
                        Name = "number",
                        Value = cardNumber
                    }
                },
                amount = amount + tip,
                tipportion = tip,
                saveonfile = saveOnFile
            };
            // A null, empty or whitespace pin adds no "pin" field at all.
            if (!string.IsNullOrWhiteSpace(pin))
                billingAccountData.billingfields.Add(new BillingFieldData()
                {
                    Name = "pin",
                    Value = pin
                });
            _submission.billingaccounts.Add(billingAccountData);
            return this;
        }

        /// <summary>Sets a customer provided order reference for this order.</summary>
        /// <param name="reference">Order reference</param>
        public IOrderSubmissionBuilder WithOrderReference(string reference)
        {
            _submission.orderref = reference;
            return this;
        }

        /// <summary>Validates the order and then if valid, submits it to the restaurant</summary>
        /// <returns>OrderStatus instance containing results for the order</returns>
        public Task<OrderStatus> SubmitAsync()
        {
            // The submitter gets the live SubmissionData, so later builder calls before the task
            // completes could change what it sees.
            return _submitter(_submission);
        }

        /// <summary>
        /// Field names are lowercase because serialising this type produces the request body field
        /// names directly.
        /// </summary>
        private class SubmissionData
        {
            public string usertype;
            public string authtoken;
            public string firstname;
            public string lastname;
            public string emailaddress;
            public string contactnumber;
            public string reference;
            public string orderref;
            /// <summary>
            /// This is readonly and initialised here, so the Pay methods can always append without
            /// a null check.
            /// </summary>
            public readonly List<OrderSubmissionBuilder.BillingAccountData> billingaccounts = new List<OrderSubmissionBuilder.BillingAccountData>();
        }

        /// <summary>
        /// One payment line. Unused fields keep their defaults, such as null, 0 or false, for the
        /// methods that do not set them.
        /// </summary>
        private class BillingAccountData
        {
            public string billingmethod;
            public string leveluptoken;
            public string cardnumber;
            public int expiryyear;
            public int expirymonth;
            public string cvv;
            public string zip;
            public bool saveonfile;
            public string country;
            public long billingaccountid;
            /// <summary>
            /// The total to charge for this line, with the tip already included.
            /// </summary>
            public decimal amount { get; set; }

            public decimal tipportion { get; set; }
            public long billingschemeid;
            public List<BillingFieldData> billingfields;
        }
    }
}
