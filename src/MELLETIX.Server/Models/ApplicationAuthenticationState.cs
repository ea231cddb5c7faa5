/*
 * Plain data carriers that state whether a user is authenticated, give their name, and list their
 * claims as type and value string pairs.
 */
using System.Security.Claims;

namespace MELLETIX.Server.Models
{
    public class ApplicationClaim
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ApplicationAuthenticationState
    {
        public bool IsAuthenticated { get; set; }
        public string Name { get; set; }
        public IEnumerable<ApplicationClaim> Claims { get; set; }
    }
}
