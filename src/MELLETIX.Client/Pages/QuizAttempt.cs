/*
 * Renders a page for taking one quiz and sends the answers as a new attempt. OnParametersSetAsync
 * loads the quiz with its questions, options and answers, and seeds one empty response per
 * question into quizAttempt. The render tree shows skeleton placeholders until dataLoaded is true,
 * then a text box or a choice list per active question. Edits flow back into
 * quizAttempt.QuizAttemptResponses through the ValueChanged callback and the two ChoiceChange
 * methods. FormSubmit stamps the quiz, user and UTC time on the attempt and saves it through
 * melletixService, showing a full-screen "Saving..." overlay while the call runs.
 */
namespace MELLETIX.Client.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.JSInterop;
    using Microsoft.Extensions.Logging;
    using Microsoft.AspNetCore.Authorization;
    using MELLETIX.Server.Models;
    using MELLETIX.Server.Models.melletix;
    using Microsoft.AspNetCore.Components.Web;
    using System.Text.Json;

    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [Microsoft.AspNetCore.Components.RouteAttribute("/quiz-attempt")]
    public partial class QuizAttempt : ComponentBase
    {
        /// <summary>
        /// The sequence numbers passed to the builder are fixed constants so Blazor's diff can
        /// match each frame between renders; inside the question loop the same numbers repeat for
        /// every question, which the diff accepts.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((title) => {
                title.AddContent(2, "Quiz Attempt");
            }
            ));
            builder.CloseComponent();
 // The overlay is fixed to the whole viewport at z-index 99, so it covers the form and blocks
 // clicks for as long as FormSubmit keeps submittingData true.
 if (submittingData)
{

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
            builder.OpenComponent<Radzen.Blazor.RadzenProgressBarCircular>(5);
            builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
            builder.AddComponentParameter(7, "Size", Radzen.ProgressBarCircularSize.Large);
            builder.AddComponentParameter(8, "ProgressBarStyle", Radzen.ProgressBarStyle.Primary);
            builder.AddComponentParameter(9, "Value", 100.0);
            builder.AddComponentParameter(10, "ShowValue", true);
            builder.AddComponentParameter(11, "Mode", Radzen.ProgressBarMode.Indeterminate);
            builder.AddAttribute(12, "Template", (Microsoft.AspNetCore.Components.RenderFragment)((template) => {
                template.AddContent(13, "Saving...");
            }
            ));
            builder.CloseComponent();
            builder.CloseElement();
}

            builder.OpenComponent<Radzen.Blazor.RadzenStack>(14);
            builder.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((stack) => {
                stack.OpenComponent<Radzen.Blazor.RadzenTemplateForm<MELLETIX.Server.Models.melletix.QuizAttempt>>(16);
                stack.AddComponentParameter(17, "Data", quizAttempt);
                // quizAttempt is created in its initializer, so the form is visible from the first
                // render, and the dataLoaded branch below decides whether it holds skeletons or
                // questions.
                stack.AddComponentParameter(18, "Visible", quizAttempt != null);
                // The form's Submit event fires when the Save button, declared as a submit button,
                // is pressed; the callback ignores the attempt argument and reads quizAttempt
                // directly.
                stack.AddComponentParameter(19, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.QuizAttempt>(this, FormSubmit));
                stack.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (form) => {
                     // Until OnParametersSetAsync finishes, quiz is still null, so this branch
                     // must draw only placeholders; the else branch dereferences quiz and would
                     // fail before loading.
                     if (!dataLoaded)
                    {

                    form.OpenComponent<Radzen.Blazor.RadzenRow>(21);
                    form.AddComponentParameter(22, "Style", "height:60px;");
                    form.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((row) => {
                        row.OpenComponent<Radzen.Blazor.RadzenColumn>(24);
                        row.AddComponentParameter(25, "Size", 8);
                        row.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((column) => {
                            column.AddMarkupContent(27, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        row.CloseComponent();
                        row.AddMarkupContent(28, "\r\n                ");
                        row.OpenComponent<Radzen.Blazor.RadzenColumn>(29);
                        row.AddComponentParameter(30, "Size", 2);
                        row.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((column) => {
                            column.AddMarkupContent(32, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        row.CloseComponent();
                        row.AddMarkupContent(33, "\r\n                ");
                        row.OpenComponent<Radzen.Blazor.RadzenColumn>(34);
                        row.AddComponentParameter(35, "Size", 2);
                        row.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((column) => {
                            column.AddMarkupContent(37, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        row.CloseComponent();
                    }
                    ));
                    form.CloseComponent();
                    form.AddMarkupContent(38, "\r\n            ");
                    form.OpenComponent<Radzen.Blazor.RadzenRow>(39);
                    form.AddComponentParameter(40, "Style", "height:500px;");
                    form.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((row) => {
                        row.OpenComponent<Radzen.Blazor.RadzenColumn>(42);
                        row.AddComponentParameter(43, "Style", "height:100%");
                        row.AddComponentParameter(44, "Size", 12);
                        row.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((column) => {
                            column.AddMarkupContent(46, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        row.CloseComponent();
                    }
                    ));
                    form.CloseComponent();
                    }
                    else
                    {

                    form.OpenComponent<Radzen.Blazor.RadzenRow>(47);
                    form.AddComponentParameter(48, "Style", "margin-bottom:1rem;");
                    form.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((row) => {
                        row.OpenComponent<Radzen.Blazor.RadzenColumn>(50);
                        row.AddComponentParameter(51, "Size", 12);
                        row.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((column) => {
                            column.OpenComponent<Radzen.Blazor.RadzenText>(53);
                            // A null quiz name is shown as an empty string instead of passing null
                            // to the text component.
                            column.AddComponentParameter(54, "Text", quiz.name ?? "");
                            column.CloseComponent();
                        }
                        ));
                        row.CloseComponent();
                    }
                    ));
                    form.CloseComponent();
                     // Only active questions are shown, while the seeded responses cover every
                     // question the service returned.
                     foreach (var question in quiz.QuizQuestions.Where(x => x.active))
                    {

                    form.OpenComponent<Radzen.Blazor.RadzenRow>(55);
                    form.AddComponentParameter(56, "Style", "margin-bottom:2rem;");
                    form.AddAttribute(57, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((row) => {
                        row.OpenComponent<Radzen.Blazor.RadzenColumn>(58);
                        row.AddComponentParameter(59, "Size", 12);
                        row.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((column) => {
                            column.OpenComponent<Radzen.Blazor.RadzenRow>(61);
                            column.AddComponentParameter(62, "Style", "margin-bottom:0.25rem;");
                            column.AddAttribute(63, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((headerRow) => {
                                headerRow.OpenComponent<Radzen.Blazor.RadzenColumn>(64);
                                headerRow.AddComponentParameter(65, "Size", 12);
                                headerRow.AddAttribute(66, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((headerColumn) => {
                                    headerColumn.OpenComponent<Radzen.Blazor.RadzenText>(67);
                                    // index is zero-based in the data, so a question with index 0
                                    // is labelled "Question 1:".
                                    headerColumn.AddComponentParameter(68, "Text", $"Question {question.index + 1}:");
                                    headerColumn.CloseComponent();
                                    headerColumn.AddMarkupContent(69, "\r\n                                ");
                                    headerColumn.OpenComponent<Radzen.Blazor.RadzenText>(70);
                                    headerColumn.AddComponentParameter(71, "Text", question.text ?? "");
                                    headerColumn.CloseComponent();
                                }
                                ));
                                headerRow.CloseComponent();
                            }
                            ));
                            column.CloseComponent();
                                 // Question types other than Text and Choice match no case and get
                                 // only their header, with no input.
                                 switch (question.question_type)
                                {
                                    case QuizQuestion.QuestionType.Text:
                                        

                    column.OpenComponent<Radzen.Blazor.RadzenTextBox>(72);
                    column.AddComponentParameter(73, "Style", "width:100%");
                    // First() relies on OnParametersSetAsync having seeded exactly one response
                    // per question; text questions are never touched by the ChoiceChange methods,
                    // so that response stays in the list.
                    column.AddComponentParameter(74, "Value", quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).First().response_value);
                    // Typing writes straight into the seeded response object for this question, so
                    // no separate state has to be copied into the attempt at submit time.
                    column.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<string>(this, value => quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).First().response_value = value));
                    // The expression names the bound property for the edit context, so the text
                    // box can be tracked as a form field.
                    column.AddComponentParameter(76, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.String>>)(() => quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).First().response_value));
                    column.CloseComponent();
                                        break;
                                    case QuizQuestion.QuestionType.Choice:
                                        // multi_select is compared with true, so a null value
                                        // falls through to the single-choice radio list.
                                        if (question.multi_select == true)
                                        {

                    column.OpenComponent<Radzen.Blazor.RadzenCheckBoxList<MELLETIX.Server.Models.melletix.QuizQuestionOption>>(77);
                    // Each change passes the full current selection, which ChoiceChangeMulti uses
                    // to replace this question's responses.
                    column.AddComponentParameter(78, "Change", EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<MELLETIX.Server.Models.melletix.QuizQuestionOption>>(this, args => ChoiceChangeMulti(args, question)));
                    // TextProperty makes each option display its value property, which is also the
                    // text stored as response_value.
                    column.AddComponentParameter(79, "TextProperty", "value");
                    column.AddComponentParameter(80, "Data", question.QuizQuestionOptions);
                    column.CloseComponent();
                                        }
                                        else
                                        {

                    column.OpenComponent<Radzen.Blazor.RadzenRadioButtonList<MELLETIX.Server.Models.melletix.QuizQuestionOption>>(81);
                    // The radio list passes the one chosen option, and ChoiceChangeSingle swaps it
                    // in as this question's only response.
                    column.AddComponentParameter(82, "Change", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.QuizQuestionOption>(this, args => ChoiceChangeSingle(args, question)));
                    column.AddComponentParameter(83, "TextProperty", "value");
                    column.AddComponentParameter(84, "Data", question.QuizQuestionOptions);
                    column.CloseComponent();
                                        }
                                        break;
                                }

                        }
                        ));
                        row.CloseComponent();
                    }
                    ));
                    form.CloseComponent();
                    }
                    }

                    form.OpenComponent<Radzen.Blazor.RadzenStack>(85);
                    form.AddComponentParameter(86, "Orientation", Radzen.Orientation.Horizontal);
                    form.AddComponentParameter(87, "AlignItems", Radzen.AlignItems.Center);
                    form.AddComponentParameter(88, "JustifyContent", Radzen.JustifyContent.End);
                    form.AddComponentParameter(89, "Gap", "0.5rem");
                    form.AddAttribute(90, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((buttons) => {
                        buttons.OpenComponent<Radzen.Blazor.RadzenButton>(91);
                        buttons.AddComponentParameter(92, "ButtonStyle", Radzen.ButtonStyle.Primary);
                        // Being a submit button, Save triggers the template form's Submit
                        // callback, FormSubmit, instead of a Click handler.
                        buttons.AddComponentParameter(93, "ButtonType", Radzen.ButtonType.Submit);
                        buttons.AddComponentParameter(94, "Icon", "save");
                        buttons.AddComponentParameter(95, "Text", "Save");
                        buttons.AddComponentParameter(96, "Variant", Radzen.Variant.Flat);
                        buttons.CloseComponent();
                        buttons.AddMarkupContent(97, "\r\n            ");
                        buttons.OpenComponent<Radzen.Blazor.RadzenButton>(98);
                        buttons.AddComponentParameter(99, "ButtonStyle", Radzen.ButtonStyle.Light);
                        buttons.AddComponentParameter(100, "Text", "Cancel");
                        buttons.AddComponentParameter(101, "Variant", Radzen.Variant.Flat);
                        // Cancel closes the dialog without saving, so any responses entered are
                        // dropped with the component.
                        buttons.AddComponentParameter(102, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelButtonClick));
                        buttons.CloseComponent();
                    }
                    ));
                    form.CloseComponent();
                }
                ));
                stack.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }
       
    /// <summary>
    /// Supplied from an ancestor; loading is skipped while it is null, and FormSubmit reads its id
    /// for the attempt.
    /// </summary>
    [CascadingParameter]
    public User currentUser { get; set; }

    [Inject]
    protected IJSRuntime JSRuntime { get; set; }
    [Inject]
    protected NavigationManager NavigationManager { get; set; }
    [Inject]
    protected Radzen.DialogService DialogService { get; set; }
    [Inject]
    protected Radzen.TooltipService TooltipService { get; set; }
    [Inject]
    protected Radzen.ContextMenuService ContextMenuService { get; set; }
    [Inject]
    protected Radzen.NotificationService NotificationService { get; set; }
    [Inject]
    public melletixService melletixService { get; set; }
    [Inject]
    protected GlobalsService globals { get; set; }
    [Inject]
    protected Microsoft.Extensions.Logging.ILogger<QuizAttempt> Logger { get; set; }

    protected string search = "";
    protected int count;
    /// <summary>
    /// Set by FormSubmit around the save call; the render tree shows the overlay while it is true.
    /// </summary>
    protected bool submittingData = false;

    /// <summary>
    /// Starts false, so the first render shows skeletons; OnParametersSetAsync sets it false again
    /// before each reload.
    /// </summary>
    protected bool dataLoaded { get; set; }

    /// <summary>
    /// The route has no segment for this value, so it must be supplied by whatever renders the
    /// component; values of 0 or below skip loading.
    /// </summary>
    [Parameter]
    public int quizid { get; set; }

    /// <summary>
    /// Holds the attempt being built; only its response list is filled during editing, and the
    /// remaining fields are set in FormSubmit.
    /// </summary>
    protected Server.Models.melletix.QuizAttempt quizAttempt { get; set; } = new Server.Models.melletix.QuizAttempt();

    protected Server.Models.melletix.Quiz quiz { get; set; }

    /// <summary>
    /// Runs on every parameter change, so each reload replaces the response list and discards
    /// earlier input.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (currentUser != null)
        {
            if (quizid > 0)
            {
                dataLoaded = false;
                // The OData-style expand asks for the quiz's tenant, course and questions, with
                // questions filtered to active ones and their options and answers expanded.
                quiz = await melletixService.GetQuizById($"Tenant,Course,QuizQuestions,QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions,QuizQuestionAnswers)", quizid);

                var responses = new List<QuizAttemptResponse>();
                // One placeholder response per question, marked not correct, gives the text boxes
                // a response to bind to and the choice handlers a response to replace.
                foreach (var question in quiz.QuizQuestions)
                {
                    var response = new QuizAttemptResponse
                    {
                        quiz_question_id = question.id,
                        correct = false
                    };
                    responses.Add(response);
                }
                quizAttempt.QuizAttemptResponses = responses;

                // Set only after the quiz and responses exist, which is the point from which the
                // render branch may read quiz.
                dataLoaded = true;
            }
        }

    }

    /// <summary>
    /// The attempt is filled in just before saving so the user id and timestamp reflect the moment
    /// of submission.
    /// </summary>
    protected async Task FormSubmit()
    {
        // The overlay appears at the first render after this, while CreateQuizAttemptv2 is
        // awaited.
        submittingData = true;
        try
        {
            quizAttempt.quiz_id = quizid;
            quizAttempt.user_id = currentUser.id;
            quizAttempt.response_datetime_utc = DateTime.UtcNow;

            var result = await melletixService.CreateQuizAttemptv2(quizAttempt);
            // Only a true result closes the dialog; a false result or an exception logs an error
            // and leaves the form open for another try.
            if (result == true)
            {
                DialogService.Close(null);
            }
            else
            {
                Logger.LogError("Record not created.... ERROR");
            }
        }
        catch (System.Exception ex)
        {
            // Only the exception message is logged, not the stack trace.
            Logger.LogError(ex.Message);
        }
        // Runs after both success and failure because the catch swallows every exception, so the
        // overlay is always removed.
        submittingData = false;
    }

    /// <summary>
    /// Compares the stored answers with every response given for the response's question, so one
    /// call checks the whole question, not only the response passed in. A question with no answers
    /// counts as correct.
    /// </summary>
    protected async Task<bool> IsAnswerCorrect(QuizAttemptResponse response)
    {
        var question = quiz.QuizQuestions.Where(x => x.id == response.quiz_question_id).First();

        if (question.QuizQuestionAnswers == null || question.QuizQuestionAnswers.Count() == 0 )
            return true;

        // Answers are trimmed and, unless case_sensitive is true, lowercased, then sorted so order
        // does not matter.
        var questionAnswers = question.QuizQuestionAnswers.Select(x => (question.case_sensitive == true ? x.answer.Trim() : x.answer.Trim().ToLower())).Order().ToList();

        // Responses are normalized the same way; for answers "B","A" and responses " a","b", both
        // sorted lists are "a","b".
        var questionResponses = quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).Select(x => (question.case_sensitive == true ? x.response_value.Trim() : x.response_value.Trim().ToLower())).Order().ToList();

        // SequenceEqual also compares counts, so an extra, missing or duplicated response makes
        // the question incorrect.
        return questionAnswers.SequenceEqual(questionResponses);
    }

    /// <summary>
    /// Closes the dialog hosting the page through DialogService.
    /// </summary>
    protected async Task CancelButtonClick(MouseEventArgs args)
    {
        DialogService.Close(null);
    }

    /// <summary>
    /// Removes every response for this question and adds one per checked option, so the list
    /// mirrors the current selection; clearing all boxes leaves the question with no response.
    /// </summary>
    protected void ChoiceChangeMulti(IEnumerable<QuizQuestionOption> args, QuizQuestion question)
    {
        // ToList takes a snapshot first, because removing from the collection while enumerating
        // its live Where query would break the loop.
        foreach (var response in quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
        {
            quizAttempt.QuizAttemptResponses.Remove(response);
        }

        foreach (var response in args.Select(x => new QuizAttemptResponse { quiz_question_id = question.id, response_value = x.value }))
        {
            quizAttempt.QuizAttemptResponses.Add(response);
        }
    }
    /// <summary>
    /// Same replace pattern as the multi-select handler, but always leaves exactly one response
    /// holding the chosen option's value.
    /// </summary>
    protected void ChoiceChangeSingle(QuizQuestionOption args, QuizQuestion question)
    {
        foreach (var response in quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
        {
            quizAttempt.QuizAttemptResponses.Remove(response);
        }
        quizAttempt.QuizAttemptResponses.Add(new QuizAttemptResponse { quiz_question_id = question.id, response_value = args.value });
    }

    }
}
