namespace MibeRex.Entities
{
    /// <summary>
    /// A user of the API and the token that authenticates it.
    /// </summary>
    public class User
    {
        public string AuthToken { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }
    }
}
