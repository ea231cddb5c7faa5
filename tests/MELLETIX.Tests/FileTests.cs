/*
 * Tests how course media, quiz images and assignment attachments are stored, linked, read and
 * deleted, through the client service, the upload endpoints and the rendered pages, against blob
 * storage. Author seeds a user, a tenant and a course and signs the user in, and each test starts
 * from it. Direct uploads ask the service for a SAS, put bytes straight into storage and read them
 * back through service-made links with a plain shared HttpClient. Page tests render through
 * PageContext with a RadzenDialog host. Post imitates a RadzenUpload multipart post, Invoked waits
 * for the page's JS calls, and AssertForbidden expects storage to answer 403.
 */
extern alias client;
using System.Net;
using Azure;
using Azure.Storage.Blobs;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;
using melletixService = client::MELLETIX.Client.melletixService;

namespace MELLETIX.Tests;

// Uploads, links and deletes of course media, quiz images and attachments; needs Azurite on 127.0.0.1:10000 (stubs/azurite.js).
public class FileTests : IClassFixture<MelletixFactory>
{
    /// <summary>
    /// One static client for plain GETs of storage links; access rides in each link's query, so it
    /// sends no credentials.
    /// </summary>
    private static readonly HttpClient browser = new HttpClient();
    private readonly MelletixFactory factory;

    public FileTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task ModuleContentIsUploadedStraightToStorageThenListedAndPreviewed()
    {
        var (service, user, course) = await Author("module@example.com");

        // EditModule.UploadChange: request the upload, put the file through the SAS, pick the new row from Select Media's list
        var upload = await service.RequestFileUpload(course.id, "diagram.png", user.selectedTenantId);
        // The bytes go straight to storage through the SAS; the server only issued the link.
        await new BlobClient(new Uri(upload.SasUri)).UploadAsync(BinaryData.FromString("png bytes"));
        // The file link row already exists from the upload request, so listing right after the
        // upload finds it.
        var listed = (await service.GetFileLinks(filter: $"course_id eq {course.id} and tenant_id eq {user.selectedTenantId}")).Value.Single();
        Assert.Equal((upload.FileLink.id, "diagram.png", "image/png", "module@example.com"), (listed.id, listed.filename_display, listed.type, listed.created_by));

        // The preview link must serve the stored bytes with the content type and download name
        // taken from the file link.
        var preview = await browser.GetAsync(await service.GetBlobLinkCourseData(listed.filename_internal));
        Assert.Equal("png bytes", await preview.Content.ReadAsStringAsync());
        Assert.Equal("image/png", preview.Content.Headers.ContentType.MediaType);
        Assert.Equal("diagram.png", preview.Content.Headers.ContentDisposition.FileName);
        // An unknown internal name yields null rather than a link.
        Assert.Null(await service.GetBlobLinkCourseData("no-such-file"));
    }

    [Fact]
    public async Task AnUploadSasReachesItsOwnBlobOnlyAndAReadLinkCannotWrite()
    {
        var (service, user, course) = await Author("sas@example.com");
        var upload = await service.RequestFileUpload(course.id, "notes.txt", user.selectedTenantId);
        var sas = new Uri(upload.SasUri);
        await new BlobClient(sas).UploadAsync(BinaryData.FromString("mine"));

        // Same SAS query with another blob name in the path: the signature covers only the
        // requested blob, so storage refuses.
        var otherBlob = new UriBuilder(sas) { Path = sas.AbsolutePath.Replace(upload.FileLink.filename_internal, "someone-else") }.Uri;
        await AssertForbidden(() => new BlobClient(otherBlob).UploadAsync(BinaryData.FromString("theirs")));
        // Dropping the last path segment gives the container URL; listing it with the blob SAS
        // must be refused.
        var container = new UriBuilder(sas) { Path = sas.AbsolutePath[..sas.AbsolutePath.LastIndexOf('/')] }.Uri;
        await AssertForbidden(() => new BlobContainerClient(container).GetBlobsAsync().AsPages().GetAsyncEnumerator().MoveNextAsync().AsTask());
        var readLink = await service.GetBlobLinkCourseData(upload.FileLink.filename_internal);
        // The read link grants no write permission, and the read that follows shows the content
        // unchanged.
        await AssertForbidden(() => new BlobClient(new Uri(readLink)).UploadAsync(BinaryData.FromString("changed"), overwrite: true));
        Assert.Equal("mine", await browser.GetStringAsync(readLink));
    }

    [Fact]
    public async Task AQuizQuestionShowsItsImageAndRemovesItAfterConfirming()
    {
        var (service, user, course) = await Author("quiz@example.com");
        var quiz = await service.CreateQuiz(new Quiz { name = "Shapes", tenant_id = user.selectedTenantId, course_id = course.id, active = true });
        var question = await service.CreateQuizQuestion(new QuizQuestion { quiz_id = quiz.id, text = "Which shape?", point_value = 1, question_type = QuizQuestion.QuestionType.Text, active = true, tenant_id = user.selectedTenantId });
        // AddEditQuiz.UploadChange
        var upload = await service.RequestFileUpload(0, "square.jpg", user.selectedTenantId, question.id);
        await new BlobClient(new Uri(upload.SasUri)).UploadAsync(BinaryData.FromString("jpg bytes"));
        // The upload SAS also permits reading the blob it wrote.
        Assert.Equal("jpg bytes", await browser.GetStringAsync(upload.SasUri));
        Assert.Null(upload.FileLink.course_id);

        using var context = new PageContext(factory, "quiz@example.com");
        // The dialog host is rendered first so confirmation dialogs opened by the page have
        // somewhere to appear.
        var dialogs = context.Render<RadzenDialog>();
        var page = context.RenderFor<AddEditQuiz>(user, p => p.Add(x => x.quizid, quiz.id));
        // The question's image appears once its src contains the blob's internal name.
        page.WaitForElement($"img[src*='{upload.FileLink.filename_internal}']");
        // Cancelling must leave the file link in place; confirming with Ok then removes it from
        // the question.
        await RemoveImage(page, dialogs, "Cancel");
        Assert.NotNull((await service.GetFileLinks(filter: $"id eq {upload.FileLink.id}")).Value.SingleOrDefault());
        await RemoveImage(page, dialogs, "Ok");
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("a"), a => a.TextContent.Contains("Remove Image")));
        Assert.Null((await service.GetQuizById(expand: "QuizQuestions($expand=FileLink)", id: quiz.id)).QuizQuestions.Single().FileLink);
    }

    [Fact]
    public async Task AssignmentAttachmentsAreUploadedWithTheUsersTokenOpenedAndDeletedWithTheirBlobs()
    {
        var (service, user, course) = await Author("assign@example.com");
        var assignment = await service.CreateCourseAssignment(new CourseAssignment { course_id = course.id, user_id = user.id, tenant_id = user.selectedTenantId, date_assigned = DateTime.UtcNow, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = "assign@example.com", modified_by = "assign@example.com" });
        using var context = new PageContext(factory, "assign@example.com");
        var dialogs = context.Render<RadzenDialog>();
        // Navigating first puts the assignment id in the query, which the page reads when it
        // renders.
        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo($"edit-course-assignment?id={assignment.id}");
        var page = context.RenderFor<EditCourseAssignment>(user);

        // the page saves the assignment, then its RadzenUpload posts the files from the browser with the user's token
        page.WaitForAssertion(() => page.FindComponent<RadzenUploadHeader>());
        var url = page.FindComponent<RadzenUpload>().Instance.Url;
        var token = page.FindComponent<RadzenUploadHeader>().Instance.Value;
        // An assignment id with no record is refused with 404 even with a valid token.
        Assert.Equal(HttpStatusCode.NotFound, (await Post("upload/blob/UploadBlobCourseAssignmentData/999999", token, "files", ("lost.txt", "x"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Post(url, null, "files", ("anonymous.txt", "x"))).StatusCode);
        (await Post(url, token, "files", ("brief.txt", "read me"), ("plan.pdf", "%PDF"))).EnsureSuccessStatusCode();
        // Sorting by display name keeps the comparison independent of the order the service
        // returns.
        var links = (await service.GetFileLinks(filter: $"course_assignment_id eq {assignment.id}")).Value.OrderBy(f => f.filename_display).ToList();
        Assert.Equal(new[] { "brief.txt", "plan.pdf" }, links.Select(f => f.filename_display));
        Assert.All(links, f => Assert.Equal(("assign@example.com", user.selectedTenantId), (f.created_by, f.tenant_id)));

        // the assignment opened again
        page = context.RenderFor<EditCourseAssignment>(user);
        PageContext.Click(page, "button", b => b.TextContent == "brief.txt");
        // Clicking the file makes the page call JS "open" with a read link; fetching it must
        // return the uploaded text.
        Assert.Equal("read me", await browser.GetStringAsync((string)(await Invoked(context, "open")).Arguments[0]));

        // Picks the Delete File button in the row that lists brief.txt, not the one for plan.pdf.
        PageContext.Click(page, "tr button", b => b.TextContent == "Delete File" && b.Closest("tr").TextContent.Contains("brief.txt"));
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains("Ok")).Click());
        // One Delete File button left means the page has re-rendered after the deletion.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("button"), b => b.TextContent == "Delete File"));
        Assert.Equal("plan.pdf", (await service.GetFileLinks(filter: $"course_assignment_id eq {assignment.id}")).Value.Single().filename_display);
        var blob = factory.Services.GetRequiredService<IConfiguration>();
        // Deleting must also remove the blob from the assignment container, located with the
        // factory's storage configuration.
        Assert.False(await new BlobServiceClient(blob["BlobStorage:ConnectionString"]).GetBlobContainerClient(blob["BlobStorage:CourseAssignmentDataContainer"]).GetBlobClient(links[0].filename_internal).ExistsAsync());
    }

    [Fact]
    public async Task CourseFilesAreAddedListedViewedAndDownloaded()
    {
        var (service, user, course) = await Author("files@example.com");
        using var context = new PageContext(factory, "files@example.com");
        // both pages are reached by their address, the course in the query
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo($"add-filelink?courseid={course.id}");
        var add = context.RenderFor<AddFileLink>(user);
        // The token is filled in asynchronously, so the test waits for it before posting.
        add.WaitForAssertion(() => Assert.NotNull(add.FindComponent<RadzenUploadHeader>().Instance.Value));
        (await Post(add.FindComponent<RadzenUpload>().Instance.Url, add.FindComponent<RadzenUploadHeader>().Instance.Value, "files", ("logo.png", "logo"), ("guide.pdf", "guide"))).EnsureSuccessStatusCode();

        var dialogs = context.Render<RadzenDialog>();
        navigation.NavigateTo($"file-links?courseid={course.id}");
        var list = context.RenderFor<FileLinks>(user);
        // The page lists files in this order, with logo.png first.
        list.WaitForAssertion(() => Assert.Equal(new[] { "logo.png", "guide.pdf" }, list.FindAll(".filelist button").Select(b => b.TextContent.Trim())));
        PageContext.Click(list, ".filelist button", b => b.TextContent.Trim() == "logo.png");
        // Clicking an image opens a dialog whose img src is a readable link to the stored bytes.
        var image = dialogs.WaitForElement("img[title='logo.png']");
        Assert.Equal("logo", await browser.GetStringAsync(image.GetAttribute("src")));

        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Download")).Click();
        // Download goes through JS triggerFileDownload with the file name first and the link
        // second.
        var download = await Invoked(context, "triggerFileDownload");
        Assert.Equal("logo.png", download.Arguments[0]);
        Assert.Equal("logo", await browser.GetStringAsync((string)download.Arguments[1]));
    }

    [Fact]
    public async Task ANewBlobIsUploadedThroughTheServerUnderItsFileLink()
    {
        var (service, _, _) = await Author("newblob@example.com");
        // the assignment pages' UploadAttachments: a new blob, named, then sent with its content
        var fileLink = await service.GetNewBlob();
        fileLink.filename_display = "report.csv";
        // The stored type, text/csv, follows from the .csv display name, as the next assertion
        // checks.
        Assert.True(await service.UploadBlobCourseAssignmentData(fileLink, new MemoryStream("a,b"u8.ToArray())));

        var saved = (await service.GetFileLinks(filter: $"filename_internal eq '{fileLink.filename_internal}'")).Value.Single();
        Assert.Equal(("report.csv", "text/csv", "newblob@example.com"), (saved.filename_display, saved.type, saved.created_by));
        Assert.Equal("a,b", await browser.GetStringAsync(await service.GetBlobLinkCourseAssignmentData(saved.filename_internal)));

        // another tenant's user can neither delete nor overwrite it
        var (intruder, _, _) = await Author("intruder@example.com");
        Assert.False(await intruder.DeleteBlobCourseAssignmentData(saved.filename_internal));
        // Reusing the file link's id and internal name must not let the intruder overwrite it; the
        // read afterwards still returns the original content.
        Assert.False(await intruder.UploadBlobCourseAssignmentData(new FileLink { id = saved.id, filename_internal = saved.filename_internal, filename_display = "report.csv" }, new MemoryStream("x,y"u8.ToArray())));
        Assert.Equal("a,b", await browser.GetStringAsync(await service.GetBlobLinkCourseAssignmentData(saved.filename_internal)));
    }

    /// <summary>
    /// The tenant is named by the email, and SignedIn returns the user with selectedTenantId set,
    /// which scopes the course and later file links.
    /// </summary>
    private async Task<(melletixService, User, Course)> Author(string email)
    {
        var service = factory.ServiceFor(email);
        await Seed.Tenant(service, await Seed.User(service, email), email);
        var user = await Seed.SignedIn(service, email);
        var course = await service.CreateCourse(new Course { name = "Course of " + email, tenant_id = user.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = email, modified_by = email });
        return (service, user, course);
    }

    // a RadzenUpload post: multipart, one part per file under the field name, no token
    // posts files as a page's RadzenUpload does, with its Authorization header (none: anonymous)
    private async Task<HttpResponseMessage> Post(string url, string authorization, string field, params (string name, string content)[] files)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, content) in files)
        {
            form.Add(new StringContent(content), field, name);
        }
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
        // The header is added without validation so the raw token string the page holds is sent
        // unchanged.
        request.Headers.TryAddWithoutValidation("Authorization", authorization);
        // The client itself carries no credentials, so only the explicit header authenticates the
        // post.
        return await factory.ClientFor(null).SendAsync(request);
    }

    private static async Task RemoveImage(IRenderedComponent<AddEditQuiz> page, IRenderedComponent<RadzenDialog> dialogs, string answer)
    {
        PageContext.Click(page, "a", a => a.TextContent.Contains("Remove Image"));
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains(answer)).Click());
        // Gives the page's asynchronous removal time to finish before the caller inspects the
        // database.
        await Task.Delay(200);
    }

    // the page's call into JS, once its own loads are done (they do not render)
    private static async Task<JSRuntimeInvocation> Invoked(PageContext context, string identifier)
    {
        // Polls up to 100 times at 100 ms, about ten seconds, because the page's JS calls follow
        // loads that do not render, so a render-driven wait would not retry.
        for (var i = 0; i < 100 && context.JSInterop.Invocations[identifier].Count == 0; i++)
        {
            await Task.Delay(100);
        }
        // Single also requires the page to have made exactly one such call.
        return context.JSInterop.Invocations[identifier].Single();
    }

    private static async Task AssertForbidden(Func<Task> call)
    {
        // Storage refusals surface as RequestFailedException; the status must be 403, not some
        // other failure.
        var error = await Assert.ThrowsAsync<RequestFailedException>(call);
        Assert.Equal(403, error.Status);
    }
}
