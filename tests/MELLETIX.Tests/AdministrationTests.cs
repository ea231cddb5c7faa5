/*
 * Drives the tenant administration pages through bUnit against the app hosted by MelletixFactory,
 * and checks both the rendered grids and what reaches the database. xUnit's IClassFixture gives
 * every test in the class the same factory, so each test seeds its own admin under its own email
 * and reads only that admin's tenant. Dialog-based pages are rendered next to a separately
 * rendered RadzenDialog, and routed pages are opened by navigating before rendering so they can
 * read their query-string key. Rows turns a grid into one comparable string, while Open, Pick and
 * SubmitNamed wrap the navigate, drop-down and required-name steps the routed-page tests repeat.
 */
extern alias client;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MELLETIX.Server.Data;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

public class AdministrationTests : IClassFixture<MelletixFactory>
{
    /// <summary>
    /// One instance for the whole class, so anything written through it stays visible to later
    /// tests.
    /// </summary>
    private readonly MelletixFactory factory;

    public AdministrationTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    // an Admin of a new tenant, as MainLayout loads them
    private static string Rows<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Joins each data row's trimmed, non-empty cell texts with spaces, dropping any cell whose
        // whole text is "delete", and joins rows with "|". Two rows "Draft 2" and "Published" give
        // "Draft 2|Published", and after the delete only "Draft 2" is left, so one Equal checks
        // both content and order.
        return string.Join("|", page.FindAll("tr.rz-data-row").Select(r => string.Join(" ", r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).Where(t => t.Length > 0 && t != "delete"))));
    }

    [Fact]
    public async Task StatusesAreListedSearchedAddedEditedAndDeleted()
    {
        var admin = await Seed.Admin(factory.ServiceFor("statuses@example.com"), "statuses@example.com");
        var other = await Seed.Admin(factory.ServiceFor("otherstatuses@example.com"), "otherstatuses@example.com");
        // A status in the second admin's tenant, created only so the first admin's grid can be
        // shown to leave it out.
        await factory.ServiceFor("otherstatuses@example.com").CreateStatus(new Status { name = "Elsewhere", tenant_id = other.selectedTenantId, created_by = "x", modified_by = "x" });
        using var context = new PageContext(factory, admin.email);
        var dialogs = context.RenderFor<RadzenDialog>(admin);
        var page = context.RenderFor<Statuses>(admin);

        // The first submit is made with the name empty, so the Name Required message must appear
        // before any row is saved.
        PageContext.Click(page, "button", b => b.TextContent.EndsWith("Add"));
        dialogs.WaitForElement("form").Submit();
        dialogs.WaitForAssertion(() => Assert.Contains("Name Required", dialogs.Markup));
        dialogs.Find("input[name=name]").Change("Draft");
        dialogs.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Draft", Rows(page)));
        PageContext.Click(page, "button", b => b.TextContent.EndsWith("Add"));
        dialogs.WaitForElement("input[name=name]").Change("Published");
        dialogs.Find("form").Submit();
        // The row count, not the name, is awaited here, because reaching two rows is what shows
        // the second dialog's save reached the grid.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));
        Assert.DoesNotContain("Elsewhere", Rows(page));

        // Typing "Pub" must narrow the grid to the single matching row, and clearing the box must
        // bring both rows back.
        page.Find("input[placeholder='Search ...']").Input("Pub");
        page.WaitForAssertion(() => Assert.Equal("Published", Rows(page)));
        page.Find("input[placeholder='Search ...']").Input("");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));

        // The double-clicked row's dialog must open with that row's name already in its input
        // before it is changed.
        PageContext.DoubleClick(page, "Draft");
        dialogs.WaitForAssertion(() => Assert.Equal("Draft", dialogs.Find("input[name=name]").GetAttribute("value")));
        dialogs.Find("input[name=name]").Change("Draft 2");
        dialogs.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Draft 2", Rows(page)));

        // Clicks the button in the row whose text contains Published, then Ok in the confirmation
        // dialog, after which only the edited row remains.
        PageContext.Click(page, "tr.rz-data-row button", b => b.Closest("tr").TextContent.Contains("Published"));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Ok"));
        page.WaitForAssertion(() => Assert.Equal("Draft 2", Rows(page)));
    }

    [Fact]
    public async Task ACategoryIsSavedWithItsSubCategoriesAndARemovedOneIsDeleted()
    {
        var admin = await Seed.Admin(factory.ServiceFor("categories@example.com"), "categories@example.com");
        using var context = new PageContext(factory, admin.email);
        var dialogs = context.RenderFor<RadzenDialog>(admin);
        var page = context.RenderFor<Categories>(admin);

        PageContext.Click(page, "button", b => b.TextContent.EndsWith("Add"));
        dialogs.WaitForElement("form").Submit();
        dialogs.WaitForAssertion(() => Assert.Contains("Name Required", dialogs.Markup));
        dialogs.Find("input[name=name]").Change("Safety");
        foreach (var name in new[] { "Fire", "Ladders" })
        {
            // Each Add Sub Category click appends another input inside a .rz-stack, so the last
            // one is the row just added and takes the name.
            dialogs.FindAll("button").Single(b => b.TextContent.Contains("Add Sub Category")).Click();
            dialogs.FindAll(".rz-stack input").Last().Change(name);
        }
        dialogs.Find("form").Submit();
        // The grid shows a category's sub categories comma-joined in its row, so "Fire, Ladders"
        // shows both were saved in the order entered.
        page.WaitForAssertion(() => Assert.Contains("Fire, Ladders", Rows(page)));

        PageContext.DoubleClick(page, "Safety");
        dialogs.WaitForAssertion(() => Assert.Equal(2, dialogs.FindAll(".rz-stack input").Count));
        // Finds the stack whose input holds Ladders and that has a button, and clicks that button
        // to remove the sub category from the dialog.
        dialogs.FindAll(".rz-stack").Single(s => s.QuerySelector("input")?.GetAttribute("value") == "Ladders" && s.QuerySelector("button") != null).QuerySelector("button").Click();
        dialogs.WaitForAssertion(() => Assert.Single(dialogs.FindAll(".rz-stack input")));
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Add Sub Category")).Click();
        // The Change and its value check retry together, since the newly added input may not be
        // rendered yet on the first attempt.
        dialogs.WaitForAssertion(() =>
        {
            dialogs.FindAll(".rz-stack input").Last().Change("Chemicals");
            Assert.Equal("Chemicals", dialogs.FindAll(".rz-stack input").Last().GetAttribute("value"));
        });
        dialogs.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Fire, Chemicals", Rows(page)));

        // Read back from the database: the creator stamp must be the signed-in admin's email, and
        // the removed Ladders must be gone, leaving Chemicals and Fire once sorted.
        var saved = factory.Saved(db => db.Categories.Include(c => c.SubCategories).Single(c => c.tenant_id == admin.selectedTenantId));
        Assert.Equal("categories@example.com", saved.created_by);
        Assert.Equal(new[] { "Chemicals", "Fire" }, saved.SubCategories.Select(s => s.name).OrderBy(n => n));
    }

    [Fact]
    public async Task CategoriesUpsertKeepsTheCreatedStampAndRenamesExistingSubCategories()
    {
        var admin = await Seed.Admin(factory.ServiceFor("upsertcategory@example.com"), "upsertcategory@example.com");
        var service = factory.ServiceFor(admin.email);
        // The category is read back with SubCategories expanded, so the later upsert carries the
        // existing ids of both category and sub category.
        await service.UpsertCategory(new Category { name = "Tools", tenant_id = admin.selectedTenantId, SubCategories = new List<SubCategory> { new SubCategory { name = "Hand", tenant_id = admin.selectedTenantId } } });
        var category = (await service.GetCategories(filter: $"tenant_id eq {admin.selectedTenantId}", expand: "SubCategories")).Value.Single();

        category.name = "Tooling";
        category.SubCategories.Single().name = "Hand tools";
        category.SubCategories.Add(new SubCategory { name = "Power tools", tenant_id = admin.selectedTenantId });
        // Saved by a service under a different email, so created_by must keep the first user while
        // modified_by takes the second.
        await factory.ServiceFor("editor@example.com").UpsertCategory(category);

        var saved = factory.Saved(db => db.Categories.Include(c => c.SubCategories).Single(c => c.id == category.id));
        Assert.Equal("Tooling", saved.name);
        Assert.Equal(("upsertcategory@example.com", "editor@example.com"), (saved.created_by, saved.modified_by));
        // Ordered by id, the first sub category must carry the new name, so the existing row is
        // renamed rather than replaced, and the added one follows it.
        Assert.Equal(new[] { "Hand tools", "Power tools" }, saved.SubCategories.OrderBy(s => s.id).Select(s => s.name));
        Assert.All(saved.SubCategories, s => Assert.Equal(admin.selectedTenantId, s.tenant_id));
    }

    [Fact]
    public async Task EditCategoryOpensByItsRouteAndSavesNameAndNotes()
    {
        var admin = await Seed.Admin(factory.ServiceFor("editcategory@example.com"), "editcategory@example.com");
        var service = factory.ServiceFor(admin.email);
        await service.UpsertCategory(new Category { name = "Old", tenant_id = admin.selectedTenantId });
        var id = (await service.GetCategories(filter: $"tenant_id eq {admin.selectedTenantId}")).Value.Single().id;
        using var context = new PageContext(factory, admin.email);
        // Navigation comes before rendering so the page finds id in the query string when it first
        // loads.
        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo($"edit-category?id={id}");

        var page = context.RenderFor<EditCategory>(admin);
        page.WaitForAssertion(() => Assert.Equal("Old", page.Find("input[name=name]").GetAttribute("value")));
        page.Find("input[name=name]").Change("New");
        page.Find("textarea[name=notes]").Change("renamed");
        page.Find("form").Submit();

        // A tuple literal can't appear in an expression tree, so the query selects an anonymous
        // type and AsEnumerable switches to in-memory LINQ before the tuple is built.
        page.WaitForAssertion(() => Assert.Equal(("New", "renamed"), factory.Saved(db => db.Categories.Where(c => c.id == id).Select(c => new { c.name, c.notes }).AsEnumerable().Select(c => (c.name, c.notes)).Single())));
    }

    // a page as its route opens it (key from the query string), the layout's user cascaded
    private IRenderedComponent<T> Open<T>(PageContext context, User admin, string route) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Navigating first sets the address the page reads its route's query values from when
        // RenderFor renders it.
        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo(route);
        return context.RenderFor<T>(admin);
    }

    // picks a row in the open page's drop-down grid (or an item in its drop-down)
    private static void Pick<T>(IRenderedComponent<T> page, string name, string text) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Looks at both grid cells and list items inside the drop-down that wraps the named input,
        // and clicks the first whose trimmed text matches. First throws while no option matches,
        // so WaitForAssertion keeps retrying until the options have loaded.
        page.WaitForAssertion(() => page.FindAll($".rz-dropdown:has(input[name={name}]) td, .rz-dropdown:has(input[name={name}]) li").First(e => e.TextContent.Trim() == text).Click());
    }

    private static async Task SubmitNamed<T>(IRenderedComponent<T> page, string name) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Submits the empty form first and waits for "name is required", then sets the name and
        // checks its value in one retried block before the real submit.
        page.WaitForElement("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("name is required", page.Markup));
        page.WaitForAssertion(() =>
        {
            page.Find("input[name=name]").Change(name);
            Assert.Equal(name, page.Find("input[name=name]").GetAttribute("value"));
        });
        // SubmitAsync is awaited so the form's submit handler has been started before the caller
        // checks the database.
        await page.Find("form").SubmitAsync();
    }

    [Fact]
    public async Task RolesAndJobRolesAreAddedByTheirRoutesAndNeedAName()
    {
        var admin = await Seed.Admin(factory.ServiceFor("roles@example.com"), "roles@example.com");
        using var context = new PageContext(factory, admin.email);
        // Both routed pages render in the same PageContext, and each Open navigates to its own
        // route before rendering.
        await SubmitNamed(Open<AddUserRole>(context, admin, "add-user-role"), "Mentor");
        var jobRole = Open<AddUserJobRole>(context, admin, "add-user-job-role");
        await SubmitNamed(jobRole, "Driver");

        // SingleOrDefault gives null until a row exists for this tenant, so the assertion keeps
        // retrying until both the role and the job role are saved.
        jobRole.WaitForAssertion(() => Assert.Equal(("Mentor", "Driver"), factory.Saved(db => (db.UserRoles.SingleOrDefault(r => r.tenant_id == admin.selectedTenantId)?.name, db.UserJobRoles.SingleOrDefault(r => r.tenant_id == admin.selectedTenantId)?.name))));
    }

    [Fact]
    public async Task RoleAndGroupAssignmentsAreSavedAndEditedByTheirRoutes()
    {
        var admin = await Seed.Admin(factory.ServiceFor("assigner@example.com"), "assigner@example.com");
        var service = factory.ServiceFor(admin.email);
        // The role and the group are seeded so the assignment pages' drop-downs have an option to
        // pick.
        var role = await service.CreateUserRole(new UserRole { name = "Mentor", tenant_id = admin.selectedTenantId, created_by = "x", modified_by = "x" });
        await service.CreateGroup(new Group { name = "Crew", tenant_id = admin.selectedTenantId, created_by = "x", modified_by = "x" });
        using var context = new PageContext(factory, admin.email);

        var roleAssignment = Open<AddUserRoleAssignment>(context, admin, "add-user-role-assignment");
        // Picks the admin's own full name, so the saved assignment belongs to the admin's user id.
        Pick(roleAssignment, "user_id", admin.full_name);
        Pick(roleAssignment, "user_role_id", "Mentor");
        roleAssignment.Find("form").Submit();
        roleAssignment.WaitForAssertion(() => Assert.Equal(role.id, factory.Saved(db => db.UserRoleAssignments.SingleOrDefault(a => a.user_id == admin.id)?.user_role_id)));

        var groupAssignment = Open<AddUserGroupAssignment>(context, admin, "add-user-group-assignment");
        Pick(groupAssignment, "user_id", admin.full_name);
        Pick(groupAssignment, "group_id", "Crew");
        groupAssignment.Find("[name=notes]").Change("by route");
        groupAssignment.Find("form").Submit();
        groupAssignment.WaitForAssertion(() => Assert.Equal("by route", factory.Saved(db => db.UserGroupAssignments.SingleOrDefault(a => a.user_id == admin.id)?.notes)));

        // The saved group assignment's id opens the edit route, whose notes box must show the
        // saved text before it is changed.
        var id = factory.Saved(db => db.UserGroupAssignments.Single(a => a.user_id == admin.id).id);
        var edit = Open<EditUserGroupAssignment>(context, admin, $"edit-user-group-assignment?id={id}");
        edit.WaitForAssertion(() => Assert.Equal("by route", edit.Find("textarea[name=notes]").GetAttribute("value")));
        edit.Find("textarea[name=notes]").Change("edited");
        edit.Find("form").Submit();
        edit.WaitForAssertion(() => Assert.Equal("edited", factory.Saved(db => db.UserGroupAssignments.Single(a => a.id == id).notes)));
    }

    [Fact]
    public async Task EditTenantAndTheNewUserFormSaveWhatTheyAreGiven()
    {
        var admin = await Seed.Admin(factory.ServiceFor("tenantedit@example.com"), "tenantedit@example.com");
        var role = await factory.ServiceFor(admin.email).CreateUserRole(new UserRole { name = "Learner", tenant_id = admin.selectedTenantId, created_by = "x", modified_by = "x" });
        using var context = new PageContext(factory, admin.email);

        // The name box must show the tenant name the seeded admin's tenant was given: the email
        // followed by " Co".
        var tenant = Open<EditTenant>(context, admin, $"edit-tenant?id={admin.selectedTenantId}");
        tenant.WaitForAssertion(() => Assert.Equal("tenantedit@example.com Co", tenant.Find("input[name=name]").GetAttribute("value")));
        tenant.Find("textarea[name=notes]").Change("our tenant");
        tenant.Find("form").Submit();
        tenant.WaitForAssertion(() => Assert.Equal("our tenant", factory.Saved(db => db.Tenants.Single(t => t.id == admin.selectedTenantId).notes)));

        // AddUserNew receives the new user through its parameter_user parameter rather than
        // through a route.
        var form = context.RenderFor<AddUserNew>(admin, parameters => parameters.Add(p => p.parameter_user, new User { first_name = "Nia", last_name = "New", email = "nia@example.com", active = true }));
        Pick(form, "app_role_id", "Learner");
        form.Find("form").Submit();
        // The new user's id isn't known to the test, so the assignment is found through its User
        // navigation by email.
        form.WaitForAssertion(() => Assert.Equal(role.id, factory.Saved(db => db.UserRoleAssignments.SingleOrDefault(a => a.User.email == "nia@example.com")?.user_role_id)));

        // without a role picked the user is saved, once, with no role
        var noRole = context.RenderFor<AddUserNew>(admin, parameters => parameters.Add(p => p.parameter_user, new User { first_name = "Ned", last_name = "New", email = "ned@example.com", active = true }));
        noRole.WaitForElement("form").Submit();
        // Counting exactly one matching user makes a double save fail. The test then waits for
        // "Saving..." to clear before checking that no error text showed and that no role
        // assignment exists.
        noRole.WaitForAssertion(() => Assert.Equal(1, factory.Saved(db => db.Users.Count(u => u.email == "ned@example.com"))));
        noRole.WaitForAssertion(() => Assert.DoesNotContain("Saving...", noRole.Markup));
        Assert.DoesNotContain("Cannot save User", noRole.Markup);
        Assert.False(factory.Saved(db => db.UserRoleAssignments.Any(a => a.User.email == "ned@example.com")));
    }
}
