/*
 * A dialog that walks one user through the active modules of one lesson in index order. Each
 * module is shown either as a basic module (title and media) or as a quiz form, and a completion
 * is recorded when the user presses Next. On load it fetches the lesson with the user's
 * completions, starts at the first module with no completion, fetches blob links for its media,
 * and prepares a completion and an empty quiz attempt. The fields currentModuleIndex,
 * currentModule, moduleCompletion and backCount are shared by the Back and Next handlers, the quiz
 * change handlers and the hand-built render tree.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{

    /// <summary>
    /// Hosted by DialogService, which NextModule closes once the index moves past the last module
    /// or a save throws.
    /// </summary>
    public class LessonAttemptDialog : ComponentBase
    {
        /// <summary>
        /// Key passed to GetLessonById.
        /// </summary>
        [Parameter]
        public int LessonId { get; set; }
        /// <summary>
        /// Stamped on new completions and, outside review mode, used to limit the loaded
        /// completions to this course completion.
        /// </summary>
        [Parameter]
        public int CourseCompletionId { get; set; }
        /// <summary>
        /// When true, loaded completions are not limited to CourseCompletionId, and quiz modules
        /// show a completed message instead of the form.
        /// </summary>
        [Parameter]
        public bool ReviewOnly { get; set; } = false;

        /// <summary>
        /// Its id filters the loaded completions and becomes the attempt's user_id, and its email
        /// stamps created_by and modified_by; when it is null these fall back to 0 and "".
        /// </summary>
        [CascadingParameter]
        public User CurrentUser { get; set; }

        [Inject]
        protected melletixService LmsService { get; set; }
        [Inject]
        protected DialogService DialogService { get; set; }
        [Inject]
        protected ILogger<LessonAttemptDialog> Logger { get; set; }

        /// <summary>
        /// Back steps not yet undone by Next; while it is positive, Next moves forward without
        /// saving. Example: at index 3, two Backs give index 1 with backCount 2, two Nexts return
        /// to index 3 with backCount 0 and no save, and the third Next saves.
        /// </summary>
        int backCount = 0;

        Lesson lesson;
        /// <summary>
        /// Position in lesson.Modules after the sort by index; currentModule is reassigned from it
        /// on each move.
        /// </summary>
        int currentModuleIndex = 0;
        CourseModule currentModule;

        /// <summary>
        /// Either a completion loaded for currentModule or a new unsaved one;
        /// SaveCompletionIfNoExist tells them apart by reference membership in the module's list.
        /// </summary>
        CourseModuleCompletion moduleCompletion = new();

        /// <summary>
        /// Passed as Disabled to each answer input in RenderQuestion.
        /// </summary>
        bool readMode = false;

        /// <summary>
        /// Runs on every parameter set, so each run reloads the lesson and resets the position; a
        /// failure shows an alert and logs, and the fields keep their previous values.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                await DialogService.Alert("There was an issue loading the mdoule. Please refresh the page and try again.", "Error");
                Logger.LogError(ex.ToString());
            }
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Picks the first module with no loaded completion, or index 0 if every module has one.
        /// Example: completion counts 1,1,0 give i=2; counts 1,1,1 break at i=3, which equals
        /// Count, so i becomes 0. With no modules i stays 0, currentModule is null and
        /// LoadModuleMedia returns at once.
        /// </summary>
        async Task UpdateModuleIndex()
        {
            int i = 0;
            for (; i <= lesson.Modules.Count; i++)
            {
                // The i == Count test comes first, so ElementAt is never called past the end.
                if (i == lesson.Modules.Count || lesson.Modules.ElementAt(i).CourseModuleCompletions.Count == 0)
                {
                    break;
                }
            }
            if (i == lesson.Modules.Count)
            {
                i = 0;
            }

            currentModuleIndex = i;
            currentModule = lesson?.Modules.ElementAtOrDefault(currentModuleIndex);

            await LoadModuleMedia(currentModule);
        }


        /// <summary>
        /// Reuses the first loaded completion of currentModule, otherwise builds a new one already
        /// marked complete with UTC timestamps and the module, tenant and course completion ids;
        /// nothing is saved here. It runs after loading and after a saving Next, but Back and
        /// replayed Next steps do not call it.
        /// </summary>
        void GetCompletion()
        {
            moduleCompletion = currentModule.CourseModuleCompletions.FirstOrDefault();

            if (moduleCompletion == null)
            {
                moduleCompletion = new CourseModuleCompletion { modified = DateTime.UtcNow, created = DateTime.UtcNow, created_by = CurrentUser?.email ?? "", modified_by = CurrentUser?.email ?? "", course_module_id = currentModule?.id ?? 0, tenant_id = currentModule?.tenant_id ?? 0, course_completion_id = CourseCompletionId, complete = true };
            }
        }
        /// <summary>
        /// The order matters: modules are sorted before UpdateModuleIndex picks by position, the
        /// completion is built for the module picked, and SetupQuiz attaches its attempt to that
        /// completion.
        /// </summary>
        async Task LoadData()
        {
            // OData expand query: active modules only, each with the current user's completions
            // and, outside review, only those for CourseCompletionId; plus the module file link
            // and the quiz with its active questions, their file links and options. Example: user
            // 7, CourseCompletionId 12, not review, gives "user_id eq 7 and course_completion_id
            // eq 12".
            lesson = await LmsService.GetLessonById($"Modules($filter=active eq true; $expand=CourseModuleCompletions($filter=CourseCompletion/user_id eq {CurrentUser?.id ?? 0}{(ReviewOnly ? "" : $" and course_completion_id eq {CourseCompletionId}")}),FileLink,Quiz($expand=QuizQuestions($filter=active eq true; $expand=FileLink,QuizQuestionOptions)))", LessonId);

            lesson.Modules = lesson.Modules.OrderBy(x => x.index).ToList();

            await UpdateModuleIndex();

            GetCompletion();

            SetupQuiz();
        }

        /// <summary>
        /// Returns true when the user may move on. A completion already in the module's list is not
        /// sent again. A quiz is graded by GradeQuiz and a failed auto-graded result returns false,
        /// keeping the user on the module. Other module types are created through
        /// CreateCourseModuleCompletion, and the returned object is added to the list.
        /// </summary>
        async Task<bool> SaveCompletionIfNoExist()
        {
            if (currentModule.CourseModuleCompletions.Contains(moduleCompletion))
            {
                return true;
            }
            // The choice handlers create responses carrying the QuizQuestion object and no
            // tenant_id, so each response gets its navigation property cleared and the module's
            // tenant set before the completion is sent.
            foreach (var r in moduleCompletion?.QuizAttempt?.QuizAttemptResponses ?? new List<QuizAttemptResponse>())
            {
                r.QuizQuestion = null;
                r.tenant_id = currentModule?.tenant_id ?? 0;
            }

            if (currentModule.course_module_type == CourseModule.ModuleType.Quiz)
            {
                var result = await LmsService.GradeQuiz(moduleCompletion);

                // A result that is not auto-graded counts as a pass here, whatever Passed says.
                if (result.AutoGrade && !result.Passed)
                {
                    await DialogService.Alert($"You did not score high enough to pass this quiz. Please review the material and try again.", "Message");
                    return false;
                }
                else
                {
                    await DialogService.Alert($"Course passed with a score of {result.Percentage}%", "Success");
                }

                // Adding the local object makes a later Next on this module hit the Contains check
                // and skip grading.
                currentModule.CourseModuleCompletions.Add(moduleCompletion);
                return true;
            }
            var completion = await LmsService.CreateCourseModuleCompletion(moduleCompletion);
            currentModule.CourseModuleCompletions.Add(completion);

            return true;
        }
        /// <summary>
        /// Sets content_link on the module file only while it is empty, so revisits do not fetch it
        /// again, but refetches question image links on every call. Ends with StateHasChanged so
        /// the new links render.
        /// </summary>
        async Task LoadModuleMedia(CourseModule module)
        {
            if (module == null)
            {
                return;
            }
            if (module.FileLink != null && string.IsNullOrEmpty(module.content_link))
            {
                module.content_link = await LmsService.GetBlobLinkCourseData(module.FileLink.filename_internal);
            }
            if (module.Quiz != null)
            {
                foreach (var question in module.Quiz.QuizQuestions)
                {
                    if (question.FileLink != null)
                    {
                        question.content_link = await LmsService.GetBlobLinkCourseData(question.FileLink.filename_internal);
                    }
                }
            }

            StateHasChanged();
        }


        /// <summary>
        /// Does nothing on the first module; otherwise steps back and loads media, but leaves
        /// moduleCompletion and the quiz attempt as they are.
        /// </summary>
        void BackModule()
        {
            if (currentModuleIndex == 0)
            {
                return;
            }
            backCount++;
            currentModuleIndex--;
            currentModule = lesson?.Modules.ElementAtOrDefault(currentModuleIndex);

            LoadModuleMedia(currentModule);
        }
        /// <summary>
        /// Has two paths. While backCount is positive it only steps forward and loads media.
        /// Otherwise it saves first, and on success advances, then rebuilds the completion and quiz
        /// for the new module. Moving past the last module closes the dialog. A false save leaves
        /// the index unchanged, and any exception shows an alert, closes the dialog and logs.
        /// </summary>
        async Task NextModule()
        {
            try
            {
                if (backCount > 0)
                {
                    currentModuleIndex++;
                    backCount--;
                    // If lesson is null this comparison is false, so the dialog stays open.
                    if (currentModuleIndex >= lesson?.Modules.Count)
                    {
                        DialogService.Close();
                        return;
                    }
                    currentModule = lesson?.Modules.ElementAtOrDefault(currentModuleIndex);
                    await LoadModuleMedia(currentModule);

                    return;
                }
                if (await SaveCompletionIfNoExist())
                {
                    currentModuleIndex++;
                    if (currentModuleIndex >= lesson?.Modules.Count)
                    {
                        DialogService.Close();
                        return;
                    }
                    currentModule = lesson?.Modules.ElementAtOrDefault(currentModuleIndex);
                    await LoadModuleMedia(currentModule);

                    GetCompletion();

                    SetupQuiz();
                }
            }
            catch (Exception e)
            {
                await DialogService.Alert("There was an issue saving the module progress. Refresh the page and try again", "Error");
                DialogService.Close();
                Logger.LogError(e.ToString());
            }
        }
        /// <summary>
        /// Only for quiz modules whose quiz was loaded. Replaces any attempt on moduleCompletion,
        /// including a loaded one, with a new attempt holding one empty response per loaded
        /// question.
        /// </summary>
        void SetupQuiz()
        {
            if (currentModule?.course_module_type != CourseModule.ModuleType.Quiz || currentModule.Quiz == null)
            {
                return;
            }
            MELLETIX.Server.Models.melletix.QuizAttempt attempt = new()
            {
                tenant_id = currentModule.tenant_id,
                quiz_id = currentModule.quiz_id,
                user_id = CurrentUser?.id ?? 0,
                QuizAttemptResponses = new List<QuizAttemptResponse>()
            };
            moduleCompletion.QuizAttempt = attempt;
            foreach (var question in currentModule.Quiz.QuizQuestions)
            {
                // These seeded responses give text inputs a value to bind to and make every
                // question pass the visibility test in RenderQuiz.
                var response = new QuizAttemptResponse { tenant_id = currentModule.tenant_id, quiz_question_id = question.id };
                attempt.QuizAttemptResponses.Add(response);
            }
        }

        /// <summary>
        /// Replaces all responses for the question with one per selected option; an empty selection
        /// leaves none. ToList takes a snapshot first, so Remove does not change the sequence while
        /// it is being enumerated.
        /// </summary>
        void ChoiceChangeMulti(IEnumerable<QuizQuestionOption> args, QuizQuestion question)
        {
            foreach (var r in moduleCompletion.QuizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
            {
                moduleCompletion.QuizAttempt.QuizAttemptResponses.Remove(r);
            }
            foreach (var option in args)
            {
                var response = new QuizAttemptResponse { quiz_question_id = question.id, response_value = option.value, QuizQuestion = question };
                moduleCompletion.QuizAttempt.QuizAttemptResponses.Add(response);
            }
        }
        /// <summary>
        /// Maps the stored response values back to option objects so the checkbox list shows the
        /// current selection; with no attempt it returns an empty array.
        /// </summary>
        QuizQuestionOption[] GetMultiChoice(QuizQuestion question)
        {
            var responseValues = moduleCompletion?.QuizAttempt?.QuizAttemptResponses?.Where(x => x.quiz_question_id == question.id).Select(x => x.response_value);
            if (responseValues == null)
            {
                return Array.Empty<QuizQuestionOption>();
            }
            return question.QuizQuestionOptions.Where(x => responseValues.Contains(x.value)).ToArray();
        }

        /// <summary>
        /// Returns the option whose value matches the first response for the question, or null,
        /// which the radio list shows as no selection.
        /// </summary>
        QuizQuestionOption GetSingleChoice(QuizQuestion question)
        {
            var response = moduleCompletion.QuizAttempt.QuizAttemptResponses.FirstOrDefault(x => x.quiz_question_id == question.id);

            if (response == null)
            {
                return null;
            }

            return question.QuizQuestionOptions.FirstOrDefault(x => x.value == response.response_value);
        }
        /// <summary>
        /// Same replace step as the multi-select handler, but it adds exactly one response holding
        /// the chosen option's value.
        /// </summary>
        void ChoiceChangeSingle(QuizQuestionOption args, QuizQuestion question)
        {
            foreach (var r in moduleCompletion.QuizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
            {
                moduleCompletion.QuizAttempt.QuizAttemptResponses.Remove(r);
            }
            moduleCompletion?.QuizAttempt?.QuizAttemptResponses?.Add(new QuizAttemptResponse { quiz_question_id = question.id, response_value = args.value, QuizQuestion = question });
        }

        /// <summary>
        /// Renders a card for a basic module, a quiz card or a completed message in review mode,
        /// and nothing for other types or a null module. The Back and Next row is always rendered.
        /// Sequence numbers are fixed literals so the renderer can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (currentModule?.course_module_type == CourseModule.ModuleType.Basic)
            {
                builder.OpenComponent<RadzenCard>(0);
                builder.AddComponentParameter(1, "Style", "border: 2px groove black;");
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<RadzenStack>(3);
                    cardBuilder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBasicModule);
                    cardBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (currentModule?.course_module_type == CourseModule.ModuleType.Quiz)
            {
                if (!ReviewOnly)
                {
                    builder.OpenComponent<RadzenCard>(5);
                    builder.AddComponentParameter(6, "Style", "border: 2px groove black;");
                    builder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        cardBuilder.OpenComponent<RadzenStack>(8);
                        cardBuilder.AddComponentParameter(9, "class", "course-attempt");
                        cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(stackBuilder =>
                        {
                            stackBuilder.OpenComponent<RadzenText>(11);
                            stackBuilder.AddComponentParameter(12, "Style", "user-select: none");
                            stackBuilder.AddComponentParameter(13, "TextStyle", TextStyle.Subtitle1);
                            stackBuilder.AddComponentParameter(14, "Text", currentModule?.subtitle ?? "");
                            stackBuilder.CloseComponent();
                            if (currentModule?.Quiz != null)
                            {
                                stackBuilder.OpenComponent<RadzenCard>(15);
                                stackBuilder.AddAttribute(16, "ChildContent", (RenderFragment)RenderQuiz);
                                stackBuilder.CloseComponent();
                            }
                        }));
                        cardBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(17, "<span>This quiz has been completed</span>");
                }
            }

            builder.AddMarkupContent(18, "<br>\r\n\r\n");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "style", "display: flex; justify-content: space-between");
            builder.OpenComponent<RadzenButton>(21);
            builder.AddComponentParameter(22, "Text", "Back");
            // Creating the callback with this as receiver makes the component re-render after the
            // handler finishes.
            builder.AddComponentParameter(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BackModule));
            builder.CloseComponent();
            builder.OpenComponent<RadzenButton>(24);
            builder.AddComponentParameter(25, "Text", "Next");
            builder.AddComponentParameter(26, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NextModule));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the title and subtitle, then picks the media element from the first part of
        /// FileLink.type: "image/png" gives "image" and an img, "video/mp4" gives a video, and any
        /// other value such as "application/pdf" gives an iframe. Without a file link only the
        /// header is rendered.
        /// </summary>
        void RenderBasicModule(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "Style", "margin-bottom:1rem;");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<RadzenColumn>(3);
                rowBuilder.AddComponentParameter(4, "Size", 12);
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenText>(6);
                    columnBuilder.AddComponentParameter(7, "TextStyle", TextStyle.H3);
                    columnBuilder.AddComponentParameter(8, "Text", currentModule?.title ?? "");
                    columnBuilder.CloseComponent();
                    columnBuilder.OpenComponent<RadzenText>(9);
                    columnBuilder.AddComponentParameter(10, "TextStyle", TextStyle.Subtitle1);
                    columnBuilder.AddComponentParameter(11, "Text", currentModule?.subtitle ?? "");
                    columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            if (currentModule?.FileLink == null)
            {
                return;
            }

            switch (currentModule?.FileLink.type.Split('/').FirstOrDefault())
            {
                case "image":
                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "title", currentModule?.FileLink.filename_display);
                    builder.AddAttribute(14, "style", "height:75vh; margin-top:1rem; object-fit:contain;");
                    builder.AddAttribute(15, "src", currentModule?.content_link);
                    builder.CloseElement();
                    break;
                case "video":
                    builder.OpenElement(16, "video");
                    // Together with the attributes that follow, this hides picture-in-picture,
                    // download and playback-rate controls and suppresses the context menu.
                    builder.AddAttribute(17, "disablepictureinpicture");
                    builder.AddAttribute(18, "controlsList", "nodownload noplaybackrate");
                    builder.AddAttribute(19, "controls");
                    builder.AddAttribute(20, "title", currentModule?.FileLink.filename_display);
                    builder.AddAttribute(21, "style", "height:75vh; margin-top:1rem;");
                    builder.AddAttribute(22, "oncontextmenu", "return false;");
                    builder.AddAttribute(23, "src", currentModule?.content_link);
                    builder.CloseElement();
                    break;
                default:
                    builder.OpenElement(24, "iframe");
                    builder.AddAttribute(25, "title", currentModule?.FileLink.filename_display);
                    builder.AddAttribute(26, "style", "height:75vh; margin-top:1rem; object-fit:contain; object-position:50% 50%;");
                    builder.AddAttribute(27, "src", currentModule?.content_link);
                    builder.CloseElement();
                    break;
            }
        }

        /// <summary>
        /// Renders the quiz name, then the active questions sorted by index. A question is shown if
        /// the attempt holds a response for it or it is multi-select. The second case keeps a
        /// multi-select question visible after an empty selection has removed all its responses.
        /// </summary>
        void RenderQuiz(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "Style", "margin-bottom:1rem;");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<RadzenColumn>(3);
                rowBuilder.AddComponentParameter(4, "Size", 12);
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenText>(6);
                    columnBuilder.AddComponentParameter(7, "Style", "user-select: none");
                    columnBuilder.AddComponentParameter(8, "TextStyle", TextStyle.DisplayH6);
                    columnBuilder.AddComponentParameter(9, "Text", currentModule?.Quiz.name ?? "");
                    columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            if (currentModule?.Quiz.QuizQuestions != null && currentModule?.Quiz.QuizQuestions.Count() > 0)
            {
                foreach (var question in currentModule.Quiz.QuizQuestions.Where(x => x.active).OrderBy(x => x.index))
                {
                    if (moduleCompletion?.QuizAttempt?.QuizAttemptResponses?.FirstOrDefault(x => x.quiz_question_id == question.id) != null || question.multi_select == true)
                    {
                        builder.OpenComponent<RadzenRow>(10);
                        builder.AddComponentParameter(11, "Style", "margin-bottom:2rem;");
                        builder.AddAttribute(12, "ChildContent", (RenderFragment)(questionBuilder => RenderQuestion(questionBuilder, question)));
                        builder.CloseComponent();
                    }
                }
            }
        }

        /// <summary>
        /// Renders a header numbered from the 0-based index (index 2 shows "Question 3:"), the
        /// question text and an image whose src is empty when no link was fetched. The input
        /// depends on the question type: a text box, a checkbox list or a radio list, and other
        /// types get no input.
        /// </summary>
        void RenderQuestion(RenderTreeBuilder builder, QuizQuestion question)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "Size", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<RadzenRow>(3);
                columnBuilder.AddComponentParameter(4, "Style", "margin-bottom:0.25rem;");
                columnBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<RadzenColumn>(6);
                    rowBuilder.AddComponentParameter(7, "Size", 12);
                    rowBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(innerBuilder =>
                    {
                        innerBuilder.OpenComponent<RadzenText>(9);
                        innerBuilder.AddComponentParameter(10, "Style", "user-select: none");
                        innerBuilder.AddComponentParameter(11, "Text", $"Question {question.index + 1}:");
                        innerBuilder.CloseComponent();
                        innerBuilder.OpenComponent<RadzenText>(12);
                        innerBuilder.AddComponentParameter(13, "Style", "user-select: none");
                        innerBuilder.AddComponentParameter(14, "Text", question.text ?? "");
                        innerBuilder.CloseComponent();
                        innerBuilder.OpenElement(15, "img");
                        innerBuilder.AddAttribute(16, "style", "width: 100%; height: auto");
                        innerBuilder.AddAttribute(17, "alt");
                        innerBuilder.AddAttribute(18, "src", question.content_link ?? "");
                        innerBuilder.CloseElement();
                    }));
                    rowBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();

                switch (question.question_type)
                {
                    case QuizQuestion.QuestionType.Text:
                        columnBuilder.OpenComponent<RadzenTextBox>(19);
                        columnBuilder.AddComponentParameter(20, "Disabled", readMode);
                        columnBuilder.AddComponentParameter(21, "Style", "width:100%;user-select: none");
                        // Value, ValueChanged and ValueExpression form a two-way binding;
                        // ValueChanged writes the typed text straight into the question's
                        // response, and First needs that response to exist, which SetupQuiz
                        // provides.
                        columnBuilder.AddComponentParameter(22, "Value", moduleCompletion.QuizAttempt.QuizAttemptResponses.First(x => x.quiz_question_id == question.id).response_value);
                        columnBuilder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => moduleCompletion.QuizAttempt.QuizAttemptResponses.First(x => x.quiz_question_id == question.id).response_value = value));
                        columnBuilder.AddComponentParameter(24, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => moduleCompletion.QuizAttempt.QuizAttemptResponses.First(x => x.quiz_question_id == question.id).response_value));
                        columnBuilder.CloseComponent();
                        break;
                    case QuizQuestion.QuestionType.Choice:
                        if (question.multi_select == true)
                        {
                            columnBuilder.OpenComponent<RadzenCheckBoxList<QuizQuestionOption>>(25);
                            columnBuilder.AddComponentParameter(26, "Style", "user-select: none");
                            columnBuilder.AddComponentParameter(27, "Disabled", readMode);
                            columnBuilder.AddComponentParameter(28, "Value", GetMultiChoice(question));
                            columnBuilder.AddComponentParameter(29, "Change", EventCallback.Factory.Create<IEnumerable<QuizQuestionOption>>(this, args => ChoiceChangeMulti(args, question)));
                            // The label shown is the option's value, which is also the string
                            // stored in response_value and matched by GetMultiChoice and
                            // GetSingleChoice.
                            columnBuilder.AddComponentParameter(30, "TextProperty", "value");
                            columnBuilder.AddComponentParameter(31, "Data", question.QuizQuestionOptions);
                            columnBuilder.CloseComponent();
                        }
                        else
                        {
                            columnBuilder.OpenComponent<RadzenRadioButtonList<QuizQuestionOption>>(32);
                            columnBuilder.AddComponentParameter(33, "Style", "user-select: none");
                            columnBuilder.AddComponentParameter(34, "Disabled", readMode);
                            columnBuilder.AddComponentParameter(35, "Value", GetSingleChoice(question));
                            columnBuilder.AddComponentParameter(36, "Change", EventCallback.Factory.Create<QuizQuestionOption>(this, args => ChoiceChangeSingle(args, question)));
                            columnBuilder.AddComponentParameter(37, "TextProperty", "value");
                            columnBuilder.AddComponentParameter(38, "Data", question.QuizQuestionOptions);
                            columnBuilder.CloseComponent();
                        }
                        break;
                }
            }));
            builder.CloseComponent();
        }
    }
}
