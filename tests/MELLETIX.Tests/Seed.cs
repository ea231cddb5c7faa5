extern alias client;
using client::MELLETIX.Client;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

// Builds the data a test starts from through the client's own service calls, as the pages make them.
public static class Seed
{
    /// <summary>
    /// The second UserTenantAssignments entry keeps only accepted assignments and expands their
    /// Tenant. SignedIn depends on this, so its first assignment is always an accepted one with
    /// Tenant loaded.
    /// </summary>
    public const string Lookup = "UserTenantAssignments,UserTenantAssignments($filter=user_accepted eq true;$expand=Tenant),UserGroupAssignments($expand=Group($expand=GroupDefaultAssignments($expand=Course))),CourseCompletions($expand=Course)";

    public static async Task<User> User(melletixService service, string email, string firstName = "Test")
    {
        return await service.CreateUser(new User { email = email, first_name = firstName, last_name = "User", created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = email, modified_by = email });
    }

    public static async Task<Tenant> Tenant(melletixService service, User user, string name, UserTenantAssignment.Role role = UserTenantAssignment.Role.Admin, bool accepted = true)
    {
        var tenant = await service.CreateTenant(new Tenant { name = name, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = user.email, modified_by = user.email });
        await service.CreateUserTenantAssignment(new UserTenantAssignment { tenant_id = tenant.id, user_id = user.id, tenant_role = role, user_accepted = accepted, created = DateTime.UtcNow, created_by = user.email });
        return tenant;
    }

    // a new user who has made a tenant of their own, as MainLayout loads them
    public static async Task<User> Admin(melletixService service, string email)
    {
        await Tenant(service, await User(service, email), email + " Co");
        // Reload the user so the assignment just made shows up through Lookup.
        return await SignedIn(service, email);
    }

    // the user as MainLayout loads it, with the first accepted tenant selected
    public static async Task<User> SignedIn(melletixService service, string email)
    {
        // Single throws unless exactly one user has this email, so every seeded email must be
        // unique.
        var user = (await service.GetUsers(filter: "email eq \"" + email + "\"", expand: Lookup)).Value.Single();
        var assignment = user.UserTenantAssignments.FirstOrDefault();
        // With no accepted tenant the selection falls back to id 0, a null name and role User.
        user.selectedTenantId = assignment?.tenant_id ?? 0;
        user.selectedTenantName = assignment?.Tenant.name;
        user.selectedTenantRole = assignment?.tenant_role ?? UserTenantAssignment.Role.User;
        return user;
    }
}
