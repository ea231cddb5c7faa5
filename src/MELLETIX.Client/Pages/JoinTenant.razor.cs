/*
 * Code-behind for a page where a signed-in user joins a tenant. OnInitializedAsync loads the
 * cascaded user's record with invite codes and tenant assignments. The user then either enters an
 * invite code, which is matched against that record and, once confirmed, marks the matching
 * assignment accepted, or creates a tenant through a dialog. Both paths then set the
 * selected-tenant fields on currentUser and the shared globals.isAdmin flag, close the dialog and
 * force a full reload of the root page. The invite path reads userData, so it relies on loading
 * having finished.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using MELLETIX.Server.Models.melletix;
using MELLETIX;
using Microsoft.AspNetCore.Components.Web;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/join-tenant")]
    public partial class JoinTenant
    {
        /// <summary>
        /// Set when FormSubmit catches an exception from closing the dialog.
        /// </summary>
        protected bool errorVisible;
        protected bool submittingData = false;

        /// <summary>
        /// Compared by exact, case-sensitive string equality against the loaded invite codes.
        /// </summary>
        protected string invitecode;

        protected MELLETIX.Server.Models.melletix.User userData;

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
        protected GlobalsService globals { get; set; }

        [Inject]
        protected ILogger<JoinTenant> Logger { get; set; }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            dataLoaded = false;
            // The expand clause pulls in each invite code's and assignment's Tenant.
            // InviteCodeSubmit reads these, including Tenant.name for the prompt. currentUser must
            // already be cascaded here.
            userData = await melletixService.GetUserById("InviteCodes($expand=Tenant), UserTenantAssignments($expand=Tenant)", currentUser.id);
            dataLoaded = true;
        }
        protected bool dataLoaded { get; set; } = false;

        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

        protected async System.Threading.Tasks.Task FormSubmit()
        {
            submittingData = true;

            try
            {
                // Closes the dialog with no result. Any exception from Close is logged, and
                // errorVisible is set.
                DialogService.Close(null);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                errorVisible = true;
            }

            submittingData = false;
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        protected async System.Threading.Tasks.Task InviteCodeSubmit(MouseEventArgs args)
        {
            if (await ValidateInviteCode())
            {
                // First cannot throw here because ValidateInviteCode just found the code. If codes
                // are duplicated, the first match wins.
                var invite = userData.InviteCodes.Where(x => x.invite_code == invitecode).First();
                // Joining needs an existing assignment for the invite's tenant. With none, the
                // method ends without a message or any change.
                var tenantAssignment = userData.UserTenantAssignments.Where(x => x.tenant_id == invite.tenant_id).FirstOrDefault();
                if(tenantAssignment != null)
                {
                    var confirm = await DialogService.Confirm($"Are you sure you want to join the tenant, \"{tenantAssignment.Tenant.name}\"?", "Join Tenant Confirmation", new ConfirmOptions() { Width = globals.dialogueWidth, OkButtonText = "Confirm", CancelButtonText = "Cancel" });
                    if (confirm == true)
                    {
                        tenantAssignment.user_accepted = true;
                        // The acceptance is saved to the service before any local state changes.
                        await melletixService.UpdateUserTenantAssignment(tenantAssignment.id, tenantAssignment);

                        currentUser.selectedTenantId = tenantAssignment.tenant_id.Value;
                        currentUser.selectedTenantRole = tenantAssignment.tenant_role;
                        currentUser.selectedTenantName = tenantAssignment.Tenant?.name;
                        // Built from currentUser's own assignment list, keeping only accepted
                        // entries. A null tenant_id becomes 0, and a null list leaves
                        // userTenantIds null.
                        currentUser.userTenantIds = currentUser.UserTenantAssignments?.Where(x => x.user_accepted).Select(x => x.tenant_id.GetValueOrDefault()).ToArray();
                        // True only if an assignment for the selected tenant has the Admin role. A
                        // null list gives false.
                        globals.isAdmin = currentUser.UserTenantAssignments?.Where(x => x.tenant_id == currentUser.selectedTenantId).Select(x => x.tenant_role).Contains(UserTenantAssignment.Role.Admin) ?? false;

                        DialogService.Close(null);
                        // forceLoad true reloads the app rather than navigating inside it.
                        NavigationManager.NavigateTo("/", true);
                        return;
                    }
                }
            }
        }

        protected async System.Threading.Tasks.Task CreateNewTenantClick(MouseEventArgs args)
        {
            var result = await DialogService.OpenAsync<AddTenant>("Create Tenant", null, new DialogOptions() { Width = globals.dialogueWidth });
            // A null result means the create dialog was dismissed, so nothing changes.
            if (result == null)
            {
                return;
            }
            // Makes the creator an accepted Admin of the new tenant. Tenant is not set on this
            // object, so selectedTenantName below becomes null.
            var tenantAssignment = new UserTenantAssignment
            {
                created = DateTime.UtcNow,
                created_by = currentUser.email,
                modified = DateTime.UtcNow,
                modified_by = currentUser.email,
                tenant_id = result.id,
                tenant_role = UserTenantAssignment.Role.Admin,
                user_id = currentUser.id,
                user_accepted = true
            };
            currentUser.selectedTenantId = tenantAssignment.tenant_id.Value;
            currentUser.selectedTenantRole = tenantAssignment.tenant_role;
            currentUser.selectedTenantName = tenantAssignment.Tenant?.name;
            currentUser.userTenantIds = currentUser.UserTenantAssignments?.Where(x => x.user_accepted).Select(x => x.tenant_id.GetValueOrDefault()).ToArray();
            globals.isAdmin = currentUser.UserTenantAssignments?.Where(x => x.tenant_id == currentUser.selectedTenantId).Select(x => x.tenant_role).Contains(UserTenantAssignment.Role.Admin) ?? false;

            DialogService.Close(null);
            NavigationManager.NavigateTo("/", true);
        }

        /// <summary>
        /// Returns true only when invitecode matches one of the user's loaded invite codes. The
        /// method awaits nothing, so it finishes synchronously.
        /// </summary>
        protected async Task<bool> ValidateInviteCode()
        {
            bool success = false;

            if (userData.InviteCodes.Select(x => x.invite_code).Contains(invitecode))
            {
                success=true;
                return success;
            }

            return success;
        }

    }
}
