/*
 * Renders and saves an edit form for one tenant record, with the whole UI built in code through a
 * render tree rather than markup. On initialization the tenant is loaded by the query-string id.
 * The name and notes inputs write straight into that loaded object. On submit the object gets
 * modification stamps, is sent as an update, and is returned as the dialog result. FormSubmit and
 * BuildRenderTree share the submittingData and errorVisible flags, which drive the saving overlay
 * and the failure alert on each re-render.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users reach this route, and the record to edit is chosen by query string,
    /// e.g. /edit-tenant?id=7.
    /// </summary>
    [Authorize]
    [Route("/edit-tenant")]
    public class EditTenant : ComponentBase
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
        /// Filled from the query string, so /edit-tenant?id=7 gives 7. If the key is absent, id
        /// keeps its default of 0.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            // The tenant stays null until this await completes, and the form is hidden while it is
            // null (see the Visible parameter on the form).
            tenant = await melletixService.GetTenantById(null, id);
        }
        /// <summary>
        /// Supplied by an ancestor component. FormSubmit reads its email for the audit stamp.
        /// </summary>
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }
        /// <summary>
        /// Set true for the duration of a save and read by BuildRenderTree to show the blocking
        /// overlay.
        /// </summary>
        protected bool submittingData;
        /// <summary>
        /// Set only in FormSubmit's catch block, and it controls whether the danger alert is shown.
        /// </summary>
        protected bool errorVisible;
        protected MELLETIX.Server.Models.melletix.Tenant tenant;

        /// <summary>
        /// Bound to the form's Submit event, so it runs only after the Save button submits the
        /// form.
        /// </summary>
        protected async System.Threading.Tasks.Task FormSubmit()
        {
            // Set before the first await so the render that Blazor performs when the handler
            // yields already shows the overlay.
            submittingData = true;

            try
            {
                // The audit fields are written onto the same object the form edits, so they travel
                // with the update.
                tenant.modified = DateTime.UtcNow;
                tenant.modified_by = currentUser.email;

                // The record is addressed by the query-string id, not by any key read from the
                // edited object.
                await melletixService.UpdateTenant(id, tenant);
                // Returns the saved tenant as the dialog result to the code that opened this page
                // through DialogService.
                DialogService.Close(tenant);
            }
            catch (System.Exception)
            {
                // Any exception thrown in the try block ends here, and the dialog stays open with
                // the alert shown.
                errorVisible = true;
            }
            // Reached on both success and failure, so the overlay is removed in the render that
            // follows the completed handler.
            submittingData = false;
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            // Closes with a null result, which lets the opener tell a cancel apart from a save
            // that returns a tenant.
            DialogService.Close(null);
        }

        /// <summary>
        /// Each frame has a fixed sequence number that Blazor's diffing uses to match frames
        /// between renders. Keep these literals constant and in source order, and give new frames
        /// unused numbers; gaps such as 25 or 41 are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Edit Tenant")));
            builder.CloseComponent();

            // The overlay covers the whole viewport (fixed position, z-index 99) so the form can't
            // be used while a save is pending.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                // In indeterminate mode the circle animates continuously, and the template
                // replaces the numeric value with the text "Saving...".
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(template => template.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // SizeMD 12 spans the full 12-column grid. Inside the form each row splits into a
            // 3-column label and a 9-column input, which also totals 12.
            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(17);
                column.AddComponentParameter(18, "Shade", Shade.Lighter);
                column.AddComponentParameter(19, "Variant", Variant.Flat);
                column.AddComponentParameter(20, "Size", AlertSize.Small);
                column.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
                // Evaluated on every render, so the alert appears on the render after errorVisible
                // becomes true.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save Tenant")));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<MELLETIX.Server.Models.melletix.Tenant>>(26);
                column.AddComponentParameter(27, "Data", tenant);
                // The form stays hidden while the load has not produced a tenant.
                column.AddComponentParameter(28, "Visible", tenant != null);
                // The Tenant argument passed by Submit is not used, because FormSubmit works on
                // the tenant field directly.
                column.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.Tenant>(this, FormSubmit));
                // The child content receives the form's EditContext, and the inputs attach to it
                // through their ValueExpression parameters.
                column.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(31);
                    form.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                    form.AddAttribute(33, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(34);
                        row.AddComponentParameter(35, "SizeMD", 3);
                        row.AddAttribute(36, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(37);
                            cell.AddComponentParameter(38, "Text", "Name");
                            // Matches the Name "name" given to the text box below, which ties this
                            // label to that input.
                            cell.AddComponentParameter(39, "Component", "name");
                            cell.AddComponentParameter(40, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(42);
                        row.AddComponentParameter(43, "SizeMD", 9);
                        row.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenTextBox>(45);
                            cell.AddComponentParameter(46, "style", "display: block; width: 100%");
                            cell.AddComponentParameter(47, "Name", "name");
                            // Value, ValueChanged and ValueExpression together form a two-way
                            // binding. If the bound property changes, all three must be updated
                            // together.
                            cell.AddComponentParameter(48, "Value", tenant.name);
                            // Each keystroke commit writes directly into the loaded tenant, so
                            // nothing is copied back on submit.
                            cell.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tenant.name = value));
                            // Identifies tenant.name as the field this input represents within the
                            // form's EditContext.
                            cell.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => tenant.name));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(52);
                    form.AddComponentParameter(53, "style", "margin-bottom: 1rem");
                    form.AddAttribute(54, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(55);
                        row.AddComponentParameter(56, "SizeMD", 3);
                        row.AddAttribute(57, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(58);
                            cell.AddComponentParameter(59, "Text", "Notes");
                            cell.AddComponentParameter(60, "Component", "notes");
                            cell.AddComponentParameter(61, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(63);
                        row.AddComponentParameter(64, "SizeMD", 9);
                        row.AddAttribute(65, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenTextArea>(66);
                            cell.AddComponentParameter(67, "style", "display: block; width: 100%");
                            cell.AddComponentParameter(68, "Name", "notes");
                            // Uses the same three-part binding as the name field, applied to
                            // tenant.notes.
                            cell.AddComponentParameter(69, "Value", tenant.notes);
                            cell.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tenant.notes = value));
                            cell.AddComponentParameter(71, "ValueExpression", (Expression<Func<string>>)(() => tenant.notes));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    // Right-aligns the buttons in a horizontal row with a 0.5rem gap.
                    form.OpenComponent<RadzenStack>(73);
                    form.AddComponentParameter(74, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(75, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(76, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(77, "Gap", "0.5rem");
                    form.AddAttribute(78, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(79);
                        stack.AddComponentParameter(80, "ButtonStyle", ButtonStyle.Primary);
                        // As a submit button it triggers the form's Submit event, which runs
                        // FormSubmit, so it needs no Click handler.
                        stack.AddComponentParameter(81, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(82, "Icon", "save");
                        stack.AddComponentParameter(83, "Text", "Save");
                        stack.AddComponentParameter(84, "Variant", Variant.Flat);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(86);
                        stack.AddComponentParameter(87, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(88, "Text", "Cancel");
                        stack.AddComponentParameter(89, "Variant", Variant.Flat);
                        // Not a submit button, so clicking it skips the form's submission and
                        // calls CancelButtonClick instead.
                        stack.AddComponentParameter(90, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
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
