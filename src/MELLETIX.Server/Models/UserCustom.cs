/*
 * Lightweight user and group shapes keyed by string uids. A user carries its name, its email, and
 * the groups it belongs to.
 */
namespace MELLETIX.Server.Models
{
    public class UserCustom
    {
        public string uid { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public IEnumerable<GroupCustom> groups { get; set; }
    }

    public class GroupCustom
    {
        public string uid { get; set; }
        public string name { get; set; }
    }
}
