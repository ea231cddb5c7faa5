/*
 * Runs one user's attempt at a course as a Blazor dialog page. On load, it either fetches an
 * existing course completion or builds a new unsaved one from the course. A new one gets one
 * module completion per module, and each quiz module gets a quiz attempt with one blank response
 * per question. The choice handlers rewrite the in-memory responses for a question, and FormSubmit
 * reads that same courseCompletion graph once the user confirms. A new completion is posted in a
 * single call. An existing one gets a module completion and quiz attempt per module, scored
 * through IsAnswerCorrect, then is marked complete or passed and may open a certificate. openedAt,
 * set on load, feeds the time added on submit.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/addedit-course-attempt")]
    public partial class AddEditCourseAttempt
    {
        /// <summary>
        /// Set only when FormSubmit throws; nothing here clears it, so it stays true for the life
        /// of the component.
        /// </summary>
        protected bool errorVisible;
        [Parameter(CaptureUnmatchedValues = false)]
        public bool? readMode { get; set; } = false;
        [Inject]
        protected IJSRuntime JSRuntime { get; set; }
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected DialogService DialogService { get; set; }
        [Inject]
        protected TooltipService TooltipService { get; set; }
        [Inject]
        protected ContextMenuService ContextMenuService { get; set; }
        [Inject]
        protected NotificationService NotificationService { get; set; }
        [Inject]
        public melletixService melletixService { get; set; }
        [Inject]
        public GlobalsService globals { get; set; }
        [Inject]
        public ILogger<AddEditCourseAttempt> Logger { get; set; }
        [CascadingParameter]
        public User currentUser { get; set; }
        /// <summary>
        /// When positive, the page reopens that stored completion and courseid is ignored;
        /// otherwise a fresh attempt is built for courseid.
        /// </summary>
        [Parameter]
        public int? coursecompletionid { get; set; }
        [Parameter]
        [SupplyParameterFromQuery]
        public int courseid { get; set; }
        /// <summary>
        /// Copied onto a newly built completion only; the reload path takes whatever assignment the
        /// stored completion already has.
        /// </summary>
        [Parameter]
        public int? courseassignmentid { get; set; }
                /// <summary>
                /// Root of the object graph edited by the choice handlers and read by FormSubmit;
                /// both branches of OnInitializedAsync must leave Course.CourseModules filled,
                /// because the link loop and the submit loop walk it.
                /// </summary>
                protected CourseCompletion courseCompletion;
        protected Course course;

        /// <summary>
        /// Reset in OnInitializedAsync, so the minutes added on submit run from page load rather
        /// than from object construction.
        /// </summary>
        protected DateTime openedAt = DateTime.UtcNow;

        protected override async Task OnInitializedAsync()
        {
            openedAt = DateTime.UtcNow;

            if(coursecompletionid != null && coursecompletionid > 0)
            {
                courseCompletion = await melletixService.GetCourseCompletionById(expand: "Tenant,CourseModuleCompletions($expand=CourseModule($expand=Quiz),QuizAttempt($expand=QuizAttemptResponses,Quiz($expand=QuizQuestions($filter=active eq true;$expand=QuizQuestionAnswers)))),Course($expand=Lessons($filter=active eq true;$expand=Modules($filter=active eq true;$expand=FileLink,Quiz($expand=QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions,QuizQuestionAnswers)))),Quizzes),User,CourseAssignment,FileLink", coursecompletionid.Value);
                // CourseModules is assigned here because the rest of the page reads modules from
                // this collection, not from Lessons directly.
                courseCompletion.Course.CourseModules = AddEditCourse.ModulesOf(courseCompletion.Course);
            }
            else
            {
                course = await melletixService.GetCourseById(expand: "Tenant,Category,InstructionType,Status,Provider,FileLinks,GroupDefaultAssignments,Lessons($filter=active eq true;$expand=Modules($filter=active eq true;$expand=FileLink,Quiz($expand=QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions,QuizQuestionAnswers)))),Quizzes", courseid);
                course.CourseModules = AddEditCourse.ModulesOf(course);

                // Nothing is saved yet; id stays at its default, which is what sends FormSubmit
                // down its create-in-one-call branch.
                courseCompletion = new()
                {
                    Course = course,
                    course_id = course.id,
                    user_id = currentUser.id,
                    course_assignment_id = courseassignmentid,
                    tenant_id = currentUser.selectedTenantId
                };

                List<CourseModuleCompletion> modulesCompletion = new List<CourseModuleCompletion>();

                foreach(CourseModule module in course.CourseModules)
                {
                    CourseModuleCompletion courseModuleCompletion = new()
                    {
                        tenant_id = currentUser.selectedTenantId,
                        course_module_id = module.id,
                        CourseModule = module,
                        complete = false,
                    };

                    // Only quiz modules get an attempt; the rest keep a null QuizAttempt, which
                    // FormSubmit uses to skip scoring.
                    if (module.quiz_id != null)
                    {
                        MELLETIX.Server.Models.melletix.QuizAttempt quizAttempt = new()
                        {
                            quiz_id = module.quiz_id.Value,
                            Quiz = module.Quiz,
                            user_id = currentUser.id
                        };

                        List<QuizAttemptResponse> quizAttemptResponses = new List<QuizAttemptResponse>();

                        // Seeds one response per active question with a null value;
                        // IsAnswerCorrect filters null values out, so an untouched question counts
                        // as unanswered.
                        foreach (QuizQuestion question in module.Quiz.QuizQuestions)
                        {
                            QuizAttemptResponse quizAttemptResponse = new()
                            {
                                quiz_question_id = question.id,
                                correct = false,
                                QuizQuestion = question
                            };
                            quizAttemptResponses.Add(quizAttemptResponse);
                        }

                        quizAttempt.QuizAttemptResponses = quizAttemptResponses; 

                        courseModuleCompletion.QuizAttempt = quizAttempt;
                    }
                    modulesCompletion.Add(courseModuleCompletion);
                }
                courseCompletion.CourseModuleCompletions = modulesCompletion;
            }


            // Fetched one at a time; each module needs FileLink loaded, which both expand strings
            // request under Modules.
            foreach(CourseModule module in courseCompletion.Course.CourseModules.Where(x => x.file_link_id != null))
            {
                module.content_link = await melletixService.GetBlobLinkCourseData(module.FileLink.filename_internal);
            }

        }

        protected async System.Threading.Tasks.Task FormSubmit()
        {
            if (await DialogService.Confirm("Are you sure you are done taking this course? You will NOT be able to modify any responses.", "Submit Course Attempt", new ConfirmOptions() { OkButtonText = "Submit", CancelButtonText = "Cancel" }) == true)
            {
                // Shows the busy state while the requests below run; it is cleared after the try
                // block, including after a caught error.
                submittingData = true;
                try
                {
                    TimeSpan timeSpent = DateTime.UtcNow - openedAt;
                    // Adds to any time already stored, in minutes; for example, 90 seconds open
                    // adds 1.5.
                    courseCompletion.time_spent = (courseCompletion.time_spent ?? 0) + (decimal)timeSpent.TotalMinutes;

                    // submit course completion
                    courseCompletion.modified = DateTime.UtcNow;
                    courseCompletion.modified_by = currentUser.email;
                    // A completion with no id has never been saved: the whole in-memory graph,
                    // including module completions and quiz attempts, goes to one create call,
                    // none of the scoring below runs, and the dialog closes with null.
                    if (courseCompletion.id <= 0)
                    {
                        courseCompletion.created = DateTime.UtcNow;
                        courseCompletion.created_by = currentUser.email;
                        courseCompletion.tenant_id = currentUser.selectedTenantId;

                        await melletixService.CreateCourseCompletionv2(courseCompletion);

                        DialogService.Close(null);
                        return;
                    }

                    var course = await melletixService.GetCourseCompletionById(expand: "Course,CourseModuleCompletions($expand=CourseModule($select=quiz_id;$expand=Quiz($select=id,passing_score,required_to_complete_course)))", id: courseCompletion.id);

                    bool isPassed = true;

                    List<CourseModuleCompletion> courseModuleCompletions = new();

                    // submit module responses and completions
                    foreach (CourseModuleCompletion courseModuleCompletion in courseCompletion.CourseModuleCompletions)
                    {
                        CourseModuleCompletion completion = new CourseModuleCompletion()
                        {
                            created = DateTime.UtcNow,
                            modified = DateTime.UtcNow,
                            created_by = currentUser.email,
                            modified_by = currentUser.email,
                            tenant_id = currentUser.selectedTenantId,
                            course_completion_id = courseCompletion.id,
                            course_module_id = courseModuleCompletion.course_module_id,
                            complete = true
                        };

                        if (courseModuleCompletion.QuizAttempt != null)
                        {
                            bool isQuizPassed = false;
                            // submit quiz attempt if quiz attached
                            MELLETIX.Server.Models.melletix.QuizAttempt quizAttempt = new MELLETIX.Server.Models.melletix.QuizAttempt()
                            {
                                quiz_id = courseModuleCompletion.CourseModule.quiz_id.Value,
                                user_id = currentUser.id,
                                response_datetime_utc = DateTime.UtcNow,
                                tenant_id = currentUser.selectedTenantId,
                            };


                            // The attempt is created first because its server-assigned id is
                            // needed on the completion row and on every response.
                            quizAttempt = await melletixService.CreateQuizAttempt(quizAttempt);
                            completion.quiz_attempt_id = quizAttempt.id;


                            // submit quiz attempt responses
                            int score = 0;
                            int outOf = 0;
                            
                            // Every response is stored with its own correctness flag; for a
                            // multi-choice question, each picked option is scored against the
                            // whole question, so all picks share one result.
                            foreach (QuizAttemptResponse quizAttemptResponse in courseModuleCompletion.QuizAttempt.QuizAttemptResponses)
                            {
                                QuizAttemptResponse response = new()
                                {
                                    quiz_attempt_id = quizAttempt.id,
                                    quiz_question_id = quizAttemptResponse.quiz_question_id,
                                    response_value = quizAttemptResponse.response_value,
                                };
                                response.correct = await IsAnswerCorrect(quizAttemptResponse, courseModuleCompletion.QuizAttempt);

                                response.tenant_id = currentUser.selectedTenantId;

                                await melletixService.CreateQuizAttemptResponse(response);
                            }

                            // each question scores its points once, however many options were picked, or none
                            foreach (QuizQuestion question in courseModuleCompletion.QuizAttempt.Quiz.QuizQuestions)
                            {
                                outOf += question.point_value;
                                // A blank response carrying only the question id is enough, since
                                // IsAnswerCorrect uses just that id and then compares all of the
                                // attempt's responses to that question.
                                if (await IsAnswerCorrect(new QuizAttemptResponse() { quiz_question_id = question.id }, courseModuleCompletion.QuizAttempt))
                                {
                                    score += question.point_value;
                                }
                            }

                            // Compares percentages without dividing: with 7 of 10 points and a
                            // passing score of 70, 700 >= 700 passes. With outOf at zero and a
                            // non-null passing score, both sides are zero and the quiz passes.
                            if ((decimal)score * 100 >= courseModuleCompletion.CourseModule.Quiz.passing_score * outOf)
                            {
                                isQuizPassed = true;
                            }

                            // Failing a quiz that is not required still lets the course count as
                            // passed.
                            if(courseModuleCompletion.CourseModule.Quiz.required_to_complete_course == true && isQuizPassed == false)
                            {
                                isPassed = false;
                            }
                        }

                        courseModuleCompletions.Add(await melletixService.CreateCourseModuleCompletion(completion));
                    }

                    // Every row sent above has complete set to true, so this holds unless the
                    // server returns one set to false. An empty list also passes, so a course with
                    // no modules is marked complete.
                    if (!courseModuleCompletions?.Select(x => x.complete).Contains(false) ?? false)
                    {
                        courseCompletion.complete = true;
                        courseCompletion.date_completed = DateTime.UtcNow;

                        // passed is only ever set to true here, never cleared.
                        if (isPassed)
                        {
                            courseCompletion.passed = true;
                        }

                        await melletixService.UpdateCourseCompletion(courseCompletion.id, courseCompletion);

                        // Awaited, so this dialog stays open under the certificate until that one
                        // closes.
                        if (isPassed && this.courseCompletion.Course.generate_certificate)
                        {
                            await DialogService.OpenAsync<Certificate>("Congratulations",
                                new Dictionary<string, object>() { { "coursecompletionid", courseCompletion.id} },
                                new DialogOptions() { Width = globals.dialogueWidth });
                        }
                    }

                    // Only reached when nothing threw; on an exception the dialog stays open and
                    // shows the error state.
                    DialogService.Close(courseCompletion);
                }
                catch (System.Exception ex)
                {
                    Logger.LogError(ex.ToString());
                    errorVisible = true;
                }
                submittingData = false;
            }
        }
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close();
        }

        protected bool submittingData = false;
        
        /// <summary>
        /// The response argument contributes only its question id. The result comes from all of the
        /// attempt's non-null responses to that question, compared as a whole against the answer
        /// key.
        /// </summary>
        protected async Task<bool> IsAnswerCorrect(QuizAttemptResponse response, MELLETIX.Server.Models.melletix.QuizAttempt quizAttempt)
        {
            // First throws when the question is missing from the attempt's quiz, which ends a
            // submit in the catch block.
            var question = quizAttempt.Quiz.QuizQuestions.Where(x =>  x.id == response.quiz_question_id).First();

            // ensure question has any answers
            if (question.QuizQuestionAnswers == null || question.QuizQuestionAnswers.Count() == 0)
            {
                // A question with no answer key counts as correct whatever was picked, including
                // nothing.
                return true;
            }

            // get answers, lower-cased unless the question is case sensitive

            var answers = question.QuizQuestionAnswers.Select(x => question.case_sensitive == true ? x.answer.Trim() : x.answer.Trim().ToLower()).Order().ToList();

            // get responses, lower-cased unless the question is case sensitive

            var attempts = quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id && x.response_value != null).Select(x => question.case_sensitive == true ? x.response_value.Trim() : x.response_value.Trim().ToLower()).Order().ToList();

            // Both lists are trimmed, case-folded unless case_sensitive, and sorted, so order does
            // not matter but count does. For example, keys "B" and "a" match picks " A" and "b",
            // while an extra or missing pick fails.
            return answers.SequenceEqual(attempts);
        }

        /// <summary>
        /// Replaces every earlier response to the question with one response per selected option,
        /// and the list is copied before removal so the collection is not changed mid-enumeration.
        /// An empty selection leaves no response, which scores as wrong unless the question has no
        /// answer key.
        /// </summary>
        protected void ChoiceChangeMulti(IEnumerable<QuizQuestionOption> args, QuizQuestion question, MELLETIX.Server.Models.melletix.QuizAttempt quizAttempt)
        {
            foreach (QuizAttemptResponse remove in quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
            {
                quizAttempt.QuizAttemptResponses.Remove(remove);
            }

            foreach (var response in args.Select(x => new QuizAttemptResponse() { quiz_question_id = question.id, response_value = x.value, QuizQuestion = question }))
            {
                quizAttempt.QuizAttemptResponses.Add(response);
            }
        }

        /// <summary>
        /// The single-choice form of the same replacement, which leaves exactly one response,
        /// holding the chosen option's value.
        /// </summary>
        protected void ChoiceChangeSingle(QuizQuestionOption args, QuizQuestion question, MELLETIX.Server.Models.melletix.QuizAttempt quizAttempt)
        {
            foreach (QuizAttemptResponse remove in quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
            {
                quizAttempt.QuizAttemptResponses.Remove(remove);
            }

            quizAttempt.QuizAttemptResponses.Add(new QuizAttemptResponse() { quiz_question_id = question.id, response_value = args.value, QuizQuestion = question });
        }
    }
}
