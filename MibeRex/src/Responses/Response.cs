/*
 * Holds either a deserialized payload or an API error. Each constructor sets only one, leaving the
 * other at its default.
 */
namespace MibeRex.Responses
{
    internal class Response<TPayload>
    {
        public ApiError Error { get; private set; }

        public TPayload Payload { get; private set; }

        public Response(TPayload payload)
        {
            Payload = payload;
        }

        public Response(ApiError error)
        {
            Error = error;
        }
    }
}
