/*
 * Drives a learner through a course end to end against the test server that MelletixFactory hosts.
 * Each test seeds a tenant, a course and a learner through Course, then moves the learner forward
 * with Start, Answer and Finish through the learner's own client service. It then renders pages
 * with bUnit inside a PageContext and checks both the markup and the rows in the database. Query
 * reads the database in a fresh scope, so the rows the server wrote are seen as stored. Each test
 * passes its own name to Course, so tests sharing the one factory get separate users and tenants.
 */
extern alias client;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MELLETIX.Server.Data;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;
using melletixService = client::MELLETIX.Client.melletixService;
using QuizAttempt = client::MELLETIX.Server.Models.melletix.QuizAttempt;

namespace MELLETIX.Tests;

// Taking courses as a learner of a tenant: the landing page and lesson dialog, quiz grading, progress, close-out
// and certificates, the pages that show attempts afterwards, and the older attempt forms. Needs Azurite (certificates).
public class CourseTakingTests : IClassFixture<MelletixFactory>
{
    /// <summary>
    /// Shared by every test to fetch certificate HTML from the URLs the server hands out; it is
    /// static, so one client serves the whole class.
    /// </summary>
    private static readonly HttpClient browser = new HttpClient();
    /// <summary>
    /// The class fixture: one server and database shared by all tests here. That is why each test
    /// seeds data under a distinct name.
    /// </summary>
    private readonly MelletixFactory factory;

    public CourseTakingTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    /// <summary>
    /// Author and Admin are the tenant admin's service and user. Service and Learner are the
    /// learner's, and Check is the quiz module on Quiz, whose questions carry ids.
    /// </summary>
    private record Taking(melletixService Author, User Admin, melletixService Service, User Learner, Course Course, CourseModule Basic, CourseModule Check, Quiz Quiz);

    // an Admin's tenant, a learner who joined it, and the Admin's course: lesson "Basics" with a Basic module "Read"
    // and a Quiz module "Check" on the quiz given (one text question, answer "office", by default)
    private async Task<Taking> Course(string name, Quiz quiz = null, bool certificate = true)
    {
        // Every address is built from the name, so a name used by only one test keeps its users
        // and tenant apart from the other tests' data.
        var author = factory.ServiceFor($"{name}-admin@example.com");
        await Seed.Tenant(author, await Seed.User(author, $"{name}-admin@example.com", "Ann"), name + " Co");
        // The admin is read back after the tenant exists, and its selectedTenantId scopes every
        // record created below.
        var admin = await Seed.SignedIn(author, $"{name}-admin@example.com");
        var service = factory.ServiceFor($"{name}@example.com");
        var learner = await Seed.User(service, $"{name}@example.com", "Lea");
        // The assignment is marked accepted, so the learner is already a member of the admin's
        // tenant without an invite step.
        await service.CreateUserTenantAssignment(new UserTenantAssignment { tenant_id = admin.selectedTenantId, user_id = learner.id, tenant_role = UserTenantAssignment.Role.User, user_accepted = true, created = DateTime.UtcNow, created_by = learner.email });

        var course = await author.UpsertCourse(new Course { name = name + " course", description = "Working at height", generate_certificate = certificate, renewal_period_months = 1, tenant_id = admin.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = admin.email, modified_by = admin.email });
        var lesson = await author.UpsertLesson(new Lesson { name = "Basics", intro = "", course_id = course.id, tenant_id = admin.selectedTenantId, index = 1, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = admin.email, modified_by = admin.email });
        // The default quiz passes only at 100%, so its single answer must be right.
        quiz ??= Quiz(100, Text("Where is the first aid kit?", 1, false, "office"));
        quiz.tenant_id = admin.selectedTenantId;
        quiz.course_id = course.id;
        // Marking the quiz required ties the course's pass or fail to this quiz's result, which
        // the required-quiz test relies on.
        quiz.required_to_complete_course = true;
        // The quiz is read back with QuizQuestions expanded, so the question ids the server
        // assigned are known; Answer looks them up by question text.
        quiz = await author.GetQuizById(expand: "QuizQuestions", id: (await author.UpsertQuiz(quiz)).id);
        // Module indexes 1 and 2 order Read before Check in the lesson, which the dialog tests
        // follow when they click Next.
        var basic = await Module(author, admin, lesson.id, "Read", 1, null);
        var check = await Module(author, admin, lesson.id, "Check", 2, quiz.id);
        // The learner is signed in only after joining the tenant, and that signed-in user is what
        // the pages are rendered for.
        return new Taking(author, admin, service, await Seed.SignedIn(service, learner.email), course, basic, check, quiz);
    }

    private static Task<CourseModule> Module(melletixService service, User admin, int lessonId, string title, int index, int? quizId, bool active = true)
    {
        // The module type follows quizId: null gives a Basic module and any id gives a Quiz
        // module, so callers never set the type themselves.
        return service.CreateCourseModule(new CourseModule { title = title, index = index, lesson_id = lessonId, quiz_id = quizId, active = active, tenant_id = admin.selectedTenantId, course_module_type = quizId == null ? CourseModule.ModuleType.Basic : CourseModule.ModuleType.Quiz, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = admin.email, modified_by = admin.email });
    }

    /// <summary>
    /// The question objects passed in are changed in place, indexed 0, 1, 2… in argument order.
    /// </summary>
    private static Quiz Quiz(decimal passingScore, params QuizQuestion[] questions)
    {
        for (var i = 0; i < questions.Length; i++)
        {
            questions[i].index = i;
        }
        return new Quiz { name = "Check quiz", passing_score = passingScore, QuizQuestions = questions };
    }

    private static QuizQuestion Text(string text, int points, bool caseSensitive, params string[] answers)
    {
        // A text question has no options; each accepted answer becomes one QuizQuestionAnswer, and
        // passing none leaves a question with no answers.
        return new QuizQuestion { text = text, question_type = QuizQuestion.QuestionType.Text, point_value = points, case_sensitive = caseSensitive, active = true, QuizQuestionOptions = [], QuizQuestionAnswers = answers.Select(a => new QuizQuestionAnswer { answer = a }).ToList() };
    }

    private static QuizQuestion Choice(string text, int points, string[] options, params string[] answers)
    {
        // Options are indexed in the order given, and multi_select is set only when more than one
        // answer is listed. For example, Wear with Gloves and Helmet becomes a multi-select
        // question with two right options.
        return new QuizQuestion { text = text, question_type = QuizQuestion.QuestionType.Choice, point_value = points, multi_select = answers.Length > 1, active = true, QuizQuestionOptions = options.Select((o, i) => new QuizQuestionOption { value = o, index = i }).ToList(), QuizQuestionAnswers = answers.Select(a => new QuizQuestionAnswer { answer = a }).ToList() };
    }

    // the learner's Next on a quiz module, as LessonAttemptDialog posts it: one response per answer given
    private static Task<client::MELLETIX.Server.Models.CustomModels.QuizGradeResult> Answer(Taking t, int completionId, params (string question, string value)[] responses)
    {
        // Keyed by question text, so texts must be unique within a quiz, or ToDictionary throws.
        // Naming a question twice in responses sends two responses for it, one per selected
        // option.
        var questions = t.Quiz.QuizQuestions.ToDictionary(q => q.text, q => q.id);
        // The user_id in the request is not the learner's own. The grading test asserts the stored
        // attempt carries the learner's id anyway.
        return t.Service.GradeQuiz(new CourseModuleCompletion
        {
            course_module_id = t.Check.id, course_completion_id = completionId, tenant_id = t.Admin.selectedTenantId, complete = true,
            QuizAttempt = new QuizAttempt { quiz_id = t.Quiz.id, tenant_id = t.Admin.selectedTenantId, user_id = 999, QuizAttemptResponses = responses.Select(r => new QuizAttemptResponse { quiz_question_id = questions[r.question], response_value = r.value }).ToList() }
        });
    }

    // CourseLanding's start and the lesson's Basic module, through the client service
    private static async Task<int> Start(Taking t, bool readBasic = true)
    {
        // The completion starts incomplete and unpassed, since none of those flags are set.
        var completion = await t.Service.CreateCourseCompletion(new CourseCompletion { course_id = t.Course.id, user_id = t.Learner.id, tenant_id = t.Admin.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Learner.email, modified_by = t.Learner.email });
        // With readBasic false the completion has no module done yet, which the progress and
        // retake tests need in order to start from 0%.
        if (readBasic)
        {
            await t.Service.CreateCourseModuleCompletion(new CourseModuleCompletion { course_module_id = t.Basic.id, course_completion_id = completion.id, tenant_id = t.Admin.selectedTenantId, complete = true, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Learner.email, modified_by = t.Learner.email });
        }
        return completion.id;
    }

    private static async Task<int> Finish(Taking t)
    {
        // After Read is done and the one required quiz is answered right, every active module of
        // the default course is done, so the completion should close as passed.
        var id = await Start(t);
        await Answer(t, id, ("Where is the first aid kit?", "office"));
        return id;
    }

    private T Query<T>(Func<melletixContext, T> query)
    {
        // A new scope gives a new DbContext, so no entities tracked by an earlier read hide what
        // the server has written since.
        using var scope = factory.Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<melletixContext>());
    }

    private static void ClickText<T>(IRenderedComponent<T> page, string text) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // The match is on trimmed button text, ignoring case, so "Ok" and "OK" both match.
        PageContext.Click(page, "button", b => string.Equals(b.TextContent.Trim(), text, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public async Task ALearnerStartsTheCourseFailsThenPassesItsQuizAndTheLandingShowsItCompleted()
    {
        var t = await Course("landing");
        using var context = new PageContext(factory, t.Learner.email);
        // The RadzenDialog host is rendered on its own, because dialogs the page opens show up in
        // its markup, not the page's.
        var dialogs = context.RenderFor<RadzenDialog>(t.Learner);
        var page = context.RenderFor<CourseLanding>(t.Learner, p => p.Add(x => x.Id, t.Course.id));
        page.WaitForAssertion(() => Assert.Contains("Not Complete", page.Markup));

        ClickText(page, "Start Course");
        dialogs.WaitForAssertion(() => Assert.Contains("Read", dialogs.Markup));
        ClickText(dialogs, "Next");
        dialogs.WaitForAssertion(() => Assert.Contains("Where is the first aid kit?", dialogs.Markup));
        // "kitchen" is wrong, so the first Next must show the failure message and leave the quiz
        // open for another try.
        dialogs.Find("input.rz-textbox").Change("kitchen");
        ClickText(dialogs, "Next");
        dialogs.WaitForAssertion(() => Assert.Contains("You did not score high enough to pass this quiz.", dialogs.Markup));
        ClickText(dialogs, "Ok");
        // Leading and trailing spaces and a capital letter are still graded correct, since the
        // default question is not case-sensitive.
        dialogs.Find("input.rz-textbox").Change(" Office ");
        ClickText(dialogs, "Next");
        dialogs.WaitForAssertion(() => Assert.Contains("Course passed with a score of 100%", dialogs.Markup));
        ClickText(dialogs, "Ok");

        page.WaitForAssertion(() => Assert.Contains("Completed", page.Markup));
        Assert.Contains("Review Course", page.Markup);
        var completion = Query(db => db.CourseCompletions.Include(c => c.CourseModuleCompletions).Single(c => c.user_id == t.Learner.id));
        Assert.True(completion.complete && completion.passed && completion.date_completed != null && completion.file_link_id != null);
        // Exactly the two modules are recorded, so the failed try added no module completion for
        // Check.
        Assert.Equal([t.Basic.id, t.Check.id], completion.CourseModuleCompletions.Select(m => m.course_module_id.Value).Order());
        // Both tries are kept as attempts, in order: the failed one first, then the passed one.
        Assert.Equal([false, true], Query(db => db.QuizAttempts.Where(a => a.user_id == t.Learner.id).OrderBy(a => a.id).Select(a => a.passed).ToList()));
    }

    [Fact]
    public async Task ACompletionIsStillCompletedOnTheDayItExpires()
    {
        var t = await Course("boundary");
        // With a one-month renewal period, a completion dated a month ago expires today. The
        // landing page must still treat it as current.
        await t.Service.CreateCourseCompletion(new CourseCompletion { course_id = t.Course.id, user_id = t.Learner.id, tenant_id = t.Admin.selectedTenantId, complete = true, passed = true, date_completed = DateTime.Today.AddMonths(-1), created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Learner.email, modified_by = t.Learner.email });
        using var context = new PageContext(factory, t.Learner.email);
        var page = context.RenderFor<CourseLanding>(t.Learner, p => p.Add(x => x.Id, t.Course.id));

        page.WaitForAssertion(() => Assert.Contains("Completed", page.Markup));
        Assert.Contains("Review Course", page.Markup);
        Assert.DoesNotContain("Start Course", page.Markup);
    }

    [Fact]
    public async Task ALessonTakenAgainCountsOnlyTheNewAttemptsModules()
    {
        var t = await Course("again");
        await Finish(t);
        // A second completion on the same course, with nothing done yet, while the first
        // completion is fully finished.
        var again = await Start(t, readBasic: false);
        using var context = new PageContext(factory, t.Learner.email);
        var dialog = context.RenderFor<LessonAttemptDialog>(t.Learner, p => p.Add(x => x.LessonId, t.Basic.lesson_id).Add(x => x.CourseCompletionId, again));
        dialog.WaitForAssertion(() => Assert.Contains("Read", dialog.Markup));
        ClickText(dialog, "Next");
        dialog.WaitForAssertion(() => Assert.Contains("Where is the first aid kit?", dialog.Markup));
        // 50 means Read was saved for the new completion and only counted there. If the earlier
        // completion's modules counted too, this would read 100.
        Assert.Equal(50, (await t.Service.GetCourseCompletionProgress(again)).PercentComplete);
    }

    [Fact]
    public async Task AMultiSelectQuestionStaysOnTheLessonWhenEveryBoxIsClearedAndCountsAsUnanswered()
    {
        var t = await Course("boxes", Quiz(100, Choice("Wear", 1, ["Gloves", "Helmet"], "Gloves", "Helmet")));
        var id = await Start(t);
        using var context = new PageContext(factory, t.Learner.email);
        var dialogs = context.RenderFor<RadzenDialog>(t.Learner);
        var dialog = context.RenderFor<LessonAttemptDialog>(t.Learner, p => p.Add(x => x.LessonId, t.Basic.lesson_id).Add(x => x.CourseCompletionId, id));
        dialog.WaitForAssertion(() => Assert.Equal(2, dialog.FindAll(".rz-chkbox-box").Count));
        // The check box is found through the label text two levels up, so Gloves is ticked and
        // then, on the second click, cleared again.
        PageContext.Click(dialog, ".rz-chkbox-box", b => b.ParentElement.ParentElement.TextContent.Contains("Gloves"));
        dialog.WaitForAssertion(() => Assert.Single(dialog.FindAll(".rz-chkbox-box.rz-state-active")));
        PageContext.Click(dialog, ".rz-chkbox-box", b => b.ParentElement.ParentElement.TextContent.Contains("Gloves"));
        dialog.WaitForAssertion(() => Assert.Empty(dialog.FindAll(".rz-chkbox-box.rz-state-active")));
        // With every box cleared, the question is still on screen rather than the dialog moving
        // on.
        Assert.Contains("Wear", dialog.Markup);
        ClickText(dialog, "Next");
        dialogs.WaitForAssertion(() => Assert.Contains("You did not score high enough", dialogs.Markup));
        // Exactly one response is stored for the cleared question, and it is not correct.
        Assert.False(Query(db => db.QuizAttemptResponses.Single(r => r.QuizAttempt.quiz_id == t.Quiz.id).correct));
    }

    [Fact]
    public async Task TheHomeDashboardListsCoursesDueRenewalsCertificatesAndPassedCourses()
    {
        var t = await Course("home");
        await Finish(t);
        // A second course with no quiz. Assigning it through a group's default assignment is what
        // makes it due for the learner.
        var due = await t.Author.UpsertCourse(new Course { name = "Knots", tenant_id = t.Admin.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Admin.email, modified_by = t.Admin.email });
        var group = await t.Author.CreateGroup(new Group { name = "Crew", tenant_id = t.Admin.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Admin.email, modified_by = t.Admin.email });
        await t.Author.CreateGroupDefaultAssignment(new GroupDefaultAssignment { group_id = group.id, course_id = due.id, tenant_id = t.Admin.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Admin.email, modified_by = t.Admin.email });
        await t.Author.CreateUserGroupAssignment(new UserGroupAssignment { group_id = group.id, user_id = t.Learner.id, tenant_id = t.Admin.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Admin.email, modified_by = t.Admin.email });

        using var context = new PageContext(factory, t.Learner.email);
        var page = context.RenderFor<client::MELLETIX.Client.Pages.Index>(t.Learner);
        page.WaitForAssertion(() => Assert.Contains("Courses Due (1)", page.Markup));
        Assert.Contains("Knots", page.Markup);
        // The certificate from Finish is listed under the course name plus " certificate.html".
        Assert.Contains("My Certificates (1)", page.Markup);
        Assert.Contains("home course certificate.html", page.Markup);
        Assert.Contains("Passed Courses (1)", page.Markup);
        // The finished course renews about a month out. That falls outside the window shown first
        // but inside the 60 Days window.
        Assert.Contains("Upcoming Renewals (0)", page.Markup);
        ClickText(page, "60 Days");
        page.WaitForAssertion(() => Assert.Contains("Upcoming Renewals (1)", page.Markup));
    }

    [Fact]
    public async Task APastAttemptShowsItsModulesAndAnswersAndItsCertificateNamesTheLearnerAndCourse()
    {
        var t = await Course("review");
        var id = await Finish(t);
        using var context = new PageContext(factory, t.Learner.email);

        // readMode shows a past completion: answers appear disabled with the saved value, and
        // there is no submit button.
        var attempt = context.RenderFor<AddEditCourseAttempt>(t.Learner, p => p.Add(x => x.coursecompletionid, id).Add(x => x.readMode, true));
        attempt.WaitForAssertion(() => Assert.Contains("Where is the first aid kit?", attempt.Markup));
        Assert.Contains("Read", attempt.Markup);
        var answer = attempt.Find("input.rz-textbox");
        Assert.Equal("office", answer.GetAttribute("value"));
        Assert.True(answer.HasAttribute("disabled"));
        Assert.Empty(attempt.FindAll("button[type=submit]"));

        // The Certificate page gets its completion from the query string rather than a parameter,
        // so the navigation must come before the render.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo($"certificate?coursecompletionid={id}");
        var certificate = context.RenderFor<Certificate>(t.Learner);
        certificate.WaitForAssertion(() => Assert.NotNull(certificate.Find("iframe").GetAttribute("src")));
        // The iframe points at stored HTML outside the bUnit page, so it is fetched over HTTP. The
        // course name is expected in lower case there.
        var page = await browser.GetStringAsync(certificate.Find("iframe").GetAttribute("src"));
        Assert.Contains("Lea User", page);
        Assert.Contains("review course", page);
    }

    [Fact]
    public async Task TheAttemptsListShowsOpenAndFinishedAttemptsAndDeletesOne()
    {
        var t = await Course("attempts");
        await Finish(t);
        // An open, unfinished completion beside the finished one, so the list holds two rows for
        // the learner.
        var open = await Start(t);
        using var context = new PageContext(factory, t.Admin.email);
        var dialogs = context.RenderFor<RadzenDialog>(t.Admin);
        var page = context.RenderFor<CourseAttempts>(t.Admin, p => p.Add(x => x.courseid, t.Course.id));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count(r => r.TextContent.Contains("Lea User"))));
        Assert.Contains("Incomplete", page.Markup);

        // The row is picked by the cell holding the open completion's id, and clicking it opens
        // that attempt in a dialog.
        PageContext.Click(page, "tr.rz-data-row td", td => td.TextContent.Trim() == open.ToString());
        dialogs.WaitForAssertion(() => Assert.Contains("Check", dialogs.Markup));
        ClickText(dialogs, "Cancel");
        // The delete button is taken from the row showing False, which is the open attempt, since
        // only the finished one passed. Ok confirms the delete.
        PageContext.Click(page, "tr.rz-data-row button", b => b.Closest("tr").TextContent.Contains("False"));
        ClickText(dialogs, "Ok");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tr.rz-data-row"), r => r.TextContent.Contains("Lea User")));
        // The delete reaches the database, not just the grid.
        Assert.False(Query(db => db.CourseCompletions.Any(c => c.id == open)));
    }

    [Fact]
    public async Task QuizResponsesListEachAttemptWithItsScore()
    {
        var t = await Course("responses");
        var id = await Start(t);
        // Two attempts on the same completion: a failed one, then a passed one. The page should
        // list both, one row each.
        await Answer(t, id, ("Where is the first aid kit?", "kitchen"));
        await Answer(t, id, ("Where is the first aid kit?", "office"));
        using var context = new PageContext(factory, t.Admin.email);
        var page = context.RenderFor<QuizResponses>(t.Admin, p => p.Add(x => x.quizid, t.Quiz.id));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));
        Assert.All(page.FindAll("tr.rz-data-row"), r => Assert.Contains("Lea User", r.TextContent));
        // The last column holds each attempt's passed flag, sorted here so row order does not
        // matter.
        Assert.Equal(["False", "True"], page.FindAll("tr.rz-data-row").Select(r => r.QuerySelectorAll("td").Last().TextContent.Trim()).Order());
    }

    [Fact]
    public async Task QuizResponsesSearchLeavesTheMatchingLearnersAttempts()
    {
        var t = await Course("searched");
        await Finish(t);
        var other = factory.ServiceFor("searched-otto@example.com");
        var otto = await Seed.User(other, "searched-otto@example.com", "Otto");
        await other.CreateUserTenantAssignment(new UserTenantAssignment { tenant_id = t.Admin.selectedTenantId, user_id = otto.id, tenant_role = UserTenantAssignment.Role.User, user_accepted = true, created = DateTime.UtcNow, created_by = otto.email });
        // Finish run as a second learner, with the same course but another service and user, so
        // the quiz has attempts from two people.
        await Finish(t with { Service = other, Learner = otto });
        using var context = new PageContext(factory, t.Admin.email);
        var page = context.RenderFor<QuizResponses>(t.Admin, p => p.Add(x => x.quizid, t.Quiz.id));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));

        page.Find("input[placeholder='Search ...']").Input("Otto");
        page.WaitForAssertion(() => Assert.Contains("Otto User", Assert.Single(page.FindAll("tr.rz-data-row")).TextContent));
        // A trailing apostrophe must give an empty list, not an error, and clearing the box brings
        // back both rows.
        page.Find("input[placeholder='Search ...']").Input("Otto'");
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tr.rz-data-row")));
        page.Find("input[placeholder='Search ...']").Input("");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.rz-data-row").Count));
    }

    [Fact]
    public async Task TheOlderWholeCourseFormAndTheStandAloneQuizFormSaveAndGrade()
    {
        var t = await Course("older");
        using var context = new PageContext(factory, t.Learner.email);
        var dialogs = context.RenderFor<RadzenDialog>(t.Learner);
        // With courseid in the query, AddEditCourseAttempt opens as the whole-course form for a
        // new attempt.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo($"addedit-course-attempt?courseid={t.Course.id}");
        var form = context.RenderFor<AddEditCourseAttempt>(t.Learner);
        // The answer is typed only once the form has loaded its text box. Capitals still match
        // "office", since the question is not case-sensitive.
        form.WaitForAssertion(() => form.Find("input.rz-textbox").Change("OFFICE"));
        form.Find("form").Submit();
        // Submitting the form opens a confirmation dialog, and its Submit button is what saves the
        // attempt.
        ClickText(dialogs, "Submit");
        // Saving runs after the click returns, so the test polls until a complete completion for
        // the learner exists, loading modules, attempt and responses.
        var completion = await Until(() => Query(db => db.CourseCompletions.Include(c => c.CourseModuleCompletions).ThenInclude(m => m.QuizAttempt).ThenInclude(a => a.QuizAttemptResponses).SingleOrDefault(c => c.user_id == t.Learner.id && c.complete)));
        Assert.True(completion.passed && completion.file_link_id != null);
        // Both modules are recorded from the one form, Read as well as Check.
        Assert.Equal(2, completion.CourseModuleCompletions.Count);
        Assert.True(completion.CourseModuleCompletions.Single(m => m.QuizAttempt != null).QuizAttempt.QuizAttemptResponses.Single().correct);

        var quiz = context.RenderFor<client::MELLETIX.Client.Pages.QuizAttempt>(t.Learner, p => p.Add(x => x.quizid, t.Quiz.id));
        quiz.WaitForAssertion(() => quiz.Find("input.rz-textbox").Change("shed"));
        quiz.Find("form").Submit();
        // The stand-alone quiz attempt is the one linked to no module completion, which tells it
        // apart from the attempt saved by the course form.
        var attempt = await Until(() => Query(db => db.QuizAttempts.Include(a => a.QuizAttemptResponses).SingleOrDefault(a => a.user_id == t.Learner.id && !a.CourseModuleCompletions.Any())));
        Assert.False(attempt.passed);
        Assert.Equal(("shed", false), (attempt.QuizAttemptResponses.Single().response_value, attempt.QuizAttemptResponses.Single().correct));
        // A quiz id that matches no quiz gives false rather than an exception.
        Assert.False(await t.Service.CreateQuizAttemptv2(new QuizAttempt { quiz_id = -1, QuizAttemptResponses = [] }));
    }

    private static Task<T> Until<T>(Func<T> query) where T : class
    {
        // Retries the database read until it returns a row; the polling itself belongs to
        // PageContext.Until.
        return PageContext.Until(() => Task.FromResult(query()), result => result != null);
    }

    [Fact]
    public async Task GradingFollowsIsAnswerCorrectAndTheQuizScoreViewAgreesWithIt()
    {
        // Four one-point questions with a 75% pass mark. Open has no answers at all, and Wear's
        // right answers are Gloves and Helmet out of three options.
        var t = await Course("grading", Quiz(75,
            Text("Exact", 1, true, "Office"),
            Text("Loose", 1, false, "office"),
            Choice("Wear", 1, ["Gloves", "Helmet", "Boots"], "Gloves", "Helmet"),
            Text("Open", 1, false)));
        var id = await Start(t);

        // the wrong case of a case-sensitive answer, a multi-select missing an option, a question without answers
        var failed = await Answer(t, id, ("Exact", "office"), ("Loose", " OFFICE "), ("Wear", "Gloves"), ("Open", null));
        // Trace: Exact is wrong on case, Loose is right after trimming and ignoring case, Wear is
        // wrong without Helmet, and Open counts as right. That is 2 of 4, so 50%, below 75, and
        // the attempt fails.
        Assert.Equal((t.Quiz.id, false, true, 50), (failed.QuizId, failed.Passed, failed.AutoGrade, failed.Percentage));
        // A failed quiz leaves the Check module without a completion.
        Assert.False(Query(db => db.CourseModuleCompletions.Any(m => m.course_module_id == t.Check.id)));

        // exactly the passing percentage, the options in another order
        var passed = await Answer(t, id, ("Exact", "office"), ("Loose", "office"), ("Wear", "Helmet"), ("Wear", " gloves"), ("Open", "anything"));
        Assert.Equal((true, 75), (passed.Passed, passed.Percentage));
        var attempts = Query(db => db.QuizAttempts.Where(a => a.quiz_id == t.Quiz.id).Include(a => a.QuizAttemptResponses).ThenInclude(r => r.QuizQuestion).OrderBy(a => a.id).ToList());
        Assert.All(attempts, a => Assert.Equal(t.Learner.id, a.user_id));
        // Each selected option is stored as its own response, which is why Wear appears twice,
        // both marked correct.
        Assert.Equal(["Exact:False", "Loose:True", "Open:True", "Wear:True", "Wear:True"], attempts[1].QuizAttemptResponses.Select(r => $"{r.QuizQuestion.text}:{r.correct}").Order());
        // The Check module completion points at the passing attempt, the second one.
        Assert.Equal(attempts[1].id, Query(db => db.CourseModuleCompletions.Single(m => m.course_module_id == t.Check.id).quiz_attempt_id));

        var scores = (await t.Author.GetVQuizAttemptScores(filter: $"tenant_id eq {t.Admin.selectedTenantId} and quiz_id eq {t.Quiz.id}", orderby: "id")).Value.ToList();
        // The score view agrees with the grader: 2 of 4 points for 50% and a fail, then 3 of 4 for
        // 75% and a pass.
        Assert.Equal([(2, 4, 50m, false), (3, 4, 75m, true)], scores.Select(s => (s.attempt_score, s.possible_score, s.user_grade.Value, s.user_passed)));
        Assert.All(scores, s => Assert.Equal((75m, "Lea User", "grading course", "Check quiz"), (s.passing_score.Value, s.full_name, s.course_name, s.quiz_name)));
    }

    [Fact]
    public async Task TheQuizEditorStoresItsPassingPointsAsThePercentageTheGraderReads()
    {
        // Two questions of 2 points each make 4 possible points, and a 50% pass mark equals 2
        // points.
        var t = await Course("editor", Quiz(50, Text("One", 2, false, "a"), Text("Two", 2, false, "b")));
        using var context = new PageContext(factory, t.Admin.email);
        var page = context.RenderFor<AddEditQuiz>(t.Admin, p => p.Add(x => x.quizid, t.Quiz.id));
        page.WaitForAssertion(() => Assert.Equal(2, decimal.Parse(page.Find("input[name=ppoints]").GetAttribute("value"))));
        // Entering 3 passing points of 4 shows 75 as the percentage, and the form saves the
        // percentage, not the points.
        page.Find("input[name=ppoints]").Change("3");
        page.WaitForAssertion(() => Assert.Equal(75, decimal.Parse(page.Find("input[name=pscore]").GetAttribute("value"))));
        page.Find("form").Submit();
        await Until(() => Query(db => db.Quizzes.SingleOrDefault(q => q.id == t.Quiz.id && q.passing_score == 75)));
    }

    [Fact]
    public async Task ProgressCountsActiveModulesOfActiveLessonsAndTheLastOneClosesTheCompletion()
    {
        var t = await Course("progress");
        var lessonId = t.Basic.lesson_id;
        // An inactive module in an active lesson must not count toward progress.
        await Module(t.Author, t.Admin, lessonId, "Dropped", 3, null, active: false);
        // An active lesson with no modules. It shows as 100% done, but it adds no modules to the
        // course total.
        var empty = await t.Author.UpsertLesson(new Lesson { name = "Later", intro = "", course_id = t.Course.id, tenant_id = t.Admin.selectedTenantId, index = 2, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Admin.email, modified_by = t.Admin.email });
        // An inactive lesson: its module, though active, must not count either.
        var old = await t.Author.UpsertLesson(new Lesson { name = "Old", intro = "", course_id = t.Course.id, tenant_id = t.Admin.selectedTenantId, index = 3, active = false, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Admin.email, modified_by = t.Admin.email });
        await Module(t.Author, t.Admin, old.id, "Old module", 1, null);

        var id = await Start(t, readBasic: false);
        // another user's grade naming this completion is refused
        var intruder = factory.ServiceFor("intruder@example.com");
        // The intruder exists as a user but never joined the tenant, so grading against this
        // completion must fail.
        await Seed.User(intruder, "intruder@example.com");
        await Assert.ThrowsAsync<HttpRequestException>(() => Answer(t with { Service = intruder }, id, ("Where is the first aid kit?", "office")));
        var progress = await t.Service.GetCourseCompletionProgress(id);
        // Progress of 0 shows the refused grade stored nothing.
        Assert.Equal((id, 0), (progress.CourseCompletionId, progress.PercentComplete));
        // Only active lessons are listed, ordered by index. The empty lesson reports 100 and
        // Basics reports 0 of its two active modules.
        Assert.Equal([(lessonId, "Basics", 0, 1), (empty.id, "Later", 100, 2)], progress.LessonProgress.Select(l => (l.LessonId, l.LessonName, l.PercentComplete, l.Index)));

        await Answer(t, id, ("Where is the first aid kit?", "office"));
        progress = await t.Service.GetCourseCompletionProgress(id);
        // The course figure counts modules across lessons, not the mean of lesson figures: 1 of 2
        // modules gives 50, while averaging 50 and 100 would give 75.
        Assert.Equal((50, 50), (progress.PercentComplete, progress.LessonProgress[0].PercentComplete));
        Assert.Equal("Check", progress.LessonProgress[0].CompletedModules.Single().ModuleName);
        // The completion stays open while any active module is still undone.
        Assert.False(Query(db => db.CourseCompletions.Single(c => c.id == id).complete));

        // the last module done is a Basic one: LessonAttemptDialog saves it through the OData set
        await t.Service.CreateCourseModuleCompletion(new CourseModuleCompletion { course_module_id = t.Basic.id, course_completion_id = id, tenant_id = t.Admin.selectedTenantId, complete = true, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = t.Learner.email, modified_by = t.Learner.email });
        // With both active modules done, the completion closes even though this last module was a
        // Basic one saved through the plain create call.
        Assert.Equal(100, (await t.Service.GetCourseCompletionProgress(id)).PercentComplete);
        var closed = Query(db => db.CourseCompletions.Include(c => c.FileLink).Single(c => c.id == id));
        Assert.True(closed.complete && closed.passed && closed.date_completed != null);
        // The certificate is stored as HTML and linked back to this completion.
        Assert.Equal(("text/html", id), (closed.FileLink.type, closed.FileLink.course_completion_id));
        // GetCertificate turns the stored internal file name into a URL, and the page fetched from
        // it names the learner.
        Assert.Contains("Lea User", await browser.GetStringAsync(await t.Service.GetCertificate(closed.FileLink.filename_internal)));
    }

    [Fact]
    public async Task AWholeCourseAttemptFailingARequiredQuizClosesUnpassedAndACourseWithoutCertificatesGetsNone()
    {
        var t = await Course("required");
        // The course is read with lessons, modules, quizzes and questions expanded, because the
        // whole-course submit sends this graph back with the attempt.
        var course = await t.Service.GetCourseById(expand: "Lessons($expand=Modules($expand=Quiz($expand=QuizQuestions)))", id: t.Course.id);
        var modules = course.Lessons.Single().Modules.ToList();
        var attempt = new CourseCompletion
        {
            course_id = t.Course.id, user_id = 999, tenant_id = t.Admin.selectedTenantId, Course = course,
            CourseModuleCompletions = modules.Select(m => new CourseModuleCompletion
            {
                course_module_id = m.id, CourseModule = m, tenant_id = t.Admin.selectedTenantId,
                QuizAttempt = m.Quiz == null ? null : new QuizAttempt { quiz_id = m.quiz_id.Value, Quiz = m.Quiz, QuizAttemptResponses = [new QuizAttemptResponse { quiz_question_id = m.Quiz.QuizQuestions.Single().id, response_value = "kitchen" }] }
            }).ToList()
        };
        await t.Service.CreateCourseCompletionv2(attempt);
        var failed = Query(db => db.CourseCompletions.Include(c => c.CourseModuleCompletions).Single(c => c.course_id == t.Course.id));
        // The user id sent does not belong to the learner, yet the stored row carries the
        // learner's id. The completion closes unpassed and gets no certificate.
        Assert.Equal((t.Learner.id, true, false, null), (failed.user_id, failed.complete, failed.passed, failed.file_link_id));
        // Both modules are recorded as complete, even though the quiz was failed.
        Assert.Equal(2, failed.CourseModuleCompletions.Count(m => m.complete));

        // A second course in the same test, with certificates turned off and a distinct name so
        // its users don't collide with the first course's.
        var plain = await Course("nocertificate", certificate: false);
        var id = await Finish(plain);
        var passed = Query(db => db.CourseCompletions.Single(c => c.id == id));
        // This course passes and closes, but since it makes no certificates, no file link is set.
        Assert.Equal((true, true, null), (passed.complete, passed.passed, passed.file_link_id));
    }
}
