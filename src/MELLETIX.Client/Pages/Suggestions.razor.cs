/*
 * Backs the suggestions dialog. Each time parameters are set, it builds a fresh Suggestion stamped
 * with the cascaded user's email and selected tenant. Submit sends that suggestion through
 * melletixService and closes the dialog. Cancel closes the dialog without sending anything.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using System.Text.Json;

namespace MELLETIX.Client.Pages
{
    [Route("/suggestions")]
    public partial class Suggestions
    {
        [Inject] protected IJSRuntime JSRuntime { get; set; }

        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Inject] protected DialogService DialogService { get; set; }
        [Inject] protected TooltipService TooltipService { get; set; }
        [Inject] protected ContextMenuService ContextMenuService { get; set; }
        [Inject] protected NotificationService NotificationService { get; set; }


        [Inject]
        public MELLETIX.Client.melletixService melletixService { get; set; }
        [Inject]
        protected GlobalsService globals { get; set; }



        [CascadingParameter]
        public User currentUser { get; set; }
        protected Suggestion suggestion { get; set; }

        protected async override Task OnParametersSetAsync()
        {
            // This runs on every parameter change, so any edits to the previous object are
            // discarded. currentUser must be cascaded, because a null user throws here.
            suggestion = new Suggestion() { email = currentUser.email, tenant_id = currentUser.selectedTenantId};
        }
        protected async Task Submit()
        {
            try
            {
                await melletixService.CreateSuggestion(suggestion);
                // Reached only when the create call returns without throwing, so a failed submit
                // leaves the dialog open for another try.
                DialogService.Close();
            }
            catch (System.Exception ex)
            {
                // The failure is reported as a notification and not rethrown.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error, Unable to create suggestion!", Detail = ex.Message ?? "" });
            }
        }
        protected async Task Cancel(MouseEventArgs args)
        {
            DialogService.Close();
        }
    }
}
