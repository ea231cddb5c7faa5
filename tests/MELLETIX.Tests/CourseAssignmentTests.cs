/*
 * Covers course assignment from the service's AssignCourse through each assignment page. The
 * GraphFactory fixture is used so that pages listing directory users read them from StandIn.
 * Tenant seeds an admin's tenant with one course and named learners joined as accepted users.
 * Group adds a tenant group with members, Assignment builds an unsaved CourseAssignment, and
 * Assignments reads saved rows through a fresh no-tracking context using a caller's filter. Routed
 * pages open through Open, which signs the admin in, navigates and renders with the user. Saves
 * are checked by retrying database reads inside WaitForAssertion until the row appears.
 */
extern alias client;
using System.Linq.Expressions;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MELLETIX.Server.Data;
using client::MELLETIX.Client;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.CustomModels;
using client::MELLETIX.Server.Models.melletix;
using Saved = MELLETIX.Server.Models.melletix.CourseAssignment;

namespace MELLETIX.Tests;

public class CourseAssignmentTests : IClassFixture<GraphFactory>
{
    private readonly GraphFactory factory;

    public CourseAssignmentTests(GraphFactory factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task AssignCourseAssignsThePickedUsersAndTheTenantsGroupMembersOnceEach()
    {
        // Four learners: one picked only by id, one both by id and through the group, one only
        // through the group, and one only in another tenant's group.
        var (service, tenant, course, learners) = await Tenant("rules@example.com", "Picked", "Both", "Member", "Outsider");
        var other = await Seed.Tenant(service, await Seed.SignedIn(service, "rules@example.com"), "Rules Elsewhere");
        var group = await Group(service, tenant, "Warehouse", learners[1], learners[2]);
        var foreign = await Group(service, other, "Elsewhere", learners[3]);

        // The foreign group's member must not be assigned, and the learner reached by both id and
        // group must get a single assignment.
        await service.AssignCourse(new AssignmentRequest { CourseId = course.id, TenantId = tenant.id, UserIds = [learners[0].id, learners[1].id], GroupIds = [group.id, foreign.id], Comment = "By Friday", DueDate = new DateTime(2027, 1, 29) });

        var saved = await Assignments(a => a.course_id == course.id);
        // Comparing the first three learners' sorted ids with the saved ones fails on a duplicate
        // or on the outsider.
        Assert.Equal(learners.Take(3).Select(l => l.id).Order(), saved.Select(a => a.user_id.Value).Order());
        Assert.All(saved, a =>
        {
            Assert.Equal(tenant.id, a.tenant_id);
            Assert.Equal("By Friday", a.comments_assign);
            Assert.Equal(new DateTime(2027, 1, 29), a.due_date);
            Assert.Equal("rules@example.com", a.created_by);
            // Every new assignment takes the request's comment and due date, the service's email
            // as creator, and Pending Approval as its status.
            Assert.Equal("Pending Approval", a.approval_status);
        });
    }

    [Fact]
    public async Task AssignCourseTakesAClearedUsersOrGroupsBoxAsNonePicked()
    {
        var (service, tenant, course, learners) = await Tenant("cleared@example.com", "Picked", "Member");
        var group = await Group(service, tenant, "Yard", learners[1]);

        // Null is sent for the users and then for the groups, and each call must still assign the
        // members of the list it did give.
        await service.AssignCourse(new AssignmentRequest { CourseId = course.id, TenantId = tenant.id, UserIds = null, GroupIds = [group.id] });
        await service.AssignCourse(new AssignmentRequest { CourseId = course.id, TenantId = tenant.id, UserIds = [learners[0].id], GroupIds = null });

        Assert.Equal(learners.Select(l => l.id).Order(), (await Assignments(a => a.course_id == course.id)).Select(a => a.user_id.Value).Order());
    }

    [Fact]
    public async Task TheAssignDialogNeedsACourseAndAssignsTheUsersPicked()
    {
        var (service, tenant, course, learners) = await Tenant("dialog@example.com", "Dialog Learner");
        using var context = new PageContext(factory, "dialog@example.com");
        var page = context.RenderFor<AssignCourseDialog>(await Seed.SignedIn(service, "dialog@example.com"));

        page.WaitForAssertion(() => Assert.Contains("Dialog Learner", page.Markup));
        // Submitting before any course is chosen must show the course validation message.
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Course must be specified", page.Markup));
        // Clicking the course row and then the learner row selects both for the second submit.
        PageContext.Click(page, ".rz-data-row", r => r.TextContent.Contains(course.name));
        PageContext.Click(page, ".rz-data-row", r => r.TextContent.Contains("Dialog Learner"));
        page.Find("form").Submit();

        // WaitForAssertion takes a synchronous action, so the query's Result is waited on inside
        // it on each retry.
        page.WaitForAssertion(() => Assert.Equal(learners[0].id, Assert.Single(Assignments(a => a.course_id == course.id).Result).user_id));
    }

    [Fact]
    public async Task TheOverviewShowsEachAssignmentInItsTabMovesItWhenSavedAndDeletesFromAnyTab()
    {
        // Three rows: one with no completion date, one completed but still pending, and one
        // approved.
        var (service, tenant, course, learners) = await Tenant("overview@example.com", "Open", "Pending", "Closed");
        await service.CreateCourseAssignment(Assignment(tenant, course, learners[0], null, "Pending Approval"));
        var pending = await service.CreateCourseAssignment(Assignment(tenant, course, learners[1], DateTime.Today, "Pending Approval"));
        await service.CreateCourseAssignment(Assignment(tenant, course, learners[2], DateTime.Today, "Approved"));
        using var context = new PageContext(factory, "overview@example.com");
        var dialogs = context.Render<RadzenDialog>();
        var page = context.RenderFor<CourseAssignments>(await Seed.SignedIn(service, "overview@example.com"));

        // The three grids, in page order, must each hold one row: the uncompleted one, the
        // approved one and the completed-but-pending one. The third cell of each row holds the
        // user's name.
        page.WaitForAssertion(() => Assert.Equal(["Open User", "Closed User", "Pending User"], page.FindComponents<RadzenDataGrid<CourseAssignment>>().Select(g => Assert.Single(g.FindAll(".rz-data-row")).Children[2].TextContent.Trim())));
        // the open tab's search takes a quote as text
        page.WaitForElement("input[placeholder='Search ...']").Input("seed'");
        // A search ending in a quote must simply match nothing. The plain term typed next must
        // match the one open row again.
        page.WaitForAssertion(() => Assert.Empty(page.FindComponents<RadzenDataGrid<CourseAssignment>>()[0].FindAll(".rz-data-row")));
        page.FindAll("input[placeholder='Search ...']")[0].Input("seed");
        page.WaitForAssertion(() => Assert.Single(page.FindComponents<RadzenDataGrid<CourseAssignment>>()[0].FindAll(".rz-data-row")));
        PageContext.Click(page, ".rz-data-row button", b => b.TextContent.Trim() == "edit" && b.Closest(".rz-data-row").TextContent.Contains("Open User"));
        // The third date box of the edited row gets a completion date. The course's 12-month
        // renewal period then puts the saved renewal_date one year after it, as checked at the
        // end.
        page.WaitForElements(".rz-data-row .rz-datepicker input")[2].Change("12/09/2026");
        PageContext.Click(page, ".rz-data-row button", b => b.TextContent.Trim() == "save");
        page.WaitForAssertion(() => Assert.Contains("Open User", page.FindComponents<RadzenDataGrid<CourseAssignment>>()[2].Markup));
        // Deleting the pending row, confirmed with Ok in the dialog, must remove it from both the
        // grid and the database.
        PageContext.Click(page, ".rz-data-row button", b => b.TextContent.Trim() == "delete" && b.Closest(".rz-data-row").TextContent.Contains("Pending User"));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Ok"));

        page.WaitForAssertion(() => Assert.Equal(["Closed User", "Open User"], page.FindComponents<RadzenDataGrid<CourseAssignment>>().SelectMany(g => g.FindAll(".rz-data-row")).Select(r => r.Children[2].TextContent.Trim())));
        Assert.Empty(await Assignments(a => a.id == pending.id));
        Assert.Equal(new DateTime(2027, 12, 9), (await Assignments(a => a.user_id == learners[0].id)).Single().renewal_date);
    }

    [Fact]
    public async Task EditingAnAssignmentCompletesAndApprovesIt()
    {
        var (service, tenant, course, learners) = await Tenant("approver@example.com", "Approved");
        var assignment = await service.CreateCourseAssignment(Assignment(tenant, course, learners[0], DateTime.Today, "Pending Approval"));
        using var context = new PageContext(factory, "approver@example.com");
        // GlobalsService.isAdmin is switched on before the page renders, so the page runs with
        // that flag set.
        context.Services.GetRequiredService<GlobalsService>().isAdmin = true;
        var page = await Open<EditCourseAssignment>(context, service, "approver@example.com", $"edit-course-assignment?id={assignment.id}");

        page.WaitForElement("textarea[name=comments_complete]").Change("Well done");
        // Picks Approved from the rendered drop-down items before submitting.
        PageContext.Click(page, "li.rz-dropdown-item", li => li.TextContent.Trim() == "Approved");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Equal("Approved", Assignments(a => a.id == assignment.id).Result.Single().approval_status));
        var saved = (await Assignments(a => a.id == assignment.id)).Single();
        Assert.Equal("Well done", saved.comments_complete);
        // modified_by must become the email of the admin who edited the assignment.
        Assert.Equal("approver@example.com", saved.modified_by);
    }

    [Fact]
    public async Task AddCourseAssignmentAssignsEachCourseToEachPickedUserOnceAndNotifiesThem()
    {
        // Collects the bodies posted to the URL it gives out for "course-assignment", and is
        // disposed when the test ends.
        using var flows = new FlowStandIn();
        var (service, tenant, course, learners) = await Tenant("older@example.com", "Grouped", "Listed");
        var group = await Group(service, tenant, "Older Group", learners[0]);
        using var context = new PageContext(factory, "older@example.com");
        // Flows:CourseAssignment is pointed at the flows URL, where the page's notices are
        // expected to arrive.
        context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Flows:CourseAssignment"] = flows.Url("course-assignment") }).Build());
        var user = await Seed.SignedIn(service, "older@example.com");
        // The dialog host sits inside a CascadingValue of the user, so dialogs opened from the
        // page receive the signed-in user too.
        var dialogs = context.Render<CascadingValue<User>>(p => p.Add(c => c.Value, user).AddChildContent<RadzenDialog>());
        var page = context.RenderFor<AddCourseAssignment>(user);

        PageContext.Click(page, "button", b => b.TextContent.Contains("Select course(s)"));
        PageContext.Click(dialogs, ".rz-data-row", r => r.TextContent.Contains(course.name));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Confirm"));
        PageContext.Click(page, "button", b => b.TextContent.Contains("Select user(s)"));
        // The group and both users are picked. The group's member is also picked by name, yet must
        // receive the course once.
        PageContext.Click(dialogs, ".rz-data-row", r => r.TextContent.Contains("Older Group"));
        PageContext.Click(dialogs, ".rz-data-row", r => r.TextContent.Contains("Grouped User"));
        PageContext.Click(dialogs, ".rz-data-row", r => r.TextContent.Contains("Listed User"));
        PageContext.Click(dialogs, "button", b => b.TextContent.Contains("Confirm"));
        page.WaitForAssertion(() => Assert.Contains("No Group", page.Markup));
        page.Find("form").Submit();

        // Two rows, not three, because the group member picked twice gets one assignment.
        page.WaitForAssertion(() => Assert.Equal(2, Assignments(a => a.course_id == course.id).Result.Count));
        var saved = await Assignments(a => a.course_id == course.id);
        Assert.Equal(learners.Select(l => l.id).Order(), saved.Select(a => a.user_id.Value).Order());
        Assert.All(saved, a => Assert.Equal("Pending Approval", a.approval_status));
        // each assignment's notice goes out after it is saved
        var notified = await PageContext.Until(async () => (await flows.Bodies("course-assignment")).Select(body => JsonDocument.Parse(body).RootElement.GetProperty("id").GetInt32()).ToList(), ids => saved.All(a => ids.Contains(a.id)));
        Assert.All(saved, a => Assert.Contains(a.id, notified));
    }

    [Fact]
    public async Task AssignCourseSavesThePickedUsersInTheSelectedTenant()
    {
        // A second tenant is seeded first, so the saved assignment has to land in the signed-in
        // user's own tenant rather than in another.
        await Tenant("another@example.com");
        var (service, tenant, course, learners) = await Tenant("assigncourse@example.com", "Course Page");
        using var context = new PageContext(factory, "assigncourse@example.com");
        var page = await Open<AssignCourse>(context, service, "assigncourse@example.com", $"assign-course?courseid={course.id}");

        PageContext.Click(page, ".rz-data-row", r => r.TextContent.Contains("Course Page User"));
        // Selecting the row adds a date picker to the table, and waiting for it shows the
        // selection took effect before Save.
        page.WaitForElement("table .rz-datepicker input");
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));

        page.WaitForAssertion(() => Assert.Single(Assignments(a => a.course_id == course.id).Result));
        var saved = (await Assignments(a => a.course_id == course.id)).Single();
        Assert.Equal((learners[0].id, tenant.id, "assigncourse@example.com"), (saved.user_id.Value, saved.tenant_id.Value, saved.created_by));
    }

    [Fact]
    public async Task AddEditCourseAssignmentSavesTheAssignmentItIsGiven()
    {
        var (service, tenant, course, learners) = await Tenant("addedit@example.com", "Given");
        using var context = new PageContext(factory, "addedit@example.com");
        // The route carries both the course id and the user id.
        var page = await Open<AddEditCourseAssignment>(context, service, "addedit@example.com", $"add-edit-course-assignment?courseid={course.id}&userid={learners[0].id}");

        page.WaitForAssertion(() => Assert.Contains("Given User", page.Markup));
        // The page's one textarea feeds comments_assign, as the final check shows.
        page.Find("textarea").Change("Given here");
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));

        page.WaitForAssertion(() => Assert.Single(Assignments(a => a.course_id == course.id).Result));
        var saved = (await Assignments(a => a.course_id == course.id)).Single();
        Assert.Equal((learners[0].id, tenant.id, "Given here", "addedit@example.com"), (saved.user_id.Value, saved.tenant_id.Value, saved.comments_assign, saved.created_by));
    }

    [Fact]
    public async Task CompleteCourseAssignsADirectoryUserOnceTheDueDateIsFilled()
    {
        // No learners are seeded: the user picked on this page comes from the directory served by
        // StandIn.
        var (service, tenant, course, _) = await Tenant("complete@example.com");
        using var context = new PageContext(factory, "complete@example.com");
        var page = await Open<CompleteCourse>(context, service, "complete@example.com", $"complete-course?courseid={course.id}");

        PageContext.Click(page, ".rz-data-row", r => r.TextContent.Contains("Megan Bowen"));
        page.WaitForElement("table .rz-datepicker input");
        // Save with the due date still empty must store nothing.
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));
        Assert.Empty(await Assignments(a => a.course_id == course.id));
        // The date is typed month/day/year and compared with the Date part of the saved due_date.
        page.Find("table .rz-datepicker input").Change("05/01/2027");
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));

        page.WaitForAssertion(() => Assert.Single(Assignments(a => a.course_id == course.id).Result));
        var saved = (await Assignments(a => a.course_id == course.id)).Single();
        using var scope = factory.Services.CreateScope();
        // The assignment's user must be a local user row carrying the directory person's email.
        Assert.Equal("megan.bowen@contoso.example", (await scope.ServiceProvider.GetRequiredService<melletixContext>().Users.FindAsync(saved.user_id)).email);
        Assert.Equal((new DateTime(2027, 5, 1), tenant.id), (saved.due_date.Value.Date, saved.tenant_id.Value));
    }

    [Fact]
    public async Task CompleteUserCourseSavesTheUsersOpenAssignments()
    {
        var (service, tenant, course, learners) = await Tenant("completeuser@example.com", "Open One");
        // Built with no completion date or approval status and due today, so the page lists it as
        // one of the user's open assignments.
        var open = Assignment(tenant, course, learners[0], null, null);
        open.due_date = DateTime.Today;
        open = await service.CreateCourseAssignment(open);
        using var context = new PageContext(factory, "completeuser@example.com");
        var page = await Open<CompleteUserCourse>(context, service, "completeuser@example.com", $"complete-user-course?userid={learners[0].id}");

        page.WaitForAssertion(() => Assert.Contains("Open One User", page.Markup));
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));

        // The save shows as modified_by becoming the admin's email.
        page.WaitForAssertion(() => Assert.Equal("completeuser@example.com", Assignments(a => a.id == open.id).Result.Single().modified_by));
    }

    [Fact]
    public async Task AddUserCourseAssignmentOffersTheTenantsCoursesAndAssignsThemToTheUser()
    {
        var (service, tenant, course, learners) = await Tenant("useradd@example.com", "Given User", "Second User");
        // A course from another tenant, which the page must not offer.
        var (_, _, foreign, _) = await Tenant("elsewhere@example.com");
        using var context = new PageContext(factory, "useradd@example.com");
        var page = await Open<AddUserCourseAssignment>(context, service, "useradd@example.com", $"add-user-course-assignment?userid={learners[0].id}");

        page.WaitForAssertion(() => Assert.Contains(course.name, page.Markup));
        Assert.DoesNotContain(foreign.name, page.Markup);
        PageContext.Click(page, "li.rz-multiselect-item", li => li.TextContent.Contains(course.name));
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Single(Assignments(a => a.course_id == course.id).Result));
        var saved = (await Assignments(a => a.course_id == course.id)).Single();
        Assert.Equal((learners[0].id, tenant.id), (saved.user_id.Value, saved.tenant_id.Value));

        // opened without a user, the users picked in its box each get the course
        page = await Open<AddUserCourseAssignment>(context, service, "useradd@example.com", "add-user-course-assignment");
        page.WaitForAssertion(() => Assert.Contains(course.name, page.Markup));
        foreach (var name in new[] { "Given User", "Second User" })
        {
            PageContext.Click(page, ".rz-dropdown:has(input[name=user_id]) li.rz-multiselect-item", li => li.TextContent.Contains(name));
        }
        PageContext.Click(page, ".rz-dropdown:has(input[name=course_id]) li.rz-multiselect-item", li => li.TextContent.Contains(course.name));
        page.Find("form").Submit();
        // Three rows in all: the first run's assignment plus one for each of the two users now
        // picked.
        page.WaitForAssertion(() => Assert.Equal(3, Assignments(a => a.course_id == course.id).Result.Count));
        // The first learner appears twice in the sorted ids, once from each run.
        Assert.Equal([learners[0].id, learners[0].id, learners[1].id], (await Assignments(a => a.course_id == course.id)).Select(a => a.user_id.Value).Order());
    }

    [Fact]
    public async Task SelectUsersPagesTheUsersThenTheGroupsAndSearchesTheUsers()
    {
        // Ten names padded to two digits by {i:00}, plus one with an apostrophe. With the admin
        // this gives the 12 users counted below.
        var (service, tenant, _, learners) = await Tenant("pager@example.com", [.. Enumerable.Range(1, 10).Select(i => $"Pupil {i:00}"), "Zed O'Hara"]);
        await Group(service, tenant, "Night shift");
        using var context = new PageContext(factory, "pager@example.com");
        var page = context.RenderFor<SelectUsers>(await Seed.SignedIn(service, "pager@example.com"));

        // 12 users and a group: ten to a page, the group last
        page.WaitForAssertion(() => Assert.Equal(10, page.FindAll(".rz-data-row").Count));
        Assert.All(page.FindAll(".rz-data-row"), r => Assert.Contains("user", r.TextContent));
        page.Find(".rz-pager-next").Click();
        // The second page holds the last two users and then the group, told apart by the text in
        // each row's second cell.
        page.WaitForAssertion(() => Assert.Equal(["user", "user", "group"], page.FindAll(".rz-data-row").Select(r => r.Children[1].TextContent.Trim())));
        Assert.Contains("Night shift", page.FindAll(".rz-data-row").Last().TextContent);

        // A search containing an apostrophe must still find the one user whose name has it.
        page.Find("input[placeholder='Search ...']").Input("O'Hara");
        page.WaitForAssertion(() => Assert.Contains("Zed O'Hara", Assert.Single(page.FindAll(".rz-data-row")).TextContent));
    }

    [Fact]
    public async Task TheOverviewExportsTheClosedTabsRowsAndAnEmptySelection()
    {
        var (service, tenant, course, learners) = await Tenant("exporter@example.com", "Approved", "Waiting");
        await service.CreateCourseAssignment(Assignment(tenant, course, learners[0], DateTime.Today, "Approved"));
        await service.CreateCourseAssignment(Assignment(tenant, course, learners[1], DateTime.Today, "Pending Approval"));
        using var context = new PageContext(factory, "exporter@example.com");
        var page = context.RenderFor<CourseAssignments>(await Seed.SignedIn(service, "exporter@example.com"));
        page.WaitForAssertion(() => Assert.Contains("Waiting User", page.Markup));

        async Task<string[][]> Export(string item)
        {
            // The call count taken beforehand lets the wait tell this export's download apart from
            // an earlier one.
            var before = context.JSInterop.Invocations["downloadFileFromStream"].Count;
            page.Find(".rz-splitbutton-menubutton").Click();
            PageContext.Click(page, ".rz-menuitem", li => li.TextContent.Trim() == item);
            page.WaitForAssertion(() => Assert.Equal(before + 1, context.JSInterop.Invocations["downloadFileFromStream"].Count));
            // The second argument of the latest downloadFileFromStream call is a
            // DotNetStreamReference whose stream holds the workbook. ClosedXML opens it, and the
            // first sheet's used range is read row by row as strings.
            using var workbook = new ClosedXML.Excel.XLWorkbook(((Microsoft.JSInterop.DotNetStreamReference)context.JSInterop.Invocations["downloadFileFromStream"].Last().Arguments[1]).Stream);
            return workbook.Worksheet(1).RangeUsed().Rows().Select(r => r.Cells().Select(c => c.GetString()).ToArray()).ToArray();
        }

        // the closed tab shows the approved rows only, and so does its export
        var closed = await Export("All Closed");
        // Two rows: the first, then the approved assignment, whose user email sits in the second
        // row.
        Assert.Equal(2, closed.Length);
        Assert.Contains("approved.exporter@example.com", closed[1]);
        // With nothing selected, the export still holds a single row.
        Assert.Single(await Export("Selected Only"));
    }

    // the page opened by its address, as the layout shows it to the signed-in user
    private static async Task<IRenderedComponent<T>> Open<T>(PageContext context, client::MELLETIX.Client.melletixService service, string email, string address) where T : IComponent
    {
        // Signs the user in before navigating, so the page renders with the user that the sign-in
        // returned.
        var user = await Seed.SignedIn(service, email);
        context.Services.GetRequiredService<NavigationManager>().NavigateTo(address);
        return context.RenderFor<T>(user);
    }

    // a signed-in admin's tenant with a course and the named learners as its users
    private async Task<(client::MELLETIX.Client.melletixService, Tenant, Course, List<User>)> Tenant(string email, params string[] learners)
    {
        var service = factory.ServiceFor(email);
        // The admin is created first and handed to Seed.Tenant, which names the tenant after the
        // email plus " Co".
        var tenant = await Seed.Tenant(service, await Seed.User(service, email), $"{email} Co");
        // A 12-month renewal period, so a completion date produces a renewal date one year later
        // in the overview test.
        var course = await service.CreateCourse(new Course { name = $"Course of {email}", renewal_period_months = 12, tenant_id = tenant.id, created_by = email, modified_by = email });
        var users = new List<User>();
        foreach (var name in learners)
        {
            // The learner's email is the lower-cased name with spaces turned into dots, followed
            // by a dot and the admin's email. The name itself is also passed on.
            var user = await Seed.User(service, $"{name.Replace(" ", ".").ToLower()}.{email}", name);
            // Joined as an accepted member with the User role, so the tenant's pages list the
            // learner.
            await service.CreateUserTenantAssignment(new UserTenantAssignment { tenant_id = tenant.id, user_id = user.id, tenant_role = UserTenantAssignment.Role.User, user_accepted = true });
            users.Add(user);
        }
        return (service, tenant, course, users);
    }

    private static async Task<Group> Group(client::MELLETIX.Client.melletixService service, Tenant tenant, string name, params User[] members)
    {
        var group = await service.CreateGroup(new Group { name = name, tenant_id = tenant.id, active = true, created_by = "seed", modified_by = "seed" });
        foreach (var member in members)
        {
            await service.CreateUserGroupAssignment(new UserGroupAssignment { group_id = group.id, user_id = member.id, tenant_id = tenant.id, created_by = "seed", modified_by = "seed" });
        }
        return group;
    }

    private static CourseAssignment Assignment(Tenant tenant, Course course, User user, DateTime? completed, string approval)
    {
        // date_assigned is stamped with the current UTC time, while the completion date and
        // approval are stored exactly as given, null included.
        return new CourseAssignment { course_id = course.id, user_id = user.id, tenant_id = tenant.id, date_assigned = DateTime.UtcNow, date_completed = completed, approval_status = approval, created_by = "seed", modified_by = "seed" };
    }

    private async Task<List<Saved>> Assignments(Expression<Func<Saved, bool>> which)
    {
        using var scope = factory.Services.CreateScope();
        // The filter is an Expression, so EF turns it into SQL. AsNoTracking on a fresh scope's
        // context means each call sees the rows as currently saved.
        return await scope.ServiceProvider.GetRequiredService<melletixContext>().CourseAssignments.AsNoTracking().Where(which).ToListAsync();
    }
}
