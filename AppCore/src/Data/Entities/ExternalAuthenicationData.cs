/*
 * Carries an auth token, an external token and the login provider used for authentication.
 */
using MibeRex.Entities;

namespace AppCore.Data.Entities
{
    public class ExternalAuthenicationData
    {
        public string AuthToken { get; set; }
        public string ExternalToken { get; set; }
        public LoginProviderSlug AuthenticationProvider { get; set; }
    }
}
