/*
 * Request payload that assigns one course within one tenant to any number of users and groups,
 * with an optional comment and due date.
 */
namespace MELLETIX.Server.Models.CustomModels
{
    public class AssignmentRequest
    {
        public int CourseId { get; set; }
        public int TenantId { get; set; }

        public List<int> UserIds { get; set; } = new List<int>();
        public List<int> GroupIds { get; set; } = new List<int>();

        public string Comment { get; set; } = "";
        public DateTime? DueDate { get; set; }
    }
}
