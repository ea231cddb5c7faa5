/*
 * Tests the AddUser and Users pages and the service's user upsert against the in-process server.
 * Context points the Flows:InviteUser setting at the FlowStandIn fixture's invite-user URL, so
 * invites the pages send arrive there and tests read their bodies back with Bodies. In the AddUser
 * grid, cells are addressed by data row and column index. Column 0 holds the row's remove button,
 * 1 to 3 the first name, last name and e-mail, 4 to 7 the business unit, job role, group and
 * tenant role dropdowns, and 9 the invite switch. Type retries each entry until the grid holds it.
 */
extern alias client;
using System.Text.Json;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MELLETIX.Server.Data;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

/// <summary>
/// Two class fixtures: the server with its database, and the receiver of invite flow calls.
/// </summary>
public class PeopleTests : IClassFixture<MelletixFactory>, IClassFixture<FlowStandIn>
{
    private readonly MelletixFactory factory;
    private readonly FlowStandIn flows;

    public PeopleTests(MelletixFactory factory, FlowStandIn flows)
    {
        this.factory = factory;
        this.flows = flows;
    }

    private async Task<Group> Group(User admin, string name)
    {
        return await factory.ServiceFor(admin.email).CreateGroup(new Group { name = name, tenant_id = admin.selectedTenantId, active = true, created_by = admin.email, modified_by = admin.email });
    }

    private PageContext Context(User admin)
    {
        // The in-memory settings are added after client.appsettings.json in PageContext, so this
        // key overrides that file's value.
        return new PageContext(factory, admin.email, new Dictionary<string, string> { ["Flows:InviteUser"] = flows.Url("invite-user") });
    }

    // picks an item of the dropdown in the given element (a cell or a form row)
    private static void Pick(AngleSharp.Dom.IElement within, string text)
    {
        // Single means the trimmed text must match exactly one item inside the element; no match
        // or two matches throws.
        within.QuerySelectorAll("li").Single(li => li.TextContent.Trim() == text).Click();
    }

    // a cell of the AddUser grid
    private static AngleSharp.Dom.IElement Cell(IRenderedComponent<AddUser> page, int row, int column)
    {
        // Row indexes count only data rows, so the header row is never index 0.
        return page.FindAll("tr.rz-data-row")[row].QuerySelectorAll("td")[column];
    }

    // types into a row's text box of the AddUser grid, again if a re-render of the grid was under way
    private static void Type(IRenderedComponent<AddUser> page, int row, int column, string text)
    {
        // A grid re-render can replace the input and lose a change, so the change is repeated
        // until the input's value attribute shows the text.
        page.WaitForAssertion(() =>
        {
            Cell(page, row, column).QuerySelector("input").Change(text);
            Assert.Equal(text, Cell(page, row, column).QuerySelector("input").GetAttribute("value"));
        });
    }

    [Fact]
    public async Task AddUserChecksEachRowThenSavesTheUsersAndSendsTheirInvites()
    {
        var admin = await Seed.Admin(factory.ServiceFor("adder@example.com"), "adder@example.com");
        var service = factory.ServiceFor(admin.email);
        var unit = await service.CreateBusinessUnit(new BusinessUnit { name = "Operations", tenant_id = admin.selectedTenantId, created_by = admin.email, modified_by = admin.email });
        var jobRole = await service.CreateUserJobRole(new UserJobRole { name = "Welder", tenant_id = admin.selectedTenantId, created_by = admin.email, modified_by = admin.email });
        var crew = await Group(admin, "Crew");
        // the flow gets the tenant's name as it is, quotes too
        admin.selectedTenantName = "Adder \"Works\" Co";
        using var context = Context(admin);
        var page = context.RenderFor<AddUser>(admin);
        // Waits until the job role dropdown in column 5 offers "Welder", which means the page has
        // loaded its lists.
        page.WaitForAssertion(() => Assert.Contains("Welder", Cell(page, 0, 5).InnerHtml));

        Type(page, 0, 2, "Jones");
        Type(page, 0, 3, "carl@example.com");
        // First save with a last name and an e-mail but no first name and no role. The row must
        // show exactly those two errors and none for the last name.
        page.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();
        page.WaitForAssertion(() => Assert.Contains("Please enter a first name.", page.Markup));
        Assert.Contains("Please assign a tenant role.", page.Markup);
        Assert.DoesNotContain("Please enter a last name.", page.Markup);

        Type(page, 0, 1, "Carl");
        Pick(Cell(page, 0, 4), "Operations");
        Pick(Cell(page, 0, 5), "Welder");
        Pick(Cell(page, 0, 6), "Crew");
        Pick(Cell(page, 0, 7), "User");
        // The header button adds a second row to the grid.
        page.Find("th button").Click();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));
        Type(page, 1, 1, "Dana");
        Type(page, 1, 2, "Diaz");
        Type(page, 1, 3, "dana@example.com");
        Pick(Cell(page, 1, 7), "Instructor");
        page.WaitForAssertion(() => Assert.Contains("Instructor", Cell(page, 1, 7).QuerySelector(".rz-dropdown-label").TextContent));
        // Switches on the invite for the second row only; the first row is saved without one.
        Cell(page, 1, 9).QuerySelector(".rz-switch").Click();
        page.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();

        // The count of invite codes reaching 1 marks the save as done: only one row asked for an
        // invite.
        page.WaitForAssertion(() => Assert.Equal(1, factory.Saved(db => db.InviteCodes.Count(i => i.tenant_id == admin.selectedTenantId))));
        var carl = factory.Saved(db => db.Users.Include(u => u.UserTenantAssignments).Include(u => u.UserGroupAssignments).Single(u => u.email == "carl@example.com"));
        // The first row's picks of business unit, job role and group are all stored on the new
        // user.
        Assert.Equal((unit.id, jobRole.id, crew.id), (carl.business_unit_id, carl.job_role_id, carl.UserGroupAssignments.Single().group_id));
        // a row saved without an invite keeps the active, accepted state it starts with; an invited row waits for its code
        Assert.Equal((admin.selectedTenantId, "User", true, true), (carl.UserTenantAssignments.Single().tenant_id ?? 0, carl.UserTenantAssignments.Single().tenant_role.ToString(), carl.UserTenantAssignments.Single().active, carl.UserTenantAssignments.Single().user_accepted));
        // The invited row's tenant assignment stays unaccepted until its code is used.
        Assert.False(factory.Saved(db => db.UserTenantAssignments.Single(a => a.User.email == "dana@example.com").user_accepted));
        var codes = factory.Saved(db => db.InviteCodes.Include(i => i.User).Where(i => i.tenant_id == admin.selectedTenantId).ToList());
        var invites = (await flows.Bodies("invite-user")).Select(body => JsonDocument.Parse(body).RootElement).ToList();
        foreach (var code in codes)
        {
            // Interpolating the JsonElement gives its raw text, so a numeric id such as 123
            // compares equal to the code string "123". The tenant name must arrive with its quotes
            // intact.
            Assert.Contains(invites, body => $"{body.GetProperty("id")}" == code.invite_code && body.GetProperty("email").GetString() == code.User.email && body.GetProperty("name").GetString() == "Adder \"Works\" Co");
        }
        // Only the row that switched the invite on got a code.
        Assert.Equal(new[] { "dana@example.com" }, codes.Select(c => c.User.email));
    }

    [Fact]
    public async Task AddUserShowsEachRowItsOwnErrorsAndLeavesOtherUsersAsTheyAre()
    {
        var admin = await Seed.Admin(factory.ServiceFor("rows@example.com"), "rows@example.com");
        // A second admin in a separate tenant gives the grid an address that belongs to a user
        // outside this tenant.
        var elsewhere = await Seed.Admin(factory.ServiceFor("elsewhere@example.com"), "elsewhere@example.com");
        // This user already belongs to the admin's tenant; later, their address in a new row must
        // stop the save.
        await factory.ServiceFor(admin.email).UpsertUser(new User { email = "mia@example.com", first_name = "Mia", last_name = "Member", UserTenantAssignments = [new UserTenantAssignment { tenant_id = admin.selectedTenantId, tenant_role = UserTenantAssignment.Role.User }] });
        using var context = Context(admin);
        var page = context.RenderFor<AddUser>(admin);
        void Save() => page.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();
        // Waits until the role dropdown in column 7 offers "User" before adding the second row.
        page.WaitForAssertion(() => Assert.Contains("User", Cell(page, 0, 7).InnerHtml));
        page.Find("th button").Click();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));

        // two rows without an e-mail yet: only the one without a first name says so
        Type(page, 1, 1, "Dana");
        Save();
        page.WaitForAssertion(() => Assert.Contains("Please enter a first name.", Cell(page, 0, 1).TextContent));
        Assert.DoesNotContain("Please enter a first name.", Cell(page, 1, 1).TextContent);

        // a row that first names another tenant's user, then a new address, is a new user
        Type(page, 0, 3, "elsewhere@example.com");
        // Typing another tenant's address fills the row from that user; here the first name
        // becomes the seeded admin's.
        page.WaitForAssertion(() => Assert.Equal("Test", Cell(page, 0, 1).QuerySelector("input").GetAttribute("value")));
        // Replacing the address makes the row a new user again; the checks below show that the
        // other tenant's user is left unchanged.
        Type(page, 0, 3, "fresh@example.com");
        Type(page, 1, 2, "Diaz");
        Type(page, 1, 3, "mia@example.com");
        foreach (var row in new[] { 0, 1 })
        {
            Pick(Cell(page, row, 7), "User");
        }
        // an invite switched on, then on for all, then off again for the row, is not sent
        Cell(page, 0, 9).QuerySelector(".rz-switch").Click();
        page.Find("th .rz-switch").Click();
        Cell(page, 0, 9).QuerySelector(".rz-switch").Click();

        // an address already in the tenant stops the save
        Save();
        page.WaitForAssertion(() => Assert.Contains("Account with email already exists in this tenant.", Cell(page, 1, 3).TextContent));
        // Gives a save time to reach the database had one started, so the checks that nothing was
        // written are meaningful.
        await Task.Delay(500);
        Assert.Equal("Mia", factory.Saved(db => db.Users.Single(u => u.email == "mia@example.com").first_name));
        Assert.False(factory.Saved(db => db.Users.Any(u => u.email == "fresh@example.com")));

        // Column 0's button removes the second row, the one with the taken address, leaving only
        // the new user to save.
        Cell(page, 1, 0).QuerySelector("button").Click();
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tr.rz-data-row")));
        Save();
        // The save ends outside the renderer, so the database is polled every 100 ms, up to 100
        // times, until the user appears.
        var fresh = await PageContext.Until(() => Task.FromResult(factory.Saved(db => db.Users.SingleOrDefault(u => u.email == "fresh@example.com"))), user => user != null);
        page.WaitForAssertion(() => Assert.DoesNotContain("Saving...", page.Markup));
        Assert.NotEqual(elsewhere.id, fresh.id);
        Assert.Equal("elsewhere@example.com", factory.Saved(db => db.Users.Single(u => u.id == elsewhere.id).email));
        // The invite was switched back off for this row, so no code exists for the new user.
        Assert.False(factory.Saved(db => db.InviteCodes.Any(i => i.user_id == fresh.id)));
    }

    [Fact]
    public async Task AnInviteTheFlowRefusesIsReportedAndItsUserStaysToBeSavedAgain()
    {
        var admin = await Seed.Admin(factory.ServiceFor("refused@example.com"), "refused@example.com");
        // Points the invite flow at a path on the FlowStandIn fixture's base address that is not
        // registered there, so sending the invite fails.
        using var context = new PageContext(factory, admin.email, new Dictionary<string, string> { ["Flows:InviteUser"] = new Uri(flows.ClientOptions.BaseAddress, "no-such-flow").ToString() });
        // The notification service's messages are read directly to find the failure notice.
        var notices = context.Services.GetRequiredService<Radzen.NotificationService>();
        var page = context.RenderFor<AddUser>(admin);
        page.WaitForAssertion(() => Assert.Contains("User", Cell(page, 0, 7).InnerHtml));
        foreach (var (column, text) in new[] { (1, "Nell"), (2, "Noone"), (3, "nell@example.com") })
        {
            Type(page, 0, column, text);
        }
        Pick(Cell(page, 0, 7), "User");
        Cell(page, 0, 9).QuerySelector(".rz-switch").Click();
        page.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();

        page.WaitForAssertion(() => Assert.Contains(notices.Messages, m => m.Detail.StartsWith("nell@example.com was not saved")));
        // The unsaved row stays in the grid with its address, so it can be saved again, and no
        // invite code was stored for it.
        Assert.Contains("nell@example.com", page.Find("tr.rz-data-row").InnerHtml);
        Assert.False(factory.Saved(db => db.InviteCodes.Any(i => i.User.email == "nell@example.com")));
    }

    [Fact]
    public async Task UsersUpsertAddsAnotherTenantToAUserAndSetsOnlyThatTenantsGroups()
    {
        var first = await Seed.Admin(factory.ServiceFor("firsttenant@example.com"), "firsttenant@example.com");
        var second = await Seed.Admin(factory.ServiceFor("secondtenant@example.com"), "secondtenant@example.com");
        var firstGroup = await Group(first, "First crew");
        var secondGroups = new[] { await Group(second, "Night"), await Group(second, "Day") };
        var firstService = factory.ServiceFor(first.email);
        var shared = await firstService.UpsertUser(new User { email = "shared@example.com", first_name = "Sam", last_name = "Shared", UserTenantAssignments = [new UserTenantAssignment { tenant_id = first.selectedTenantId, tenant_role = UserTenantAssignment.Role.User }], UserGroupAssignments = [new UserGroupAssignment { group_id = firstGroup.id }] });

        // Same id and e-mail as the first tenant's user, but only the second tenant's assignment
        // and group, and no names.
        var again = new User { id = shared.id, email = "shared@example.com", UserTenantAssignments = [new UserTenantAssignment { tenant_id = second.selectedTenantId, tenant_role = UserTenantAssignment.Role.Instructor, active = true }], UserGroupAssignments = [new UserGroupAssignment { group_id = secondGroups[0].id }] };
        // The group assignment is linked back to the user object it belongs to.
        again.UserGroupAssignments.First().User = again;
        await factory.ServiceFor(second.email).UpsertUser(again);
        // The second upsert swaps the second tenant's group from Night to Day.
        again.UserGroupAssignments = [new UserGroupAssignment { group_id = secondGroups[1].id }];
        await factory.ServiceFor(second.email).UpsertUser(again);

        var saved = factory.Saved(db => db.Users.Include(u => u.UserTenantAssignments).Include(u => u.UserGroupAssignments).Single(u => u.email == "shared@example.com"));
        Assert.Equal(shared.id, saved.id);
        // Ordered by assignment id: the first tenant keeps its User role, and the second tenant's
        // Instructor role is added after it.
        Assert.Equal(new[] { (first.selectedTenantId, "User"), (second.selectedTenantId, "Instructor") }, saved.UserTenantAssignments.OrderBy(a => a.id).Select(a => (a.tenant_id ?? 0, a.tenant_role.ToString())));
        // The first tenant's group survives both upserts; in the second tenant only Day remains.
        Assert.Equal(new int?[] { firstGroup.id, secondGroups[1].id }, saved.UserGroupAssignments.Select(g => g.group_id).OrderBy(id => id));
        // The names left empty in the upserts do not clear the stored first name.
        Assert.Equal("Sam", saved.first_name);
    }

    [Fact]
    public async Task TheUsersListEditsAUsersRoleActiveFlagAndGroupsAndResendsAnInvite()
    {
        var admin = await Seed.Admin(factory.ServiceFor("lister@example.com"), "lister@example.com");
        var crew = await Group(admin, "Crew");
        var office = await Group(admin, "Office");
        var service = factory.ServiceFor(admin.email);
        var invited = await service.UpsertUser(new User { email = "invited@example.com", first_name = "Ivy", last_name = "Invited", UserTenantAssignments = [new UserTenantAssignment { tenant_id = admin.selectedTenantId, tenant_role = UserTenantAssignment.Role.User }], UserGroupAssignments = [new UserGroupAssignment { group_id = crew.id }] });
        // Stores an invite code for the invited user, so the list offers to resend it.
        await service.CreateInviteCode(new InviteCode { date_created = DateTime.UtcNow, invite_code = "246810", tenant_id = admin.selectedTenantId, user_id = invited.id });
        using var context = Context(admin);
        var dialogs = context.RenderFor<RadzenDialog>(admin);
        var page = context.RenderFor<Users>(admin);
        // Two rows: the admin and the invited user.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));
        Assert.Contains("Crew", page.FindAll("tr.rz-data-row").Single(r => r.TextContent.Contains("invited@example.com")).TextContent);

        PageContext.DoubleClick(page, "invited@example.com");
        dialogs.WaitForAssertion(() => Assert.Equal("invited@example.com", dialogs.Find("input[name=email]").GetAttribute("value")));
        // The assertion below expects the tenant assignment to be active after this checkbox is
        // clicked and the form is submitted.
        dialogs.Find(".rz-chkbox-box").Click();
        // Several rows mention "Role", so the last one that has dropdown items is the role picker.
        Pick(dialogs.FindAll(".rz-form-field, .rz-row").Last(r => r.TextContent.Contains("Role") && r.QuerySelector("li") != null), "Instructor");
        Pick(dialogs.FindAll(".rz-row").Last(r => r.TextContent.Contains("Groups") && r.QuerySelector("li") != null), "Office");
        dialogs.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Instructor", page.FindAll("tr.rz-data-row").Single(r => r.TextContent.Contains("invited@example.com")).TextContent));

        var saved = factory.Saved(db => db.Users.Include(u => u.UserTenantAssignments).Include(u => u.UserGroupAssignments).Single(u => u.id == invited.id));
        Assert.True(saved.UserTenantAssignments.Single().active);
        // Picking "Office" adds to the user's groups; "Crew" is kept.
        Assert.Equal(new int?[] { crew.id, office.id }, saved.UserGroupAssignments.Select(g => g.group_id).OrderBy(id => id));

        // The row's replay button, then Ok, resends the stored code. The flow body carries the id
        // as a JSON number.
        PageContext.Click(page, "tr.rz-data-row button", b => b.TextContent.Contains("replay") && b.Closest("tr").TextContent.Contains("invited@example.com"));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Ok"));
        page.WaitForAssertion(async () => Assert.Contains(await flows.Bodies("invite-user"), b => b.Contains("\"id\":246810") && b.Contains("invited@example.com")));
    }

    [Fact]
    public async Task TheUsersListSearchLeavesTheMatchingUsers()
    {
        var admin = await Seed.Admin(factory.ServiceFor("searcher@example.com"), "searcher@example.com");
        foreach (var (email, last) in new[] { ("found@example.com", "Found"), ("oneil@example.com", "O'Found") })
        {
            // Both users share a first name and have different last names, one of them with an
            // apostrophe.
            await factory.ServiceFor(admin.email).UpsertUser(new User { email = email, first_name = "Fay", last_name = last, UserTenantAssignments = [new UserTenantAssignment { tenant_id = admin.selectedTenantId, tenant_role = UserTenantAssignment.Role.User }] });
        }
        using var context = Context(admin);
        var page = context.RenderFor<Users>(admin);
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tr.rz-data-row").Count));

        // A search spanning the first name and the start of a last name matches one user only,
        // because the other last name begins with "O'".
        page.Find("input[placeholder='Search ...']").Input("Fay F");
        page.WaitForAssertion(() => Assert.Contains("found@example.com", Assert.Single(page.FindAll("tr.rz-data-row")).TextContent));
        // A search containing an apostrophe still matches its user.
        page.Find("input[placeholder='Search ...']").Input("O'Found");
        page.WaitForAssertion(() => Assert.Contains("oneil@example.com", Assert.Single(page.FindAll("tr.rz-data-row")).TextContent));
        // An empty search lists all three users again.
        page.Find("input[placeholder='Search ...']").Input("");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tr.rz-data-row").Count));
    }
}
