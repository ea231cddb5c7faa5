/*
 * Edits one automation rule inside a dialog, with the rule chosen by the id query parameter. The
 * rule is fetched once the page initializes. The group and tenant load handlers each fill a list
 * and its count. Submitting stamps the audit fields, saves the rule and closes the dialog with the
 * rule as its result, while cancelling closes it with null. Load failures raise a notification,
 * and save failures set an error flag.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Radzen;
using Radzen.Blazor;

using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Route("/edit-automation-rule")]
    public partial class EditAutomationRule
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

        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Comes from the query string, so /edit-automation-rule?id=5 sets it to 5; the same value
        /// keys both the fetch and the update.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        /// <summary>
        /// True from the start of FormSubmit until it finishes, whether the save succeeds or fails.
        /// </summary>
        protected bool submittingData = false;

        /// <summary>
        /// Set when the update throws; nothing in this class clears it again.
        /// </summary>
        protected bool errorVisible;
        protected AutomationRule automationRule;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groupsForgroupId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Tenant> tenantsFortenantId;

        protected int groupsForgroupIdCount;
        protected MELLETIX.Server.Models.melletix.Group? groupsForgroupIdValue;

        protected int tenantsFortenantIdCount;
        protected MELLETIX.Server.Models.melletix.Tenant? tenantsFortenantIdValue;

        protected override async Task OnInitializedAsync()
        {
            // automationRule stays null until this await completes.
            automationRule = await melletixService.GetAutomationRuleById(null, id);
        }
        protected async Task groupsForgroupIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Groups are limited to the user's selected tenant by an OData filter, so a
                // selectedTenantId of 3 gives "tenant_id eq 3". The paging values in args are not
                // passed on, so every matching group is requested.
                var result = await melletixService.GetGroups(filter: $"tenant_id eq {currentUser.selectedTenantId}",expand: null, top: null, skip: null, count: null, orderby: null, select: null);
                groupsForgroupId = result.Value.AsODataEnumerable();
                groupsForgroupIdCount = result.Count;
            }
            catch (System.Exception ex)
            {
                // The exception is not rethrown, and the earlier list and count are kept.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Group" });
            }
        }

        protected async Task tenantsFortenantIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Tenants are requested with no filter at all.
                var result = await melletixService.GetTenants(filter: null,expand: null, top: null, skip: null, count: null, orderby: null, select: null);
                tenantsFortenantId = result.Value.AsODataEnumerable();
                tenantsFortenantIdCount = result.Count;
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Tenant" });
            }
        }

        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // Audit fields are set before the update so they are saved with it, using UTC
                // time.
                automationRule.modified = System.DateTime.UtcNow;
                automationRule.modified_by = currentUser.email;
                await melletixService.UpdateAutomationRule(id, automationRule);

                // Reached only if the update did not throw, so on failure the dialog stays open.
                DialogService.Close(automationRule);
            }
            catch (System.Exception ex)
            {
                errorVisible = true;
            }
            // Runs after both the success and failure paths, because the catch does not rethrow.
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }
    }
}
