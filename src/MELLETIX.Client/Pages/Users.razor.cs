/*
 * Backs the /users page, which lists the user-tenant assignments of the current user's selected
 * tenant in a Radzen data grid with server-side paging, sorting, column filtering and a free-text
 * search. OnParametersSetAsync loads the tenant's groups and then fills the grid, and
 * Grid0LoadData builds one OData query from the search box, the grid's filter, order and page. The
 * add, edit and course actions open dialogs. The add and edit actions reload the grid once their
 * dialog closes, so changes show at once. Invites are resent through AutomationService using the
 * user's invite code for the selected tenant.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Group = MELLETIX.Server.Models.melletix.Group;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/users")]
    public partial class Users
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

        [Inject]
        protected MSGraphService MSGraphService { get; set; }

        [Inject]
        public AutomationService AutomationService { get; set; }

        [Inject]
        protected GlobalsService globals { get; set; }

        [CascadingParameter] public User currentUser { get; set; }

        /// <summary>
        /// Filled by Grid0LoadData with the current page of rows. count holds the total reported by
        /// the OData count, which the grid uses for paging.
        /// </summary>
        protected IEnumerable<UserTenantAssignment> users;

        protected RadzenDataGrid<UserTenantAssignment> grid0;
        protected int count;

        /// <summary>
        /// An empty or null value adds no search clause to the query.
        /// </summary>
        protected string search = "";

        /// <summary>
        /// Filled from the "code" query-string value. The authorize redirect built in
        /// AddButtonClick returns to "Users" with response_type=code and response_mode=query.
        /// </summary>
        [Parameter, SupplyParameterFromQuery] public string code { get; set; }
        [Inject] public IConfiguration configuration { get; set; }

        protected IEnumerable<Group> groups;

        protected bool dataLoaded { get; set; } = false;

        protected async Task Search(ChangeEventArgs args)
        {
            // The grid goes to page 0 before it reloads, so a new search does not keep an old
            // Skip. For example, page 3 with Skip 20 could lie past a smaller result set.
            search = $"{args.Value}";
            await grid0.GoToPage(0);
            await grid0.Reload();
        }

        protected override async Task OnParametersSetAsync()
        {

            dataLoaded = false;
            if (currentUser != null)
            {
                var groupsResult = await melletixService.GetGroups(filter: $"tenant_id eq {currentUser.selectedTenantId}");
                groups = groupsResult.Value.AsODataEnumerable();

                // grid0 is only assigned after the first render, so on the first parameter set the
                // loader is called directly with the default page of 10 rows.
                if (grid0 != null)
                {
                    await grid0.Reload();
                }
                else
                {
                    await Grid0LoadData(new LoadDataArgs { Top = 10, Skip = 0 });
                }
            }
            // This is set even when currentUser is null and nothing was loaded.
            dataLoaded = true;

        }
        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    var searchLiteral = melletixService.ODataLiteral(search);
                    // The filter joins three clauses with "and", and an empty part becomes "true".
                    // A search for "ann" gives four contains() tests on first name, last name,
                    // full name and email, joined with "or". A count is requested only when both
                    // Top and Skip are set.
                    var result = await melletixService.GetUserTenantAssignments(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and ({(search != null && search != string.Empty ? $@"contains(User/first_name,""{searchLiteral}"") or contains(User/last_name,""{searchLiteral}"") or contains(User/full_name,""{searchLiteral}"") or contains(User/email,""{searchLiteral}"")" : "true")}) and ({(args.Filter != null && args.Filter != string.Empty ? $"{args.Filter}" : "true")})", orderby: $"{args.OrderBy}", expand: "Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                    users = result.Value.AsODataEnumerable();
                    count = result.Count;
                }
                catch (Exception ex)
                {
                    // On failure, users and count keep their previous values and the exception
                    // details are not shown.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Users" });
                }
            }
        }

        /// <summary>
        /// A null args (a click on the main button) or value "0" opens the AddUser dialog. Value
        /// "1" leaves the app for the Microsoft identity authorize endpoint.
        /// </summary>
        protected async Task AddButtonClick(RadzenSplitButtonItem args)
        {
            if (args == null || args.Value == "0")
            {
                await DialogService.OpenAsync<AddUser>($"Add New User", null, new DialogOptions() { Width = $"{globals.dialogueWidth}" });
                await grid0.Reload();
            }

            if (args != null && args.Value == "1")
            {
                // The authority and client id come from the MSGraph configuration section, and the
                // scopes requested are user.readbasic.all and groupmember.read.all.
                NavigationManager.NavigateTo($"{configuration["MSGraph:Authority"]}/oauth2/v2.0/authorize?client_id={configuration["MSGraph:ClientId"]}&scope=user.readbasic.all%20groupmember.read.all&response_type=code&redirect_uri={NavigationManager.BaseUri}Users&response_mode=query", false, false);
            }
        }
        protected async Task EditRow(DataGridRowMouseEventArgs<UserTenantAssignment> args)
        {
            // The dialog is keyed by the assignment id, not the user id.
            await DialogService.OpenAsync<AddEditUser>("Edit User",
                new Dictionary<string, object> { { "tenantassignmentid", args.Data.id } },
                new DialogOptions() { Width = $"{globals.dialogueWidth}" });

            await grid0.Reload();
        }
        protected async Task CompleteButtonClick(MouseEventArgs args, User user)
        {
            // This does not reload the grid after the dialog closes.
            await DialogService.OpenAsync<CompleteUserCourse>("Complete Courses", new Dictionary<string, object> { { "userid", user.id } }, new DialogOptions() { Width = "80%" });
        }
        protected async Task AssignButtonClick(MouseEventArgs args, User user)
        {
            await DialogService.OpenAsync<AssignUser>("Assign Courses to " + user.full_name, new Dictionary<string, object> { { "userid", user.id } }, new DialogOptions() { Width = "80%" });
        }

        protected async Task CourseManageButtonClick(MouseEventArgs args, User user)
        {
            // This opens the same AssignUser component as AssignButtonClick, and only the title
            // differs.
            await DialogService.OpenAsync<AssignUser>("Manage Courses for " + user.full_name, new Dictionary<string, object> { { "userid", user.id } }, new DialogOptions() { Width = "80%" });
        }

        protected async Task UserViewAssignmentsClick(MouseEventArgs args, User user)
        {
            await DialogService.OpenAsync<CourseAssignments>(user.full_name + "'s Course Assignments", new Dictionary<string, object> { { "userid", user.id } }, new DialogOptions() { Width = "80%" });
        }
        protected async Task ShowContextMenuWithItems(MouseEventArgs args, UserTenantAssignment assignment)
        {
            // The item values "0" and "1" must match the cases in OnContextMenuItemClick.
            ContextMenuService.Open(args, new List<ContextMenuItem>
                            {
                                new ContextMenuItem() { Text = "Edit User", Value = "0", Icon = "edit" },
                new ContextMenuItem() { Text = "View Course Attempts", Value = "1", Icon = "find_in_page" },


            }, async (x) => {
                await OnContextMenuItemClick((string)x.Value, assignment);
            });
        }

        protected async Task OnContextMenuItemClick(string value, UserTenantAssignment assignment)
        {
            switch (value)
            {
                case "0":
                    await DialogService.OpenAsync<AddEditUser>("Modify User",
                new Dictionary<string, object> { { "tenantassignmentid", assignment.id } },
                new DialogOptions() { Width = $"{globals.dialogueWidth}" });

                    await grid0.Reload();
                    break;

                case "1":
                    // Course attempts are looked up by the assignment's user_id, not by the
                    // assignment id.
                    await DialogService.OpenAsync<CourseAttempts>($"Course Attempts", new Dictionary<string, object> { { "userid", assignment.user_id } }, new DialogOptions() { Width = $"{globals.dialogueWidth}" });
                    break;


                // Unknown values are ignored.
                default:
                    break;
            }
        }

        protected async Task ResendInvite(UserTenantAssignment assignment)
        {
            // Confirm returns a nullable bool, so closing the dialog (null) counts as a no.
            if (await DialogService.Confirm($"Resend invite code to {assignment.User.full_name}?", "Confirm") == true)
            {
                // The user is fetched again with InviteCodes expanded, because the grid query does
                // not load invite codes.
                var user = (await melletixService.GetUsers(filter: $"id eq {assignment.user_id}", expand: "InviteCodes")).Value.FirstOrDefault();
                // If there is no invite code for the selected tenant, the method returns without
                // any notification.
                if (user?.InviteCodes?.FirstOrDefault(x => x?.tenant_id == currentUser.selectedTenantId) == null)
                {
                    return;
                }
                var inviteCode = user?.InviteCodes?.FirstOrDefault(x => x?.tenant_id == currentUser.selectedTenantId)?.invite_code;
                try
                {
                    await AutomationService.flow_inviteUser(user, inviteCode, currentUser.selectedTenantName);
                }
                catch (Exception e)
                {
                    // The early return keeps the success message from also showing.
                    NotificationService.Notify(NotificationSeverity.Error, "Error", $"Invitation to {assignment.User.full_name} was not sent: {e.Message}");
                    return;
                }

                NotificationService.Notify(NotificationSeverity.Success, "Success!", $"Invitation sent to {assignment.User.full_name}!");
            }
        }
    }
}
