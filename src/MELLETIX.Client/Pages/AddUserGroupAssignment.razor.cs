/*
 * Renders a dialog form that creates one user-to-group assignment within the current user's
 * selected tenant. The user and group pickers are drop-down grids that page and filter through
 * their LoadData handlers, which query the injected data service with OData-style filter strings
 * and fill the list, count and selected-item fields that BuildRenderTree reads on the next render.
 * Value changes in the pickers and the notes box write straight into the userGroupAssignment
 * object. On submit, FormSubmit stamps audit and tenant fields, creates the record and closes the
 * dialog with it; Cancel closes the dialog with null so the opener can tell the two outcomes
 * apart.
 */
using System.Linq;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users can reach this component, whether it is opened through the route
    /// below or hosted inside a dialog.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Components.Route("/add-user-group-assignment")]
    public class AddUserGroupAssignment : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// The services below are filled in by dependency injection before any lifecycle method
        /// runs. Of these, only DialogService, NotificationService and the data service are used in
        /// this class.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        protected Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        protected Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        protected Radzen.DialogService DialogService { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        protected Radzen.TooltipService TooltipService { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        protected Radzen.ContextMenuService ContextMenuService { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        protected Radzen.NotificationService NotificationService { get; set; }

        /// <summary>
        /// Data service that every load and the final create go through.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        public melletixService melletixService { get; set; }

        /// <summary>
        /// The empty entity is created here, and the task finishes without awaiting anything, so
        /// the first render already sees a non-null object. The form's Visible test and the
        /// pickers' Value bindings depend on that.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializedAsync() => userGroupAssignment = new MELLETIX.Server.Models.melletix.UserGroupAssignment();

        /// <summary>
        /// While true, BuildRenderTree draws a full-screen overlay with a spinner over the form.
        /// FormSubmit sets it for the whole of the save call.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Shows the danger alert above the form. Only a failed save sets it.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// The entity being edited. The pickers and the notes box write into it directly, and
        /// FormSubmit sends it to the service.
        /// </summary>
        protected MELLETIX.Server.Models.melletix.UserGroupAssignment userGroupAssignment;

        /// <summary>
        /// The current page of groups shown in the group picker, replaced on each LoadData call.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<MELLETIX.Server.Models.melletix.Group> groupsForgroupId;

        /// <summary>
        /// Total number of matching groups. The picker's pager uses it to know how many pages
        /// exist.
        /// </summary>
        protected int groupsForgroupIdCount;
        /// <summary>
        /// Full Group entity for the chosen group_id, passed to the picker as SelectedValue.
        /// </summary>
        protected MELLETIX.Server.Models.melletix.Group groupsForgroupIdValue;
        /// <summary>
        /// Called by the group picker whenever it needs a page of data, for example on open, on
        /// paging or after the user types a filter. Any exception is caught and turned into an
        /// error notification, so the picker simply keeps its previous data.
        /// </summary>
        protected async System.Threading.Tasks.Task groupsForgroupIdLoadData(Radzen.LoadDataArgs args)
        {
            try
            {
                // The filter limits groups to the current tenant and matches the typed text within
                // the name. Single quotes are doubled before the text goes inside the quoted
                // literal: typing O'Brien yields contains(name, 'O''Brien'). An empty filter
                // yields contains(name, ''), which matches every name. A total count is requested
                // only when both Top and Skip are supplied.
                var result = await melletixService.GetGroups(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(name, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, null, null);

                // The page replaces the previous one; nothing is appended.
                groupsForgroupId = result.Value.AsODataEnumerable();
                groupsForgroupIdCount = result.Count;
                // group_id is a nullable int, so this is true only once a group has been chosen.
                // For a new assignment the first load skips the lookup.
                if (!object.Equals(userGroupAssignment.group_id, null))
                {
                    // Fetches the chosen group by id alone, so the picker gets the full entity
                    // whether or not that group is on the page just loaded.
                    var valueResult = await melletixService.GetGroups(filter: $"id eq {userGroupAssignment.group_id}");
                    var firstItem = valueResult.Value.FirstOrDefault();
                    if (firstItem != null)
                    {
                        groupsForgroupIdValue = firstItem;
                    }
                }
            }
            catch (System.Exception)
            {
                // Reached if currentUser is null, if the service call throws, or if the result
                // cannot be read.
                NotificationService.Notify(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Group" });
            }
        }

        /// <summary>
        /// Supplied by an ancestor component. Its selectedTenantId scopes both picker queries and
        /// the saved record, and its email becomes the audit author.
        /// </summary>
        [Microsoft.AspNetCore.Components.CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

        /// <summary>
        /// The current page of users for the user picker. These users are taken from tenant
        /// assignments, not queried directly.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<MELLETIX.Server.Models.melletix.User> usersForuserId;

        protected int usersForuserIdCount;
        protected MELLETIX.Server.Models.melletix.User usersForuserIdValue;
        /// <summary>
        /// Works like groupsForgroupIdLoadData, but it searches tenant assignments and then
        /// projects the users out of them.
        /// </summary>
        protected async System.Threading.Tasks.Task usersForuserIdLoadData(Radzen.LoadDataArgs args)
        {
            try
            {
                // Unlike the group query, the typed text is passed through the service's
                // ODataLiteral helper before being placed inside the quoted literals below.
                var filter = melletixService.ODataLiteral(args.Filter);
                // Matches users assigned to the current tenant whose first name, last name or
                // email contains the typed text. The expand pulls in each user's related records,
                // including their existing group assignments with the groups themselves.
                var result = await melletixService.GetUserTenantAssignments(filter: $@"tenant_id eq {currentUser.selectedTenantId} and (contains(User/first_name,'{filter}') or contains(User/last_name,'{filter}') or contains(User/email,'{filter}'))", orderby: $"{args.OrderBy}", expand: $@"Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, null, null);

                // Each assignment row is reduced to its User, so the picker's TextProperty and
                // ValueProperty bind to User members. A user with several matching assignment rows
                // would appear once per row.
                usersForuserId = result.Value.AsODataEnumerable().Select(x => x.User);
                // The count comes from the assignment query, so it counts assignment rows rather
                // than distinct users.
                usersForuserIdCount = result.Count;
                if (!object.Equals(userGroupAssignment.user_id, null))
                {
                    // Looks up the chosen user by id alone, without the tenant condition used for
                    // the list.
                    var valueResult = await melletixService.GetUsers(filter: $"id eq {userGroupAssignment.user_id}");
                    var firstItem = valueResult.Value.FirstOrDefault();
                    if (firstItem != null)
                    {
                        usersForuserIdValue = firstItem;
                    }
                }
            }
            catch (System.Exception)
            {
                // Same failure handling as the group loader: the error is swallowed and only a
                // notification is shown.
                NotificationService.Notify(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load User" });
            }
        }
        /// <summary>
        /// Runs when the template form submits, which happens after its validation passes. The
        /// overlay flag is set before the first await, so the spinner shows during the save.
        /// </summary>
        protected async System.Threading.Tasks.Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // Both timestamps get the same UTC moment because this is a new record.
                userGroupAssignment.created = System.DateTime.UtcNow;
                userGroupAssignment.modified = System.DateTime.UtcNow;

                // Audit fields and the tenant are always taken from the signed-in user, whatever
                // the form holds. A null currentUser throws here and falls into the catch.
                userGroupAssignment.created_by = currentUser.email;
                userGroupAssignment.modified_by = currentUser.email;
                userGroupAssignment.tenant_id = currentUser.selectedTenantId;

                // The returned value is not used. The dialog below returns the local object
                // instead.
                var result = await melletixService.CreateUserGroupAssignment(userGroupAssignment);
                // Closing with the entity signals success to whoever opened the dialog. The close
                // happens only if the create did not throw.
                DialogService.Close(userGroupAssignment);
            }
            catch (System.Exception)
            {
                // The dialog stays open with the alert showing, so the user can change the fields
                // and submit again.
                errorVisible = true;
            }
            // Runs on both the success and the failure path, clearing the overlay on the next
            // render.
            submittingData = false;
        }
        /// <summary>
        /// Closes the dialog with null, which the opener can treat as cancellation. Nothing is
        /// saved.
        /// </summary>
        protected async System.Threading.Tasks.Task CancelButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Builds the component's markup by hand. Each sequence number is a fixed constant tied to
        /// its call site, so Blazor's diffing can match elements between renders; the numbers must
        /// stay constant if this method is edited.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Sets the document title while this component is shown.
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Add UserGroupAssignment")));
            builder.CloseComponent();

            // The overlay sits at z-index 99 over the whole viewport, which blocks clicks on the
            // form while a save is in progress.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<Radzen.Blazor.RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", Radzen.ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", Radzen.ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                builder.AddComponentParameter(11, "Mode", Radzen.ProgressBarMode.Indeterminate);
                builder.AddComponentParameter(12, "Template", (RenderFragment)(templateBuilder => templateBuilder.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Every other element sits inside one full-width column: the error alert first, then
            // the form.
            builder.OpenComponent<Radzen.Blazor.RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<Radzen.Blazor.RadzenAlert>(17);
                columnBuilder.AddComponentParameter(18, "Shade", Radzen.Shade.Lighter);
                columnBuilder.AddComponentParameter(19, "Variant", Radzen.Variant.Flat);
                columnBuilder.AddComponentParameter(20, "Size", Radzen.AlertSize.Small);
                columnBuilder.AddComponentParameter(21, "AlertStyle", Radzen.AlertStyle.Danger);
                // The alert is always present in the render tree; this flag only toggles whether
                // it is shown.
                columnBuilder.AddComponentParameter(22, "Visible", errorVisible);
                columnBuilder.AddComponentParameter(23, "ChildContent", (RenderFragment)(alertBuilder => alertBuilder.AddContent(24, "Cannot save UserGroupAssignment")));
                columnBuilder.CloseComponent();

                // The template form is bound to userGroupAssignment and provides the EditContext
                // that the inputs' ValueExpression bindings register with.
                columnBuilder.OpenComponent<Radzen.Blazor.RadzenTemplateForm<MELLETIX.Server.Models.melletix.UserGroupAssignment>>(26);
                columnBuilder.AddComponentParameter(27, "Data", userGroupAssignment);
                // Guards against rendering before the entity exists. After OnInitializedAsync has
                // run, it is always true.
                columnBuilder.AddComponentParameter(28, "Visible", userGroupAssignment != null);
                // The submit callback ignores the entity argument the form passes, because
                // FormSubmit reads the field directly.
                columnBuilder.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.UserGroupAssignment>(this, FormSubmit));
                columnBuilder.AddComponentParameter(30, "ChildContent", (RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<Radzen.Blazor.RadzenRow>(31);
                    formBuilder.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                    formBuilder.AddComponentParameter(33, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<Radzen.Blazor.RadzenColumn>(34);
                        rowBuilder.AddComponentParameter(35, "SizeMD", 3);
                        rowBuilder.AddComponentParameter(36, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.OpenComponent<Radzen.Blazor.RadzenLabel>(37);
                            cellBuilder.AddComponentParameter(38, "Text", "User");
                            cellBuilder.AddComponentParameter(39, "Component", "User");
                            cellBuilder.AddComponentParameter(40, "style", "width: 100%");
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<Radzen.Blazor.RadzenColumn>(42);
                        rowBuilder.AddComponentParameter(43, "SizeMD", 9);
                        rowBuilder.AddComponentParameter(44, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            // The user picker is typed int? so that its value maps onto the
                            // nullable user_id. AllowClear can set it back to null.
                            cellBuilder.OpenComponent<Radzen.Blazor.RadzenDropDownDataGrid<int?>>(45);
                            cellBuilder.AddComponentParameter(46, "Data", usersForuserId);
                            // Shows each user's full_name and stores their id as the value.
                            cellBuilder.AddComponentParameter(47, "TextProperty", "full_name");
                            cellBuilder.AddComponentParameter(48, "ValueProperty", "id");
                            cellBuilder.AddComponentParameter(49, "AllowClear", true);
                            cellBuilder.AddComponentParameter(50, "Placeholder", "Choose User");
                            cellBuilder.AddComponentParameter(51, "style", "display: block; width: 100%");
                            cellBuilder.AddComponentParameter(52, "Name", "user_id");
                            // Passes the entity found by usersForuserIdLoadData so the picker can
                            // show the chosen user's text.
                            cellBuilder.AddComponentParameter(53, "SelectedValue", usersForuserIdValue);
                            cellBuilder.AddComponentParameter(54, "Count", usersForuserIdCount);
                            // The picker raises this callback for every page or filter change. The
                            // handler updates the fields read here, and since the callback is
                            // created against this component, a re-render follows.
                            cellBuilder.AddComponentParameter(55, "LoadData", EventCallback.Factory.Create<Radzen.LoadDataArgs>(this, usersForuserIdLoadData));
                            // Value, ValueChanged and ValueExpression together make a two-way
                            // binding: the picker reads user_id, writes the new id back through
                            // the lambda, and identifies the field for validation through the
                            // expression.
                            cellBuilder.AddComponentParameter(56, "Value", userGroupAssignment.user_id);
                            cellBuilder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => userGroupAssignment.user_id = value));
                            cellBuilder.AddComponentParameter(58, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<int?>>)(() => userGroupAssignment.user_id));
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<Radzen.Blazor.RadzenRow>(60);
                    formBuilder.AddComponentParameter(61, "style", "margin-bottom: 1rem");
                    formBuilder.AddComponentParameter(62, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<Radzen.Blazor.RadzenColumn>(63);
                        rowBuilder.AddComponentParameter(64, "SizeMD", 3);
                        rowBuilder.AddComponentParameter(65, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.OpenComponent<Radzen.Blazor.RadzenLabel>(66);
                            cellBuilder.AddComponentParameter(67, "Text", "Group");
                            cellBuilder.AddComponentParameter(68, "Component", "Group");
                            cellBuilder.AddComponentParameter(69, "style", "width: 100%");
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<Radzen.Blazor.RadzenColumn>(71);
                        rowBuilder.AddComponentParameter(72, "SizeMD", 9);
                        rowBuilder.AddComponentParameter(73, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            // The group picker uses the same pattern as the user picker: name is
                            // shown, id is stored in group_id, and groupsForgroupIdLoadData
                            // supplies the pages.
                            cellBuilder.OpenComponent<Radzen.Blazor.RadzenDropDownDataGrid<int?>>(74);
                            cellBuilder.AddComponentParameter(75, "Data", groupsForgroupId);
                            cellBuilder.AddComponentParameter(76, "TextProperty", "name");
                            cellBuilder.AddComponentParameter(77, "ValueProperty", "id");
                            cellBuilder.AddComponentParameter(78, "AllowClear", true);
                            cellBuilder.AddComponentParameter(79, "Placeholder", "Choose Group");
                            cellBuilder.AddComponentParameter(80, "style", "display: block; width: 100%");
                            cellBuilder.AddComponentParameter(81, "Name", "group_id");
                            cellBuilder.AddComponentParameter(82, "SelectedValue", groupsForgroupIdValue);
                            cellBuilder.AddComponentParameter(83, "Count", groupsForgroupIdCount);
                            cellBuilder.AddComponentParameter(84, "LoadData", EventCallback.Factory.Create<Radzen.LoadDataArgs>(this, groupsForgroupIdLoadData));
                            cellBuilder.AddComponentParameter(85, "Value", userGroupAssignment.group_id);
                            cellBuilder.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => userGroupAssignment.group_id = value));
                            cellBuilder.AddComponentParameter(87, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<int?>>)(() => userGroupAssignment.group_id));
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<Radzen.Blazor.RadzenRow>(89);
                    formBuilder.AddComponentParameter(90, "style", "margin-bottom: 1rem");
                    formBuilder.AddComponentParameter(91, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<Radzen.Blazor.RadzenColumn>(92);
                        rowBuilder.AddComponentParameter(93, "SizeMD", 3);
                        rowBuilder.AddComponentParameter(94, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.OpenComponent<Radzen.Blazor.RadzenLabel>(95);
                            cellBuilder.AddComponentParameter(96, "Text", "notes");
                            cellBuilder.AddComponentParameter(97, "Component", "notes");
                            cellBuilder.AddComponentParameter(98, "style", "width: 100%");
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<Radzen.Blazor.RadzenColumn>(100);
                        rowBuilder.AddComponentParameter(101, "SizeMD", 9);
                        rowBuilder.AddComponentParameter(102, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            // A plain two-way binding for the free-text notes, with no data
                            // loading involved.
                            cellBuilder.OpenComponent<Radzen.Blazor.RadzenTextBox>(103);
                            cellBuilder.AddComponentParameter(104, "style", "display: block; width: 100%");
                            cellBuilder.AddComponentParameter(105, "Name", "notes");
                            cellBuilder.AddComponentParameter(106, "Value", userGroupAssignment.notes);
                            cellBuilder.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userGroupAssignment.notes = value));
                            cellBuilder.AddComponentParameter(108, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => userGroupAssignment.notes));
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<Radzen.Blazor.RadzenStack>(110);
                    formBuilder.AddComponentParameter(111, "Orientation", Radzen.Orientation.Horizontal);
                    formBuilder.AddComponentParameter(112, "AlignItems", Radzen.AlignItems.Center);
                    formBuilder.AddComponentParameter(113, "JustifyContent", Radzen.JustifyContent.End);
                    formBuilder.AddComponentParameter(114, "Gap", "0.5rem");
                    formBuilder.AddComponentParameter(115, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        // A submit-type button, so clicking it submits the enclosing form instead
                        // of calling a handler directly.
                        stackBuilder.OpenComponent<Radzen.Blazor.RadzenButton>(116);
                        stackBuilder.AddComponentParameter(117, "ButtonStyle", Radzen.ButtonStyle.Primary);
                        stackBuilder.AddComponentParameter(118, "ButtonType", Radzen.ButtonType.Submit);
                        stackBuilder.AddComponentParameter(119, "Icon", "save");
                        stackBuilder.AddComponentParameter(120, "Text", "Save");
                        stackBuilder.AddComponentParameter(121, "Variant", Radzen.Variant.Flat);
                        stackBuilder.CloseComponent();

                        // The Cancel button is not a submit button, so clicking it skips form
                        // validation and only closes the dialog.
                        stackBuilder.OpenComponent<Radzen.Blazor.RadzenButton>(123);
                        stackBuilder.AddComponentParameter(124, "ButtonStyle", Radzen.ButtonStyle.Light);
                        stackBuilder.AddComponentParameter(125, "Text", "Cancel");
                        stackBuilder.AddComponentParameter(126, "Variant", Radzen.Variant.Flat);
                        stackBuilder.AddComponentParameter(127, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelButtonClick));
                        stackBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
