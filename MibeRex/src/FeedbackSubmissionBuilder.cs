/*
 * Fluent builder that fills one private SubmissionData object through chained setters, each
 * returning the builder itself. SubmitAsync passes that object to the submitter delegate given at
 * construction. Setters can be called in any order, and a later call overwrites the earlier value;
 * fields never set stay null. Because the builder holds a single object, values set after a
 * submit, and any second submit, use that same instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MibeRex.Entities;

namespace MibeRex
{
    /// <summary>
    /// Collects the feedback fields, then hands the whole SubmissionData object to the submitter
    /// delegate, as OrderSubmissionBuilder does for orders.
    /// </summary>
    internal class FeedbackSubmissionBuilder : IFeedbackSubmissionBuilder
    {
        private readonly Func<object, Task> _submitter;
        private readonly SubmissionData _submission = new SubmissionData();

        public FeedbackSubmissionBuilder(Func<object, Task> submitter)
        {
            _submitter = submitter;
        }

        public IFeedbackSubmissionBuilder Provide(FeedbackCategory category)
        {
            // FeedbackCategory is assigned to a string field, so this compiles only through a
            // conversion to string defined on that type.
            _submission.category = category;
            return this;
        }

        public IFeedbackSubmissionBuilder About(FeedbackTarget target)
        {
            _submission.target = target;
            return this;
        }

        public IFeedbackSubmissionBuilder WithBasket(string basketId)
        {
            _submission.basketid = basketId;
            return this;
        }

        public IFeedbackSubmissionBuilder ForUser(string authToken)
        {
            _submission.authtoken = authToken;
            return this;
        }

        /// <summary>
        /// Guest name and email sit alongside any token set by ForUser; neither method clears the
        /// fields of the other.
        /// </summary>
        public IFeedbackSubmissionBuilder ForGuest(string fullName, string emailAddress)
        {
            _submission.name = fullName;
            _submission.emailaddress = emailAddress;
            return this;
        }

        public IFeedbackSubmissionBuilder WithRestaurant(long restaurantId)
        {
            // vendorid is nullable, so it stays null unless this is called.
            _submission.vendorid = restaurantId;
            return this;
        }

        public IFeedbackSubmissionBuilder WithExtraData(IDictionary<string, string> data)
        {
            _submission.extradata = data;
            return this;
        }

        public IFeedbackSubmissionBuilder WithFeedback(string feedback)
        {
            _submission.feedback = feedback;
            return this;
        }

        public IFeedbackSubmissionBuilder WithOrder(string orderId)
        {
            _submission.orderid = orderId;
            return this;
        }

        public Task SubmitAsync()
        {
            // The delegate's task is returned as is; nothing is sent before this call.
            return _submitter(_submission);
        }

        /// <summary>
        /// Lowercase field names, because serialising this type gives the request body directly.
        /// </summary>
        private class SubmissionData
        {
            public string category;
            public string target;
            public string basketid;
            public string authtoken;
            public string name;
            public string emailaddress;
            public long? vendorid;
            public IDictionary<string, string> extradata;
            public string feedback;
            public string orderid;
        }
    }
}
