/*
 * Bundles one User, one Group and an unconstrained type string into a single mutable object.
 */
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    public class UserGroupWrapper
    {
        public User user { get; set; }
        public Group group { get; set; }
        public string type { get; set; }
    }
}
