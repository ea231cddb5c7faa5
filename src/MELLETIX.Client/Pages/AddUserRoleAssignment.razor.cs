/*
 * Renders a form for creating a user role assignment and is expected to run inside a Radzen
 * dialog, which it closes on save or cancel. Two dropdowns fetch their options on demand through
 * LoadData callbacks that query the melletix service, filtered to the tenant selected on the
 * cascaded current user. On submit, the audit fields and the tenant are stamped onto the bound
 * assignment before it is sent to the service. A failed save shows an alert, and while the save is
 * in progress a full-screen overlay with a spinner is drawn. The render tree is built by hand in
 * BuildRenderTree instead of from Razor markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.JSInterop;

using Radzen;
using Radzen.Blazor;

using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users can reach this page, at the route given below.
    /// </summary>
    [Authorize]
    [Route("/add-user-role-assignment")]
    public class AddUserRoleAssignment : ComponentBase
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
        /// Set to true for the duration of FormSubmit. BuildRenderTree reads it to decide whether
        /// to draw the saving overlay.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Set to true when the create call throws. It is bound to the Visible attribute of the
        /// danger alert.
        /// </summary>
        protected bool errorVisible = false;
        /// <summary>
        /// The single object the form edits. The dropdowns write user_id and user_role_id into it
        /// through their ValueChanged callbacks, and FormSubmit fills in the remaining fields.
        /// </summary>
        protected MELLETIX.Server.Models.melletix.UserRoleAssignment userRoleAssignment;

        /// <summary>
        /// Holds the User entities taken from the tenant assignment query. It stays null until the
        /// first load succeeds.
        /// </summary>
        protected IEnumerable<MELLETIX.Server.Models.melletix.User> usersForuserId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.UserRole> userRolesForuserRoleId;
        /// <summary>
        /// Total row count reported by the service. It is passed to the dropdown's Count so the
        /// dropdown can page with Skip and Top.
        /// </summary>
        protected int usersForuserIdCount;
        protected MELLETIX.Server.Models.melletix.User usersForuserIdValue;
        protected int userRolesForuserRoleIdCount;
        protected MELLETIX.Server.Models.melletix.UserRole userRolesForuserRoleIdValue;


        /// <summary>
        /// Creates a fresh, empty assignment for each component instance before the first render,
        /// so the form and the dropdown bindings never see null. Nothing here is awaited.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            userRoleAssignment = new MELLETIX.Server.Models.melletix.UserRoleAssignment();
        }

        /// <summary>
        /// Called by the user dropdown whenever it needs data. It queries user tenant assignments
        /// instead of users, so only users assigned to the current tenant appear. The typed text is
        /// matched against first name, last name or email, and each row's nested User is projected
        /// out. If the call throws, a notification is shown and the previous list and count stay as
        /// they were.
        /// </summary>
        protected async Task usersForuserIdLoadData(LoadDataArgs args)
        {
            try
            {
                var filter = melletixService.ODataLiteral(args.Filter);
                // Needs currentUser to be set, because selectedTenantId is read from it. Count is
                // requested only when the dropdown supplies both Top and Skip, so in other cases
                // usersForuserIdCount comes from whatever result.Count is.
                var result = await melletixService.GetUserTenantAssignments(filter: $@"tenant_id eq {currentUser.selectedTenantId} and (contains(User/first_name,'{filter}') or contains(User/last_name,'{filter}') or contains(User/email,'{filter}'))", orderby: $"{args.OrderBy}", expand: $@"Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                usersForuserId = result.Value.AsODataEnumerable().Select(x => x.User);
                usersForuserIdCount = result.Count;
            }
            catch (Exception e)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load User" });
            }

        }
        /// <summary>
        /// Supplied by an ancestor as a cascading value. Both LoadData methods and FormSubmit read
        /// from it, so it must be present before the dropdowns load or the form submits.
        /// </summary>
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

        protected async Task userRolesForuserRoleIdLoadData(LoadDataArgs args)

        {
            try
            {
                // Single quotes in the search text are doubled, so typing O'Brien produces
                // contains(name, 'O''Brien'). A null or empty filter produces contains(name, ''),
                // which puts no restriction on the name.
                var result = await melletixService.GetUserRoles(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(name, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                userRolesForuserRoleId = result.Value.AsODataEnumerable();
                userRolesForuserRoleIdCount = result.Count;
            }
            catch (Exception e)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load UserRole" });
            }

        }
        /// <summary>
        /// The flag is set before the await, so the overlay renders while the create call is
        /// pending. It is cleared after the try/catch, so it resets on both success and failure.
        /// </summary>
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // Created and modified each read DateTime.UtcNow separately, and both audit user
                // fields take the current user's email.
                userRoleAssignment.created = DateTime.UtcNow;
                userRoleAssignment.created_by = currentUser.email;
                userRoleAssignment.modified = DateTime.UtcNow;
                userRoleAssignment.modified_by = currentUser.email;
                // The tenant is never picked in the form. It is always overwritten with the tenant
                // currently selected by the user.
                userRoleAssignment.tenant_id = currentUser.selectedTenantId;
                var result = await melletixService.CreateUserRoleAssignment(userRoleAssignment);
                // The dialog result is the locally bound assignment, not the object returned by
                // the service. The caller receives it only when the create call does not throw.
                DialogService.Close(userRoleAssignment);
            }
            catch (Exception e)
            {
                errorVisible = true;
            }
            submittingData = false;
        }
        /// <summary>
        /// Closing with null lets the caller tell a cancel apart from a save, which closes with the
        /// assignment.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to each call site. Blazor's diffing relies on
        /// them staying constant between renders, so they must not be computed or reused for a
        /// different element. Nested fragments write through their own builder parameter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add UserRoleAssignment")));
            builder.CloseComponent();

            // The fixed overlay covers the whole viewport at z-index 99, so it blocks clicks on
            // the form while the save is pending.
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
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenAlert>(17);
                content.AddAttribute(18, "Shade", Shade.Lighter);
                content.AddAttribute(19, "Variant", Variant.Flat);
                content.AddAttribute(20, "Size", AlertSize.Small);
                content.AddAttribute(21, "AlertStyle", AlertStyle.Danger);
                content.AddAttribute(22, "Visible", errorVisible);
                content.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save UserRoleAssignment")));
                content.CloseComponent();

                content.OpenComponent<RadzenTemplateForm<MELLETIX.Server.Models.melletix.UserRoleAssignment>>(26);
                content.AddAttribute(27, "Data", userRoleAssignment);
                // Always true in practice, because OnInitializedAsync assigns the object before
                // the first render.
                content.AddAttribute(28, "Visible", userRoleAssignment != null);
                // When the form's Submit fires, for example from the Save button, it invokes
                // FormSubmit.
                content.AddAttribute(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.UserRoleAssignment>(this, FormSubmit));
                // The EditContext argument is not used. The fields bind directly to
                // userRoleAssignment.
                content.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(31);
                    form.AddAttribute(32, "style", "margin-bottom: 1rem");
                    form.AddAttribute(33, "ChildContent", (RenderFragment)(userRow =>
                    {
                        userRow.OpenComponent<RadzenColumn>(34);
                        userRow.AddAttribute(35, "SizeMD", 3);
                        userRow.AddAttribute(36, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(37);
                            labelColumn.AddAttribute(38, "Text", "User");
                            labelColumn.AddAttribute(39, "Component", "User");
                            labelColumn.AddAttribute(40, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        userRow.CloseComponent();

                        userRow.OpenComponent<RadzenColumn>(42);
                        userRow.AddAttribute(43, "SizeMD", 9);
                        userRow.AddAttribute(44, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            // A nullable int lets AllowClear reset user_id to null. The dropdown
                            // calls LoadData to get its items and uses Count for paging. It shows
                            // full_name and stores the user's id.
                            inputColumn.OpenComponent<RadzenDropDown<int?>>(45);
                            inputColumn.AddAttribute(46, "Data", usersForuserId);
                            inputColumn.AddAttribute(47, "TextProperty", "full_name");
                            inputColumn.AddAttribute(48, "ValueProperty", "id");
                            inputColumn.AddAttribute(49, "AllowClear", true);
                            inputColumn.AddAttribute(50, "Placeholder", "Choose User");
                            inputColumn.AddAttribute(51, "style", "display: block; width: 100%");
                            inputColumn.AddAttribute(52, "Name", "user_id");
                            inputColumn.AddAttribute(53, "Count", usersForuserIdCount);
                            inputColumn.AddAttribute(54, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, usersForuserIdLoadData));
                            // Value, ValueChanged and ValueExpression together form the two-way
                            // binding. ValueExpression identifies user_id as the field for the
                            // form's EditContext.
                            inputColumn.AddAttribute(55, "Value", userRoleAssignment.user_id);
                            inputColumn.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) => { userRoleAssignment.user_id = value; }));
                            inputColumn.AddAttribute(57, "ValueExpression", (Expression<Func<int?>>)(() => userRoleAssignment.user_id));
                            inputColumn.CloseComponent();
                        }));
                        userRow.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(59);
                    form.AddAttribute(60, "style", "margin-bottom: 1rem");
                    form.AddAttribute(61, "ChildContent", (RenderFragment)(roleRow =>
                    {
                        roleRow.OpenComponent<RadzenColumn>(62);
                        roleRow.AddAttribute(63, "SizeMD", 3);
                        roleRow.AddAttribute(64, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(65);
                            labelColumn.AddAttribute(66, "Text", "User Role");
                            labelColumn.AddAttribute(67, "Component", "UserRole");
                            labelColumn.AddAttribute(68, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        roleRow.CloseComponent();

                        roleRow.OpenComponent<RadzenColumn>(70);
                        roleRow.AddAttribute(71, "SizeMD", 9);
                        roleRow.AddAttribute(72, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            // Works like the user dropdown but is fed by
                            // userRolesForuserRoleIdLoadData. It shows each role's name and stores
                            // the role id in user_role_id.
                            inputColumn.OpenComponent<RadzenDropDown<int?>>(73);
                            inputColumn.AddAttribute(74, "Data", userRolesForuserRoleId);
                            inputColumn.AddAttribute(75, "TextProperty", "name");
                            inputColumn.AddAttribute(76, "ValueProperty", "id");
                            inputColumn.AddAttribute(77, "AllowClear", true);
                            inputColumn.AddAttribute(78, "Placeholder", "Choose UserRole");
                            inputColumn.AddAttribute(79, "style", "display: block; width: 100%");
                            inputColumn.AddAttribute(80, "Name", "user_role_id");
                            inputColumn.AddAttribute(81, "Count", userRolesForuserRoleIdCount);
                            inputColumn.AddAttribute(82, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, userRolesForuserRoleIdLoadData));
                            inputColumn.AddAttribute(83, "Value", userRoleAssignment.user_role_id);
                            inputColumn.AddAttribute(84, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) => { userRoleAssignment.user_role_id = value; }));
                            inputColumn.AddAttribute(85, "ValueExpression", (Expression<Func<int?>>)(() => userRoleAssignment.user_role_id));
                            inputColumn.CloseComponent();
                        }));
                        roleRow.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenStack>(87);
                    form.AddAttribute(88, "Orientation", Orientation.Horizontal);
                    form.AddAttribute(89, "AlignItems", AlignItems.Center);
                    form.AddAttribute(90, "JustifyContent", JustifyContent.End);
                    form.AddAttribute(91, "Gap", "0.5rem");
                    form.AddAttribute(92, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(93);
                        buttons.AddAttribute(94, "ButtonStyle", ButtonStyle.Primary);
                        // Submit type, so clicking it submits the enclosing template form instead
                        // of raising a Click handler.
                        buttons.AddAttribute(95, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(96, "Icon", "save");
                        buttons.AddAttribute(97, "Text", "Save");
                        buttons.AddAttribute(98, "Variant", Variant.Flat);
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(100);
                        buttons.AddAttribute(101, "ButtonStyle", ButtonStyle.Light);
                        buttons.AddAttribute(102, "Text", "Cancel");
                        buttons.AddAttribute(103, "Variant", Variant.Flat);
                        // Closes the dialog with no result and sends nothing to the service.
                        buttons.AddAttribute(104, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        buttons.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
