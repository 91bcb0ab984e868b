/*
 * Guest contact details: first and last name, email address and contact number, visible only
 * inside this assembly.
 */
namespace AppCore.Data.Entities
{
    class GuestUserDetails
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public string ContactNumber { get; set; }
    }
}
