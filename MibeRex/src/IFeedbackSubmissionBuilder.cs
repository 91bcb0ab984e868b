using System.Collections.Generic;
using System.Threading.Tasks;
using MibeRex.Entities;

namespace MibeRex
{
    /// <summary>
    /// Fluent builder for feedback; each call returns the builder, and the request is sent only by
    /// SubmitAsync.
    /// </summary>
    public interface IFeedbackSubmissionBuilder
    {
        /// <summary>
        /// The provider of this feedback.
        /// </summary>
        IFeedbackSubmissionBuilder Provide(FeedbackCategory category);

        /// <summary>
        /// Mark this feedback to apply to the passed target (Order, OloPass, Basket, or General).
        /// </summary>
        IFeedbackSubmissionBuilder About(FeedbackTarget target);

        /// <summary>
        /// The ID of a basket useful for technical debugging.  The applicable info will be preloaded.
        /// </summary>
        IFeedbackSubmissionBuilder WithBasket(string basketId);

        /// <summary>
        /// The authenticated user submitting the feedback.
        /// </summary>
        IFeedbackSubmissionBuilder ForUser(string authToken);

        /// <summary>
        /// The guest submitting the feedback.
        /// </summary>
        IFeedbackSubmissionBuilder ForGuest(string fullName, string emailAddress);

        /// <summary>
        /// The olo id of the restaurant the feedback is for.
        /// </summary>
        IFeedbackSubmissionBuilder WithRestaurant(long restaurantId);

        /// <summary>
        /// Arbitrary data pertaining to the submission.
        /// </summary>
        IFeedbackSubmissionBuilder WithExtraData(IDictionary<string, string> data);

        /// <summary>
        /// The feedback the user entered.
        /// </summary>
        IFeedbackSubmissionBuilder WithFeedback(string feedback);

        /// <summary>
        /// The ID of the order to apply feedback for.
        /// </summary>
        IFeedbackSubmissionBuilder WithOrder(string orderId);

        /// <summary>
        /// Sends the built feedback; whether required fields are checked is left to the
        /// implementation.
        /// </summary>
        Task SubmitAsync();
    }
}
