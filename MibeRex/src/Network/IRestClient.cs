using System.Threading.Tasks;
using MibeRex.Responses;

namespace MibeRex.Network
{
    /// <summary>
    /// REST client that sends a request to an absolute url and returns its payload or its error.
    /// </summary>
    internal interface IRestClient
    {
        Task<Response<TResponsePayload>> GetAsync<TResponsePayload>(string url);

        Task<Response<TResponsePayload>> PostAsync<TResponsePayload>(string url, object payload);

        Task<Response<TResponsePayload>> DeleteAsync<TResponsePayload>(string url);

        Task<Response<TResponsePayload>> PutAsync<TResponsePayload>(string url, object payload);
    }
}
