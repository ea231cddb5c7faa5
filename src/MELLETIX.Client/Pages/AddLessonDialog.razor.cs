/*
 * Renders a small dialog form that creates a lesson at a given position in a course. The caller
 * passes CourseId and LessonIndex, the cascaded user supplies the tenant and the author, and the
 * form edits the lesson name in place. On submit the lesson is stamped and sent to UpsertLesson.
 * The dialog then closes with the returned lesson, or with null after an error alert.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages
{
    public class AddLessonDialog : ComponentBase
    {
        [Inject]
        protected melletixService LmsService { get; set; }
        [Inject]
        protected DialogService DialogService { get; set; }
        [Inject]
        protected ILogger<AddLessonDialog> Logger { get; set; }

        [Parameter]
        public int CourseId { get; set; }

        [Parameter]
        public int LessonIndex { get; set; }

        [CascadingParameter]
        public User CurrentUser { get; set; }

        /// <summary>
        /// One lesson instance per dialog: the form edits it, and Submit completes it before
        /// saving.
        /// </summary>
        Server.Models.melletix.Lesson lesson = new Server.Models.melletix.Lesson();

        /// <summary>
        /// Called only when the required name validator passes.
        /// </summary>
        async Task Submit()
        {
            // These assignments run before the try, so a missing CurrentUser throws out of the
            // handler rather than reaching the error alert.
            lesson.tenant_id = CurrentUser.selectedTenantId;
            lesson.course_id = CourseId;
            lesson.index = LessonIndex;
            lesson.created = System.DateTime.UtcNow;
            lesson.modified = System.DateTime.UtcNow;
            lesson.created_by = CurrentUser.email;
            lesson.modified_by = CurrentUser.email;
            lesson.intro = "";
            try
            {
                // The dialog result is the lesson returned by the service, not the local instance.
                var createdLesson = await LmsService.UpsertLesson(lesson);
                DialogService.Close(createdLesson);
                // Returning here keeps the Close(null) below from running after a successful
                // close.
                return;
            }
            catch (Exception ex)
            {
                Logger.LogError($"Failed to save lesson. \n {ex}");
                // Awaiting the alert keeps this dialog open until the user dismisses the message.
                // It then closes with null, so after a failure the caller receives no lesson.
                await DialogService.Alert("There was an issue saving the lesson. Please try again.", "Error");
            }

            DialogService.Close(null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTemplateForm<Server.Models.melletix.Lesson>>(0);
            builder.AddComponentParameter(1, "Data", lesson);
            builder.AddComponentParameter(2, "Submit", EventCallback.Factory.Create<Server.Models.melletix.Lesson>(this, Submit));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(4, "div");
                form.AddAttribute(5, "style", "display: flex; flex-direction: column");
                form.AddMarkupContent(6, "<label>Lesson Name</label>");

                form.OpenComponent<RadzenTextBox>(7);
                form.AddComponentParameter(8, "Name", "Name");
                form.AddComponentParameter(9, "Value", lesson.name);
                form.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => lesson.name = value));
                form.AddComponentParameter(11, "ValueExpression", (Expression<Func<string>>)(() => lesson.name));
                form.CloseComponent();

                // Matched to the text box by its Name "Name"; empty input blocks Submit.
                form.OpenComponent<RadzenRequiredValidator>(13);
                form.AddComponentParameter(14, "Component", "Name");
                form.AddComponentParameter(15, "Text", "Lesson name is required.");
                form.CloseComponent();

                form.OpenElement(17, "div");
                form.AddAttribute(18, "style", "padding-top: 0.5rem");
                form.OpenComponent<RadzenButton>(19);
                // As a submit button it triggers validation and then Submit.
                form.AddComponentParameter(20, "ButtonType", ButtonType.Submit);
                form.AddComponentParameter(21, "Text", "Create Lesson");
                form.CloseComponent();
                form.CloseElement();

                form.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
