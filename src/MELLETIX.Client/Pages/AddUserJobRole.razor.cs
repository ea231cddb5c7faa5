/*
 * Shows a signed-in user a dialog form for a new user job role with a required name and optional
 * notes. On a valid submit it stamps audit and tenant fields from the cascaded current user, saves
 * through melletixService and closes the dialog with the saved record. The render tree is built by
 * hand from three pieces of state: submittingData drives a blocking overlay, errorVisible drives
 * the error alert, and userJobRole is the form's bound model. OnInitializedAsync must create
 * userJobRole before rendering, because the inputs read its fields directly.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/add-user-job-role")]
    public class AddUserJobRole : ComponentBase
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
        /// Goes true for the length of a save so BuildRenderTree draws the "Saving..." overlay on
        /// top of the page.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Set only by a failed save; nothing in this class sets it back to false, so the alert
        /// stays shown on later attempts.
        /// </summary>
        protected bool errorVisible;
        protected MELLETIX.Server.Models.melletix.UserJobRole userJobRole;

        /// <summary>
        /// Nothing here is awaited, so it finishes at once and the empty record exists before the
        /// first BuildRenderTree. Without it, reading userJobRole.name in the text box binding
        /// would throw a NullReferenceException.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            userJobRole = new MELLETIX.Server.Models.melletix.UserJobRole();
        }

        /// <summary>
        /// Supplied by an ancestor; FormSubmit reads its email and selectedTenantId to fill the
        /// audit and tenant columns.
        /// </summary>
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }
        /// <summary>
        /// Runs as the form's Submit callback, which RadzenTemplateForm raises only after its
        /// validators pass, so name is non-empty here. A failure anywhere in the try leaves the
        /// dialog open and shows the alert. That includes a null currentUser, which throws on
        /// currentUser.email, and an exception from CreateUserJobRole.
        /// </summary>
        protected async Task FormSubmit()
        {
            // The component re-renders at the await below, so the overlay appears while the
            // service call is pending.
            submittingData = true;
            try
            {
                // created and modified come from two separate UtcNow reads, so they can differ by
                // a few ticks.
                userJobRole.created = DateTime.UtcNow;
                userJobRole.created_by = currentUser.email;
                userJobRole.modified = DateTime.UtcNow;
                userJobRole.modified_by = currentUser.email;
                // Ties the new row to whichever tenant the user has selected, not to a value typed
                // into the form.
                userJobRole.tenant_id = currentUser.selectedTenantId;
                await melletixService.CreateUserJobRole(userJobRole);
                // Hands the saved record to whoever opened the dialog, so the caller can tell a
                // save from a cancel, which closes with null.
                DialogService.Close(userJobRole);
            }
            catch (Exception)
            {
                errorVisible = true;
            }
            // Sits after the try/catch so the overlay is cleared on both success and failure; the
            // callback's completion triggers the re-render that removes it.
            submittingData = false;
        }

        /// <summary>
        /// Closing with null is the cancel signal, and no data is sent to the service.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Sequence numbers are fixed literals that the renderer uses to diff one render against
        /// the next. When editing, keep them unique and in ascending source order rather than
        /// generating them at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add UserJobRole")));
            builder.CloseComponent();

            // The overlay is fixed, covers the whole viewport and uses z-index 99, so it blocks
            // clicks on the Save and Cancel buttons during a save.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Medium);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                // Value 100 with Indeterminate mode gives a spinning indicator, and the template
                // text replaces the number.
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(template => template.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(17);
                column.AddComponentParameter(18, "Shade", Shade.Lighter);
                column.AddComponentParameter(19, "Variant", Variant.Flat);
                column.AddComponentParameter(20, "Size", AlertSize.Small);
                column.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
                // Reads errorVisible on each render, so setting the flag in FormSubmit is enough
                // to reveal the alert.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save UserJobRole")));
                column.CloseComponent();
                column.AddMarkupContent(25, "\r\n        ");

                column.OpenComponent<RadzenTemplateForm<MELLETIX.Server.Models.melletix.UserJobRole>>(26);
                column.AddComponentParameter(27, "Data", userJobRole);
                // Hides the form while userJobRole is null; OnInitializedAsync sets it before the
                // first render.
                column.AddComponentParameter(28, "Visible", userJobRole != null);
                // The factory wraps the parameterless FormSubmit, so the model argument the form
                // passes is ignored and FormSubmit works on the userJobRole field.
                column.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.UserJobRole>(this, FormSubmit));
                column.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(31);
                    form.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                    form.AddAttribute(33, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(34);
                        row.AddComponentParameter(35, "SizeMD", 3);
                        row.AddAttribute(36, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(37);
                            labelColumn.AddComponentParameter(38, "Text", "Name");
                            // The string "name" links this label, the text box's Name and the
                            // validator's Component; all three must match or the label and
                            // validation lose their target.
                            labelColumn.AddComponentParameter(39, "Component", "name");
                            labelColumn.AddComponentParameter(40, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                        row.AddMarkupContent(41, "\r\n                ");
                        row.OpenComponent<RadzenColumn>(42);
                        row.AddComponentParameter(43, "SizeMD", 9);
                        row.AddAttribute(44, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            inputColumn.OpenComponent<RadzenTextBox>(45);
                            inputColumn.AddComponentParameter(46, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(47, "Name", "name");
                            // Value, ValueChanged and ValueExpression together form a two-way
                            // binding. ValueChanged writes each edit back into userJobRole, and
                            // ValueExpression tells the EditContext which field to validate.
                            inputColumn.AddComponentParameter(48, "Value", userJobRole.name);
                            inputColumn.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userJobRole.name = value));
                            inputColumn.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => userJobRole.name));
                            inputColumn.CloseComponent();
                            inputColumn.AddMarkupContent(51, "\r\n                    ");
                            // An empty or missing name blocks the Submit callback and shows "name
                            // is required" under the box.
                            inputColumn.OpenComponent<RadzenRequiredValidator>(52);
                            inputColumn.AddComponentParameter(53, "Component", "name");
                            inputColumn.AddComponentParameter(54, "Text", "name is required");
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();
                    form.AddMarkupContent(55, "\r\n            ");

                    form.OpenComponent<RadzenRow>(56);
                    form.AddComponentParameter(57, "style", "margin-bottom: 1rem");
                    form.AddAttribute(58, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(59);
                        row.AddComponentParameter(60, "SizeMD", 3);
                        row.AddAttribute(61, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(62);
                            labelColumn.AddComponentParameter(63, "Text", "Notes");
                            labelColumn.AddComponentParameter(64, "Component", "notes");
                            labelColumn.AddComponentParameter(65, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                        row.AddMarkupContent(66, "\r\n                ");
                        row.OpenComponent<RadzenColumn>(67);
                        row.AddComponentParameter(68, "SizeMD", 9);
                        row.AddAttribute(69, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            // Notes has no validator, so an empty or null value saves as entered.
                            inputColumn.OpenComponent<RadzenTextArea>(70);
                            inputColumn.AddComponentParameter(71, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(72, "Name", "notes");
                            inputColumn.AddComponentParameter(73, "Value", userJobRole.notes);
                            inputColumn.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userJobRole.notes = value));
                            inputColumn.AddComponentParameter(75, "ValueExpression", (Expression<Func<string>>)(() => userJobRole.notes));
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();
                    form.AddMarkupContent(76, "\r\n          ");

                    form.OpenComponent<RadzenStack>(77);
                    form.AddComponentParameter(78, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(79, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(80, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(81, "Gap", "0.5rem");
                    form.AddAttribute(82, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(83);
                        stack.AddComponentParameter(84, "ButtonStyle", ButtonStyle.Primary);
                        // Submit type makes this button submit the enclosing form, so saving goes
                        // through validation and the form's Submit callback rather than a Click
                        // handler.
                        stack.AddComponentParameter(85, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(86, "Icon", "save");
                        stack.AddComponentParameter(87, "Text", "Save");
                        stack.AddComponentParameter(88, "Variant", Variant.Flat);
                        stack.CloseComponent();
                        stack.AddMarkupContent(89, "\r\n                    ");
                        stack.OpenComponent<RadzenButton>(90);
                        stack.AddComponentParameter(91, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(92, "Text", "Cancel");
                        stack.AddComponentParameter(93, "Variant", Variant.Flat);
                        // Cancel has no ButtonType set, so it does not submit the form and closes
                        // the dialog even when the name is empty.
                        stack.AddComponentParameter(94, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        stack.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
