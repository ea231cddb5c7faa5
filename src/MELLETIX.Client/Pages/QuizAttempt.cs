#pragma warning disable 1591
namespace MELLETIX.Client.Pages
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.JSInterop;
    using Microsoft.Extensions.Logging;
    #nullable restore
    #line 1 "Pages/QuizAttempt.razor"
    using Microsoft.AspNetCore.Authorization;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "Pages/QuizAttempt.razor"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "Pages/QuizAttempt.razor"
    using MELLETIX.Server.Models;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "Pages/QuizAttempt.razor"
    using MELLETIX.Server.Models.melletix;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "Pages/QuizAttempt.razor"
    using Microsoft.AspNetCore.Components.Web;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 6 "Pages/QuizAttempt.razor"
    using System.Text.Json;

    #line default
    #line hidden
    #nullable disable
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [Microsoft.AspNetCore.Components.RouteAttribute("/quiz-attempt")]
    public partial class QuizAttempt : ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Quiz Attempt");
            }
            ));
            __builder.CloseComponent();
            #nullable restore
            #line 17 "Pages/QuizAttempt.razor"
 if (submittingData)
{

#line default
#line hidden
#nullable disable
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
            __builder.OpenComponent<Radzen.Blazor.RadzenProgressBarCircular>(5);
            __builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
            __builder.AddComponentParameter(7, "Size", Radzen.ProgressBarCircularSize.Large);
            __builder.AddComponentParameter(8, "ProgressBarStyle", Radzen.ProgressBarStyle.Primary);
            __builder.AddComponentParameter(9, "Value", 100.0);
            __builder.AddComponentParameter(10, "ShowValue", true);
            __builder.AddComponentParameter(11, "Mode", Radzen.ProgressBarMode.Indeterminate);
            __builder.AddAttribute(12, "Template", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(13, "Saving...");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
#nullable restore
#line 22 "Pages/QuizAttempt.razor"
}

#line default
#line hidden
#nullable disable
            __builder.OpenComponent<Radzen.Blazor.RadzenStack>(14);
            __builder.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Radzen.Blazor.RadzenTemplateForm<MELLETIX.Server.Models.melletix.QuizAttempt>>(16);
                __builder2.AddComponentParameter(17, "Data", quizAttempt);
                __builder2.AddComponentParameter(18, "Visible", quizAttempt != null);
                __builder2.AddComponentParameter(19, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.QuizAttempt>(this, FormSubmit));
                __builder2.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder3) => {
                    #nullable restore
#line 26 "Pages/QuizAttempt.razor"
                     if (!dataLoaded)
                    {

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<Radzen.Blazor.RadzenRow>(21);
                    __builder3.AddComponentParameter(22, "Style", "height:60px;");
                    __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenColumn>(24);
                        __builder4.AddComponentParameter(25, "Size", (int?)8);
                        __builder4.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(27, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(28, "\r\n                ");
                        __builder4.OpenComponent<Radzen.Blazor.RadzenColumn>(29);
                        __builder4.AddComponentParameter(30, "Size", (int?)2);
                        __builder4.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(32, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(33, "\r\n                ");
                        __builder4.OpenComponent<Radzen.Blazor.RadzenColumn>(34);
                        __builder4.AddComponentParameter(35, "Size", (int?)2);
                        __builder4.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(37, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(38, "\r\n            ");
                    __builder3.OpenComponent<Radzen.Blazor.RadzenRow>(39);
                    __builder3.AddComponentParameter(40, "Style", "height:500px;");
                    __builder3.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenColumn>(42);
                        __builder4.AddComponentParameter(43, "Style", "height:100%");
                        __builder4.AddComponentParameter(44, "Size", (int?)12);
                        __builder4.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddMarkupContent(46, "<div class=\"skeleton\"></div>");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
#nullable restore
#line 37 "Pages/QuizAttempt.razor"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<Radzen.Blazor.RadzenRow>(47);
                    __builder3.AddComponentParameter(48, "Style", "margin-bottom:1rem;");
                    __builder3.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenColumn>(50);
                        __builder4.AddComponentParameter(51, "Size", (int?)12);
                        __builder4.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<Radzen.Blazor.RadzenText>(53);
                            __builder5.AddComponentParameter(54, "Text", quiz.name ?? "");
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
#nullable restore
#line 47 "Pages/QuizAttempt.razor"
                     foreach (var question in quiz.QuizQuestions.Where(x => x.active))
                    {

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<Radzen.Blazor.RadzenRow>(55);
                    __builder3.AddComponentParameter(56, "Style", "margin-bottom:2rem;");
                    __builder3.AddAttribute(57, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenColumn>(58);
                        __builder4.AddComponentParameter(59, "Size", (int?)12);
                        __builder4.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<Radzen.Blazor.RadzenRow>(61);
                            __builder5.AddComponentParameter(62, "Style", "margin-bottom:0.25rem;");
                            __builder5.AddAttribute(63, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<Radzen.Blazor.RadzenColumn>(64);
                                __builder6.AddComponentParameter(65, "Size", (int?)12);
                                __builder6.AddAttribute(66, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.OpenComponent<Radzen.Blazor.RadzenText>(67);
                                    __builder7.AddComponentParameter(68, "Text", (string)($"Question {question.index + 1}:"));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(69, "\r\n                                ");
                                    __builder7.OpenComponent<Radzen.Blazor.RadzenText>(70);
                                    __builder7.AddComponentParameter(71, "Text", question.text ?? "");
                                    __builder7.CloseComponent();
                                }
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
#nullable restore
#line 52 "Pages/QuizAttempt.razor"
                                 switch (question.question_type)
                                {
                                    case QuizQuestion.QuestionType.Text:
                                        

#line default
#line hidden
#nullable disable
                    __builder5.OpenComponent<Radzen.Blazor.RadzenTextBox>(72);
                    __builder5.AddComponentParameter(73, "Style", "width:100%");
                    __builder5.AddComponentParameter(74, "Value", quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).First().response_value);
                    __builder5.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).First().response_value = __value));
                    __builder5.AddComponentParameter(76, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.String>>)(() => quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).First().response_value));
                    __builder5.CloseComponent();
#nullable restore
#line 59 "Pages/QuizAttempt.razor"
                                        break;
                                    case QuizQuestion.QuestionType.Choice:
                                        if (question.multi_select == true)
                                        {

#line default
#line hidden
#nullable disable
                    __builder5.OpenComponent<Radzen.Blazor.RadzenCheckBoxList<MELLETIX.Server.Models.melletix.QuizQuestionOption>>(77);
                    __builder5.AddComponentParameter(78, "Change", EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<MELLETIX.Server.Models.melletix.QuizQuestionOption>>(this, args => ChoiceChangeMulti(args, question)));
                    __builder5.AddComponentParameter(79, "TextProperty", "value");
                    __builder5.AddComponentParameter(80, "Data", question.QuizQuestionOptions);
                    __builder5.CloseComponent();
#nullable restore
#line 63 "Pages/QuizAttempt.razor"
                                        }
                                        else
                                        {

#line default
#line hidden
#nullable disable
                    __builder5.OpenComponent<Radzen.Blazor.RadzenRadioButtonList<MELLETIX.Server.Models.melletix.QuizQuestionOption>>(81);
                    __builder5.AddComponentParameter(82, "Change", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.QuizQuestionOption>(this, args => ChoiceChangeSingle(args, question)));
                    __builder5.AddComponentParameter(83, "TextProperty", "value");
                    __builder5.AddComponentParameter(84, "Data", question.QuizQuestionOptions);
                    __builder5.CloseComponent();
#nullable restore
#line 72 "Pages/QuizAttempt.razor"
                                        }
                                        break;
                                }

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
#nullable restore
#line 77 "Pages/QuizAttempt.razor"
                    }
                    }

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<Radzen.Blazor.RadzenStack>(85);
                    __builder3.AddComponentParameter(86, "Orientation", Radzen.Orientation.Horizontal);
                    __builder3.AddComponentParameter(87, "AlignItems", Radzen.AlignItems.Center);
                    __builder3.AddComponentParameter(88, "JustifyContent", Radzen.JustifyContent.End);
                    __builder3.AddComponentParameter(89, "Gap", "0.5rem");
                    __builder3.AddAttribute(90, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenButton>(91);
                        __builder4.AddComponentParameter(92, "ButtonStyle", Radzen.ButtonStyle.Primary);
                        __builder4.AddComponentParameter(93, "ButtonType", Radzen.ButtonType.Submit);
                        __builder4.AddComponentParameter(94, "Icon", "save");
                        __builder4.AddComponentParameter(95, "Text", "Save");
                        __builder4.AddComponentParameter(96, "Variant", Radzen.Variant.Flat);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(97, "\r\n            ");
                        __builder4.OpenComponent<Radzen.Blazor.RadzenButton>(98);
                        __builder4.AddComponentParameter(99, "ButtonStyle", Radzen.ButtonStyle.Light);
                        __builder4.AddComponentParameter(100, "Text", "Cancel");
                        __builder4.AddComponentParameter(101, "Variant", Radzen.Variant.Flat);
                        __builder4.AddComponentParameter(102, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelButtonClick));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
#nullable restore
#line 104 "Pages/QuizAttempt.razor"
       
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
    protected bool submittingData = false;

    protected bool dataLoaded { get; set; }

    [Parameter]
    public int quizid { get; set; }

    protected Server.Models.melletix.QuizAttempt quizAttempt { get; set; } = new Server.Models.melletix.QuizAttempt();

    protected Server.Models.melletix.Quiz quiz { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        if (currentUser != null)
        {
            if (quizid > 0)
            {
                dataLoaded = false;
                quiz = await melletixService.GetQuizById($"Tenant,Course,QuizQuestions,QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions,QuizQuestionAnswers)", quizid);

                var quizAnswers = new List<QuizAttemptResponse>();
                foreach (var answer in quiz.QuizQuestions)
                {
                    var newQuizAnswer = new QuizAttemptResponse
                    {
                        quiz_question_id = answer.id,
                        correct = false
                    };
                    quizAnswers.Add(newQuizAnswer);
                }
                quizAttempt.QuizAttemptResponses = quizAnswers;

                dataLoaded = true;
            }
        }

    }

    protected async Task FormSubmit()
    {
        submittingData = true;
        try
        {
            quizAttempt.quiz_id = quizid;
            quizAttempt.user_id = currentUser.id;
            quizAttempt.response_datetime_utc = DateTime.UtcNow;

            var result = await melletixService.CreateQuizAttemptv2(quizAttempt);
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
            Logger.LogError(ex.Message);
        }
        submittingData = false;
    }

    protected async Task<bool> IsAnswerCorrect(QuizAttemptResponse response)
    {
        var question = quiz.QuizQuestions.Where(x => x.id == response.quiz_question_id).First();

        if (question.QuizQuestionAnswers == null || question.QuizQuestionAnswers.Count() == 0 )
            return true;

        var questionAnswers = question.QuizQuestionAnswers.Select(x => (question.case_sensitive == true ? x.answer.Trim() : x.answer.Trim().ToLower())).Order().ToList();

        var questionResponses = quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).Select(x => (question.case_sensitive == true ? x.response_value.Trim() : x.response_value.Trim().ToLower())).Order().ToList();

        return questionAnswers.SequenceEqual(questionResponses);
    }

    protected async Task CancelButtonClick(MouseEventArgs args)
    {
        DialogService.Close(null);
    }

    protected void ChoiceChangeMulti(IEnumerable<QuizQuestionOption> args, QuizQuestion question)
    {
        foreach (var response in quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
        {
            quizAttempt.QuizAttemptResponses.Remove(response);
        }

        foreach (var response in args.Select(x => new QuizAttemptResponse { quiz_question_id = question.id, response_value = x.value }))
        {
            quizAttempt.QuizAttemptResponses.Add(response);
        }
    }
    protected void ChoiceChangeSingle(QuizQuestionOption args, QuizQuestion question)
    {
        foreach (var response in quizAttempt.QuizAttemptResponses.Where(x => x.quiz_question_id == question.id).ToList())
        {
            quizAttempt.QuizAttemptResponses.Remove(response);
        }
        quizAttempt.QuizAttemptResponses.Add(new QuizAttemptResponse { quiz_question_id = question.id, response_value = args.value });
    }

#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
