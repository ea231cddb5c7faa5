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

        protected void BuildModuleEditor(RenderTreeBuilder __builder, CourseModule module)
        {
            __builder.OpenComponent<RadzenRow>(502);
            __builder.AddAttribute(503, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<RadzenColumn>(504);
                rowBuilder.AddAttribute(505, "Size", (int?)12);
                rowBuilder.AddAttribute(506, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenText>(507);
                    columnBuilder.AddAttribute(508, "TextStyle", TextStyle.DisplayH6);
                    columnBuilder.AddAttribute(509, "Text", $"Module {module.index + 1}");
                    columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.OpenComponent<RadzenStack>(511);
            __builder.AddAttribute(512, "Orientation", Orientation.Vertical);
            __builder.AddAttribute(513, "ChildContent", (RenderFragment)(stackBuilder => BuildModuleBody(stackBuilder, module)));
            __builder.CloseComponent();
        }

        private void BuildModuleBody(RenderTreeBuilder __builder, CourseModule module)
        {
            __builder.OpenComponent<RadzenStack>(514);
            __builder.AddAttribute(515, "Orientation", Orientation.Horizontal);
            __builder.AddAttribute(516, "ChildContent", (RenderFragment)(headerBuilder => BuildModuleHeader(headerBuilder, module)));
            __builder.CloseComponent();

            switch (module.course_module_type)
            {
                case CourseModule.ModuleType.Basic:
                    __builder.OpenComponent<RadzenRow>(556);
                    __builder.AddAttribute(557, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(558);
                        rowBuilder.AddAttribute(559, "Size", (int?)12);
                        rowBuilder.AddAttribute(560, "ChildContent", (RenderFragment)(previewBuilder => BuildModuleContentPreview(previewBuilder, module)));
                        rowBuilder.CloseComponent();
                    }));
                    __builder.CloseComponent();
                    __builder.OpenComponent<RadzenRow>(578);
                    __builder.AddAttribute(579, "ChildContent", (RenderFragment)(uploadBuilder => BuildModuleMediaRow(uploadBuilder, module, f => b => b.AddContent(0, ((FileLink)f).type))));
                    __builder.CloseComponent();
                    break;
                case CourseModule.ModuleType.Quiz:
                    __builder.OpenComponent<RadzenRow>(639);
                    __builder.AddAttribute(640, "ChildContent", (RenderFragment)(quizBuilder => BuildModuleQuizRow(quizBuilder, module, b => b.AddContent(0, "Quiz:"), a => UploadNewQuiz(a, module), a => EditQuiz(a, module))));
                    __builder.CloseComponent();
                    break;
            }
        }

        private void BuildModuleHeader(RenderTreeBuilder __builder, CourseModule module)
        {
            __builder.OpenComponent<RadzenStack>(517);
            __builder.AddAttribute(518, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.OpenComponent<RadzenTextBox>(519);
                titleBuilder.AddAttribute(520, "Placeholder", "Title");
                titleBuilder.AddAttribute(521, "Style", "width:100%;");
                titleBuilder.AddAttribute(522, "Value", module.title);
                titleBuilder.AddAttribute(523, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { module.title = value; }));
                titleBuilder.AddAttribute(524, "ValueExpression", (Expression<Func<string>>)(() => module.title));
                titleBuilder.CloseComponent();

                titleBuilder.OpenComponent<RadzenDropDown<CourseModule.ModuleType>>(526);
                titleBuilder.AddAttribute(527, "Data", Enum.GetValues(typeof(CourseModule.ModuleType)).Cast<CourseModule.ModuleType>());
                titleBuilder.AddAttribute(528, "Value", module.course_module_type);
                titleBuilder.AddAttribute(529, "ValueChanged", EventCallback.Factory.Create<CourseModule.ModuleType>(this, value => { module.course_module_type = value; }));
                titleBuilder.AddAttribute(530, "ValueExpression", (Expression<Func<CourseModule.ModuleType>>)(() => module.course_module_type));
                titleBuilder.AddAttribute(531, "Template", (RenderFragment<dynamic>)(data => templateBuilder =>
                {
                    templateBuilder.AddContent(532, Enum.GetName(typeof(CourseModule.ModuleType), data));
                }));
                titleBuilder.CloseComponent();
            }));
            __builder.CloseComponent();

            __builder.OpenComponent<RadzenTextArea>(534);
            __builder.AddAttribute(535, "Placeholder", "Subtitle");
            __builder.AddAttribute(536, "Style", "width:100%;");
            __builder.AddAttribute(537, "Rows", 3);
            __builder.AddAttribute(538, "Value", module.subtitle);
            __builder.AddAttribute(539, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { module.subtitle = value; }));
            __builder.AddAttribute(540, "ValueExpression", (Expression<Func<string>>)(() => module.subtitle));
            __builder.CloseComponent();

            __builder.OpenComponent<RadzenStack>(542);
            __builder.AddAttribute(543, "Orientation", Orientation.Vertical);
            __builder.AddAttribute(544, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<RadzenButton>(545);
                buttonBuilder.AddAttribute(546, "Icon", "arrow_drop_up");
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
            __builder.CloseComponent();
        }

        private void BuildModuleContentPreview(RenderTreeBuilder __builder, CourseModule module)
        {
            if (module.content_link != null && module.content_link != string.Empty)
            {
                string mediaType = module.FileLink.type?.Split('/').FirstOrDefault();
                switch (mediaType)
                {
                    case "image":
                        __builder.OpenElement(561, "img");
                        __builder.AddAttribute(562, "title", module.FileLink.filename_display);
                        __builder.AddAttribute(563, "style", "height:25vh; margin-top:1rem;");
                        __builder.AddAttribute(564, "src", module.content_link);
                        __builder.CloseElement();
                        return;
                    case "video":
                        __builder.OpenElement(565, "video");
                        __builder.AddAttribute(566, "controls");
                        __builder.AddAttribute(567, "title", module.FileLink.filename_display);
                        __builder.AddAttribute(568, "style", "height:25vh; margin-top:1rem;");
                        __builder.AddAttribute(569, "src", module.content_link);
                        __builder.CloseElement();
                        return;
                }
                __builder.OpenComponent<RadzenButton>(570);
                __builder.AddAttribute(571, "Text", "Download File");
                __builder.CloseComponent();
                __builder.OpenElement(573, "iframe");
                __builder.AddAttribute(574, "title", module.FileLink.filename_display);
                __builder.AddAttribute(575, "style", "height:25vh; margin-top:1rem; object-fit:contain; object-position:50% 50%;");
                __builder.AddAttribute(576, "src", module.content_link);
                __builder.CloseElement();
            }
        }
    }
}
