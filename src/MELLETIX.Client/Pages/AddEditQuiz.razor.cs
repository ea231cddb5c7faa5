/*
 * Backs a Blazor dialog page that creates or edits a quiz with its questions, choice options,
 * accepted answers and one uploaded file per question. OnInitializedAsync loads an existing quiz,
 * keeps a copy as a baseline and fills each file link's display URL. The handlers then edit the
 * `questions` list and its child collections in memory only. FormSubmit writes the list back onto
 * `quiz`, saves it with one call unless `delayTransaction` is set, and returns the quiz through
 * DialogService.Close. SubmitCreate and SubmitUpdate hold a per-row path: SubmitUpdate compares
 * the edited lists against `originalQuiz` to decide which rows to update, create, delete or
 * deactivate.
 */
using Azure.Storage.Blobs;
using MELLETIX.Server.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Net;
using static MELLETIX.Server.Models.melletix.QuizQuestion;
using static MELLETIX.Server.Models.melletix.QuizQuestionOption;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Components.Route("/add-edit-quiz")]
    public partial class AddEditQuiz
    {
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

        /// <summary>
        /// Set when FormSubmit fails. The dialog then stays open so the markup can show an error.
        /// </summary>
        protected bool errorVisible;
        protected Quiz quiz;
        /// <summary>
        /// Snapshot taken right after loading. SubmitUpdate reads its questions to find options and
        /// answers the user removed, so it must not be edited.
        /// </summary>
        protected Quiz originalQuiz;
        /// <summary>
        /// Working list the UI edits. Questions removed after loading stay in it with active false
        /// and index -1, so they can be deactivated on save.
        /// </summary>
        protected List<QuizQuestion> questions;

        [Inject]
        public ILogger<AddEditQuiz> Logger { get; set; }

        [Parameter]
        public int? quizid { get; set; }

        [Parameter]
        public int? courseid { get; set; }

        /// <summary>
        /// When true, FormSubmit skips saving and only hands the edited quiz back to whoever opened
        /// the dialog.
        /// </summary>
        [Parameter]
        public bool delayTransaction { get; set; }

        protected RadzenDataList<QuizQuestion> questionListComponent;
        protected RadzenDropDownDataGrid<Course> courseGrid;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Course> courses;

        /// <summary>
        /// Points needed to pass, derived from the passing score as a percentage of the summed
        /// question points.
        /// </summary>
        protected decimal? passingPoints = 0;

        protected override async Task OnInitializedAsync()
        {
            // `passing_score` is read as a percentage, so it is divided by 100 before scaling the
            // point total.
            var pointScale = 100; //1 for point scale or 100 for percentage

            dataLoaded = false;
            quiz = new Quiz();
            quiz.required_to_complete_course = false;



            questions = new List<QuizQuestion>();
            if (quizid > 0)
            {
                // Loads every question with its file link, plus options and answers for active
                // questions, in one OData request.
                quiz = await melletixService.GetQuizById(expand: "Tenant,Course,QuizQuestions($expand=FileLink),QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions,QuizQuestionAnswers)", id: quizid.Value);
                questions = quiz.QuizQuestions.ToList();
                // Copied before any edit so SubmitUpdate has the saved state to compare against.
                originalQuiz = quiz.Copy();
                if(quiz.QuizQuestions != null && quiz.QuizQuestions.Count() > 0)
                {
                    passingPoints = ((decimal)quiz.QuizQuestions.Sum(x => x.point_value)) * (quiz.passing_score / pointScale);
                }


                // Runs after `questions` is filled, because it walks that list to set display
                // URLs.
                await LoadAllSasLinks();
            }
            if (courseid > 0)
            {
                // A course id passed in overrides the loaded quiz's course. This lets the dialog
                // be opened from a course page.
                quiz.course_id = courseid.Value;
            }
            dataLoaded = true;
        }
        protected bool dataLoaded { get; set; }

        [Microsoft.AspNetCore.Components.CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // The edited list, including deactivated questions, replaces the quiz's question
                // collection before the single upsert.
                quiz.QuizQuestions = questions;
                quiz.tenant_id = currentUser.selectedTenantId;
                // The course parameter wins when given. Otherwise the quiz keeps the course it
                // already had.
                quiz.course_id = courseid ?? quiz.course_id;
                quiz.required_to_complete_course = true;
                if (!delayTransaction)
                {
                    await melletixService.UpsertQuiz(quiz);
                }

                // Returns the quiz as the dialog result even when nothing was saved, so a caller
                // using delayTransaction can save it later.
                DialogService.Close(quiz);
            }
            catch (Exception ex)
            {
                // On failure the dialog is not closed. submittingData is still reset below because
                // the exception is caught.
                Logger.LogError(ex.ToString());
                errorVisible = true;
            }
            submittingData = false;
        }

        protected bool submittingData;

        private bool uploadingFile = false;
        /// <summary>
        /// Uploads the first chosen file straight to blob storage through a SAS URI issued by the
        /// service for this tenant and question. The question only gets its file link after the
        /// upload succeeds.
        /// </summary>
        private async Task UploadChange(UploadChangeEventArgs args, MELLETIX.Server.Models.melletix.QuizQuestion question)
        {
            var file = args.Files.FirstOrDefault();
            if (file == null)
            {
                return;
            }
            var response = await this.melletixService.RequestFileUpload(0, file.Name, currentUser.selectedTenantId, question.id);
            var client = new Azure.Storage.Blobs.BlobClient(new Uri(response.SasUri), null);
            // Caps the readable stream at 1 GiB (1024 × 1024 × 1024 bytes). Larger files fail when
            // they are read.
            using var stream = file.OpenReadStream(1024 * 1024 * 1024);
            uploadingFile = true;
            try
            {
                await client.UploadAsync(stream);

                question.FileLink = response.FileLink;
                // The SAS URI doubles as the display link, so the image can be shown without
                // reloading.
                question.content_link = response.SasUri;
            }
            finally
            {
                // Cleared in finally so the upload indicator resets even when UploadAsync throws.
                uploadingFile = false;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Deletes the stored file only after the user confirms. The question's link fields are
        /// cleared afterwards so the UI drops the image.
        /// </summary>
        private async Task RemoveImage(MELLETIX.Server.Models.melletix.QuizQuestion question)
        {
            if (question == null || question.FileLink == null)
            {
                return;
            }
            var confirmation = await DialogService.Confirm("Are you sure you want to delete this image? This cannot be undone.", "Confirm", null);
            // Confirm yields null when the dialog is dismissed without a choice, which is treated
            // the same as "No".
            if (confirmation == null || !confirmation.Value)
            {
                return;
            }
            await melletixService.DeleteFileLink(question.FileLink.id);
            question.FileLink = null;
            question.content_link = "";
            StateHasChanged();
        }


        /// <summary>
        /// Runs calls one after another, one per question that has a file, and stores each returned
        /// link in content_link for display.
        /// </summary>
        private async Task LoadAllSasLinks()
        {
            foreach (var question in questions)
            {
                if (question.FileLink != null)
                {
                    question.content_link = await LoadSasLink(question.FileLink);
                }
            }
        }
        private async Task<string> LoadSasLink(FileLink fileLink)
        {
            return await this.melletixService.GetBlobLinkCourseData(fileLink.filename_internal);
        }

        /// <summary>
        /// Creates the quiz first, because each new question needs the new quiz id. Each question
        /// row is created before its options and answers, which need the returned question id.
        /// </summary>
        protected async Task SubmitCreate()
        {
            Quiz createQuizResult = await melletixService.CreateQuiz(quiz);
            if (questions != null && questions.Count() > 0)
            {
                foreach (var question in questions)
                {
                    // A fresh object is sent so only the listed fields are posted, with the id and
                    // tenant taken from the new quiz and the current user.
                    QuizQuestion createQuestionResult = await this.melletixService.CreateQuizQuestion(new QuizQuestion()
                    {
                        index = question.index,
                        point_value = question.point_value,
                        text = question.text,
                        question_type = question.question_type,
                        quiz_id = createQuizResult.id,
                        case_sensitive = question.case_sensitive,
                        multi_select = question.multi_select,
                        tenant_id = currentUser.selectedTenantId
                    });

                    if (question.QuizQuestionOptions != null && question.QuizQuestionOptions.Count() > 0)
                    {
                        List<QuizQuestionOption> ops = question.QuizQuestionOptions?.ToList();
                        foreach (var op in ops)
                        {
                            await this.melletixService.CreateQuizQuestionOption(new QuizQuestionOption()
                            {
                                index = op.index,
                                value = op.value,
                                question_id = createQuestionResult.id,
                                tenant_id = currentUser.selectedTenantId
                            });
                        }
                    }

                    if (question.QuizQuestionAnswers != null && question.QuizQuestionAnswers.Count() > 0)
                    {
                        List<QuizQuestionAnswer> answers = question.QuizQuestionAnswers?.ToList();
                        foreach (var a in answers)
                        {
                            await this.melletixService.CreateQuizQuestionAnswer(new QuizQuestionAnswer()
                            {
                                question_id = createQuestionResult.id,
                                answer = a.answer,
                                tenant_id = currentUser.selectedTenantId
                            });
                        }
                    }

                }
            }

            // Replaces the local quiz with the server result, which carries the generated id.
            quiz = createQuizResult;

        }
        /// <summary>
        /// Saves the quiz, then handles each question. Questions with an id are updated and their
        /// children are diffed. Questions without one are created with their children. Questions no
        /// longer in the list are marked inactive.
        /// </summary>
        protected async Task SubmitUpdate()
        {
            quiz.modified = DateTime.UtcNow;
            quiz.modified_by = currentUser.email;

            await melletixService.UpdateQuiz(id: quizid.Value, quiz);

            //Update Questions
            foreach (var question in questions)
            {

                if (question.id > 0)
                {
                    // Baseline for this question. First throws if the question is not in the
                    // snapshot.
                    var originalQuestion = originalQuiz.QuizQuestions.Where(x => x.id == question.id).First();
                    await melletixService.UpdateQuizQuestion(id: question.id, question);
                    foreach (var option in question.QuizQuestionOptions)
                    {
                        // Options with an id already exist. New ones have id 0 and are created
                        // under this question.
                        if (option.id > 0)
                        {
                            await melletixService.UpdateQuizQuestionOption(id: option.id, option);
                        }
                        else
                        {
                            await melletixService.CreateQuizQuestionOption(new QuizQuestionOption()
                            {
                                index = option.index,
                                value = option.value,
                                question_id = question.id,
                                tenant_id = currentUser.selectedTenantId
                            });
                        }
                    }
                    // Options in the snapshot whose id is no longer in the edited list were
                    // removed in the UI, so they are deleted on the server.
                    var removeOptions = originalQuestion.QuizQuestionOptions?.Where(x => !question.QuizQuestionOptions.Select(y => y.id).Contains(x.id));
                    foreach (var option in removeOptions)
                    {
                        await melletixService.DeleteQuizQuestionOption(option.id);
                    }
                    foreach (var answer in question.QuizQuestionAnswers)
                    {
                        if (answer.id > 0)
                        {
                            await melletixService.UpdateQuizQuestionAnswer(id: answer.id, answer);
                        }
                        else
                        {
                            await melletixService.CreateQuizQuestionAnswer(new QuizQuestionAnswer()
                            {
                                question_id = question.id,
                                answer = answer.answer,
                                tenant_id = currentUser.selectedTenantId
                            });
                        }
                    }
                    // Same id comparison as for options. Answers dropped from the edited list are
                    // deleted.
                    var removeAnswers = originalQuestion.QuizQuestionAnswers?.Where(x => !question.QuizQuestionAnswers.Select(y => y.id).Contains(x.id));
                    foreach (var answer in removeAnswers)
                    {
                        await melletixService.DeleteQuizQuestionAnswer(answer.id);
                    }

                    // Skips the create path below, which is only for questions without an id.
                    continue;
                }

                QuizQuestion createQuestionResult = await this.melletixService.CreateQuizQuestion(new QuizQuestion()
                {
                    index = question.index,
                    point_value = question.point_value,
                    text = question.text,
                    question_type = question.question_type,
                    quiz_id = quiz.id,
                    case_sensitive = question.case_sensitive,
                    multi_select = question.multi_select,
                    tenant_id = currentUser.selectedTenantId
                });

                if (question.QuizQuestionOptions != null && question.QuizQuestionOptions.Count() > 0)
                {
                    List<QuizQuestionOption> ops = question.QuizQuestionOptions?.ToList();
                    foreach (var op in ops)
                    {
                        await this.melletixService.CreateQuizQuestionOption(new QuizQuestionOption()
                        {
                            index = op.index,
                            value = op.value,
                            question_id = createQuestionResult.id,
                            tenant_id = currentUser.selectedTenantId
                        });
                    }
                }

                if (question.QuizQuestionAnswers != null && question.QuizQuestionAnswers.Count() > 0)
                {
                    List<QuizQuestionAnswer> answers = question.QuizQuestionAnswers?.ToList();
                    foreach (var a in answers)
                    {
                        await this.melletixService.CreateQuizQuestionAnswer(new QuizQuestionAnswer()
                        {
                            question_id = createQuestionResult.id,
                            answer = a.answer,
                            tenant_id = currentUser.selectedTenantId
                        });
                    }
                }
            }
            //Delete missing Questions
            var removeQuestions = quiz.QuizQuestions.Except(questions);
            foreach (var question in removeQuestions)
            {
                // Removed questions are deactivated, not deleted, so saved data stays intact.
                question.active = false;
                await melletixService.UpdateQuizQuestion(id: question.id, question);
            }
        }
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }
        /// <summary>
        /// Appends a blank question at the end. Its index equals the list count before the add,
        /// e.g. 3 when three questions exist.
        /// </summary>
        protected async Task AddNewQuestion(MouseEventArgs args)
        {
            questions.Add(new QuizQuestion()
            {
                index = questions?.Count() ?? 0,
                point_value = 1,
                case_sensitive = false,
                multi_select = false,
                active = true,
                QuizQuestionAnswers = new List<QuizQuestionAnswer>(),
                QuizQuestionOptions = new List<QuizQuestionOption>()
            });
        }

        /// <summary>
        /// Swaps index with the previous question, e.g. moving index 2 gives the neighbour index 2
        /// and the item index 1. The list is then re-sorted so display order follows index.
        /// </summary>
        protected async Task MoveQuestionUp(MouseEventArgs args, QuizQuestion item)
        {
            if (item.index == 0)
            {
                return;
            }
            int indexValue = item.index;
            int newIndex = item.index - 1;
            questions.First(x => x.index == newIndex).index = indexValue;
            item.index = newIndex;
            questions = questions.OrderBy(x => x.index).ToList();
        }

        protected async Task MoveQuestionDown(MouseEventArgs args, QuizQuestion item)
        {
            // Only active questions are counted, because removed ones sit at index -1. Index
            // (active count − 1) is therefore the last visible position.
            if (item.index == (questions.Count(x => x.active) - 1))
            {
                return;
            }
            int indexValue = item.index;
            int newIndex = item.index + 1;
            questions.First(x => x.index == newIndex).index = indexValue;
            item.index = newIndex;
            questions = questions.OrderBy(x => x.index).ToList();
        }

        /// <summary>
        /// Renumbers the other active questions 0, 1, 2 in list order. For example, removing index
        /// 1 from 0, 1, 2 leaves 0, 1. A saved question is kept but hidden so it can be deactivated
        /// on save, and an unsaved one is dropped.
        /// </summary>
        protected async Task RemoveQuestion(MouseEventArgs args, QuizQuestion item)
        {
            int counter = 0;
            var filteredQuestions = questions.Except([item]).Where(x => x.active);
            foreach (var question in filteredQuestions)
            {
                question.index = counter;
                counter++;
            }
            if (item.id > 0)
            {
                item.index = -1;
                item.active = false;
            }
            else
            {
                questions.Remove(item);
            }
        }

        protected async Task AddNewQuestionOption(MouseEventArgs args, QuizQuestion data)
        {
            // New option goes last, with index equal to the current option count.
            data.QuizQuestionOptions.Add(new QuizQuestionOption() { index = data.QuizQuestionOptions?.Count() ?? 0 });
        }

        protected async Task RemoveQuestionOption(MouseEventArgs args, QuizQuestion data, QuizQuestionOption item)
        {
            data.QuizQuestionOptions.Remove(item);
        }

        protected async Task AddNewQuestionAnswer(MouseEventArgs args, QuizQuestion data)
        {
            data.QuizQuestionAnswers.Add(new QuizQuestionAnswer());
        }

        protected async Task RemoveQuestionAnswer(MouseEventArgs args, QuizQuestion data, QuizQuestionAnswer item)
        {
            data.QuizQuestionAnswers.Remove(item);
        }

        /// <summary>
        /// Does nothing when the type is unchanged. Switching to Choice starts with an empty option
        /// list. Switching to Text keeps existing options.
        /// </summary>
        protected async Task OnQuestionTypeChange(MELLETIX.Server.Models.melletix.QuizQuestion.QuestionType args, QuizQuestion data)
        {
            if(data.question_type == args)
            {
                return;
            }
            switch (args)
            {
                case QuestionType.Text:
                    break;
                case QuestionType.Choice:
                    data.QuizQuestionOptions = new List<QuizQuestionOption>();
                    break;

            }
        }

        /// <summary>
        /// Keeps answers in step with an option's "correct" checkbox. Checking adds an answer
        /// holding the option's text. Unchecking removes every answer with that text, so duplicate
        /// answers for one value all go.
        /// </summary>
        protected async Task updateCorrectAnswer(bool args, QuizQuestion data, QuizQuestionOption item)
        {
            if (args)
            {
                data.QuizQuestionAnswers.Add(new QuizQuestionAnswer() { answer = item.value });
            }
            else
            {
                var removeAnswers = data.QuizQuestionAnswers.Where(x => x.answer == item.value);
                data.QuizQuestionAnswers = data.QuizQuestionAnswers.Where(x => !removeAnswers.Contains(x)).ToList();
            }
        }

        /// <summary>
        /// Ignores the grid's load arguments and always fetches every course for the user's
        /// selected tenant.
        /// </summary>
        protected async Task LoadCourses(LoadDataArgs args)
        {
            var result = await melletixService.GetCourses(filter: $"tenant_id eq {currentUser.selectedTenantId}", expand: null, select: null);
            courses = result.Value.AsODataEnumerable();
        }

        protected async Task passingScoreChange(decimal newScore)
        {
            quiz.passing_score = newScore;
            // Recomputed from the new score and the current points. For example, a score of 70
            // with questions worth 2, 3 and 5 gives 0.7 × 10 = 7 points.
            passingPoints = (newScore / 100) * ((decimal)questions.Sum(x => x.point_value));
        }
    }
}
