/*
 * Backs a course edit dialog: it loads one course by its query-string id, fills dropdown lookup
 * lists page by page for the current user's selected tenant, and saves the edited course back
 * through melletixService. Each lookup loader stores its page of rows and the server total in a
 * field pair that the markup binds to. The sub-category list is narrowed on the client to the
 * course's category, both when sub-categories load and when the category selection changes. Saving
 * stamps audit fields, sends the update and closes the dialog with the course, while cancelling
 * closes it with null.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    public partial class EditCourse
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
        /// Bound from the query string and used both to fetch the course on init and as the key
        /// when the update is sent.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        /// <summary>
        /// Set for the length of FormSubmit and cleared whether or not the update succeeded.
        /// </summary>
        protected bool submittingData = false;

        /// <summary>
        /// Set when the update throws; nothing in this class clears it again.
        /// </summary>
        protected bool errorVisible;

        /// <summary>
        /// Loaded once in OnInitializedAsync; the sub-category loader and the category change
        /// handler both read it.
        /// </summary>
        protected Course course;

        protected IEnumerable<Category> categoriesForcategoryId;

        protected IEnumerable<SubCategory> subcategoriesForsubcategoryId;

        /// <summary>
        /// The sub-category rows actually offered for selection, derived from
        /// subcategoriesForsubcategoryId and the chosen category.
        /// </summary>
        protected IEnumerable<SubCategory> subCategoriesFiltered;

        protected IEnumerable<InstructionType> instructionTypesForinstructionTypeId;

        protected IEnumerable<Provider> providersForproviderId;

        protected IEnumerable<Status> statusesForstatusId;

        protected IEnumerable<Tenant> tenantsFortenantId;
        /// <summary>
        /// Each Count field holds the total reported by the server for its lookup, and each Value
        /// field holds the selected item for the matching dropdown.
        /// </summary>
        protected int categoriesForcategoryIdCount;
        protected Category categoriesForcategoryIdValue;
        protected int subcategoriesForsubcategoryIdCount;
        protected SubCategory subcategoriesForsubcategoryIdValue;
        protected int instructionTypesForinstructionTypeIdCount;
        protected InstructionType instructionTypesForinstructionTypeIdValue;
        protected int providersForproviderIdCount;
        protected Provider providersForproviderIdValue;
        protected int statusesForstatusIdCount;
        protected Status statusesForstatusIdValue;
        protected int tenantsFortenantIdCount;
        protected Tenant tenantsFortenantIdValue;


        protected override async Task OnInitializedAsync()
        {
            course = await melletixService.GetCourseById(id: id);
        }

        protected async Task categoriesForcategoryIdLoadData(LoadDataArgs args)
        {
            try
            {
                // The filter keeps rows of the selected tenant whose created_by contains the typed
                // text. Single quotes are doubled so the text stays a valid OData string literal,
                // for example O'Brien becomes O''Brien. With no text the filter is
                // contains(created_by, ''), which keeps every row with a created_by value. A total
                // count is requested only when both Top and Skip are supplied.
                var result = await melletixService.GetCategories(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                categoriesForcategoryId = result.Value.AsODataEnumerable();
                categoriesForcategoryIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Category" });
            }
        }

        protected async Task subcategoriesForsubcategoryIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Unlike the other loaders, this one sends no search text and no ordering;
                // narrowing by category happens on the client, over the returned page only.
                var result = await melletixService.GetSubCategories(filter: $"tenant_id eq {currentUser.selectedTenantId}", orderby: null, expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                subcategoriesForsubcategoryId = result.Value.AsODataEnumerable();
                subcategoriesForsubcategoryIdCount = result.Count;
                // Where is deferred and the lambda captures the course field, so
                // course.category_id is read each time the filtered list is enumerated, not at
                // this line.
                subCategoriesFiltered = subcategoriesForsubcategoryId.Where(x => x.category_id == course.category_id);

            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Sub-Category" });
            }
        }

        /// <summary>
        /// Same query shape as the category loader, applied to instruction types.
        /// </summary>
        protected async Task instructionTypesForinstructionTypeIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetInstructionTypes(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                instructionTypesForinstructionTypeId = result.Value.AsODataEnumerable();
                instructionTypesForinstructionTypeIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load InstructionType" });
            }
        }

        /// <summary>
        /// Same query shape as the category loader, applied to providers.
        /// </summary>
        protected async Task providersForproviderIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetProviders(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                providersForproviderId = result.Value.AsODataEnumerable();
                providersForproviderIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Provider" });
            }
        }

        /// <summary>
        /// Same query shape as the category loader, applied to statuses.
        /// </summary>
        protected async Task statusesForstatusIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetStatuses(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                statusesForstatusId = result.Value.AsODataEnumerable();
                statusesForstatusIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Status" });
            }
        }

        /// <summary>
        /// Same query shape as the category loader, applied to tenants, so results are also limited
        /// to the selected tenant id.
        /// </summary>
        protected async Task tenantsFortenantIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetTenants(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(string.IsNullOrEmpty(args.Filter) ? "" : args.Filter.Replace("'", "''"))}')", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                tenantsFortenantId = result.Value.AsODataEnumerable();
                tenantsFortenantIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Tenant" });
            }
        }

        /// <summary>
        /// On success the dialog closes and hands back the updated course; on failure the dialog
        /// stays open with errorVisible set.
        /// </summary>
        protected async Task FormSubmit()
        {
            submittingData = true;

            try
            {
                // Audit fields are stamped just before the update so the saved record carries the
                // UTC time and the editor's email.
                course.modified = DateTime.UtcNow;
                course.modified_by = currentUser.email;
                await melletixService.UpdateCourse(id: id, course: course);
                DialogService.Close(course);
            }
            catch (Exception)
            {
                errorVisible = true;
            }

            // Reached after both success and failure, because the catch swallows the exception.
            submittingData = false;

        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            // Closing with null rather than a course lets the caller tell a cancel from a save.
            DialogService.Close(null);
        }

        protected async Task category_idChange(object args)
        {
            // The previous sub-category may belong to the old category, so the selection is
            // cleared before the list is narrowed.
            course.sub_category_id = null;
            // A value that is not an int becomes null here, for example when the selection is
            // cleared.
            var category_id = args as int?;
            // With a null category_id the predicate is false for every row, so the filtered list
            // is empty; otherwise only sub-categories of the new category remain, for example
            // category 3 keeps rows whose category_id is 3.
            subCategoriesFiltered = subcategoriesForsubcategoryId.Where(x => category_id != null && x.category_id == category_id);
        }
    }
}
