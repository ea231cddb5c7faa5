/*
 * Holds an OAuth token response: the token type, lifetimes in seconds, and the access token.
 */
namespace MELLETIX.Server.Models
{
    public class TokenResponse
    {
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public int ext_expires_in { get; set; }
        public string access_token { get; set; }
    }
}
