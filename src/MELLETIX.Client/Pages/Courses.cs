/*
 * Shows the active courses of the current user's selected tenant in a Radzen data grid, with
 * free-text search, paging, deletion, CSV or Excel export and per-row menus. Grid0LoadData takes
 * the grid's paging, sorting and filter arguments, adds the search text, tenant id and active flag
 * to an OData filter, and stores the returned page and total count in courses and count. Nothing
 * loads while the cascaded currentUser is null, so OnParametersSetAsync starts loading once it
 * arrives. Search and deletion go back through grid reloads, and the row menus navigate or open
 * dialogs.
 */
using MELLETIX.Client;
using MELLETIX.Client.Shared;
using Azure;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using Radzen;
using Radzen.Blazor;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Authorize]
public partial class Courses
            {
                /// <summary>
                /// Holds only the current page of rows returned by the last successful load, not
                /// every course.
                /// </summary>
                protected IEnumerable<MELLETIX.Server.Models.melletix.Course> courses;

        /// <summary>
        /// Set from the markup after the first render, so it is still null on early parameter
        /// passes; OnParametersSetAsync checks for this.
        /// </summary>
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.Course> grid0;

        /// <summary>
        /// Total number of matching rows reported by the server, used by the grid for paging.
        /// </summary>
        protected int count;

        /// <summary>
        /// Raw search text, inserted into the filter only after it passes through ODataLiteral.
        /// </summary>
        protected string search = "";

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

        /// <summary>
        /// Supplies selectedTenantId, which scopes every query and export on this page.
        /// </summary>
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

        /// <summary>
        /// Set to false for the duration of each load started from OnParametersSetAsync.
        /// </summary>
        protected bool dataLoaded { get; set; }

        protected async System.Threading.Tasks.Task Search(ChangeEventArgs args)
        {
            // Formatting through interpolation turns a null value into an empty string.
            search = $"{args.Value}";

            // Moving to page 0 without reloading, then reloading once, means the new search
            // fetches its first page in a single request instead of staying on a page that may lie
            // past the new result count.
            await grid0.GoToPage(0, false);

            await grid0.Reload();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Reload data when currentUser changes from null to valid value
            if (currentUser != null && grid0 != null)
            {
                dataLoaded = false;
                // The grid already exists, so reloading it routes through Grid0LoadData with the
                // grid's own paging and sorting.
                await grid0.Reload();
                dataLoaded = true;
            }
            else if (currentUser != null)
            {
                dataLoaded = false;
                // Before the grid is rendered there is nothing to reload, so the first 10 rows are
                // requested directly.
                await Grid0LoadData(new LoadDataArgs { Top = 10, Skip = 0 });
                dataLoaded = true;
            }
        }

        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            // Without a user there is no tenant id, so the call does nothing and courses stays as
            // it was.
            if (currentUser != null)
            {
                try
                {
                    var searchLiteral = melletixService.ODataLiteral(search);
                    // With search "math", no column filter and tenant 5, this becomes
                    // (contains(created_by,"math") or … or contains(instructor,"math")) and true
                    // and tenant_id eq 5 and active eq true. The total count is requested only
                    // when both Top and Skip are set, and related entities are expanded for
                    // display.
                    var result = await melletixService.GetCourses(filter: $@"(contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"") or contains(name,""{searchLiteral}"") or contains(description,""{searchLiteral}"") or contains(link,""{searchLiteral}"") or contains(notes,""{searchLiteral}"") or contains(instructor,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and tenant_id eq {currentUser.selectedTenantId} and active eq true", orderby: $"{args.OrderBy}", expand: "Category,InstructionType,Provider,Status,Tenant", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                    courses = result.Value.AsODataEnumerable();
                    count = result.Count;
                }
                catch (System.Exception ex)
                {
                    // On failure the user gets a notification, while courses and count keep their
                    // previous values.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Courses" });
                }
            }
        }

        protected async System.Threading.Tasks.Task AddButtonClick(MouseEventArgs args)
        {
            NavigationManager.NavigateTo("AddEditCoursePage");
        }

        protected async System.Threading.Tasks.Task GridDeleteButtonClick(MouseEventArgs args, MELLETIX.Server.Models.melletix.Course course)
        {
            try
            {
                var confirmResult = await DialogService.Confirm("Are you sure you want to delete this record?", "Confirm");
                // Deletes only on an explicit confirmation, so closing the dialog counts as no.
                if (confirmResult == true)
                {
                    var deleteResult = await melletixService.DeleteCourse(id:course.id);
                    // The grid is reloaded only when the service returns a non-null result.
                    if (deleteResult != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Covers failures of both the confirmation dialog and the delete call.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete Course" });
            }
        }

        protected async System.Threading.Tasks.Task ExportClick(Radzen.Blazor.RadzenSplitButtonItem args)
        {
            HttpResponseMessage response = new HttpResponseMessage();
            var filename = "export";
            if (args?.Value == "csv")
            {
                // The export filter uses the tenant, the active flag and the grid's column filter;
                // the free-text search is not part of it.
                response = await melletixService.ExportCoursesToCSV(new Query
                {
                    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and active eq true and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
                    OrderBy = $"{grid0.Query.OrderBy}",
                    Expand = "Category,InstructionType,Provider,Status,Tenant",
                    Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
                }, "Courses");
                filename = "Courses.csv";
            }

            // A null item, as when the main part of the split button is clicked, falls through to
            // the Excel export.
            if (args == null || args.Value == "xlsx")
            {
                response = await melletixService.ExportCoursesToExcel(new Query
                {
                    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and active eq true and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
                    OrderBy = $"{grid0.Query.OrderBy}",
                    Expand = "Category,InstructionType,Provider,Status,Tenant",
                    Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
                }, "Courses");
                filename = "Courses.xlsx";
            }

            if (response.IsSuccessStatusCode)
            {
                var stream = await response.Content.ReadAsStreamAsync();
                // The response stream goes to the JavaScript function downloadFileFromStream
                // through a stream reference, which the using declaration disposes after the call.
                using var streamRef = new DotNetStreamReference(stream);
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", filename ?? "", streamRef);
            }
        }
        
        protected async System.Threading.Tasks.Task gridRowMenuSelect(RadzenSplitButtonItem item, MELLETIX.Server.Models.melletix.Course course)
        {
            // Menu values here are "0" edit, "1" open the course landing page, "2" show attempts
            // and "3" delete; OnContextMenuItemClick reads "3" differently.
            switch (item.Value)
            {
                case "0":
                {
                    NavigationManager.NavigateTo($"AddEditCoursePage/{course.id}");
                    break;
                }
                case "1":
                {
                    NavigationManager.NavigateTo($"CourseLanding/{course.id}");
                    break;
                }
                case "2":
                {
                    // View Attempts
                    await DialogService.OpenAsync<CourseAttempts>("Course Completions",
                        new Dictionary<string, object>() { {"courseid", course.id} },
                        new DialogOptions() { Width = globals.dialogueWidth });
                    break;
                }
                case "3":
                {
                    var confirmResult = await DialogService.Confirm("Are you sure you want to delete this course?", "Confirm");
                    // Returning here leaves the page untouched when the user does not confirm.
                    if (confirmResult != true) return;

                    await melletixService.DeleteCourse(id:course.id);
                    
                    // Refreshes the whole page rather than reloading the grid after the delete.
                    NavigationManager.Refresh();
                    break;
                }
            }
        }

        protected async System.Threading.Tasks.Task ShowContextMenuWithItems(MouseEventArgs args, MELLETIX.Server.Models.melletix.Course course)
        {
            // Each item value matches a branch of OnContextMenuItemClick, and the callback
            // captures the clicked course so the handler knows which row to act on.
            ContextMenuService.Open(args, new List<ContextMenuItem>
            {
                new ContextMenuItem(){ Text = "Edit Course", Value = "0", Icon="edit" },
                new ContextMenuItem(){Text = "Attempt Course", Value = "1", Icon="quiz"},
                new ContextMenuItem(){ Text = "View Attempts", Value = "2", Icon="find_in_page"},
                new ContextMenuItem(){ Text = "View Completions", Value = "3", Icon="search_check"},
            }, async x => await OnContextMenuItemClick(x, course)
            );
        }

        protected async System.Threading.Tasks.Task OnContextMenuItemClick(MenuItemEventArgs args, MELLETIX.Server.Models.melletix.Course course)
        {
            // A non-string value becomes null and is ignored.
            string value = args.Value as string;
            if (value != null)
            {
                if (value == "0")
                {
                    NavigationManager.NavigateTo($"AddEditCoursePage/{course.id}");
                }
                if (value == "1")
                {
                    NavigationManager.NavigateTo($"CourseLanding/{course.id}");
                }
                if (value == "2")
                {
                    // View Attempts
                    await DialogService.OpenAsync<CourseAttempts>("Course Attempts",
                        new Dictionary<string, object>() { {"courseid", course.id} },
                        new DialogOptions() { Width = globals.dialogueWidth });
                }
                else if (value == "3")
                {
                    // View Completions
                    await DialogService.OpenAsync<CourseAttempts>("Course Completions",
                        new Dictionary<string, object>() { {"courseid", course.id} },
                        new DialogOptions() { Width = globals.dialogueWidth });
                }
            }
        }
    }
}
