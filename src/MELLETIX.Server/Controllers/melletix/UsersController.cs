/*
 * Works on one tracked user, loaded with its tenant assignments and group memberships. The user is
 * reconciled first, then the posted tenant's assignment, then that tenant's memberships, all in
 * memory, and the single SaveChangesAsync at the end writes them.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class UsersController
    {
        // AddUser and AddEditUser post a user with the one tenant assignment they work on and its group memberships:
        // the user is found (by id, else by e-mail) or created, that tenant's assignment is added or updated,
        // and its memberships in that tenant's groups become the posted ones; other tenants are left alone.
        [HttpPost("/Users/Upsert")]
        public async Task<IActionResult> Upsert([FromBody] User user)
        {
            var email = User.FindFirst("email")?.Value;
            // Needs at least one posted assignment; any after the first are ignored.
            var assignment = user.UserTenantAssignments.First();
            // A positive id finds the user by id; otherwise the e-mail does, so posting a known
            // address with id 0 updates that user rather than adding a second one.
            var saved = await context.Users.Include(i => i.UserTenantAssignments).Include(i => i.UserGroupAssignments).ThenInclude(i => i.Group)
                .FirstOrDefaultAsync(i => user.id > 0 ? i.id == user.id : i.email == user.email);
            if (saved == null)
            {
                // Profile fields are copied only on creation; an existing user's name, e-mail and
                // other fields are not changed here.
                saved = new User
                {
                    email = user.email,
                    first_name = user.first_name,
                    last_name = user.last_name,
                    uid = user.uid,
                    active = user.active,
                    login = user.login,
                    business_unit_id = user.business_unit_id,
                    job_role_id = user.job_role_id,
                    created = DateTime.UtcNow,
                    created_by = email,
                    modified = DateTime.UtcNow,
                    modified_by = email,
                    UserTenantAssignments = new List<UserTenantAssignment>(),
                    UserGroupAssignments = new List<UserGroupAssignment>()
                };
                context.Users.Add(saved);
            }

            var savedAssignment = saved.UserTenantAssignments.FirstOrDefault(i => i.tenant_id == assignment.tenant_id);
            if (savedAssignment == null)
            {
                savedAssignment = new UserTenantAssignment { tenant_id = assignment.tenant_id, created = DateTime.UtcNow, created_by = email };
                saved.UserTenantAssignments.Add(savedAssignment);
            }
            savedAssignment.tenant_role = assignment.tenant_role;
            savedAssignment.active = assignment.active;
            savedAssignment.user_accepted = assignment.user_accepted;
            savedAssignment.modified = DateTime.UtcNow;
            savedAssignment.modified_by = email;

            var tenantGroups = await context.Groups.Where(i => i.tenant_id == assignment.tenant_id).Select(i => i.id).ToListAsync();
            // Example: tenant groups [3, 5, 8] and posted group ids 5, 9 and null give [5]. 9
            // belongs to no group of this tenant, and null becomes 0, which matches none.
            var groupIds = (user.UserGroupAssignments ?? new List<UserGroupAssignment>()).Select(i => i.group_id ?? 0).Where(tenantGroups.Contains).ToList();
            // ToList copies the matches before any removal. With stored memberships in 3 and 5 and
            // groupIds [5], the membership in 3 is removed.
            foreach (var membership in saved.UserGroupAssignments.Where(i => tenantGroups.Contains(i.group_id ?? 0) && !groupIds.Contains(i.group_id ?? 0)).ToList())
            {
                context.UserGroupAssignments.Remove(membership);
            }
            // Where runs lazily, so a group id posted twice is added once: the second check
            // already sees the membership just added.
            foreach (var groupId in groupIds.Where(i => !saved.UserGroupAssignments.Any(m => m.group_id == i)))
            {
                saved.UserGroupAssignments.Add(new UserGroupAssignment { group_id = groupId, tenant_id = assignment.tenant_id, created = DateTime.UtcNow, created_by = email, modified = DateTime.UtcNow, modified_by = email });
            }
            await context.SaveChangesAsync();
            return Ok(saved);
        }
    }
}
