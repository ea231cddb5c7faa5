/*
 * Builds, by hand in the Blazor render tree, the editing UI for one CourseModule on the
 * AddEditCourse page. BuildModuleEditor writes a numbered heading and hands a vertical stack to
 * BuildModuleBody. BuildModuleBody first emits the header (title, type dropdown, subtitle and
 * move/delete buttons), then a section chosen by the module's type: a content preview and media
 * row for Basic, or a quiz row for Quiz. Every input writes straight into the CourseModule
 * instance passed in, and the buttons pass that same instance to the page's move, remove and quiz
 * methods.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace MELLETIX.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class AddEditCourse : ComponentBase
    {
        protected int moduleUploadingIndex = -1;
        protected string nextText = "Save & Add Content";
        protected string errormessage = "ERROR";

        /// <summary>
        /// Emits a heading row and then the module body. The sequence numbers are fixed literals,
        /// which lets Blazor's diff match each frame to the same frame on every render.
        /// </summary>
        protected void BuildModuleEditor(RenderTreeBuilder builder, CourseModule module)
        {
            builder.OpenComponent<RadzenRow>(502);
            builder.AddAttribute(503, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<RadzenColumn>(504);
                rowBuilder.AddAttribute(505, "Size", 12);
                rowBuilder.AddAttribute(506, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenText>(507);
                    columnBuilder.AddAttribute(508, "TextStyle", TextStyle.DisplayH6);
                    // index is zero-based, so the module at index 0 is shown as "Module 1".
                    columnBuilder.AddAttribute(509, "Text", $"Module {module.index + 1}");
                    columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<RadzenStack>(511);
            builder.AddAttribute(512, "Orientation", Orientation.Vertical);
            // The body is deferred into a RenderFragment, so BuildModuleBody runs when the stack
            // renders its child content, not at this call.
            builder.AddAttribute(513, "ChildContent", (RenderFragment)(stackBuilder => BuildModuleBody(stackBuilder, module)));
            builder.CloseComponent();
        }

        private void BuildModuleBody(RenderTreeBuilder builder, CourseModule module)
        {
            builder.OpenComponent<RadzenStack>(514);
            builder.AddAttribute(515, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(516, "ChildContent", (RenderFragment)(headerBuilder => BuildModuleHeader(headerBuilder, module)));
            builder.CloseComponent();

            // Only Basic and Quiz add extra rows. Any other enum value renders the header alone.
            // Changing the type in the header dropdown reassigns course_module_type, so the next
            // render takes the other branch.
            switch (module.course_module_type)
            {
                case CourseModule.ModuleType.Basic:
                    builder.OpenComponent<RadzenRow>(556);
                    builder.AddAttribute(557, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(558);
                        rowBuilder.AddAttribute(559, "Size", 12);
                        rowBuilder.AddAttribute(560, "ChildContent", (RenderFragment)(previewBuilder => BuildModuleContentPreview(previewBuilder, module)));
                        rowBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.OpenComponent<RadzenRow>(578);
                    // The lambda is the item template for BuildModuleMediaRow. It casts each item
                    // to FileLink and renders its type string, for example "application/pdf".
                    builder.AddAttribute(579, "ChildContent", (RenderFragment)(uploadBuilder => BuildModuleMediaRow(uploadBuilder, module, fileLink => template => template.AddContent(0, ((FileLink)fileLink).type))));
                    builder.CloseComponent();
                    break;
                case CourseModule.ModuleType.Quiz:
                    builder.OpenComponent<RadzenRow>(639);
                    // Passes the label fragment and two callbacks that close over this module, so
                    // UploadNewQuiz and EditQuiz always act on the module whose row was clicked.
                    builder.AddAttribute(640, "ChildContent", (RenderFragment)(quizBuilder => BuildModuleQuizRow(quizBuilder, module, label => label.AddContent(0, "Quiz:"), args => UploadNewQuiz(args, module), args => EditQuiz(args, module))));
                    builder.CloseComponent();
                    break;
            }
        }

        /// <summary>
        /// Builds the header controls: a title box and a type dropdown in one stack, a three-row
        /// subtitle area, and a column of up, delete and down buttons.
        /// </summary>
        private void BuildModuleHeader(RenderTreeBuilder builder, CourseModule module)
        {
            builder.OpenComponent<RadzenStack>(517);
            builder.AddAttribute(518, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.OpenComponent<RadzenTextBox>(519);
                titleBuilder.AddAttribute(520, "Placeholder", "Title");
                titleBuilder.AddAttribute(521, "Style", "width:100%;");
                titleBuilder.AddAttribute(522, "Value", module.title);
                // Value, ValueChanged and ValueExpression together form the two-way binding.
                // ValueChanged assigns the new text directly to module.title.
                titleBuilder.AddAttribute(523, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { module.title = value; }));
                // ValueExpression tells the component which model property it is bound to, so
                // validation in an enclosing form can find this field.
                titleBuilder.AddAttribute(524, "ValueExpression", (Expression<Func<string>>)(() => module.title));
                titleBuilder.CloseComponent();

                titleBuilder.OpenComponent<RadzenDropDown<CourseModule.ModuleType>>(526);
                // The dropdown lists every declared ModuleType value, taken from the enum at run
                // time, so a new enum member appears without changes here.
                titleBuilder.AddAttribute(527, "Data", Enum.GetValues(typeof(CourseModule.ModuleType)).Cast<CourseModule.ModuleType>());
                titleBuilder.AddAttribute(528, "Value", module.course_module_type);
                titleBuilder.AddAttribute(529, "ValueChanged", EventCallback.Factory.Create<CourseModule.ModuleType>(this, value => { module.course_module_type = value; }));
                titleBuilder.AddAttribute(530, "ValueExpression", (Expression<Func<CourseModule.ModuleType>>)(() => module.course_module_type));
                titleBuilder.AddAttribute(531, "Template", (RenderFragment<dynamic>)(data => templateBuilder =>
                {
                    // Shows each option by its enum member name, for example "Quiz", instead of by
                    // its numeric value.
                    templateBuilder.AddContent(532, Enum.GetName(typeof(CourseModule.ModuleType), data));
                }));
                titleBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenTextArea>(534);
            builder.AddAttribute(535, "Placeholder", "Subtitle");
            builder.AddAttribute(536, "Style", "width:100%;");
            builder.AddAttribute(537, "Rows", 3);
            builder.AddAttribute(538, "Value", module.subtitle);
            builder.AddAttribute(539, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { module.subtitle = value; }));
            builder.AddAttribute(540, "ValueExpression", (Expression<Func<string>>)(() => module.subtitle));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(542);
            builder.AddAttribute(543, "Orientation", Orientation.Vertical);
            builder.AddAttribute(544, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<RadzenButton>(545);
                buttonBuilder.AddAttribute(546, "Icon", "arrow_drop_up");
                // Each button's lambda captures the module, so MoveModuleUp, RemoveModule and
                // MoveModuleDown receive the exact instance and not an index taken at click time.
                buttonBuilder.AddAttribute(547, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => MoveModuleUp(args, module)));
                buttonBuilder.CloseComponent();
                buttonBuilder.OpenComponent<RadzenButton>(549);
                buttonBuilder.AddAttribute(550, "Icon", "delete");
                buttonBuilder.AddAttribute(551, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => RemoveModule(args, module)));
                buttonBuilder.CloseComponent();
                buttonBuilder.OpenComponent<RadzenButton>(553);
                buttonBuilder.AddAttribute(554, "Icon", "arrow_drop_down");
                buttonBuilder.AddAttribute(555, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => MoveModuleDown(args, module)));
                buttonBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders nothing when content_link is null or empty. Otherwise it picks a preview element
        /// from the top-level MIME type in FileLink.type.
        /// </summary>
        private void BuildModuleContentPreview(RenderTreeBuilder builder, CourseModule module)
        {
            if (module.content_link != null && module.content_link != string.Empty)
            {
                // Takes the part before the first slash, so "image/png" gives "image" and
                // "video/mp4" gives "video". A null type gives null and falls through to the
                // generic preview.
                string mediaType = module.FileLink.type?.Split('/').FirstOrDefault();
                switch (mediaType)
                {
                    case "image":
                        builder.OpenElement(561, "img");
                        builder.AddAttribute(562, "title", module.FileLink.filename_display);
                        builder.AddAttribute(563, "style", "height:25vh; margin-top:1rem;");
                        builder.AddAttribute(564, "src", module.content_link);
                        builder.CloseElement();
                        // Returning here keeps the download button and iframe below from also
                        // being emitted for images.
                        return;
                    case "video":
                        builder.OpenElement(565, "video");
                        // A value-less attribute, so the browser's playback controls are shown.
                        builder.AddAttribute(566, "controls");
                        builder.AddAttribute(567, "title", module.FileLink.filename_display);
                        builder.AddAttribute(568, "style", "height:25vh; margin-top:1rem;");
                        builder.AddAttribute(569, "src", module.content_link);
                        builder.CloseElement();
                        return;
                }
                // Reached for any type other than image or video, including a null or unparsed
                // type. It emits a "Download File" button followed by an iframe that loads the
                // same link.
                builder.OpenComponent<RadzenButton>(570);
                builder.AddAttribute(571, "Text", "Download File");
                builder.CloseComponent();
                builder.OpenElement(573, "iframe");
                builder.AddAttribute(574, "title", module.FileLink.filename_display);
                // object-fit and object-position keep the embedded content scaled inside the 25vh
                // box and centred.
                builder.AddAttribute(575, "style", "height:25vh; margin-top:1rem; object-fit:contain; object-position:50% 50%;");
                builder.AddAttribute(576, "src", module.content_link);
                builder.CloseElement();
            }
        }
    }
}
