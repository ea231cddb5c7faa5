/*
 * Builds an authorized page, used as a dialog, where the user enters a name and notes for a new
 * UserRole and saves it. OnInitializedAsync creates the empty UserRole that the form binds to.
 * FormSubmit stamps audit fields and the tenant from the cascaded currentUser, calls
 * melletixService.CreateUserRole, and closes the dialog with the saved object. While that call
 * runs, the submittingData flag makes BuildRenderTree draw a full-screen "Saving..." overlay. If
 * the call throws, the errorVisible flag shows a danger alert instead. The render tree is written
 * by hand, with RenderContent and RenderForm as nested fragments.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Client;
using MELLETIX.Client.Shared;
using Microsoft.AspNetCore.Authorization;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users can reach this route, and the component also closes itself through
    /// DialogService, so it expects to be opened as a dialog.
    /// </summary>
    [Authorize]
    [Route("/add-user-role")]
    public class AddUserRole : ComponentBase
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

        /// <summary>
        /// This service does the actual create call. The page never touches storage directly.
        /// </summary>
        [Inject]
        public melletixService melletixService { get; set; }

        /// <summary>
        /// Supplied by an ancestor component. Its email fills the created_by and modified_by
        /// fields, and its selectedTenantId scopes the new role to a tenant.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// True only while FormSubmit is running. It decides whether BuildRenderTree adds the
        /// blocking overlay.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Bound to the alert's Visible attribute in RenderContent.
        /// </summary>
        protected bool errorVisible;
        protected UserRole userRole;

        protected override async Task OnInitializedAsync()
        {
            // The form is shown only when userRole is not null, and the input bindings write into
            // this instance. Creating it here gives both a target before the first render.
            userRole = new UserRole();
        }

        protected async Task FormSubmit()
        {
            // Set before the await, so the re-render Blazor does at the handler's first await
            // already shows the overlay.
            submittingData = true;
            try
            {
                // created and modified come from two separate DateTime.UtcNow calls, so they can
                // differ by a few ticks.
                userRole.created = DateTime.UtcNow;
                // If currentUser has not been cascaded, this dereference throws, and the catch
                // below shows the error alert.
                userRole.created_by = currentUser.email;
                userRole.modified = DateTime.UtcNow;
                userRole.modified_by = currentUser.email;
                userRole.tenant_id = currentUser.selectedTenantId;

                // The dialog closes only after this await succeeds. The created role is passed to
                // Close so the opener receives it as the dialog result.
                await melletixService.CreateUserRole(userRole);
                DialogService.Close(userRole);
            }
            catch (Exception)
            {
                // The exception is dropped. The dialog stays open with the user's input intact,
                // and the danger alert becomes visible.
                errorVisible = true;
            }
            // Runs after both success and failure, so the overlay is removed once Blazor
            // re-renders at the end of the handler.
            submittingData = false;
        }

        protected async Task CancelButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            // Closes with no result, so the opener can tell a cancel apart from a save.
            DialogService.Close();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sequence numbers restart inside each RenderFragment lambda. Blazor diffs each
            // fragment on its own, so 2 here does not clash with the outer numbering.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add UserRole")));
            builder.CloseComponent();

            // The overlay uses a fixed position and z-index 99 so it covers the whole viewport and
            // blocks clicks until saving ends.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddAttribute(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddAttribute(7, "Size", ProgressBarCircularSize.Large);
                builder.AddAttribute(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddAttribute(9, "Value", 100d);
                builder.AddAttribute(10, "ShowValue", true);
                builder.AddAttribute(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(template => template.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenColumn>(14);
            builder.AddAttribute(15, "SizeMD", 12);
            // The form and alert sit inside a full-width medium column through the RenderContent
            // method group.
            builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(0);
            builder.AddAttribute(1, "Shade", Shade.Lighter);
            builder.AddAttribute(2, "Variant", Variant.Flat);
            builder.AddAttribute(3, "Size", AlertSize.Small);
            builder.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
            builder.AddAttribute(5, "Visible", errorVisible);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(7, "Cannot save UserRole")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenTemplateForm<UserRole>>(8);
            builder.AddAttribute(9, "Data", userRole);
            builder.AddAttribute(10, "Visible", userRole != null);
            // Radzen raises Submit only after the validators pass. Invalid input never reaches
            // FormSubmit.
            builder.AddAttribute(11, "Submit", EventCallback.Factory.Create<UserRole>(this, FormSubmit));
            // The EditContext argument is ignored, and the same RenderForm fragment is returned
            // for every render.
            builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(context => RenderForm));
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                // Adds the 3-wide label column. Together with the 9-wide input column below it
                // fills the 12-column row.
                RenderLabelColumn(row, "Name", "name");
                row.OpenComponent<RadzenColumn>(10);
                row.AddAttribute(11, "SizeMD", 9);
                row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(13);
                    column.AddAttribute(14, "style", "display: block; width: 100%");
                    column.AddAttribute(15, "Name", "name");
                    column.AddAttribute(16, "Value", userRole.name);
                    column.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userRole.name = value));
                    // ValueExpression identifies the bound field for the edit context, which lets
                    // validation messages attach to the name field.
                    column.AddAttribute(18, "ValueExpression", (Expression<Func<string>>)(() => userRole.name));
                    column.CloseComponent();
                    column.OpenComponent<RadzenRequiredValidator>(19);
                    // Links to the text box by its Name "name". If either string changes, the
                    // validator no longer finds its input.
                    column.AddAttribute(20, "Component", "name");
                    column.AddAttribute(21, "Text", "name is required");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(3);
            builder.AddAttribute(4, "style", "margin-bottom: 1rem");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
            {
                // Notes has no validator, so an empty or null value is saved as entered.
                RenderLabelColumn(row, "Notes", "notes");
                row.OpenComponent<RadzenColumn>(10);
                row.AddAttribute(11, "SizeMD", 9);
                row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextArea>(13);
                    column.AddAttribute(14, "style", "display: block; width: 100%");
                    column.AddAttribute(15, "Name", "notes");
                    column.AddAttribute(16, "Value", userRole.notes);
                    column.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userRole.notes = value));
                    column.AddAttribute(18, "ValueExpression", (Expression<Func<string>>)(() => userRole.notes));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(6);
            builder.AddAttribute(7, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(8, "AlignItems", AlignItems.Center);
            builder.AddAttribute(9, "JustifyContent", JustifyContent.End);
            builder.AddAttribute(10, "Gap", "0.5rem");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
                // Submit type makes this button trigger the template form's validation and Submit
                // callback instead of using a Click handler.
                stack.AddAttribute(2, "ButtonType", ButtonType.Submit);
                stack.AddAttribute(3, "Icon", "save");
                stack.AddAttribute(4, "Text", "Save");
                stack.AddAttribute(5, "Variant", Variant.Flat);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(6);
                stack.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
                stack.AddAttribute(8, "Text", "Cancel");
                stack.AddAttribute(9, "Variant", Variant.Flat);
                // Cancel is a plain button, so clicking it skips validation and closes the dialog
                // directly.
                stack.AddAttribute(10, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelButtonClick));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared by both rows. The component argument must equal the input's Name so that clicking
        /// the label targets that input.
        /// </summary>
        private static void RenderLabelColumn(RenderTreeBuilder builder, string text, string component)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "SizeMD", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenLabel>(3);
                column.AddAttribute(4, "Text", text);
                column.AddAttribute(5, "Component", component);
                column.AddAttribute(6, "style", "width: 100%");
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
