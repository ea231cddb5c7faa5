/*
 * Blazor dialog page for editing one group. On load it fetches the group with its user and
 * default-course assignments, plus the current tenant's job roles, business units and courses.
 * Group membership goes through a paged user grid, and each add or remove is sent to the service
 * as soon as it is confirmed. Default-course rows are only changed in memory until FormSubmit
 * writes them: updates first, then deletions queued in removedDefaultAssignments, then creations.
 * The group field is shared by every handler, so OnInitializedAsync must finish before the grid
 * loads or the form is submitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/edit-group")]
    public partial class EditGroup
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

        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Holds the current grid page of users, which grid0LoadData splits into the two lists
        /// below by checking each user's group assignments against id.
        /// </summary>
        protected IEnumerable<MELLETIX.Server.Models.melletix.User> users;
        protected IEnumerable<MELLETIX.Server.Models.melletix.User> usersInGroup;
        protected IEnumerable<MELLETIX.Server.Models.melletix.User> usersNotInGroup;
        /// <summary>
        /// grid0LoadData replaces this list on every load, so selections are cleared after each
        /// page change, filter or reload.
        /// </summary>
        protected List<MELLETIX.Server.Models.melletix.User> selectedUsers = new List<User>();
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.User> grid0;

        protected IEnumerable<MELLETIX.Server.Models.melletix.UserJobRole> jobRoles;

        protected IEnumerable<MELLETIX.Server.Models.melletix.BusinessUnit> businessUnits;

        protected List<MELLETIX.Server.Models.melletix.UserJobRole> selectedJobRoles = new List<UserJobRole>();
        protected List<MELLETIX.Server.Models.melletix.BusinessUnit> selectedBusinessUnits = new List<BusinessUnit>();

        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.GroupDefaultAssignment> defaultGrid;
        protected bool submittingData = false;

        protected bool errorVisible;
        protected MELLETIX.Server.Models.melletix.Group group;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Course> courseOptions { get; set; }

        /// <summary>
        /// Only assignments that already exist on the server (id &gt; 0) are queued here;
        /// FormSubmit deletes each one by id.
        /// </summary>
        protected List<GroupDefaultAssignment> removedDefaultAssignments = new List<GroupDefaultAssignment>();

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            // Course is expanded inside GroupDefaultAssignments so the default-course grid can
            // show each course without another request.
            group = await melletixService.GetGroupById(expand: "UserGroupAssignments,GroupDefaultAssignments,GroupDefaultAssignments($expand = Course)", id: id);
            // Every lookup is limited to currentUser.selectedTenantId, so the cascaded user must
            // be present before initialization runs.
            var jobRolesResult = await melletixService.GetUserJobRoles(filter: $"tenant_id eq {currentUser.selectedTenantId}");
            this.jobRoles = jobRolesResult.Value;
            var businessUnitsResult = await melletixService.GetBusinessUnits(filter: $"tenant_id eq {currentUser.selectedTenantId}");
            this.businessUnits = businessUnitsResult.Value;
            await loadCourseOptions();
        }
        protected async System.Threading.Tasks.Task FormSubmit()
        {
            submittingData = true;
            try
            {
                group.modified = DateTime.UtcNow;
                group.modified_by = currentUser.email;
                var response = await melletixService.UpdateGroup(id, group);
                // Default-course rows are written only if the group update returned a response,
                // but the dialog closes either way.
                if (response != null)
                {
                    // Rows are split by id: id > 0 rows are updated, id == 0 rows are created
                    // later. For example, two saved rows, one deleted row and one added row give
                    // two updates, one delete and one create.
                    foreach (var item in group.GroupDefaultAssignments.Where(x => x.id > 0))
                    {
                        await melletixService.UpdateGroupDefaultAssignment(item.id, item);
                    }
                    foreach (var item in removedDefaultAssignments)
                    {
                        await melletixService.DeleteGroupDefaultAssignment(item.id);
                    }
                    foreach (var item in group.GroupDefaultAssignments.Where(x => x.id == 0))
                    {
                        // Rows added by onAddDefaultCourse have no group_id yet, so it is set here
                        // just before each one is created.
                        item.group_id = this.id;
                        await melletixService.CreateGroupDefaultAssignment(item);
                    }
                }

                // Passing the group back lets the caller see the edited values; if an exception is
                // thrown, this is skipped and the dialog stays open with errorVisible set.
                DialogService.Close(group);
            }
            catch (Exception ex)
            {
                errorVisible = true;
            }
            // Runs after both the success path and the caught-exception path, so the busy flag is
            // always cleared.
            submittingData = false;
        }

        protected async System.Threading.Tasks.Task grid0LoadData(LoadDataArgs args)
        {
            // Refreshes the membership rows so RemoveUser can find current assignment ids after
            // earlier adds or removes.
            group.UserGroupAssignments = (await melletixService.GetGroupById(expand: "UserGroupAssignments", id: id)).UserGroupAssignments;
            var filterText = EscapeODataString(args.Filter);
            // The escaped search text sits inside a nested $filter on the expanded User, not on
            // the outer tenant query. A total count is requested only when both Top and Skip are
            // supplied.
            var result = await melletixService.GetUserTenantAssignments(filter: $"tenant_id eq {currentUser.selectedTenantId}", top: args.Top, skip: args.Skip, orderby: $"{args.OrderBy}", expand: $"Tenant,User($filter=contains(first_name,'{filterText}') or contains(last_name,'{filterText}') or contains(email,'{filterText}');$expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", count: (args.Top != null && args.Skip != null));

            users = result.Value.AsODataEnumerable().Select(x => x.User);
            // Example: a user with assignments to groups 3 and 7 goes into usersInGroup when id is
            // 7, and into usersNotInGroup when id is 5.
            usersInGroup = users.Where(x => x.UserGroupAssignments.Select(y => y.group_id).Contains(id));
            usersNotInGroup = users.Where(x => !x.UserGroupAssignments.Select(y => y.group_id).Contains(id));
            selectedUsers = new List<User>();
        }

        private static string EscapeODataString(string value)
        {
            // Doubles single quotes, as OData string literals require, so "O'Brien" becomes
            // "O''Brien". Null or empty input becomes "".
            return string.IsNullOrEmpty(value) ? "" : value.Replace("'", "''");
        }

        protected async System.Threading.Tasks.Task RemoveUser(MELLETIX.Server.Models.melletix.User user)
        {
            var confirmResult = await DialogService.Confirm("Remove this user from the group?", "Remove User");
            if (confirmResult == true)
            {
                // Looks up this user's assignment row in the membership list refreshed by the last
                // grid load.
                var assignmentId = group.UserGroupAssignments.Where(x => x.user_id == user.id).FirstOrDefault().id;
                await melletixService.DeleteUserGroupAssignment(assignmentId);
            }
            // The reload also runs when the user cancels, so the grid is refreshed in both cases.
            StateHasChanged();
            await grid0.Reload();
        }

        protected async System.Threading.Tasks.Task loadCourseOptions()
        {
            var coursesResult = await melletixService.GetCourses(filter: $"tenant_id eq {currentUser.selectedTenantId}");
            this.courseOptions = coursesResult.Value;
        }

        protected async System.Threading.Tasks.Task AddUsers(MouseEventArgs args)
        {
            var confirmResult = await DialogService.Confirm("Add these users to this group?", "Add Users");
            if (confirmResult == true)
            {
                // Sends one create request per selected user, awaiting each in turn.
                foreach (var user in selectedUsers) // loop selected users list
                {
                    var userGroup = new UserGroupAssignment // the object with the selected user info
                    {
                        user_id = user.id,
                        group_id = id,
                        created = DateTime.UtcNow,
                        created_by = currentUser.email,
                        modified = DateTime.UtcNow,
                        modified_by = currentUser.email,
                        tenant_id = currentUser.selectedTenantId
                    };
                    await melletixService.CreateUserGroupAssignment(userGroup); // post the assignment
                }
            }
            // Reloading calls grid0LoadData, which rebuilds the in-group and not-in-group lists
            // and clears the selection.
            await grid0.Reload();
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        protected async System.Threading.Tasks.Task onAddDefaultCourse()
        {
            // id keeps its default of 0, which is how FormSubmit recognises the row as new.
            var newItem = new GroupDefaultAssignment
            {
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = currentUser.email,
                modified_by = currentUser.email,
                tenant_id = currentUser.selectedTenantId
            };
            // The row exists only in the in-memory collection until FormSubmit creates it.
            group.GroupDefaultAssignments.Add(newItem);
            await defaultGrid.Reload();
            // Puts the new row straight into edit mode; this call is not awaited.
            onEditDefaultCourse(newItem);
        }

        protected async System.Threading.Tasks.Task onEditDefaultCourse(GroupDefaultAssignment assignment)
        {
            defaultGrid.EditRow(assignment);
        }

        protected async System.Threading.Tasks.Task onDeleteDefaultCourse(GroupDefaultAssignment assignment)
        {
            // A row that was never saved (id 0) is simply dropped, while a saved row is also
            // queued for deletion on submit.
            group.GroupDefaultAssignments.Remove(assignment);
            if (assignment.id > 0)
            {
                removedDefaultAssignments.Add(assignment);
            }
        }
    }
}
