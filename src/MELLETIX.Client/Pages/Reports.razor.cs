/*
 * Shows one of three tenant-scoped reports (users, courses or course completions) in a Radzen grid
 * and exports the loaded rows as CSV. Choosing a report clears items, sets reportChoice and
 * reloads grid0. Grid0LoadData builds an OData filter from the selected tenant, the search text
 * and the grid's own filter, then fills the shared items and count fields. ToCSV reads items by
 * reflection over the first row's properties and passes a base64 CSV to the JavaScript
 * DownloadFileBase64 function.
 */
using MELLETIX.Server.Models.melletix;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/reports")]
    public partial class Reports : ComponentBase
    {
        protected string search = "";
        protected IEnumerable<object> items;
        protected RadzenDataGrid<object> grid0;
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.User> grid1;
        protected RadzenDataGrid<Course> grid2;
        protected RadzenDataGrid<CourseCompletion> grid3;

        protected List<string> reportOptions = new List<string>() { "Users", "Courses", "Course Completions" };
        protected List<string> defaultHiddenColumns = new List<string>(){
            "created",
            "modified",
            "created_by",
            "modified_by"
        };

        protected int count;
        protected int pageSize { get; set; } = 25;
        protected DateTime? startDate;
        protected DateTime? endDate;
        protected string reportChoice;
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
        protected bool dataLoaded { get; set; }

        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }
        protected async System.Threading.Tasks.Task Search(ChangeEventArgs args)
        {
            // Interpolation turns a null value into an empty string, which later switches the text
            // search off.
            search = $"{args.Value}";

            // Returning to the first page before reloading keeps the skip offset from pointing
            // past the end of a shorter filtered result.
            await grid0.GoToPage(0);

            await grid0.Reload();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Component references are only assigned after a render, so grid0 can still be null
            // here; in that case the data is loaded directly instead of through the grid.
            if(currentUser != null && grid0 != null){
                dataLoaded = false;
                await grid0.Reload();
                dataLoaded = true;
            }
            else if (currentUser != null)
            {
                dataLoaded = false;
                // Empty LoadDataArgs leave Top and Skip null, so no paging is sent and count is
                // not requested.
                await Grid0LoadData(new LoadDataArgs());
                dataLoaded = true;
            }
        }

        protected async System.Threading.Tasks.Task Grid0LoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    // The search text is escaped once here and reused in whichever report branch
                    // runs.
                    var searchLiteral = melletixService.ODataLiteral(search);
                    switch (reportChoice)
                    { 
                        case "Users":
                            // For tenant 5, search "ann" and no grid filter, the filter reads
                            // "(UserTenantAssignments/any(a: a/tenant_id eq 5)) and
                            // (contains(first_name,"ann") or … ) and true". An empty search or
                            // grid filter becomes "true" so the and-chain stays valid. A total
                            // count is requested only when both Top and Skip are set.
                            var usersResult = await melletixService.GetUsers(filter: @$"(UserTenantAssignments/any(a: a/tenant_id eq {currentUser.selectedTenantId})) and ({(search != null && search != string.Empty ? $@"contains(first_name,""{searchLiteral}"") or contains(last_name,""{searchLiteral}"") or contains(email,""{searchLiteral}"") or contains(full_name,""{searchLiteral}"")" : "true")} ) and {(string.IsNullOrEmpty(args.Filter) ? "true" : $@"{args.Filter}")}", orderby: $"{(string.IsNullOrEmpty(args.OrderBy) ? "" : $@"{args.OrderBy}")}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), select: null, format: null);
                            items = usersResult.Value.AsODataEnumerable();
                            count = usersResult.Count;
                        break;
                        case "Courses":
                            var coursesResult = await melletixService.GetCourses(filter: @$"(tenant_id eq {currentUser.selectedTenantId}) and ({(search != null && search != string.Empty ? $@"contains(name,""{searchLiteral}"") or contains(description,""{searchLiteral}"") or contains(notes,""{searchLiteral}"") or contains(instructor,""{searchLiteral}"") or contains(course_number,""{searchLiteral}"")" : "true")} ) and {(string.IsNullOrEmpty(args.Filter) ? "true" : $@"{args.Filter}")}", orderby: $"{(string.IsNullOrEmpty(args.OrderBy) ? "" : $@"{args.OrderBy}")}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), select: null, format: null);
                            items = coursesResult.Value.AsODataEnumerable();
                            count = coursesResult.Count;
                        break;
                        case "Course Completions":
                            // Course completions are searched only in their comments field.
                            var courseCompletionsResult = await melletixService.GetCourseCompletions(filter: @$"(tenant_id eq {currentUser.selectedTenantId}) and ({(search != null && search != string.Empty ? "contains(comments,\"" + searchLiteral + "\")" : "true")} ) and {(string.IsNullOrEmpty(args.Filter) ? "true" : $@"{args.Filter}")}", orderby: $"{(string.IsNullOrEmpty(args.OrderBy) ? "" : $@"{args.OrderBy}")}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), select: null, format: null);
                            items = courseCompletionsResult.Value.AsODataEnumerable();
                            count = courseCompletionsResult.Count;
                        break;
                        // With no report chosen, or an unknown name, items and count keep their
                        // previous values.
                        default:

                        break;
                    }
                }
                catch (System.Exception)
                {
                    // Any failure in any branch shows this same notification and leaves items and
                    // count as they were.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Statuses" });
                }
            }
        }

        protected async Task ReportOptionChanged(string args)
        {
            // Clearing items first keeps rows of the previous report type out of the grid and the
            // export while the new report loads.
            items = new List<object>();
            reportChoice = args;
            await grid0.Reload();
        }

        protected async System.Threading.Tasks.Task ExportClick()
        {
            await ToCSV();
        }

        public async Task ToCSV(){
            if (reportChoice == null || items == null)
            {
                return;
            }

            // The first row's runtime type supplies both the column list and the header, so every
            // row is read with that type's properties.
            var firstItem = items?.FirstOrDefault();
            PropertyInfo[] Props = firstItem.GetType().GetProperties();

            var sb = new StringBuilder();
            foreach (var item in items)
            {
                var propValues = new List<string>();
                for (int i = 0; i < Props.Length; i++)
                {
                    // Interpolation turns a null property into an empty field, and surrounding
                    // whitespace is trimmed.
                    var value = $"{firstItem.GetType().GetProperties()[i].GetValue(item)}".Trim();
                    // A field containing a comma, quote, CR or LF is wrapped in quotes with inner
                    // quotes doubled, so He said "hi", becomes "He said ""hi"",".
                    propValues.Add(value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : $"\"{value.Replace("\"", "\"\"")}\"");
                }
                sb.AppendLine(string.Join(",", propValues.ToArray()));
            }

            // The header line is the property names joined by commas, followed by the data rows;
            // the text is encoded with Encoding.Default.
            byte[] data = Encoding.Default.GetBytes(string.Join(",", Props.Select(x => x.Name).ToArray()) + Environment.NewLine + sb.ToString());
            // The file name is "TOME_", then the report name, then the local date as yyyyMMdd,
            // e.g. TOME_Users_ followed by eight digits.
            await JSRuntime.InvokeVoidAsync("DownloadFileBase64", "text/csv", Convert.ToBase64String(data), "TOME_" + reportChoice + "_" + DateTime.Now.ToString("yyyyMMdd"));
        }
    }
}
