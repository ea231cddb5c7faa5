using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.CustomModels;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    // AssignCourseDialog's "Assign": one assignment of the course per user picked and per member of the tenant's groups
    // picked, each user once (as AddCourseAssignment does), "Pending Approval" until an admin approves its completion
    // (as AddCourseAssignment starts it), the caller's e-mail as creator.
    [Authorize]
    [Route("api/assign")]
    public class AssignController : ControllerBase
    {
        private readonly melletixContext context;

        public AssignController(melletixContext context)
        {
            this.context = context;
        }

        [HttpPost("course")]
        public async Task<IActionResult> Course([FromBody] AssignmentRequest request)
        {
            var email = User.FindFirst("email")?.Value;
            // the dialog's Users and Groups boxes send null once cleared: none picked
            request.UserIds ??= [];
            request.GroupIds ??= [];
            var members = await context.UserGroupAssignments.Where(i => request.GroupIds.Contains(i.group_id ?? 0) && i.Group.tenant_id == request.TenantId && i.user_id != null)
                .Select(i => i.user_id.Value).ToListAsync();
            var now = DateTime.UtcNow;
            context.CourseAssignments.AddRange(request.UserIds.Union(members).Select(userId => new CourseAssignment
            {
                course_id = request.CourseId,
                user_id = userId,
                tenant_id = request.TenantId,
                due_date = request.DueDate,
                comments_assign = request.Comment,
                date_assigned = now,
                approval_status = "Pending Approval",
                created = now,
                modified = now,
                created_by = email,
                modified_by = email
            }));
            await context.SaveChangesAsync();
            return Ok();
        }
    }
}
