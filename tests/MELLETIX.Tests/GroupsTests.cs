/*
 * Tests the Groups and AutomationRules pages end to end. Each test seeds a tenant admin through
 * the client's data service against the in-process server. It then renders a RadzenDialog host and
 * the page in a PageContext signed in as that admin, drives the markup, and checks the stored rows
 * through the factory's Saved reads. Dialogs open into the separately rendered host, so dialog
 * lookups go through `dialogs` and grid lookups through `page`. Each class shares one
 * MelletixFactory, and therefore one database, so every test signs in with its own e-mail to keep
 * its tenant apart.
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

public class GroupsTests : IClassFixture<MelletixFactory>
{
    /// <summary>
    /// Shared by all tests of this class through xUnit's class fixture, so rows one test creates
    /// are still there for the next.
    /// </summary>
    private readonly MelletixFactory factory;

    public GroupsTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    /// <summary>
    /// Creates an active course in the admin's selected tenant, signed in as the admin. The course
    /// is then offered by name in the dialog's default-course dropdown.
    /// </summary>
    private async Task<Course> Course(User admin, string name)
    {
        return await factory.ServiceFor(admin.email).CreateCourse(new Course { name = name, tenant_id = admin.selectedTenantId, active = true, created_by = admin.email, modified_by = admin.email });
    }

    [Fact]
    public async Task AGroupIsAddedWithADefaultCourseButNotUnderANameTaken()
    {
        // The returned user's selectedTenantId is the tenant every row below is created in and the
        // one the page lists.
        var admin = await Seed.Admin(factory.ServiceFor("groups@example.com"), "groups@example.com");
        var forklift = await Course(admin, "Forklift");
        // A group named "Crew" exists before the dialog opens, so the later " crew" collides with
        // it. Its created_by and modified_by values matter only for the insert, not for the check.
        await factory.ServiceFor(admin.email).CreateGroup(new Group { name = "Crew", tenant_id = admin.selectedTenantId, created_by = "x", modified_by = "x" });
        using var context = new PageContext(factory, admin.email);
        // The dialog host has to be rendered for dialogs opened by the page to appear at all; its
        // markup is searched separately from the page's.
        var dialogs = context.RenderFor<RadzenDialog>(admin);
        var page = context.RenderFor<Groups>(admin);

        PageContext.Click(page, "button", b => b.TextContent.Contains("Add New Group"));
        // the dialog checks names against the tenant's groups, which it reads as it opens
        var addGroup = dialogs.WaitForComponent<AddGroup>();
        // Reads AddGroup's private groupNames field by reflection and waits until it is non-null.
        // Typing a name before that field is filled would let the duplicate check compare against
        // nothing.
        dialogs.WaitForState(() => typeof(AddGroup).GetField("groupNames", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(addGroup.Instance) != null);
        // The leading space and the lower case still count as the taken name "Crew", as the
        // assertion below expects. WaitForAssertion retries the Change until the input has
        // rendered.
        dialogs.WaitForAssertion(() => dialogs.Find("input[name=name]").Change(" crew"));
        dialogs.Find("form").Submit();
        dialogs.WaitForAssertion(() => Assert.Contains("name already exists", dialogs.Markup));
        dialogs.Find("input[name=name]").Change("Drivers");
        // The first header button in the add dialog belongs to the default-course grid; clicking
        // it gives the dropdown from which "Forklift" is picked next.
        dialogs.Find("th button").Click();
        PageContext.Click(dialogs, "li", li => li.TextContent.Trim() == "Forklift");
        dialogs.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("Drivers", page.Find("tbody").TextContent));
        // The include is needed so that GroupDefaultAssignments is loaded inside the scoped read;
        // otherwise Single below would see an empty collection.
        var drivers = factory.Saved(db => db.Groups.Include(g => g.GroupDefaultAssignments).Single(g => g.name == "Drivers"));
        // Null ids are folded to 0, so a missing tenant or course fails the tuple comparison
        // instead of throwing. For example, a group saved without a tenant compares (tenant,
        // course) with (0, course).
        Assert.Equal((admin.selectedTenantId, forklift.id), (drivers.tenant_id ?? 0, drivers.GroupDefaultAssignments.Single().course_id ?? 0));
        // Both "Crew" and "Drivers" are listed, so a single row after typing "Driv" shows that the
        // search dropped "Crew".
        page.Find("input[placeholder='Search ...']").Input("Driv");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tr.rz-data-row")));
    }

    [Fact]
    public async Task EditGroupAddsMembersAndDefaultCoursesAndAGroupWithMembersIsDeleted()
    {
        var admin = await Seed.Admin(factory.ServiceFor("editgroup@example.com"), "editgroup@example.com");
        var firstAid = await Course(admin, "First Aid");
        var service = factory.ServiceFor(admin.email);
        var group = await service.CreateGroup(new Group { name = "Office", tenant_id = admin.selectedTenantId, created_by = "x", modified_by = "x" });
        // The member is given the User role in the admin's tenant, which is what puts them among
        // the dialog's user choices.
        var member = await service.UpsertUser(new User { email = "member@example.com", first_name = "Mia", last_name = "Member", UserTenantAssignments = [new UserTenantAssignment { tenant_id = admin.selectedTenantId, tenant_role = UserTenantAssignment.Role.User }] });
        using var context = new PageContext(factory, admin.email);
        var dialogs = context.RenderFor<RadzenDialog>(admin);
        var page = context.RenderFor<Groups>(admin);

        // Double-clicks the first cell of the row holding "Office", which opens the edit dialog
        // for that group.
        PageContext.DoubleClick(page, "Office");
        // a name typed before members are added survives the members' reload
        dialogs.WaitForElement("input[name=name]").Change("Office team");
        PageContext.Click(dialogs, "li", li => li.TextContent.Trim() == "Mia Member");
        // Adding the selected users asks for confirmation first; only after its Ok does the
        // member's row show "Remove From Group".
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Add Selected Users")).Click();
        PageContext.Click(dialogs, ".rz-dialog-confirm button", b => b.TextContent.Contains("Ok"));
        dialogs.WaitForAssertion(() => Assert.Contains("Remove From Group", dialogs.Markup));
        // The edit dialog has several header buttons; the last one belongs to the default-course
        // grid, after the members grid.
        dialogs.FindAll("th button").Last().Click();
        PageContext.Click(dialogs, "li", li => li.TextContent.Trim() == "First Aid");
        dialogs.Find("form").Submit();
        // Waits on the database rather than the markup, since the page can re-render before the
        // save lands. SingleOrDefault yields a null course_id until the assignment row exists, so
        // the assertion simply retries.
        page.WaitForAssertion(() => Assert.Equal(firstAid.id, factory.Saved(db => db.GroupDefaultAssignments.SingleOrDefault(d => d.group_id == group.id)?.course_id)));
        // Members, default course and rename all go through the one form submit above.
        Assert.Equal(member.id, factory.Saved(db => db.UserGroupAssignments.Single(m => m.group_id == group.id).user_id));
        Assert.Equal("Office team", factory.Saved(db => db.Groups.Single(g => g.id == group.id).name));

        // a default course deleted in the dialog is gone once it is saved
        PageContext.DoubleClick(page, "Office team");
        // "edit" and "delete" are the text of the default-course row's icon buttons: the row is
        // put into edit mode, then removed.
        PageContext.Click(dialogs, "button", b => b.TextContent.Trim() == "edit");
        PageContext.Click(dialogs, "button", b => b.TextContent.Trim() == "delete");
        dialogs.Find("form").Submit();
        page.WaitForAssertion(() => Assert.False(factory.Saved(db => db.GroupDefaultAssignments.Any(d => d.group_id == group.id))));

        // After the rename the row reads "Office team", which still contains "Office". Clicking
        // that row's own button deletes the group even though it has a member.
        PageContext.Click(page, "tr.rz-data-row button", b => b.Closest("tr").TextContent.Contains("Office"));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Ok"));
        // Every group of this tenant is now gone, so the grid shows no data rows.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tr.rz-data-row")));
        Assert.False(factory.Saved(db => db.Groups.Any(g => g.id == group.id)));
    }
}

/// <summary>
/// Drives the AutomationRules page through adding a rule together with a new group made from inside
/// the rule dialog, then editing the rule and deleting it.
/// </summary>
public class AutomationRuleTests : IClassFixture<MelletixFactory>
{
    private readonly MelletixFactory factory;

    public AutomationRuleTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task AnAutomationRuleIsAddedWithANewGroupEditedAndDeleted()
    {
        var service = factory.ServiceFor("rules@example.com");
        // The admin is read again through Seed.SignedIn after the tenant is created, rather than
        // reusing the user returned before that tenant existed.
        await Seed.Tenant(service, await Seed.User(service, "rules@example.com"), "Rules Co");
        var admin = await Seed.SignedIn(service, "rules@example.com");
        using var context = new PageContext(factory, admin.email);
        var dialogs = context.RenderFor<RadzenDialog>(admin);
        var page = context.RenderFor<AutomationRules>(admin);

        PageContext.Click(page, "button", b => b.TextContent.EndsWith("Add"));
        dialogs.WaitForElement("form");
        // The rule's field and operator are chosen from dropdowns by their exact item text.
        PageContext.Click(dialogs, "li", li => li.TextContent.Trim() == "Department");
        PageContext.Click(dialogs, "li", li => li.TextContent.Trim() == "equals");
        dialogs.Find("input[name=target_value]").Change("Sales");
        foreach (var field in new[] { "created", "modified" })
        {
            // A Radzen date picker's typed value goes into its visible .rz-inputtext. That input
            // is found through the picker that holds the input named after the field.
            dialogs.Find($".rz-datepicker:has(input[name={field}]) input.rz-inputtext").Change("12/10/2026");
        }
        foreach (var field in new[] { "created_by", "modified_by" })
        {
            dialogs.Find($"input[name={field}]").Change("rules@example.com");
        }
        // Opens AddGroup as a second dialog over the rule dialog; from here two forms are shown
        // and the group's is the last.
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("New Group")).Click();
        var addGroup = dialogs.WaitForComponent<AddGroup>();
        dialogs.WaitForState(() => typeof(AddGroup).GetField("groupNames", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(addGroup.Instance) != null);
        // Retries until the nested dialog's name input exists, then names the new group.
        dialogs.WaitForAssertion(() => dialogs.FindAll("form").Last().QuerySelector("input[name=name]").Change("Sales team"));
        dialogs.FindAll("form").Last().Submit();
        // One form left means the group dialog has closed and the rule dialog is back in front;
        // the group is now the rule's target.
        dialogs.WaitForAssertion(() => Assert.Single(dialogs.FindAll("form")));
        dialogs.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("Sales team", page.Find("tbody").TextContent));
        // The single rule row shows the chosen field and the tenant's name next to the group's
        // name.
        var row = page.Find("tbody").TextContent;
        Assert.Contains("Department", row);
        Assert.Contains("Rules Co", row);

        PageContext.DoubleClick(page, "Sales team");
        // The edit dialog is open only once its target_value input holds the saved "Sales".
        dialogs.WaitForAssertion(() => Assert.Equal("Sales", dialogs.Find("input[name=target_value]").GetAttribute("value")));
        dialogs.Find("input[name=target_value]").Change("Marketing");
        dialogs.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Marketing", page.Find("tbody").TextContent));

        // The row's delete icon button asks for confirmation, and Ok completes the delete.
        PageContext.Click(page, "tr.rz-data-row button", b => b.TextContent.Contains("delete"));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Ok"));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tr.rz-data-row")));
    }
}
