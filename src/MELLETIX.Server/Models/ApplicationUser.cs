/*
 * Pairs a user's name, surname and email with a User entity that holds the rest of their data.
 */
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Models
{
    public class ApplicationUser
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public User additional_user_data { get; set; }
    }

}
