/*
 * Blazor dialog form that adds a user to the signed-in user's selected tenant and can also give
 * that user an app role. On start it binds the form to the passed-in user and loads the tenant's
 * app roles. Load-data handlers fill the business unit, job role and tenant pickers, and each one
 * shows an error notification if it fails. Submitting stamps audit fields, creates the user only
 * when the model has no positive id, and then records a role assignment if a role was picked. The
 * dialog closes with the saved user, or with null on cancel. The cascading currentUser must be set
 * before startup because every tenant filter reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;


using MELLETIX.Server.Models.melletix;
using MELLETIX.Client;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/add-user-new")]
    public partial class AddUserNew : ComponentBase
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
        public MELLETIX.Server.Models.melletix.User parameter_user { get; set; }

        /// <summary>
        /// True only while FormSubmit runs; it is reset after both the success and the failure
        /// path.
        /// </summary>
        protected bool submittingData = false;

        /// <summary>
        /// Set when submission throws, and never cleared in this component.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// Form model; it refers to the same object as parameter_user, so edits made through the
        /// form change the caller's object.
        /// </summary>
        protected MELLETIX.Server.Models.melletix.User u;

        protected IEnumerable<MELLETIX.Server.Models.melletix.BusinessUnit> businessUnitsForBusinessUnitId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.UserJobRole> userJobRolesForjobRoleId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Tenant> tenantsFortenantId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.UserRole> appRoles;
        /// <summary>
        /// Stays null when no role is picked, in which case no role assignment is created.
        /// </summary>
        protected MELLETIX.Server.Models.melletix.UserRole? appRolesValue = null;

        protected int businessUnitsForBusinessUnitIdCount;
        protected MELLETIX.Server.Models.melletix.Group groupsForgroupIdValue;
        protected int userJobRolesForjobRoleIdCount;
        protected MELLETIX.Server.Models.melletix.UserJobRole userJobRolesForjobRoleIdValue;
        protected int tenantsFortenantIdCount;
        protected MELLETIX.Server.Models.melletix.Tenant tenantsFortenantIdValue;

        protected override async Task OnInitializedAsync()
        {
            u = parameter_user;
            // The filter text comes from the tenant id, so tenant 7 gives "tenant_id eq 7".
            // Nothing catches a failure here.
            var appRolesResult = await melletixService.GetUserRoles(filter: $"tenant_id eq {currentUser.selectedTenantId}");
            appRoles = appRolesResult.Value.AsODataEnumerable();
        }

        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }


        /// <summary>
        /// The args are ignored, so every call reloads the whole tenant-filtered list and its total
        /// count.
        /// </summary>
        protected async Task businessUnitsForBusinessUnitIdLoadData(LoadDataArgs args)
        {
            try
            {
                var buResult = await melletixService.GetBusinessUnits(filter: $"tenant_id eq {currentUser.selectedTenantId}");
                businessUnitsForBusinessUnitId = buResult.Value.AsODataEnumerable();
                businessUnitsForBusinessUnitIdCount = buResult.Count;
            }
            catch (System.Exception bUErr)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = "Unable to load buisness units" });
            }
        }


        protected async Task userJobRolesForjobRoleIdLoadData(LoadDataArgs args)
        {
            try
            {
                var userJobRolesForjobRoleIdResult = await melletixService.GetUserJobRoles(filter: $"tenant_id eq {currentUser.selectedTenantId}");
                userJobRolesForjobRoleId = userJobRolesForjobRoleIdResult.Value.AsODataEnumerable();
                userJobRolesForjobRoleIdCount = userJobRolesForjobRoleIdResult.Count;
            }
            catch (System.Exception userJobRolesForjobRoleIdErr)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = "Unable to load UserJobRole" });
            }
        }

        /// <summary>
        /// Unlike the other loaders, this one fetches tenants with no tenant filter.
        /// </summary>
        protected async Task tenantsFortenantIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetTenants();
                tenantsFortenantId = result.Value.AsODataEnumerable();
                tenantsFortenantIdCount = result.Count;
            }
            catch (System.Exception tenantsFortenantIdErr)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = "Unable to load Tenant" });
            }
        }
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // These stamps matter when u.id is positive, because u itself then becomes the
                // result.
                u.created = DateTime.UtcNow;
                u.created_by = currentUser.email;
                u.modified = DateTime.UtcNow;
                u.modified_by = currentUser.email;
                
                // Only the listed fields are copied, so the new record's id stays at its default
                // until the service returns the saved user.
                var user = new MELLETIX.Server.Models.melletix.User {
                    // standards
                    created = DateTime.UtcNow,
                    modified = DateTime.UtcNow,
                    created_by = currentUser.email,
                    modified_by = currentUser.email,
                    // from input
                    uid = u.uid,
                    first_name = u.first_name,
                    last_name = u.last_name,
                    job_role_id = u.job_role_id,
                    email = u.email,
                    active = u.active,
                    business_unit_id = u.business_unit_id
                };

                // If u.id is 12, nothing is created and result is u; if u.id is 0, the created
                // user is returned and its id is copied back to u.
                var result = u.id > 0 ? u : await melletixService.CreateUser(user);
                u.id = result.id;

                // Built before the null check; user_role_id stays null when no role was picked.
                var roleAssignment = new MELLETIX.Server.Models.melletix.UserRoleAssignment
                {
                    created = DateTime.UtcNow,
                    modified = DateTime.UtcNow,
                    created_by = currentUser.email,
                    modified_by = currentUser.email,
                    user_id = result.id,
                    user_role_id = appRolesValue?.id,
                    tenant_id = currentUser.selectedTenantId
                };
                if (appRolesValue != null)
                {
                    // Runs only after the user has an id, because the assignment links to
                    // result.id.
                    await melletixService.CreateUserRoleAssignment(roleAssignment);
                }

                // The caller of the dialog receives the saved user as the close result.
                DialogService.Close(result);
            }
            catch (Exception ex)
            {
                // The dialog stays open so the error can be shown, and submittingData is still
                // reset below.
                errorVisible = true;
            }
            submittingData = false;
        }
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Closing with null lets the caller tell a cancel apart from a saved user.
            DialogService.Close(null);
        }
    }
}
