/*
 * A generic component that builds every OData query for a tenant's lookup list and hands it to
 * delegates the host page supplies. Each load combines a tenant clause, a text search over name,
 * notes, created_by and modified_by, and the grid's own column filter, then passes paging and
 * sorting through unchanged. Nothing loads until the cascaded currentUser is present. An add, an
 * edit or a delete that returns a response is followed by a grid reload, so the page shows the
 * server's state afterwards.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Shared
{
    // The tenant's list of one lookup (categories, delivery methods, providers, statuses): search, server paging,
    // sorting and filtering, Excel/CSV export, add, edit on double-click and delete; the page says how for its set.
    public partial class LookupGrid<TItem>
    {
        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected DialogService DialogService { get; set; }

        [Inject]
        protected NotificationService NotificationService { get; set; }

        /// <summary>
        /// Cascaded from an ancestor. Its selectedTenantId scopes both loading and export, and
        /// while it is null no load runs.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        [Parameter]
        public string Title { get; set; }

        // (filter, orderby, top, skip) -> a page of the set
        [Parameter]
        public Func<string, string, int?, int?, Task<ODataServiceResult<TItem>>> Load { get; set; }

        /// <summary>
        /// A non-null response counts as done and triggers a reload; its status code is not
        /// inspected here.
        /// </summary>
        [Parameter]
        public Func<TItem, Task<HttpResponseMessage>> Delete { get; set; }

        // (query, "xlsx" or "csv") -> the file
        [Parameter]
        public Func<Query, string, Task<HttpResponseMessage>> Export { get; set; }

        /// <summary>
        /// Awaited before the grid reloads, so the page's add step must finish first for the new
        /// row to appear.
        /// </summary>
        [Parameter]
        public Func<Task> Add { get; set; }

        [Parameter]
        public Func<TItem, Task> Edit { get; set; }

        [Parameter]
        public RenderFragment Columns { get; set; }

        /// <summary>
        /// Holds the current page only. count is the total number of matching rows that the pager
        /// uses.
        /// </summary>
        protected IEnumerable<TItem> items;

        protected RadzenDataGrid<TItem> grid0;
        protected int count;

        protected string search = "";

        protected bool dataLoaded { get; set; } = false;

        /// <summary>
        /// Going back to page 0 before the reload keeps a narrower result from being requested at a
        /// page offset it no longer reaches.
        /// </summary>
        protected async Task Search(ChangeEventArgs args)
        {
            search = $"{args.Value}";
            await grid0.GoToPage(0);
            await grid0.Reload();
        }

        /// <summary>
        /// On the first pass grid0 is not yet bound, so page one of ten is loaded directly. Later
        /// passes ask the grid to reload, which comes back through Grid0LoadData with the grid's
        /// own paging and sort.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null)
            {
                if (grid0 != null)
                {
                    await grid0.Reload();
                }
                else
                {
                    await Grid0LoadData(new LoadDataArgs { Top = 10, Skip = 0 });
                }
                dataLoaded = true;
            }
        }

        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    // Backslashes and double quotes are stripped before the text is placed inside
                    // the double-quoted contains() literals. For example, a"b\c becomes abc.
                    var searchText = search.Replace("\\", "").Replace("\"", "");
                    var searchLiteral = melletixService.ODataLiteral(searchText);
                    // An empty grid filter becomes the literal true so the trailing "and" stays
                    // valid. Example for tenant 3, search x and no column filter: (tenant_id eq 3)
                    // and (contains(name,"x") or ... ) and true.
                    var result = await Load($@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(name,""{searchLiteral}"") or contains(notes,""{searchLiteral}"") or contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)}", $"{args.OrderBy}", args.Top, args.Skip);
                    items = result.Value.AsODataEnumerable();
                    count = result.Count;
                }
                catch (Exception)
                {
                    // A failed load keeps items and count at their previous values and only shows
                    // this notification.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load {Title}" });
                }
            }
        }

        protected async Task AddButtonClick(MouseEventArgs args)
        {
            await Add();
            await grid0.Reload();
        }

        protected async Task EditRow(DataGridRowMouseEventArgs<TItem> args)
        {
            await Edit(args.Data);
            await grid0.Reload();
        }

        protected async Task GridDeleteButtonClick(MouseEventArgs args, TItem item)
        {
            try
            {
                // Confirm yields a nullable bool, and only an explicit true deletes, so dismissing
                // the dialog cancels.
                if (await DialogService.Confirm("Are you sure you want to delete this record?") == true)
                {
                    var deleteResult = await Delete(item);
                    if (deleteResult != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete {Title}" });
            }
        }

        protected async Task ExportClick(RadzenSplitButtonItem args)
        {
            // A split-button item without a value, or a click on the main button part, falls back
            // to xlsx.
            var type = args?.Value ?? "xlsx";
            // The export repeats the tenant clause, the grid filter and the sort, but not the
            // search text or paging. It selects only visible columns bound to a property, and a
            // nested path such as a.b is sent as "a.b as ab".
            var response = await Export(new Query
            {
                Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
                OrderBy = $"{grid0.Query.OrderBy}",
                Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
            }, type);

            // A failed response is dropped silently. On success the body streams to the browser
            // function downloadFileFromStream under Title plus the type, for example Statuses.csv.
            if (response.IsSuccessStatusCode)
            {
                var streamRef = new DotNetStreamReference(stream: await response.Content.ReadAsStreamAsync());
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", $"{Title}.{type}", streamRef);
            }
        }
    }
}
