/*
 * Lets a signed-in user create a tenant from a dialog and become its admin. A blank Tenant is
 * bound to the form on init. On submit, audit fields are stamped with the current UTC time and
 * user's email, and the tenant is saved. A UserTenantAssignment is then saved that makes the
 * current user an accepted Admin. The dialog closes with the new tenant, or with null on cancel.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Server.Models.melletix;
using System;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/add-tenant")]
    public partial class AddTenant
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
        /// Creating the tenant here gives the form a non-null object to bind to before the first
        /// render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            tenant = new Tenant();
        }

        protected bool submittingData = false;
        protected bool errorVisible = false;
        protected Tenant tenant;

        /// <summary>
        /// This is supplied by an ancestor component. If it is null, FormSubmit throws when reading
        /// its email, and the catch shows the error.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        protected async Task FormSubmit()
        {
            submittingData = true;

            try
            {
                tenant.created = DateTime.UtcNow;
                tenant.created_by = currentUser.email;
                tenant.modified = DateTime.UtcNow;
                tenant.modified_by = currentUser.email;

                // The tenant is created first because the assignment below needs the id that this
                // call returns.
                Tenant newTenant = await melletixService.CreateTenant(tenant);

                UserTenantAssignment userTenantAssignment = new UserTenantAssignment  { user_accepted = true,
                                                                                        created = DateTime.UtcNow,
                                                                                        modified = DateTime.UtcNow,
                                                                                        created_by = currentUser.email,
                                                                                        modified_by = currentUser.email,
                                                                                        tenant_id = newTenant.id,
                                                                                        tenant_role = UserTenantAssignment.Role.Admin,
                                                                                        user_id = currentUser.id };

                await melletixService.CreateUserTenantAssignment(userTenantAssignment);
                
                // The caller receives the created tenant, while CancelButtonClick returns null, so
                // the two outcomes can be told apart.
                DialogService.Close(newTenant);
            }
            catch (Exception)
            {
                // A failure in either service call keeps the dialog open and shows the error.
                errorVisible = true;
            }

            // The catch swallows the exception, so this reset runs after both success and failure.
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }
    }
}
