/*
 * Backs a dialog for editing one user-group assignment. On start it loads the record named by the
 * query-string id. Two dropdown load handlers fill group and user options limited to the current
 * user's selected tenant, and they also look up the item the record already points to. Both
 * handlers read the record that initialisation loads. Saving stamps audit fields, writes the
 * record back and closes the dialog with it. Cancelling closes the dialog with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MELLETIX.Server.Models.melletix;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client;

namespace MELLETIX.Client.Pages
{
  [Authorize]
    [Route("/edit-user-group-assignment")]
    public partial class EditUserGroupAssignment : ComponentBase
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

        /// <summary>
        /// True only while FormSubmit is awaiting the update, and reset once it finishes either
        /// way.
        /// </summary>
        protected bool submittingData = false;
        protected bool errorVisible;
        protected UserGroupAssignment userGroupAssignment;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groupsForgroupId;
	
		protected IEnumerable<MELLETIX.Server.Models.melletix.User> usersForuserId;

   
    /// <summary>
    /// Holds the total count the service returns for the group query. It is filled only when a
    /// count was requested.
    /// </summary>
    protected int groupsForgroupIdCount;
	
    /// <summary>
    /// Looked up by id on its own, so the assigned group can be shown even when the current page or
    /// text filter leaves it out of groupsForgroupId.
    /// </summary>
    protected MELLETIX.Server.Models.melletix.Group groupsForgroupIdValue;
   
    protected int usersForuserIdCount;
	
    protected MELLETIX.Server.Models.melletix.User usersForuserIdValue;

        protected override async Task OnInitializedAsync()
        {
            userGroupAssignment = await melletixService.GetUserGroupAssignmentById(expand: null, id: id);
        }
        protected async Task groupsForgroupIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Matches on tenant plus a substring of the name. Single quotes are doubled, as an
                // OData string literal needs, so O'Brien becomes O''Brien. A count is asked for
                // only when both Top and Skip are present.
                var result = await melletixService.GetGroups(
                    filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(name, '{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}')",
                    orderby: $"{args.OrderBy}",
                    expand: null,
                    top: args.Top , skip: args.Skip, count:args.Top != null && args.Skip != null);
                groupsForgroupId = result.Value.AsODataEnumerable();
                groupsForgroupIdCount = result.Count;

                // With a nullable group_id, this runs only when the record has a group. The lookup
                // by id carries no tenant condition.
                if (!object.Equals(userGroupAssignment.group_id, null))
                {
                    var valueResult = await melletixService.GetGroups(filter: $@"id eq {userGroupAssignment.group_id}");
                    var firstItem = valueResult.Value.FirstOrDefault();
                    if (firstItem != null)
                    {
                        groupsForgroupIdValue = firstItem;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The error is turned into a notification, and the option list and selected value
                // keep whatever they held before.
                NotificationService.Notify(new NotificationMessage(){ Severity = NotificationSeverity.Error,Summary = $"Error",Detail = $"Unable to load Group"});
            }
        }
        /// <summary>
        /// Supplies selectedTenantId for both queries and the email written to modified_by.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }
        protected async Task usersForuserIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Users come through their tenant assignments. The text filter goes inside the
                // User expansion, not the top-level filter, so the count reflects tenant
                // assignments.
                var result = await melletixService.GetUserTenantAssignments(
                    filter: $@"tenant_id eq {currentUser.selectedTenantId}",
                    orderby: $"{args.OrderBy}",
                    expand: $@"Tenant,User($filter=contains(first_name,'{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}') or contains(last_name,'{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}') or contains(email,'{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}');$expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))",
                    top: args.Top , skip: args.Skip, count:args.Top != null && args.Skip != null);
                // Turns each tenant assignment into its expanded User.
                usersForuserId = result.Value.AsODataEnumerable().Select(x => x.User);
                usersForuserIdCount = result.Count;

                if (!object.Equals(userGroupAssignment.user_id, null))
                {
                    var valueResult = await melletixService.GetUsers(filter: $@"id eq {userGroupAssignment.user_id}");
                    var firstItem = valueResult.Value.FirstOrDefault();
                    if (firstItem != null)
                    {
                        usersForuserIdValue = firstItem;
                    }
                }
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage(){ Severity = NotificationSeverity.Error,Summary = $"Error",Detail = $"Unable to load User"});
            }
        }
        protected async Task FormSubmit()
        {
            submittingData=true;

            try
            {
                // The timestamp is in UTC. The update uses the query-string id, not the record's
                // own key.
                userGroupAssignment.modified = DateTime.UtcNow;
                userGroupAssignment.modified_by = currentUser.email;
                await melletixService.UpdateUserGroupAssignment(id: id, userGroupAssignment);
                // Returns the saved record to whatever opened the dialog.
                DialogService.Close(userGroupAssignment);
            }
            catch (System.Exception ex)
            {
                // On failure the dialog stays open and only this flag changes.
                errorVisible = true;
            }
            submittingData=false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // A null result tells the opener that nothing was saved.
            DialogService.Close(null);
        }
    }
}
