/*
 * Tests that the client service's export calls and the export endpoint return CSV and Excel files
 * holding only the filtered, projected rows of the caller's tenant. Seeded creates a user, a
 * tenant, a category, a status and a course through a per-email service from the shared factory.
 * Assignment builds unsaved course assignments for the caller to persist. Each test then exports
 * through the service, through a raw HTTP client or through the rendered Reports page, and parses
 * the workbook or CSV to compare rows. All tests share one class fixture, so each seeds under its
 * own email and pins its filters to its tenant id.
 */
extern alias client;
using System.Net;
using System.Text;
using Bunit;
using ClosedXML.Excel;
using Radzen;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

public class ExportTests : IClassFixture<MelletixFactory>
{
    /// <summary>
    /// Shared by every test in the class through IClassFixture; it hands out a service or HTTP
    /// client signed in as a given email.
    /// </summary>
    private readonly MelletixFactory factory;

    public ExportTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task CourseAssignmentsExportToExcelProjectsTheDottedPathsOfTheOpenRows()
    {
        var (service, tenant, user, course) = await Seeded("excel@example.com", "Forklift");
        await service.CreateCourseAssignment(Assignment(tenant, user, course, completed: null));
        // The second assignment is completed, so the filter's date_completed eq null drops it;
        // that is why only one data row follows the header.
        await service.CreateCourseAssignment(Assignment(tenant, user, course, completed: DateTime.UtcNow));

        // Aliased paths keep their alias as the column name, while the unaliased User.email comes
        // back as User_email, as the header assertion below expects.
        var response = await service.ExportCourseAssignmentsToExcel(new Query
        {
            Filter = $"(tenant_id eq {tenant.id}) and true and true and date_completed eq null",
            Expand = "Course,User,User.BusinessUnit,Course.Category,Course.Status,Course.User",
            Select = "Course.name as CourseName,Course.Category.name as CourseCategory,course.Status.name as CourseStatus,Course.User.full_name as CourseOwner,User.email,date_completed,Tenant.name as Tenant"
        }, fileName: "CourseAssignmentsExport_Open");

        // The disposition carries both the plain filename and the UTF-8 encoded form, each with
        // .xlsx appended to the fileName argument.
        Assert.Equal("attachment; filename=CourseAssignmentsExport_Open.xlsx; filename*=UTF-8''CourseAssignmentsExport_Open.xlsx", response.Content.Headers.ContentDisposition.ToString());
        using var workbook = new XLWorkbook(await response.Content.ReadAsStreamAsync());
        // RangeUsed limits reading to the filled block, and GetString reads an empty cell, such as
        // the null date_completed, as "".
        var rows = workbook.Worksheet(1).RangeUsed().Rows().Select(r => r.Cells().Select(c => c.GetString()).ToArray()).ToArray();
        Assert.Equal(["CourseName", "CourseCategory", "CourseStatus", "CourseOwner", "User_email", "date_completed", "Tenant"], rows[0]);
        Assert.Equal(["Forklift", "Safety", "Active", "Test User", "excel@example.com", "", "Excel Co"], rows[1]);
        Assert.Equal(2, rows.Length);
    }

    [Fact]
    public async Task CoursesExportToCSVAppliesThePagesFilterWithTheGridsLambdaAndQuotesValues()
    {
        // The course name contains a comma, so the CSV writer must quote it.
        var (service, tenant, _, course) = await Seeded("csv@example.com", "Lifting, heavy");
        // Ladders shares the Safety category; Typing has no category, so the lambda's null guard
        // turns its name into "" and it fails the "safe" test.
        await service.CreateCourse(new Course { name = "Ladders", category_id = course.category_id, tenant_id = tenant.id, created_by = "csv@example.com", modified_by = "csv@example.com" });
        await service.CreateCourse(new Course { name = "Typing", tenant_id = tenant.id, created_by = "csv@example.com", modified_by = "csv@example.com" });

        // The filter joins OData text and a C# lambda; descending name order puts "Lifting, heavy"
        // before "Ladders", since "Li" sorts after "La".
        var response = await service.ExportCoursesToCSV(new Query
        {
            Filter = $"(tenant_id eq {tenant.id}) and active eq true and x => (((x.Category == null) ? null : x.Category.name) ?? \"\").ToLower().Contains(\"safe\") && x.price == 0",
            OrderBy = "name desc",
            Expand = "Category,InstructionType,Provider,Status,Tenant",
            Select = "name,Category.name as Categoryname"
        }, "Courses");

        Assert.Equal("text/csv", response.Content.Headers.ContentType.MediaType);
        // TrimEnd drops the final newline so splitting yields no empty trailing line.
        Assert.Equal(["name,Categoryname", "\"Lifting, heavy\",Safety", "Ladders,Safety"], (await response.Content.ReadAsStringAsync()).TrimEnd().Split(Environment.NewLine));
    }

    [Fact]
    public async Task TheFilterRulesTheGridsEmitSelectRowsAndTheExportNeedsACallerAndASet()
    {
        var (service, tenant, user, course) = await Seeded("rules@example.com", "Rules");
        var open = await service.CreateCourseAssignment(Assignment(tenant, user, course, completed: null));
        var closed = await service.CreateCourseAssignment(Assignment(tenant, user, course, completed: new DateTime(2024, 5, 1)));
        await service.CreateAutomationRule(new AutomationRule { attribute = "email", operator1 = "contains", target_value = "@example.com", tenant_id = tenant.id, created_by = "rules@example.com", modified_by = "rules@example.com" });
        var client = factory.ClientFor("rules@example.com");

        // Local helper that calls the export endpoint directly, prefixing the tenant clause to the
        // filter and selecting only id; it skips the header line and returns the ids in output
        // order.
        async Task<string[]> Ids(string set, string filter)
        {
            var csv = await client.GetStringAsync($"export/melletix/{set}/csv(fileName='x')?$filter={Uri.EscapeDataString($"tenant_id eq {tenant.id} and {filter}")}&$select=id");
            return csv.TrimEnd().Split(Environment.NewLine).Skip(1).ToArray();
        }

        Assert.Equal([$"{open.id}", $"{closed.id}"], await Ids("courseassignments", $"id in ({open.id},{closed.id})"));
        // Only the closed assignment has a completion date, and it falls before the cutoff.
        Assert.Equal([$"{closed.id}"], await Ids("courseassignments", "date_completed ne null and date_completed lt 2024-06-01T00:00:00.000Z"));
        Assert.Equal([$"{open.id}"], await Ids("courseassignments", "contains(User/full_name,'Test') and not(passed eq true) and date_completed eq null"));
        // The lambda form compares against a date parsed with the invariant culture and given an
        // unspecified kind, matching the stored completion date.
        Assert.Equal([$"{closed.id}"], await Ids("courseassignments", "x => (x.date_completed == DateTime.SpecifyKind(DateTime.Parse(\"2024-05-01\", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind), DateTimeKind.Unspecified))"));
        // Doubled braces in the interpolated string produce literal braces, so the lambda reads
        // new [] { id }.Contains(x.id).
        Assert.Equal([$"{open.id}"], await Ids("courseassignments", $"x => new [] {{ {open.id} }}.Contains(x.id) && ((x.User == null) ? null : x.User.full_name).ToLower().Contains(\"test\")"));
        // The tenant is expected to hold exactly one Admin assignment and no User-role ones.
        Assert.Single(await Ids("usertenantassignments", "tenant_role eq 'Admin'"));
        Assert.Empty(await Ids("usertenantassignments", "tenant_role eq 'User'"));

        var rules = await service.ExportAutomationRulesToCSV(new Query { Filter = $"(tenant_id eq {tenant.id}) and true", Expand = "Group,Tenant", Select = "attribute,operator1,target_value,Group.name as Groupname" }, "AutomationRules");
        // The rule has no group, so the Groupname column is empty and the row ends in a comma;
        // ReplaceLineEndings makes the expected text use the platform newline.
        Assert.Equal("attribute,operator1,target_value,Groupname\nemail,contains,@example.com,".ReplaceLineEndings(), (await rules.Content.ReadAsStringAsync()).TrimEnd());

        // another tenant's user, leaving the tenant out of the filter, gets none of these rows
        var outsider = factory.ServiceFor("outsider-rules@example.com");
        // The outsider gets a user and tenant of their own, so they are signed in but not part of
        // this tenant.
        await Seed.Tenant(outsider, await Seed.User(outsider, "outsider-rules@example.com"), "Outsider Rules Co");
        // Without a tenant clause the export still returns only the header, so rows are limited to
        // the caller's tenant.
        Assert.Equal("id", (await factory.ClientFor("outsider-rules@example.com").GetStringAsync($"export/melletix/courseassignments/csv(fileName='x')?$filter={Uri.EscapeDataString($"id in ({open.id},{closed.id})")}&$select=id")).TrimEnd());

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("export/melletix/nosuchset/excel(fileName='x')")).StatusCode);
        // ClientFor(null) sends no credentials, so the endpoint must refuse before looking at the
        // set.
        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.ClientFor(null).GetAsync("export/melletix/courses/csv(fileName='x')")).StatusCode);
    }

    [Fact]
    public async Task TheUsersReportExportsTheTenantsUsersAsCSV()
    {
        var (service, tenant, _, _) = await Seeded("report@example.com", "Reported");
        // The member's name contains a comma, so its CSV field must be quoted.
        var member = await Seed.User(service, "member@example.com", "Carl, Jr");
        await service.CreateUserTenantAssignment(new UserTenantAssignment { tenant_id = tenant.id, user_id = member.id, tenant_role = UserTenantAssignment.Role.User, user_accepted = true });
        var outsider = factory.ServiceFor("outsider@example.com");
        // A user in another tenant must not appear; three lines means the header plus this
        // tenant's two users.
        await Seed.Tenant(outsider, await Seed.User(outsider, "outsider@example.com"), "Outside Co");
        using var context = new PageContext(factory, "report@example.com");
        var page = context.RenderFor<Reports>(await Seed.SignedIn(service, "report@example.com"));

        // Choosing the Users report and waiting for the member to show ensures the grid has loaded
        // before Export is clicked.
        PageContext.Click(page, "li.rz-dropdown-item", li => li.TextContent.Trim() == "Users");
        page.WaitForAssertion(() => Assert.Contains("member@example.com", page.Markup));
        PageContext.Click(page, "button", b => b.TextContent.Contains("Export"));

        // The page downloads through JS interop: argument 1 is the base64 file content and
        // argument 2 the file name.
        var download = context.JSInterop.Invocations["DownloadFileBase64"].Single();
        var lines = Encoding.UTF8.GetString(Convert.FromBase64String((string)download.Arguments[1])).TrimEnd().Split(Environment.NewLine);
        Assert.StartsWith("TOME_Users_", (string)download.Arguments[2]);
        Assert.StartsWith("id,created,modified,created_by,modified_by,email,first_name,", lines[0]);
        Assert.Equal(3, lines.Length);
        Assert.Contains(lines, l => l.Contains(",report@example.com,Test,User,"));
        Assert.Contains(lines, l => l.Contains(",member@example.com,\"Carl, Jr\",User,"));
    }

    // a signed-in admin of a tenant named after the user, with a course in category "Safety" and status "Active" that the user owns
    private async Task<(client::MELLETIX.Client.melletixService, Tenant, User, Course)> Seeded(string email, string courseName)
    {
        var service = factory.ServiceFor(email);
        var user = await Seed.User(service, email);
        // The tenant name is the email's local part with its first letter uppercased plus " Co",
        // e.g. "excel@..." gives "E" + "xcel" + " Co" = "Excel Co".
        var tenant = await Seed.Tenant(service, user, $"{char.ToUpper(email[0])}{email[1..email.IndexOf('@')]} Co");
        var category = await service.CreateCategory(new Category { name = "Safety", tenant_id = tenant.id, created_by = email, modified_by = email });
        var status = await service.CreateStatus(new Status { name = "Active", tenant_id = tenant.id, created_by = email, modified_by = email });
        var course = await service.CreateCourse(new Course { name = courseName, category_id = category.id, status_id = status.id, owner_id = user.id, tenant_id = tenant.id, created_by = email, modified_by = email });
        return (service, tenant, user, course);
    }

    /// <summary>
    /// Returns an unsaved entity; callers pass it to CreateCourseAssignment and may keep the saved
    /// result for its id.
    /// </summary>
    private static CourseAssignment Assignment(Tenant tenant, User user, Course course, DateTime? completed)
    {
        return new CourseAssignment { course_id = course.id, user_id = user.id, tenant_id = tenant.id, date_assigned = DateTime.UtcNow, date_completed = completed, created_by = user.email, modified_by = user.email };
    }
}
