/*
 * Tests the course, lesson, module and quiz authoring pages end to end with bUnit. Each test seeds
 * an admin user and data through the client melletixService, renders pages through PageContext for
 * that user's email, and drives them with clicks, input changes and form submits. It then reads
 * the database through factory.Saved to check what was written, usually waiting with Until,
 * because saves finish after the click returns. ClickInRow and Confirm drive Radzen tables and the
 * confirm dialog. In every test that confirms or opens a dialog, a RadzenDialog host is rendered
 * before the page, since Radzen shows dialogs inside that host.
 */
extern alias client;
using Azure.Storage.Blobs;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using MELLETIX.Server.Data;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;
using melletixService = client::MELLETIX.Client.melletixService;

namespace MELLETIX.Tests;

/// <summary>
/// One MelletixFactory is shared by every test in the class through IClassFixture. Each test seeds
/// under its own email, and the names it looks rows up by ("Ladders", "Lockout", "Harness fit") are
/// used by no other test, so shared data does not make Single or SingleOrDefault fail.
/// </summary>
public class CourseAuthoringTests : IClassFixture<MelletixFactory>
{
    private readonly MelletixFactory factory;

    public CourseAuthoringTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    private async Task<(melletixService service, User user)> Admin(string email)
    {
        // ServiceFor gives a client service acting for this email, and Seed.Admin seeds that email
        // as an admin through the same service; the tuple lets tests deconstruct both in one line.
        var service = factory.ServiceFor(email);
        return (service, await Seed.Admin(service, email));
    }

    // a course and its lessons as AddEditCoursePage and AddLessonDialog save them
    private static async Task<Course> CourseWithLessons(melletixService service, User user, string name, params string[] lessons)
    {
        // The course is upserted first so that its id exists before any lesson points at it
        // through course_id.
        var course = await service.UpsertCourse(new Course { name = name, description = name, tenant_id = user.selectedTenantId, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = user.email, modified_by = user.email });
        // Lessons is reset so that the returned course holds exactly the lessons created here, and
        // so that Count can number them.
        course.Lessons = [];
        foreach (var lesson in lessons)
        {
            // index is Count + 1, which gives 1-based positions: "Intro", "Checks", "Old" get 1,
            // 2, 3. The objects UpsertLesson returns are the ones kept, so tests can use their
            // ids.
            course.Lessons.Add(await service.UpsertLesson(new Lesson { name = lesson, intro = "", course_id = course.id, tenant_id = user.selectedTenantId, index = course.Lessons.Count + 1, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = user.email, modified_by = user.email }));
        }
        return course;
    }

    private static async Task<CourseModule> Module(melletixService service, User user, int lessonId, string title, int index, CourseModule.ModuleType type = CourseModule.ModuleType.Basic)
    {
        // The caller chooses the index, and the type defaults to Basic. The audit fields are
        // filled the same way as in CourseWithLessons.
        return await service.CreateCourseModule(new CourseModule { title = title, index = index, lesson_id = lessonId, tenant_id = user.selectedTenantId, course_module_type = type, created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = user.email, modified_by = user.email });
    }

    private Task<T> Until<T>(Func<melletixContext, T> query, Func<T, bool> done)
    {
        // Each read goes through factory.Saved with the given query, and PageContext.Until takes
        // it together with the done test. Tests use the awaited result as the state that met done.
        return PageContext.Until(() => Task.FromResult(factory.Saved(query)), done);
    }

    private static void ClickInRow<T>(IRenderedComponent<T> page, string rowText, string button) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // WaitForAssertion retries until exactly one row contains rowText and that row has a
        // button whose trimmed text is button. Single throws if the text matches two rows, so row
        // texts must be distinct. First throws if the row has no such button.
        page.WaitForAssertion(() => page.FindAll("tr").Single(r => r.TextContent.Contains(rowText)).QuerySelectorAll("button").First(b => b.TextContent.Trim() == button).Click());
    }

    private static void Confirm(IRenderedComponent<RadzenDialog> dialogs)
    {
        // This waits for the dialog to show its single "Ok" button and clicks it. It is used after
        // every Delete or Restore that asks for confirmation.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Ok").Click());
    }

    [Fact]
    public async Task AddEditCoursePageNeedsANameAndSavesTheCourseItsLessonOrderAndKeepsItsCreatedValues()
    {
        // The admin is seeded before PageContext is built for the same email, so the rendered
        // pages act as that user.
        var (service, user) = await Admin("author@example.com");
        using var context = new PageContext(factory, "author@example.com");
        var page = context.RenderFor<AddEditCoursePage>(user);

        // Saving with an empty name must show the required-name message. The name is filled in and
        // saved only after that.
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));
        page.WaitForAssertion(() => Assert.Contains("Name is required.", page.Markup));
        page.Find("input[name=Name]").Change("Ladders");
        page.Find("textarea[name=Desc]").Change("Working at height");
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save"));
        // The page saves after the click, so this waits until the row exists and then checks the
        // tenant and author it was stamped with.
        var added = await Until(db => db.Courses.SingleOrDefault(c => c.name == "Ladders"), c => c != null);
        Assert.Equal(user.selectedTenantId, added.tenant_id);
        Assert.Equal("author@example.com", added.created_by);

        // The lessons get index 1, 2, 3 in the order Intro, Checks, Old.
        var course = await CourseWithLessons(service, user, "Scaffolds", "Intro", "Checks", "Old");
        // created is read before the page edits the course, so that it can be compared once the
        // edit is saved.
        var created = factory.Saved(db => db.Courses.Single(c => c.id == course.id).created);
        var dialogs = context.Render<RadzenDialog>();
        var edit = context.RenderFor<AddEditCoursePage>(user, p => p.Add(x => x.Id, course.id));
        // Deleting "Old" and confirming removes it from the table, but the row stays in the
        // database as inactive.
        ClickInRow(edit, "Old", "Delete");
        Confirm(dialogs);
        edit.WaitForAssertion(() => Assert.DoesNotContain("Old", edit.Find("table").TextContent));
        // "v" on Intro, at index 1, moves it below Checks, which gives the saved order Checks,
        // Intro.
        ClickInRow(edit, "Intro", "v");
        edit.Find("input[name=Name]").Change("Scaffolds 2");
        PageContext.Click(edit, "button", b => b.TextContent.Contains("Save"));

        // This waits for the renamed course so that the lesson order and flags are read from the
        // saved edit.
        var saved = await Until(db => db.Courses.Include(c => c.Lessons).Single(c => c.id == course.id), c => c.name == "Scaffolds 2");
        Assert.Equal(["Checks", "Intro"], saved.Lessons.Where(l => l.active).OrderBy(l => l.index).Select(l => l.name));
        Assert.False(saved.Lessons.Single(l => l.name == "Old").active);
        Assert.Equal(created, saved.created);
    }

    [Fact]
    public async Task AddLessonDialogCreatesTheLessonAndEditLessonSavesItsTextAndModuleOrder()
    {
        var (service, user) = await Admin("lessons@example.com");
        var course = await CourseWithLessons(service, user, "Forklifts");
        using var context = new PageContext(factory, "lessons@example.com");
        // The dialog gets the course and the position the new lesson takes. Submitting it empty
        // first must show the required-name message.
        var dialog = context.RenderFor<AddLessonDialog>(user, p => p.Add(x => x.CourseId, course.id).Add(x => x.LessonIndex, 1));
        dialog.Find("form").Submit();
        dialog.WaitForAssertion(() => Assert.Contains("Lesson name is required.", dialog.Markup));
        dialog.Find("input[name=Name]").Change("Basics");
        dialog.Find("form").Submit();
        // The course was created with no lessons, so the single lesson under it is the one the
        // dialog added.
        var lesson = await Until(db => db.Lessons.SingleOrDefault(l => l.course_id == course.id), l => l != null);
        Assert.Equal("Basics", lesson.name);

        var add = context.RenderFor<AddModuleDialog>(user, p => p.Add(x => x.LessonId, lesson.id).Add(x => x.ModuleIndex, 1));
        add.Find("form").Submit();
        add.WaitForAssertion(() => Assert.Contains("Module name is required.", add.Markup));
        add.Find("input[name=Name]").Change("Video");
        add.Find("form").Submit();
        // This waits for the dialog's module before the Quiz (index 2) and Gone (index 3) modules
        // are added through the service.
        await Until(db => db.CourseModules.Any(m => m.lesson_id == lesson.id), any => any);
        await Module(service, user, lesson.id, "Quiz", 2, CourseModule.ModuleType.Quiz);
        var gone = await Module(service, user, lesson.id, "Gone", 3);
        var dialogs = context.Render<RadzenDialog>();
        var page = context.RenderFor<EditLessonPage>(user, p => p.Add(x => x.Id, lesson.id));
        ClickInRow(page, "Gone", "Delete");
        Confirm(dialogs);
        page.WaitForAssertion(() => Assert.DoesNotContain("Gone", page.Find("table").TextContent));
        // Video is at index 1, so moving it down puts it after Quiz. The expected order is Quiz,
        // Video.
        ClickInRow(page, "Video", "v");
        page.Find("input[name=Name]").Change("Forklift basics");
        // The dialog-created lesson has no intro text yet, so this submit must be rejected with
        // the intro message.
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Introduction text is required.", page.Markup));
        page.Find("textarea[name=Intro]").Change("Before you drive");
        page.Find("form").Submit();

        // Waiting on the intro shows that the second submit was saved. Gone stays as a row but is
        // inactive.
        var saved = await Until(db => db.Lessons.Include(l => l.Modules).Single(l => l.id == lesson.id), l => l.intro == "Before you drive");
        Assert.Equal("Forklift basics", saved.name);
        Assert.Equal(["Quiz", "Video"], saved.Modules.Where(m => m.active).OrderBy(m => m.index).Select(m => m.title));
        Assert.False(saved.Modules.Single(m => m.id == gone.id).active);
        Assert.Equal("lessons@example.com", saved.modified_by);
    }

    [Fact]
    public async Task EditModuleAttachesANewQuizSavedFromItsDialog()
    {
        var (service, user) = await Admin("modules@example.com");
        var course = await CourseWithLessons(service, user, "Cranes", "Lifting");
        var module = await Module(service, user, course.Lessons.Single().id, "Check", 1, CourseModule.ModuleType.Quiz);
        using var context = new PageContext(factory, "modules@example.com");
        // The host gets the user as a cascading value because dialog content renders inside
        // RadzenDialog, not inside the page.
        var dialogs = context.Render<RadzenDialog>(p => p.AddCascadingValue(user));
        var page = context.RenderFor<EditModule>(user, p => p.Add(x => x.Id, module.id));

        PageContext.Click(page, "button", b => b.TextContent.Contains("New Quiz"));
        // The name field of the new-quiz dialog is a textarea. Submitting the dialog must make the
        // page's button read "Edit Quiz".
        dialogs.WaitForElement("textarea[name=name]").Change("Crane signals");
        dialogs.Find(".rz-dialog form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Edit Quiz", page.Markup));
        // the new quiz is the one picked, and opens again for editing
        PageContext.Click(page, "button", b => b.TextContent.Contains("Edit Quiz"));
        dialogs.WaitForAssertion(() => Assert.Equal("Crane signals", dialogs.Find(".rz-dialog-title").TextContent));
        // The reopened dialog is submitted unchanged. The module form is then saved, which stores
        // the picked quiz_id.
        dialogs.WaitForElement(".rz-dialog form").Submit();
        page.Find("form").Submit();

        var saved = await Until(db => db.CourseModules.Include(m => m.Quiz).Single(m => m.id == module.id), m => m.quiz_id != null);
        Assert.Equal("Crane signals", saved.Quiz.name);
        // The new quiz takes the course of the module's lesson.
        Assert.Equal(course.id, saved.Quiz.course_id);
        Assert.True(saved.Quiz.active);
        Assert.Equal("modules@example.com", saved.Quiz.created_by);
    }

    [Fact]
    public async Task EditModuleDownloadsAFileItCannotShowUnderItsName()
    {
        var (service, user) = await Admin("download@example.com");
        var course = await CourseWithLessons(service, user, "Forklifts", "Loading");
        var module = await Module(service, user, course.Lessons.Single().id, "Limits", 1);
        // RequestFileUpload returns a SAS URI and a FileLink. The content is uploaded straight to
        // that URI with the Azure BlobClient.
        var upload = await service.RequestFileUpload(course.id, "a-notes.txt", user.selectedTenantId);
        await new BlobClient(new Uri(upload.SasUri)).UploadAsync(BinaryData.FromString("load limits"));
        module.file_link_id = upload.FileLink.id;
        // Setting file_link_id and updating the module links the uploaded file, so EditModule
        // offers a download.
        await service.UpdateCourseModule(module.id, module);
        using var context = new PageContext(factory, "download@example.com");
        var page = context.RenderFor<EditModule>(user, p => p.Add(x => x.Id, module.id));

        PageContext.Click(page, "button", b => b.TextContent.Contains("Download File"));
        // bUnit's JSInterop records the page's call to triggerFileDownload. Its first argument is
        // the display filename and its second a URL whose content is fetched to prove it serves
        // the uploaded text.
        page.WaitForAssertion(() => context.JSInterop.VerifyInvoke("triggerFileDownload"));
        var download = context.JSInterop.Invocations["triggerFileDownload"].Single();
        Assert.Equal("a-notes.txt", download.Arguments[0]);
        Assert.Equal("load limits", await new HttpClient().GetStringAsync((string)download.Arguments[1]));
    }

    [Fact]
    public async Task QuizUpsertKeepsOptionsAndAnswersInStepWithTheQuestionsAndLinksTheirImages()
    {
        var (service, user) = await Admin("quizzes@example.com");
        // The file link is written straight to the database. The question then points at it
        // through a FileLink that carries only the id.
        var image = factory.Saved(db =>
        {
            var link = db.FileLinks.Add(new MELLETIX.Server.Models.melletix.FileLink { filename_display = "sign.png", filename_internal = "sign", created = DateTime.UtcNow, modified = DateTime.UtcNow, created_by = "x", modified_by = "x", tenant_id = user.selectedTenantId }).Entity;
            db.SaveChanges();
            return link.id;
        });
        // Question 0 is a choice question with options Fist (0) and Wave (1), answer Fist, and the
        // image. Question 1 is a text question with answer "stop".
        var quiz = new Quiz { name = "Signals", tenant_id = user.selectedTenantId, passing_score = 2, QuizQuestions =
        [
            new QuizQuestion { text = "Stop sign?", question_type = QuizQuestion.QuestionType.Choice, index = 0, point_value = 2, active = true, FileLink = new FileLink { id = image },
                QuizQuestionOptions = [new QuizQuestionOption { value = "Fist", index = 0 }, new QuizQuestionOption { value = "Wave", index = 1 }],
                QuizQuestionAnswers = [new QuizQuestionAnswer { answer = "Fist" }] },
            new QuizQuestion { text = "Name it", question_type = QuizQuestion.QuestionType.Text, index = 1, point_value = 1, active = true, QuizQuestionOptions = [], QuizQuestionAnswers = [new QuizQuestionAnswer { answer = "stop" }] },
        ] };
        await service.UpsertQuiz(quiz);
        // UpsertQuiz sets the id on the object it was given.
        Assert.True(quiz.id > 0);
        // another tenant's admin cannot save over it
        var (thief, thiefUser) = await Admin("quizthief@example.com");
        // An admin of another tenant upserting the same id must throw. ThrowsAnyAsync accepts any
        // exception type. The stored name and tenant must be unchanged, with a null tenant
        // compared as 0.
        await Assert.ThrowsAnyAsync<Exception>(() => thief.UpsertQuiz(new Quiz { id = quiz.id, name = "Taken", tenant_id = thiefUser.selectedTenantId, QuizQuestions = [] }));
        var kept = factory.Saved(db => db.Quizzes.Single(q => q.id == quiz.id));
        Assert.Equal(("Signals", user.selectedTenantId), (kept.name, kept.tenant_id ?? 0));

        // The OData expand loads the question images, and also the options and answers of active
        // questions only.
        const string expand = "Tenant,Course,QuizQuestions($expand=FileLink),QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions,QuizQuestionAnswers)";
        var loaded = await service.GetQuizById(expand: expand, id: quiz.id);
        var choice = loaded.QuizQuestions.Single(q => q.text == "Stop sign?");
        Assert.Equal(image, choice.FileLink.id);
        // Wave is removed and Palm added at index 2, and the answers are replaced with Palm. The
        // text question is made inactive and moved to index -1.
        choice.QuizQuestionOptions.Remove(choice.QuizQuestionOptions.Single(o => o.value == "Wave"));
        choice.QuizQuestionOptions.Add(new QuizQuestionOption { value = "Palm", index = 2 });
        choice.QuizQuestionAnswers = [new QuizQuestionAnswer { answer = "Palm" }];
        var text = loaded.QuizQuestions.Single(q => q.text == "Name it");
        text.active = false;
        text.index = -1;
        loaded.QuizQuestions = [choice, text];
        await service.UpsertQuiz(loaded);

        var again = await service.GetQuizById(expand: expand, id: quiz.id);
        // The expand filters on active, so only the choice question comes back. Its options are
        // Fist (0) and Palm (2).
        var question = Assert.Single(again.QuizQuestions);
        Assert.Equal(["Fist", "Palm"], question.QuizQuestionOptions.OrderBy(o => o.index).Select(o => o.value));
        Assert.Equal("Palm", Assert.Single(question.QuizQuestionAnswers).answer);
        Assert.Equal(2, again.passing_score);
        // Only two option rows remain in the database, so the removed Wave row is gone rather than
        // kept inactive. The deactivated text question, by contrast, is still stored as inactive.
        Assert.Equal(2, factory.Saved(db => db.QuizQuestionOptions.Count(o => o.question_id == question.id)));
        Assert.False(factory.Saved(db => db.QuizQuestions.Single(q => q.id == text.id).active));
    }

    [Fact]
    public async Task TheQuizListSearchesDeletesAndRestoresQuizzes()
    {
        var (service, user) = await Admin("library@example.com");
        // "Harness fit" has no course. "Lockout" has a course and three text questions with index
        // 0, 1, 2.
        await service.UpsertQuiz(new Quiz { name = "Harness fit", tenant_id = user.selectedTenantId, QuizQuestions = [] });
        var course = await CourseWithLessons(service, user, "Isolation");
        var steps = new[] { "Shut down", "Lock", "Test" }.Select((text, i) => new QuizQuestion { text = text, index = i, point_value = 1, active = true, tenant_id = user.selectedTenantId, question_type = QuizQuestion.QuestionType.Text, QuizQuestionOptions = [], QuizQuestionAnswers = [] }).ToList();
        await service.UpsertQuiz(new Quiz { name = "Lockout", tenant_id = user.selectedTenantId, course_id = course.id, QuizQuestions = steps });
        using var context = new PageContext(factory, "library@example.com");
        var dialogs = context.RenderFor<RadzenDialog>(user);
        var page = context.RenderFor<Quizzes>(user);
        page.WaitForAssertion(() => Assert.Contains("Lockout", page.Markup));

        // Typing into the search box filters the list, so "Lockout" must disappear.
        page.Find("input[placeholder='Search ...']").Input("Harness");
        page.WaitForAssertion(() => Assert.DoesNotContain("Lockout", page.Markup));
        // The menu item's text joins its icon name and its label, which is why it reads
        // "deleteDelete".
        PageContext.Click(page, "li", li => li.TextContent.Trim() == "deleteDelete");
        Confirm(dialogs);
        page.WaitForAssertion(() => Assert.DoesNotContain("Harness fit", page.Markup));
        // Deleting leaves the quiz row in the database as inactive.
        Assert.False(factory.Saved(db => db.Quizzes.Single(q => q.name == "Harness fit").active));

        // After the switch is clicked, the row menu offers Restore. Confirming it sets the quiz
        // active again.
        page.Find(".rz-switch").Click();
        PageContext.Click(page, "li", li => li.TextContent.Trim() == "restore_from_trashRestore");
        Confirm(dialogs);
        await Until(db => db.Quizzes.Single(q => q.name == "Harness fit"), q => q.active);

        // edited from the list, which names no course: the first question removed, the last moved up; the course stays
        page.Find("input[placeholder='Search ...']").Input("");
        // Double-clicking "Lockout" opens its edit dialog. This picks the first delete button that
        // directly follows an up-arrow button.
        PageContext.DoubleClick(page, "Lockout");
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Trim() == "delete" && b.PreviousElementSibling?.TextContent.Trim() == "arrow_drop_up").Click());
        // Two up arrows are left once a question is gone. Clicking the last one moves Test above
        // Lock.
        dialogs.WaitForAssertion(() => Assert.Equal(2, dialogs.FindAll("button").Count(b => b.TextContent.Trim() == "arrow_drop_up")));
        dialogs.FindAll("button").Where(b => b.TextContent.Trim() == "arrow_drop_up").Last().Click();
        dialogs.Find("form").Submit();
        // This waits until a question is inactive. The course stays, and the active questions are
        // reindexed to 0 and 1.
        var saved = await Until(db => db.Quizzes.Include(q => q.QuizQuestions).Single(q => q.name == "Lockout"), q => !q.QuizQuestions.All(x => x.active));
        Assert.Equal(course.id, saved.course_id);
        Assert.Equal(["Test", "Lock"], saved.QuizQuestions.Where(q => q.active).OrderBy(q => q.index).Select(q => q.text));
        Assert.Equal([0, 1], saved.QuizQuestions.Where(q => q.active).Select(q => q.index).Order());
    }

    [Fact]
    public async Task TheCourseListFindsCoursesAndDeletingOneKeepsItInactive()
    {
        var (service, user) = await Admin("catalog@example.com");
        await CourseWithLessons(service, user, "Welding");
        var old = await CourseWithLessons(service, user, "Soldering");
        using var context = new PageContext(factory, "catalog@example.com");
        var dialogs = context.Render<RadzenDialog>();
        var page = context.RenderFor<Courses>(user);
        page.WaitForAssertion(() => Assert.Contains("Soldering", page.Markup));

        page.Find("input[placeholder='Search ...']").Input("Weld");
        page.WaitForAssertion(() => Assert.DoesNotContain("Soldering", page.Markup));
        // A search with a trailing quote must match nothing, and clearing the search must bring
        // every course back.
        page.Find("input[placeholder='Search ...']").Input("Weld'");
        page.WaitForAssertion(() => Assert.DoesNotContain("Welding", page.Markup));
        page.Find("input[placeholder='Search ...']").Input("");
        page.WaitForAssertion(() => Assert.Contains("Soldering", page.Markup));
        // The button.rz-danger in the Soldering row is its delete. Confirming must hide the course
        // while its row stays inactive.
        page.WaitForAssertion(() => page.FindAll("tr").Single(r => r.TextContent.Contains("Soldering")).QuerySelector("button.rz-danger").Click());
        Confirm(dialogs);

        page.WaitForAssertion(() => Assert.DoesNotContain("Soldering", page.Markup));
        Assert.False(factory.Saved(db => db.Courses.Single(c => c.id == old.id).active));
    }
    [Fact]
    public async Task TheOlderCourseEditorsOpenTheCourseAndSaveItsDetailsAndModules()
    {
        var (service, user) = await Admin("legacy@example.com");
        var course = await CourseWithLessons(service, user, "Rigging", "Rigging");
        var overview = await Module(service, user, course.Lessons.Single().id, "Overview", 1);
        await Module(service, user, course.Lessons.Single().id, "Knots", 2);
        // The lookups and the audit values are set straight in the database. The created values
        // and a null owner are then checked after AddEditCourse saves the course again.
        factory.Saved(db =>
        {
            var row = db.Courses.Single(c => c.id == course.id);
            row.Category = new MELLETIX.Server.Models.melletix.Category { name = "Safety", tenant_id = user.selectedTenantId, created_by = "x", modified_by = "x" };
            row.InstructionType = new MELLETIX.Server.Models.melletix.InstructionType { name = "Online", tenant_id = user.selectedTenantId, created_by = "x", modified_by = "x" };
            row.Provider = new MELLETIX.Server.Models.melletix.Provider { name = "In house", tenant_id = user.selectedTenantId, created_by = "x", modified_by = "x" };
            row.Status = new MELLETIX.Server.Models.melletix.Status { name = "Live", tenant_id = user.selectedTenantId, created_by = "x", modified_by = "x" };
            (row.created, row.created_by, row.owner_id) = (new DateTime(2025, 3, 1), "founder@example.com", null);
            return db.SaveChanges();
        });
        using var context = new PageContext(factory, "legacy@example.com");
        var page = context.RenderFor<AddEditCourse>(user, p => p.Add(x => x.courseid, course.id));

        // "Save & Add Content" moves to the module step, which must list the existing modules in
        // index order before anything else is clicked.
        PageContext.Click(page, "button", b => b.TextContent.Contains("Save & Add Content"));
        page.WaitForAssertion(() => Assert.Equal(["Overview", "Knots"], page.FindAll("input[placeholder=Title]").Select(i => i.GetAttribute("value"))));
        // This waits for the save to finish before adding a module, then names the new third card
        // Slings.
        page.WaitForAssertion(() => Assert.DoesNotContain("Saving...", page.Markup));
        PageContext.Click(page, "button", b => b.TextContent.Contains("New Module"));
        page.WaitForAssertion(() => page.FindAll("input[placeholder=Title]")[2].Change("Slings"));
        // Deleting the first card removes Overview. Two cards are left, Knots and Slings.
        page.FindAll(".rz-card")[0].QuerySelectorAll("button").Single(b => b.TextContent.Trim() == "delete").Click();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".rz-card").Count));
        // The button is matched on both its label and its arrow icon. Finish then saves the
        // modules.
        PageContext.Click(page, "button", b => b.TextContent.Contains("Review & Complete") && b.TextContent.Contains("arrow_right"));
        PageContext.Click(page, "button", b => b.TextContent.Contains("Finish"));

        // This waits for three rows. Overview stays as an inactive row, and every module keeps the
        // course's one lesson.
        var modules = await Until(db => db.CourseModules.Where(m => m.Lesson.course_id == course.id).ToList(), m => m.Count == 3);
        Assert.Equal(["Knots", "Slings"], modules.Where(m => m.active).OrderBy(m => m.index).Select(m => m.title));
        Assert.False(modules.Single(m => m.id == overview.id).active);
        Assert.All(modules, m => Assert.Equal(course.Lessons.Single().id, m.lesson_id));
        // the course saved again keeps who made it, when, and its owner
        var kept = factory.Saved(db => db.Courses.Single(c => c.id == course.id));
        Assert.Equal((new DateTime(2025, 3, 1), "founder@example.com", (int?)null), (kept.created, kept.created_by, kept.owner_id));

        // EditCourse takes the course id from the query string, so navigation happens before it
        // renders.
        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo($"edit-course?id={course.id}");
        var edit = context.RenderFor<EditCourse>(user);
        // WaitForElement waits for the form to load the course before its fields are changed and
        // submitted.
        edit.WaitForElement("input[name=name]").Change("Rigging basics");
        edit.Find("input[name=link]").Change("https://example.com/rigging");
        edit.Find("form").Submit();
        await Until(db => db.Courses.Single(c => c.id == course.id), c => c.name == "Rigging basics");
    }
}
