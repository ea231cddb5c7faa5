/*
 * Shows a Radzen form that gathers a title and a module type, creates a course module through the
 * injected service, and closes the dialog with the result. BuildRenderTree binds the text box and
 * drop-down to one shared module object, and the required validators find those inputs by their
 * Name values. When the form is submitted, Submit fills in the tenant, lesson, index and audit
 * fields from the cascading user and the parameters, then makes the create call. The caller gets
 * back the created module, or null if the call throws.
 */
using System.Text.Json;
using MELLETIX.Server.Models.melletix;
using System.ComponentModel.DataAnnotations;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;

namespace MELLETIX.Client.Pages
{
    public class AddModuleDialog : ComponentBase
    {

        [Inject]
        protected melletixService LmsService { get; set; }
        [Inject]
        protected DialogService DialogService { get; set; }
        [Inject]
        protected ILogger<AddLessonDialog> Logger { get; set; }

        [Parameter]
        public int LessonId { get; set; }
        [Parameter]
        public int ModuleIndex { get; set; }
        [CascadingParameter]
        public User CurrentUser { get; set; }


        /// <summary>
        /// The form edits this one object and Submit sends it to the service. Starting it at Basic
        /// gives the drop-down a selected value from the first render.
        /// </summary>
        CourseModule module = new CourseModule()
        {
            course_module_type = CourseModule.ModuleType.Basic
        };

        /// <summary>
        /// CurrentUser must come from a cascading value. If it is null, the next line throws before
        /// the try block, so the exception escapes and the dialog is never closed.
        /// </summary>
        async Task Submit()
        {
            module.tenant_id = CurrentUser.selectedTenantId;
            module.lesson_id = LessonId;
            // Created and modified each read the clock separately, so the two values can differ
            // slightly.
            module.created = DateTime.UtcNow;
            module.modified = DateTime.UtcNow;
            module.created_by = CurrentUser.email;
            module.modified_by = CurrentUser.email;
            module.index = ModuleIndex;

            try
            {
                CourseModule createdModule = await LmsService.CreateCourseModule(module);
                // The created module becomes the dialog result for the caller. Returning here
                // keeps the later Close(null) from running.
                DialogService.Close(createdModule);
                return;
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so control falls through to close the
                // dialog with null.
                Logger.LogError($"Failed to save module. \n {e}");
            }
            DialogService.Close(null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals that Blazor's diffing depends on. Keep them
            // unique and in the same order when editing.
            builder.OpenComponent<RadzenTemplateForm<CourseModule>>(0);
            builder.AddComponentParameter(1, "Data", module);
            builder.AddComponentParameter(2, "Submit", EventCallback.Factory.Create<CourseModule>(this, Submit));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenElement(4, "div");
                formBuilder.AddAttribute(5, "style", "display: flex; flex-direction: column");
                formBuilder.AddMarkupContent(6, "<label>Module Name</label>\r\n        ");

                formBuilder.OpenComponent<RadzenTextBox>(7);
                // The validator at 82 finds this input by the name "Name", so renaming one means
                // renaming the other.
                formBuilder.AddComponentParameter(8, "Name", "Name");
                formBuilder.AddComponentParameter(9, "Value", module.title);
                formBuilder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => module.title = value));
                // ValueExpression tells the form's validation which field this input edits, while
                // ValueChanged writes the typed text back into module.
                formBuilder.AddComponentParameter(11, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => module.title));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(12, "\r\n        ");

                formBuilder.OpenComponent<RadzenRequiredValidator>(13);
                formBuilder.AddComponentParameter(14, "Component", "Name");
                formBuilder.AddComponentParameter(15, "Text", "Module name is required.");
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(16, "\r\n        \r\n        ");
                formBuilder.AddMarkupContent(17, "<label>Module Type</label>\r\n        ");

                formBuilder.OpenComponent<RadzenDropDown<CourseModule.ModuleType>>(18);
                formBuilder.AddComponentParameter(19, "Name", "Type");
                formBuilder.AddComponentParameter(20, "Data", Enum.GetValues<CourseModule.ModuleType>());
                formBuilder.AddComponentParameter(21, "Value", module.course_module_type);
                formBuilder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<CourseModule.ModuleType>(this, value => module.course_module_type = value));
                formBuilder.AddComponentParameter(23, "ValueExpression", (System.Linq.Expressions.Expression<Func<CourseModule.ModuleType>>)(() => module.course_module_type));
                // Each item is shown by its enum identifier, which Enum.GetName returns for the
                // boxed value.
                formBuilder.AddAttribute(24, "Template", (RenderFragment<dynamic>)(data => templateBuilder =>
                {
                    templateBuilder.AddContent(25, Enum.GetName(typeof(CourseModule.ModuleType), data));
                }));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(26, "\r\n        ");

                formBuilder.OpenComponent<RadzenRequiredValidator>(27);
                formBuilder.AddComponentParameter(28, "Component", "Type");
                formBuilder.AddComponentParameter(29, "Text", "Module type is required.");
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(30, "\r\n        \r\n        ");

                formBuilder.OpenElement(31, "div");
                formBuilder.AddAttribute(32, "style", "padding-top: 0.5rem");
                formBuilder.OpenComponent<RadzenButton>(33);
                // A submit-type button makes the template form run its validators first, so Submit
                // is called only when both fields are valid.
                formBuilder.AddComponentParameter(34, "ButtonType", ButtonType.Submit);
                formBuilder.AddComponentParameter(35, "Text", "Create Module");
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
