/*
 * Blazor page that adds or edits a user inside a Radzen dialog. On initialization it resolves the
 * user id, either directly or from a tenant assignment, and loads that user with its group and
 * tenant assignments. Only when a user is found does it load the groups and courses of the current
 * user's selected tenant. Group selections edit the user's assignment collection in memory, and
 * nothing is saved until FormSubmit upserts the whole user.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Net.Http;
using Microsoft.JSInterop;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/modify-user")]
    public partial class AddEditUser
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
        protected ILogger<AddEditUser> Logger { get; set; }

        /// <summary>
        /// The selected tenant id scopes the group and course queries and new assignments, and the
        /// email stamps created_by and modified_by.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        [Parameter]
        public int? userid { get; set; }

        /// <summary>
        /// When positive, this takes precedence: its assignment's user_id overwrites userid before
        /// the user is queried.
        /// </summary>
        [Parameter]
        public int? tenantassignmentid { get; set; }

        /// <summary>
        /// Set only when the upsert throws, and never cleared afterwards.
        /// </summary>
        protected bool errorVisible;
        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groups;        
        protected IEnumerable<MELLETIX.Server.Models.melletix.Course> courses;        
        protected bool submittingData = false;

        protected MELLETIX.Server.Models.melletix.User user;

        protected List<UserGroupAssignment> userGroupAssignments;

        protected List<UserTenantAssignment.Role> roles;

        protected override async Task OnInitializedAsync()
        {
            try
            {

                // If neither id is positive, user stays null and no groups or courses are loaded.
                if ((userid != null && userid > 0) || (tenantassignmentid != null && tenantassignmentid > 0))
                {

                    if (tenantassignmentid != null && tenantassignmentid > 0)
                    {
                        UserTenantAssignment userTenantAssignment = await melletixService.GetUserTenantAssignmentById(id: (int)tenantassignmentid);
                        userid = userTenantAssignment.user_id;
                    }

                    // With tenantassignmentid 7 resolving to userid 12, the filter is "id eq 12"
                    // and the expand is "UserGroupAssignments,UserTenantAssignments($filter=id eq
                    // 7)", so only that tenant assignment is returned.
                    var result = await melletixService.GetUsers(filter: $"id eq {userid}", expand: "UserGroupAssignments,UserTenantAssignments" + ((tenantassignmentid != null && tenantassignmentid > 0) ? $"($filter=id eq {tenantassignmentid})" : String.Empty));

                    user = result.Value.FirstOrDefault();
                }

                if(user != null)
                {
                    // A snapshot taken before any edits; GroupsChanged changes
                    // user.UserGroupAssignments, not this list.
                    userGroupAssignments = user.UserGroupAssignments.ToList();
                    await LoadGroups();
                    await LoadCourses();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only logged, so the page still renders with whatever loaded before
                // the exception.
                Logger.LogError(ex.ToString());
            }
        }

        protected async Task LoadGroups()
        {
            try
            {
                var result = await melletixService.GetGroups(filter: $"tenant_id eq {currentUser.selectedTenantId}");


                groups = result.Value.AsODataEnumerable();
            }
            catch (System.Exception ex)
            {
                Logger.LogError(ex.Message ?? "");
            }
        }

        protected async Task LoadCourses()
        {
            try
            {
                var result = await melletixService.GetCourses(filter: $"tenant_id eq {currentUser.selectedTenantId}");


                courses = result.Value.AsODataEnumerable();
            }
            catch (System.Exception ex)
            {
                Logger.LogError(ex.Message ?? "");
            }
        }

        protected async Task FormSubmit()
        {
            // Set before the await and reset after it in both outcomes, but the dialog closes only
            // on success.
            submittingData = true;

            try
            {
                await melletixService.UpsertUser(user);
                DialogService.Close(null);
            }
            catch (System.Exception ex)
            {
                errorVisible = true;
            }
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        protected async Task AddAssignmentsClick(MouseEventArgs args)
        {
            // Uses user.id, so it needs a user to have loaded.
            await DialogService.OpenAsync<AddUserCourseAssignment>("Add Course Assignment", new Dictionary<string, object>() { { "userid", user.id } });
        }

        protected async Task GroupsChanged(IEnumerable<int> groupIds)
        {
            // Iterates a ToList copy so that removing items does not modify the collection being
            // enumerated.
            foreach (var assignment in user.UserGroupAssignments.ToList())
            {
                // A null group_id counts as 0 here, so it survives only if 0 is selected.
                if (!groupIds.ToList().Contains(assignment.group_id.GetValueOrDefault()))
                {
                    user.UserGroupAssignments.Remove(assignment);
                }
            }

            // With existing groups {1,2} and a selection of {2,3}, group 1 is removed, 3 is added
            // with UTC timestamps and the current email, and 2 is left as it is. A repeated id in
            // the selection is added only once, because the Contains check sees the earlier
            // addition.
            foreach (var grp in groupIds)
            {
                if (!user.UserGroupAssignments.Select(x => x.group_id).Contains(grp))
                {
                    user.UserGroupAssignments.Add(new UserGroupAssignment()
                    {
                        created = DateTime.UtcNow,
                        modified = DateTime.UtcNow,
                        created_by = currentUser.email,
                        modified_by = currentUser.email,
                        group_id = grp,
                        user_id = user.id,
                        tenant_id = currentUser.selectedTenantId
                    });
                }


            }
        }
    }
}
