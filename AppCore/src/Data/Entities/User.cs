/*
 * Holds a user's auth token, first and last name, email address, login provider, external provider
 * token and native user id.
 */
using Newtonsoft.Json;
using MibeRex.Entities;

namespace AppCore.Data.Entities
{
    public class User
    {
		public string AuthToken { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string EmailAddress { get; set; }
		public LoginProviderSlug AuthenticationProvider { get; set; }
		public string ExternalAuthenticationProviderToken { get; set; }
        public string NativeUserId { get; set; }
    }
}
