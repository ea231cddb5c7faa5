/*
 * Identifies either a single user or a group by id and name, and type says which one it is.
 */
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Models
{
    public class UserGroup
    {
        public int id;
        public string name;

        public UserGroup.UserGroupType type;

        public enum UserGroupType
        {
            user = 1,
            group = 2
        }
    }
}
