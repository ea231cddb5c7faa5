/*
 * Grades quiz attempts, records completed modules and closes course completions, always as the
 * user matched to the caller's e-mail claim. Grade and the two older forms build a fresh
 * QuizAttempt through Attempt. Attempt copies only question ids and response values, grades them
 * with Grade and IsAnswerCorrect, and adds the attempt to the context for the caller to save.
 * After saving, Grade and CreateCourseCompletion call Close. Close asks Progress whether every
 * active module of every active lesson has a complete row, then marks the completion done, decides
 * passed from required quizzes and may upload a certificate page.
 */
using System.Net;
using System.Security.Claims;
using System.Text;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.CustomModels;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    // Taking courses: quiz grading, course progress, the older full-attempt forms, and closing a completion
    // (with its certificate) once every active module of every active lesson is done.
    // The learner is always the signed-in caller, whatever user the posted objects name.
    [Authorize]
    public partial class CourseCompletionController : ControllerBase
    {
        private readonly melletixContext context;
        /// <summary>
        /// This is read only for the blob settings that Certificate needs.
        /// </summary>
        private readonly IConfiguration configuration;

        public CourseCompletionController(melletixContext context, IConfiguration configuration)
        {
            this.context = context;
            this.configuration = configuration;
        }

        // a quiz module of a lesson: the attempt is saved and graded, and the module completed unless it failed
        [HttpPost("data/QuizGrade/grade")]
        public async Task<IActionResult> Grade([FromBody] CourseModuleCompletion completion)
        {
            // Caller uses FirstAsync, so a token whose e-mail matches no user row throws instead
            // of producing a response.
            var user = await Caller();
            // A posted completion id has to belong to the caller; for example, completion 12 of
            // user 7 posted by user 9 gets 403. A zero or missing id skips the check, and the
            // module row is then saved with no completion, which Close ignores.
            if (completion?.course_completion_id > 0 && !await context.CourseCompletions.AnyAsync(c => c.id == completion.course_completion_id && c.user_id == user.id))
            {
                return Forbid();
            }
            // The attempt's tenant is its own, else the posted module's, else the quiz's.
            var (attempt, result) = await Attempt(completion?.QuizAttempt, user, completion?.tenant_id);
            if (attempt == null)
            {
                // A missing attempt or an unknown quiz id gives 400, and nothing is added to the
                // context.
                return BadRequest();
            }
            // A failed auto-graded quiz keeps its saved attempt but gets no module completion, so
            // the module stays open until a passing try. A quiz with no answer keys on any active
            // question always completes.
            if (result.Passed || !result.AutoGrade)
            {
                context.CourseModuleCompletions.Add(ModuleCompletion(completion, attempt, user));
            }
            await context.SaveChangesAsync();
            // Close runs after the save because Progress queries the database and must see the new
            // module row.
            await Close(context, configuration, completion.course_completion_id);
            // The grade goes back whether or not the module was completed.
            return Ok(result);
        }

        [HttpGet("data/CompletionProgress/CourseCompletion")]
        public async Task<IActionResult> Progress(int id)
        {
            var completion = await context.CourseCompletions.FindAsync(id);
            // An unknown id gives 404; otherwise the body is the per-lesson breakdown from the
            // static Progress.
            return completion == null ? NotFound() : Ok(await Progress(context, completion));
        }

        // the older whole-course form (AddEditCourseAttempt): every module it posts is completed, its quizzes graded
        [HttpPost("/CourseCompletions/v2")]
        public async Task<IActionResult> CreateCourseCompletion([FromBody] CourseCompletion completion)
        {
            var user = await Caller();
            // A new completion is always created. The posted id, user, completion flags and dates
            // are ignored, and the learner and the audit e-mails come from the token.
            var saved = new CourseCompletion
            {
                course_id = completion.course_id,
                user_id = user.id,
                tenant_id = completion.tenant_id,
                course_assignment_id = completion.course_assignment_id,
                time_spent = completion.time_spent,
                comments = completion.comments,
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = user.email,
                modified_by = user.email,
                CourseModuleCompletions = new List<CourseModuleCompletion>()
            };
            context.CourseCompletions.Add(saved);
            // With no modules posted, the completion stays empty, and Close closes it only when
            // the course has no active modules.
            foreach (var module in completion.CourseModuleCompletions ?? [])
            {
                // A module without a quiz gets a null attempt and still counts complete. Unlike
                // Grade, a failed quiz here still completes its module.
                var (attempt, _) = await Attempt(module.QuizAttempt, user, saved.tenant_id);
                var row = ModuleCompletion(module, attempt, user);
                // A module row without its own tenant takes the completion's.
                row.tenant_id ??= saved.tenant_id;
                saved.CourseModuleCompletions.Add(row);
            }
            // Rows added to saved's collection get the new completion's key from EF on save, even
            // though ModuleCompletion set it to null for a posted 0.
            await context.SaveChangesAsync();
            // This runs after the save so saved.id is assigned and Progress can see the module
            // rows.
            await Close(context, configuration, saved.id);
            return Ok(saved.id);
        }

        // the stand-alone quiz form (QuizAttempt): saved and graded; the answer says whether it was saved
        [HttpPost("/QuizAttempts/v2")]
        public async Task<IActionResult> CreateQuizAttempt([FromBody] QuizAttempt quizAttempt)
        {
            // The posted attempt's own tenant is also the fallback, so a null leads Attempt to the
            // quiz's tenant.
            var (attempt, _) = await Attempt(quizAttempt, await Caller(), quizAttempt?.tenant_id);
            if (attempt != null)
            {
                // Something is saved only when the quiz existed; the body is true or false
                // accordingly.
                await context.SaveChangesAsync();
            }
            return Ok(attempt != null);
        }

        private async Task<User> Caller()
        {
            var email = User.FindFirstValue("email") ?? User.FindFirstValue(ClaimTypes.Email);
            // FirstAsync throws when no user has this e-mail; a null e-mail matches no row.
            return await context.Users.FirstAsync(u => u.email == email);
        }

        /// <summary>
        /// Only the module, completion and tenant ids are taken from the posted row, and complete
        /// is always true. A completion id of 0 or below becomes null.
        /// </summary>
        private static CourseModuleCompletion ModuleCompletion(CourseModuleCompletion posted, QuizAttempt attempt, User user)
        {
            return new CourseModuleCompletion
            {
                course_module_id = posted.course_module_id,
                course_completion_id = posted.course_completion_id > 0 ? posted.course_completion_id : null,
                tenant_id = posted.tenant_id,
                complete = true,
                QuizAttempt = attempt,
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = user.email,
                modified_by = user.email
            };
        }

        // a new attempt of the caller with the posted responses, graded and added to the context (not saved)
        private async Task<(QuizAttempt, QuizGradeResult)> Attempt(QuizAttempt posted, User user, int? tenantId)
        {
            // Questions are loaded with their answer keys for grading. A null attempt or an
            // unknown quiz_id returns (null, null).
            var quiz = posted == null ? null : await context.Quizzes.Include(q => q.QuizQuestions).ThenInclude(q => q.QuizQuestionAnswers).FirstOrDefaultAsync(q => q.id == posted.quiz_id);
            if (quiz == null)
            {
                return (null, null);
            }
            var attempt = new QuizAttempt
            {
                quiz_id = quiz.id,
                user_id = user.id,
                tenant_id = posted.tenant_id ?? tenantId ?? quiz.tenant_id,
                response_datetime_utc = DateTime.UtcNow,
                QuizAttemptResponses = (posted.QuizAttemptResponses ?? []).Select(r => new QuizAttemptResponse { quiz_question_id = r.quiz_question_id, response_value = r.response_value }).ToList()
            };
            foreach (var response in attempt.QuizAttemptResponses)
            {
                response.tenant_id = attempt.tenant_id;
            }
            var result = Grade(quiz, attempt);
            // The attempt is added but not saved; each caller decides when SaveChangesAsync runs.
            context.QuizAttempts.Add(attempt);
            return (attempt, result);
        }

        // AddEditCourseAttempt.IsAnswerCorrect per active question, scored by its points; passing_score is a percentage.
        // A question left without any response gets an empty one, so the attempt keeps one row per question.
        internal static QuizGradeResult Grade(Quiz quiz, QuizAttempt attempt)
        {
            int score = 0, outOf = 0;
            // Inactive questions neither score nor count toward the total.
            foreach (var question in quiz.QuizQuestions.Where(q => q.active))
            {
                var responses = attempt.QuizAttemptResponses.Where(r => r.quiz_question_id == question.id).ToList();
                if (responses.Count == 0)
                {
                    // The padded row joins the attempt's collection, so it is saved with the
                    // attempt and marked like any other response.
                    responses.Add(new QuizAttemptResponse { quiz_question_id = question.id, tenant_id = attempt.tenant_id });
                    attempt.QuizAttemptResponses.Add(responses[0]);
                }
                var correct = IsAnswerCorrect(question, responses);
                // A multi-answer question has several response rows, and all of them get the same
                // flag.
                responses.ForEach(r => r.correct = correct);
                outOf += question.point_value;
                score += correct ? question.point_value : 0;
            }
            // Comparing without division also covers a total of zero. For example, 7 of 10 points
            // with passing_score 70 gives 700 >= 700 and passes, while 6 gives 600 and fails. A
            // null passing_score always passes.
            attempt.passed = score * 100m >= (quiz.passing_score ?? 0) * outOf;
            return new QuizGradeResult
            {
                QuizId = quiz.id,
                Passed = attempt.passed,
                AutoGrade = quiz.QuizQuestions.Any(q => q.active && q.QuizQuestionAnswers?.Count > 0),
                Percentage = outOf == 0 ? 100 : score * 100 / outOf
            };
        }

        // the responses, trimmed and lower-cased unless the question is case sensitive, are exactly its answers;
        // a question without answers counts as correct
        internal static bool IsAnswerCorrect(QuizQuestion question, IEnumerable<QuizAttemptResponse> responses)
        {
            if (question.QuizQuestionAnswers == null || question.QuizQuestionAnswers.Count == 0)
            {
                return true;
            }
            // A null case_sensitive counts as insensitive; both answers and responses are trimmed.
            Func<string, string> form = value => question.case_sensitive == true ? value.Trim() : value.Trim().ToLower();
            // Sorting makes order irrelevant while duplicates still count. Keys {a, b} match
            // responses {b, a} but not {a} or {a, a, b}; a null key compares as "".
            var answers = question.QuizQuestionAnswers.Select(a => form(a.answer ?? "")).Order();
            // Null values are dropped, so the empty padded response counts as no answer and fails
            // any question that has keys.
            var given = responses.Where(r => r.response_value != null).Select(r => form(r.response_value)).Order();
            return answers.SequenceEqual(given);
        }

        // the course's active lessons in order, each with its active modules this completion has completed
        internal static async Task<CourseCompletionProgress> Progress(melletixContext context, CourseCompletion completion)
        {
            // Lessons come in index order, and the filtered Include loads only their active
            // modules.
            var lessons = await context.Lessons.Where(l => l.course_id == completion.course_id && l.active).OrderBy(l => l.index)
                .Include(l => l.Modules.Where(m => m.active)).ToListAsync();
            // These are the module ids with a complete row for this completion. Rows for modules
            // of inactive lessons are not in lessons and are never counted.
            var done = await context.CourseModuleCompletions.Where(c => c.course_completion_id == completion.id && c.complete).Select(c => c.course_module_id).ToListAsync();
            var progress = new CourseCompletionProgress { CourseCompletionId = completion.id };
            foreach (var lesson in lessons)
            {
                // The loop goes over modules, so a module completed twice counts once.
                var completed = lesson.Modules.Where(m => done.Contains(m.id)).OrderBy(m => m.index).ToList();
                progress.LessonProgress.Add(new CourseCompletionProgress.LessonCompletionProgress
                {
                    LessonId = lesson.id,
                    LessonName = lesson.name,
                    Index = lesson.index,
                    PercentComplete = lesson.Modules.Count == 0 ? 100 : completed.Count * 100 / lesson.Modules.Count,
                    CompletedModules = completed.Select(m => new CourseCompletionProgress.CompletedModule { ModuleId = m.id, ModuleName = m.title ?? "" }).ToList()
                });
            }
            var modules = lessons.Sum(l => l.Modules.Count);
            // The overall figure counts modules, not lessons. Lessons at 1 of 1 and 1 of 3 give
            // 2*100/4 = 50, not the mean of 100 and 33.
            progress.PercentComplete = modules == 0 ? 100 : progress.LessonProgress.Sum(l => l.CompletedModules.Count) * 100 / modules;
            return progress;
        }

        // closes an open completion whose modules are all done: passed unless a quiz required to complete the course
        // failed, and with a certificate when the course generates one
        internal static async Task Close(melletixContext context, IConfiguration configuration, int? courseCompletionId)
        {
            // The includes load what passed and Certificate read: the course, the learner, and
            // each module row's attempt with its quiz.
            var completion = await context.CourseCompletions.Include(c => c.Course).Include(c => c.User)
                .Include(c => c.CourseModuleCompletions).ThenInclude(m => m.QuizAttempt).ThenInclude(a => a.Quiz)
                .FirstOrDefaultAsync(c => c.id == courseCompletionId);
            // This returns without a change for an unknown or null id, for a completion already
            // closed (so a certificate is made at most once) and for one below 100 percent.
            if (completion == null || completion.complete || (await Progress(context, completion)).PercentComplete < 100)
            {
                return;
            }
            completion.complete = true;
            completion.date_completed = DateTime.UtcNow;
            // Only attempts attached to module rows are checked. A failed attempt from Grade has
            // no module row, so here a required quiz fails the course only through
            // CreateCourseCompletion.
            completion.passed = !completion.CourseModuleCompletions.Any(m => m.QuizAttempt is { passed: false, Quiz.required_to_complete_course: true });
            if (completion.passed && completion.Course.generate_certificate)
            {
                // date_completed is already set, and the certificate page prints it.
                completion.FileLink = await Certificate(configuration, completion);
            }
            // One save writes the closed completion and, when made, the certificate's FileLink.
            await context.SaveChangesAsync();
        }

        // a plain HTML page in the course-data container, read back through blob/GetCourseDataLink
        private static async Task<FileLink> Certificate(IConfiguration configuration, CourseCompletion completion)
        {
            // The link reaches the completion through its CourseCompletion navigation and
            // completion.FileLink, with the learner as creator.
            var fileLink = new FileLink
            {
                filename_display = $"{completion.Course.name} certificate.html",
                filename_internal = Guid.NewGuid().ToString(),
                type = "text/html",
                tenant_id = completion.tenant_id,
                CourseCompletion = completion,
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = completion.User.email,
                modified_by = completion.User.email,
                active = true
            };
            // Both names are HTML-encoded; the month name in the date follows the server's current
            // culture.
            var page = $"""
                <!DOCTYPE html>
                <html><head><meta charset="utf-8"><title>Certificate</title></head>
                <body style="font-family: Georgia, serif; text-align: center; padding: 3rem; border: 12px double #2c3e50">
                <h1>Certificate of Completion</h1>
                <p>This certifies that</p>
                <h2>{WebUtility.HtmlEncode(completion.User.full_name)}</h2>
                <p>has completed the course</p>
                <h2>{WebUtility.HtmlEncode(completion.Course.name)}</h2>
                <p>on {completion.date_completed:MMMM d, yyyy}</p>
                </body></html>
                """;
            // The same configuration keys as BlobController put the page in the container that
            // GetCourseDataLink reads from.
            var container = new BlobServiceClient(configuration["BlobStorage:ConnectionString"]).GetBlobContainerClient(configuration["BlobStorage:CourseDataContainer"]);
            await container.CreateIfNotExistsAsync();
            // The blob is uploaded before Close saves, so a failed save leaves an orphaned
            // certificate blob.
            await container.GetBlobClient(fileLink.filename_internal).UploadAsync(new BinaryData(Encoding.UTF8.GetBytes(page)), new BlobUploadOptions { HttpHeaders = new BlobHttpHeaders { ContentType = fileLink.type } });
            return fileLink;
        }
    }
}
