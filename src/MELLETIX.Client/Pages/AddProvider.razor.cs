/*
 * Lets a signed-in user create a provider record from a Radzen dialog. The page starts with an
 * empty provider, and the form edits it. On submit, the code stamps audit and tenant fields from
 * the cascaded current user, saves the record through melletixService and closes the dialog with
 * the provider. Cancel closes the dialog with null.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Authorization;

using Radzen;
using Radzen.Blazor;

using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Server;
using MELLETIX.Server.Data;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/add-provider")]
    public partial class AddProvider : ComponentBase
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

        protected override async Task OnInitializedAsync()
        {
            // Starts the form with a non-null provider to bind to.
            provider = new MELLETIX.Server.Models.melletix.Provider();
        }

        protected bool submittingData = false;

        protected bool errorVisible;

        protected MELLETIX.Server.Models.melletix.Provider provider;

        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

        protected async Task FormSubmit()
        {
            // The flag stays true for the whole save and is cleared after success or failure.
            submittingData = true;
            try
            {
                // The two UtcNow reads are separate, so created and modified can differ slightly.
                provider.created = System.DateTime.UtcNow;
                provider.modified = System.DateTime.UtcNow;
                provider.modified_by = currentUser.email;
                provider.created_by = currentUser.email;
                provider.tenant_id = currentUser.selectedTenantId;

                var result = await melletixService.CreateProvider(provider);
                DialogService.Close(provider);
            }
            catch (System.Exception ex)
            {
                // If any step fails, the code only sets the error flag, so the dialog stays open
                // with its data.
                errorVisible = true;
            }
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Closing with null tells the opener that nothing was created.
            DialogService.Close(null);
        }

    }
}
