/*
 * Blazor page that lists the current user's selected tenant's automation rules in a Radzen data
 * grid that loads one page at a time from the server, with free-text search, add and edit dialogs,
 * delete after confirmation, and Excel or CSV export. The grid calls Grid0LoadData whenever it
 * needs a page. That method builds an OData filter from the tenant id, the search text and the
 * grid's own column filters, then stores the rows and total count that the render tree feeds back
 * to the grid. The grid reference grid0 is captured during rendering and is then used by search,
 * the dialogs, delete and export. The dataLoaded flag switches between skeleton placeholders and
 * the real content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Route("/automation-rules")]
    public class AutomationRules : ComponentBase
    {
        /// <summary>
        /// Rows of the page currently shown, bound to the grid's Data parameter; null until the
        /// first successful load.
        /// </summary>
        protected IEnumerable<MELLETIX.Server.Models.melletix.AutomationRule> automationRules;

        /// <summary>
        /// Assigned by the component reference capture in BuildRenderTree. The grid is only
        /// rendered once dataLoaded is true, so this stays null until after the first full render.
        /// </summary>
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.AutomationRule> grid0;
        /// <summary>
        /// Raw text from the search box, embedded into the contains(...) clauses of every load; it
        /// starts empty.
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

        /// <summary>
        /// Supplies selectedTenantId, which scopes every query and export to one tenant. While it
        /// is null, OnParametersSetAsync does nothing, so dataLoaded stays false and only the
        /// skeleton shows.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Total number of matching records reported by the service, passed to the grid as Count so
        /// the pager can work out how many pages there are.
        /// </summary>
        protected int count;
        /// <summary>
        /// Starts false, so the first render draws the skeleton placeholders instead of the grid.
        /// </summary>
        protected bool dataLoaded { get; set; }

        /// <summary>
        /// Runs on every input event from the search box. Returning to page 0 before reloading
        /// keeps the grid from asking for a page offset that the narrower result set may no longer
        /// have.
        /// </summary>
        protected async Task Search(ChangeEventArgs args)
		{
			// Interpolation turns a null value into an empty string rather than null.
			search = $"{ args.Value }";

			await grid0.GoToPage(0);

			await grid0.Reload();
		}

        /// <summary>
        /// Chooses between two load paths depending on whether the grid has been rendered yet.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Parameters were set again after the grid exists. Reloading through the grid reuses
            // its current page, sort and filter state.
            if (currentUser != null && grid0 != null)
            {
                dataLoaded = false;
                await grid0.Reload();
                dataLoaded = true;
            }
            else if (currentUser != null)
            {
                dataLoaded = false;
                await Grid0LoadData(new LoadDataArgs()
                {
                    Top = 10,
                    Skip = 0
                });
                dataLoaded = true;
            }
        }

        /// <summary>
        /// Called by the grid, and once directly, with paging, sorting and filtering in args. On
        /// success it replaces automationRules and count. On any exception it shows an error
        /// notification and leaves the previous rows and count as they were.
        /// </summary>
        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            try
            {
                // The search text goes through melletixService.ODataLiteral before it is placed
                // inside the quoted OData string literals below.
                var searchLiteral = melletixService.ODataLiteral(search);
                // The filter joins three parts with "and": the tenant, an "or" of contains() over
                // four string columns, and the grid's filter, or "true" when it has none. For
                // example, tenant 5, search abc and no grid filter give: (tenant_id eq 5) and
                // (contains(attribute,"abc") or … or contains(modified_by,"abc")) and true. Group
                // and Tenant are expanded so the Group.name and Tenant.name columns have data. A
                // total count is requested only when both Top and Skip are set.
                var melletixServiceResult = await melletixService.GetAutomationRules(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(attribute,""{searchLiteral}"") or contains(target_value,""{searchLiteral}"") or contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)}", orderby: $"{args.OrderBy}", expand: "Group,Tenant", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                automationRules = melletixServiceResult.Value.AsODataEnumerable();
                count = melletixServiceResult.Count;
            }
            catch (System.Exception melletixServiceException)
            {
                NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load AutomationRules" });
            }
        }

        /// <summary>
        /// Waits until the add dialog closes, then reloads the grid whatever the dialog returned,
        /// so a newly saved rule appears.
        /// </summary>
        protected async Task AddButtonClick(MouseEventArgs args)
        {
            await DialogService.OpenAsync<AddAutomationRule>("Add AutomationRule", null);
            await grid0.Reload();
        }

        protected async Task EditRow(DataGridRowMouseEventArgs<MELLETIX.Server.Models.melletix.AutomationRule> args)
        {
            // Only the record's id is passed to the edit dialog, under the parameter name "id".
            // The grid is reloaded after the dialog closes.
            await DialogService.OpenAsync<EditAutomationRule>("Edit AutomationRule", new Dictionary<string, object> {  {"id", args.Data.id} });
            await grid0.Reload();
        }

        protected async Task GridDeleteButtonClick(MouseEventArgs args, MELLETIX.Server.Models.melletix.AutomationRule automationRule)
        {
            try
            {
                // Confirm returns a nullable bool. Comparing with true treats a dismissed dialog
                // (null) the same as "No".
                if (await DialogService.Confirm("Are you sure you want to delete this record?") == true)
                {
                    var melletixServiceResult = await melletixService.DeleteAutomationRule(id:automationRule.id);
                    // The grid is reloaded only when the delete call returned a non-null result.
                    // Errors from either the confirmation or the delete end up in the catch below.
                    if (melletixServiceResult != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (System.Exception melletixServiceException)
            {
                NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete AutomationRule" });
            }
        }

        /// <summary>
        /// Click handler for the export split button. args is the chosen item, or null when the
        /// main part of the button is clicked, which exports to Excel.
        /// </summary>
        protected async Task ExportClick(RadzenSplitButtonItem args)
        {
            var response = new HttpResponseMessage();
            // The CSV export uses the grid's current column filter and sort plus the tenant
            // clause. The search box text is not part of this filter.
            if (args?.Value == "csv")
            {
                // Select lists only visible columns that have a Property, so the delete-button
                // column is left out. A dotted path is aliased with its dots removed, for example
                // "Group.name" becomes "Group.name as Groupname".
                response = await melletixService.ExportAutomationRulesToCSV(new Query
{ 
    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}", 
    OrderBy = $"{grid0.Query.OrderBy}", 
    Expand = "Group,Tenant",
    Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? $"{c.Property} as {c.Property.Replace(".", "")}" : c.Property))
}, "AutomationRules");
            }

            // A null args, from the main button, falls into this branch, so Excel is the default
            // format.
            if (args == null || args.Value == "xlsx")
            {
                response = await melletixService.ExportAutomationRulesToExcel(new Query
{ 
    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}", 
    OrderBy = $"{grid0.Query.OrderBy}", 
    Expand = "Group,Tenant",
    Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? $"{c.Property} as {c.Property.Replace(".", "")}" : c.Property))
}, "AutomationRules");
            }

            // The file is downloaded only when the export request succeeded. Otherwise nothing
            // happens and no notification is shown.
            if (response.IsSuccessStatusCode)
            {
                // The file name extension follows the chosen item, or xlsx when none was chosen.
                // The response body is streamed to the JavaScript function downloadFileFromStream
                // through a DotNetStreamReference.
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", $"AutomationRules.{args?.Value ?? "xlsx"}", new DotNetStreamReference(await response.Content.ReadAsStreamAsync()));
            }
        }

        /// <summary>
        /// Hand-written render tree. Each sequence number is a fixed constant tied to its position
        /// in the code, so Blazor's diffing can match frames between renders. Changing or reusing
        /// numbers would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Automation Rules")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                // While loading, only skeleton rows are emitted and the lambda returns early. The
                // header, search box and grid are not rendered, which is why grid0 is still null
                // on the first pass through OnParametersSetAsync.
                if (!dataLoaded)
                {
                    stack.OpenComponent<RadzenRow>(6);
                    stack.AddComponentParameter(7, "Style", "height:60px; ");
                    stack.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(9);
                        row.AddComponentParameter(10, "Size", 8);
                        row.AddAttribute(11, "ChildContent", (RenderFragment)(col => col.AddMarkupContent(12, "<div class=\"skeleton\"></div>")));
                        row.CloseComponent();
                        row.OpenComponent<RadzenColumn>(14);
                        row.AddComponentParameter(15, "Size", 2);
                        row.AddAttribute(16, "ChildContent", (RenderFragment)(col => col.AddMarkupContent(17, "<div class=\"skeleton\"></div>")));
                        row.CloseComponent();
                        row.OpenComponent<RadzenColumn>(19);
                        row.AddComponentParameter(20, "Size", 2);
                        row.AddAttribute(21, "ChildContent", (RenderFragment)(col => col.AddMarkupContent(22, "<div class=\"skeleton\"></div>")));
                        row.CloseComponent();
                    }));
                    stack.CloseComponent();
                    stack.OpenComponent<RadzenRow>(24);
                    stack.AddComponentParameter(25, "Style", "height:500px;");
                    stack.AddAttribute(26, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(27);
                        row.AddComponentParameter(28, "Style", "height:100%");
                        row.AddComponentParameter(29, "Size", 12);
                        row.AddAttribute(30, "ChildContent", (RenderFragment)(col => col.AddMarkupContent(31, "<div class=\"skeleton\"></div>")));
                        row.CloseComponent();
                    }));
                    stack.CloseComponent();
                    return;
                }

                // Header row: the title in one half and the export and add buttons, aligned to the
                // end, in the other. Both halves take the full width on small screens and half
                // from the MD breakpoint up.
                stack.OpenComponent<RadzenRow>(32);
                stack.AddComponentParameter(33, "AlignItems", AlignItems.Center);
                stack.AddAttribute(34, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(35);
                    row.AddComponentParameter(36, "Size", 12);
                    row.AddComponentParameter(37, "SizeMD", 6);
                    row.AddAttribute(38, "ChildContent", (RenderFragment)(col =>
                    {
                        col.OpenComponent<RadzenText>(39);
                        col.AddComponentParameter(40, "Text", "Automation Rules");
                        col.AddComponentParameter(41, "TextStyle", TextStyle.H3);
                        col.AddComponentParameter(42, "TagName", TagName.H1);
                        col.AddComponentParameter(43, "style", "margin: 0");
                        col.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(45);
                    row.AddComponentParameter(46, "Size", 12);
                    row.AddComponentParameter(47, "SizeMD", 6);
                    row.AddAttribute(48, "ChildContent", (RenderFragment)(col =>
                    {
                        col.OpenComponent<RadzenStack>(49);
                        col.AddComponentParameter(50, "Orientation", Orientation.Horizontal);
                        col.AddComponentParameter(51, "AlignItems", AlignItems.Center);
                        col.AddComponentParameter(52, "JustifyContent", JustifyContent.End);
                        col.AddComponentParameter(53, "Gap", "0.5rem");
                        col.AddAttribute(54, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenSplitButton>(55);
                            buttons.AddComponentParameter(56, "Icon", "get_app");
                            buttons.AddComponentParameter(57, "Text", "Export");
                            // The split button passes the clicked RadzenSplitButtonItem, or null
                            // for its main part, to ExportClick.
                            buttons.AddComponentParameter(58, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, ExportClick));
                            buttons.AddComponentParameter(59, "Variant", Variant.Flat);
                            buttons.AddComponentParameter(60, "Shade", Shade.Lighter);
                            buttons.AddAttribute(61, "ChildContent", (RenderFragment)(items =>
                            {
                                items.OpenComponent<RadzenSplitButtonItem>(62);
                                items.AddComponentParameter(63, "Text", "Excel");
                                // The Value strings "xlsx" and "csv" are the exact values
                                // ExportClick compares against, and they also become the
                                // downloaded file's extension.
                                items.AddComponentParameter(64, "Value", "xlsx");
                                items.CloseComponent();
                                items.OpenComponent<RadzenSplitButtonItem>(66);
                                items.AddComponentParameter(67, "Text", "CSV");
                                items.AddComponentParameter(68, "Value", "csv");
                                items.CloseComponent();
                            }));
                            buttons.CloseComponent();
                            buttons.OpenComponent<RadzenButton>(70);
                            buttons.AddComponentParameter(71, "Icon", "add_circle_outline");
                            buttons.AddComponentParameter(72, "Text", "Add");
                            buttons.AddComponentParameter(73, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                            buttons.AddComponentParameter(74, "Variant", Variant.Flat);
                            buttons.CloseComponent();
                        }));
                        col.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenTextBox>(76);
                stack.AddComponentParameter(77, "Placeholder", "Search ...");
                stack.AddComponentParameter(78, "style", "display: block; width: 100%");
                // Bound to oninput rather than change, so each keystroke triggers Search and a
                // server reload.
                stack.AddComponentParameter(79, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
                stack.AddComponentParameter(80, "aria-label", "Search by all string columns");
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(82);
                stack.AddAttribute(83, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(84);
                    row.AddComponentParameter(85, "SizeMD", 12);
                    row.AddAttribute(86, "ChildContent", (RenderFragment)(col =>
                    {
                        // Because LoadData and Count are supplied, the grid does not page, sort or
                        // filter the rows itself. It asks Grid0LoadData for each page and shows
                        // whatever automationRules and count hold after that call.
                        col.OpenComponent<RadzenDataGrid<MELLETIX.Server.Models.melletix.AutomationRule>>(87);
                        col.AddComponentParameter(88, "ColumnWidth", "200px");
                        col.AddComponentParameter(89, "AllowFiltering", true);
                        col.AddComponentParameter(90, "FilterMode", FilterMode.SimpleWithMenu);
                        col.AddComponentParameter(91, "AllowPaging", true);
                        col.AddComponentParameter(92, "AllowSorting", true);
                        col.AddComponentParameter(93, "ShowPagingSummary", true);
                        col.AddComponentParameter(94, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
                        col.AddComponentParameter(95, "Data", automationRules);
                        col.AddComponentParameter(96, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, Grid0LoadData));
                        col.AddComponentParameter(97, "Count", count);
                        // Double-clicking a row opens the edit dialog for that row's record.
                        col.AddComponentParameter(98, "RowDoubleClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<MELLETIX.Server.Models.melletix.AutomationRule>>(this, EditRow));
                        col.AddAttribute(99, "Columns", (RenderFragment)(columns =>
                        {
                            columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.AutomationRule>>(100);
                            columns.AddComponentParameter(101, "Property", "id");
                            columns.AddComponentParameter(102, "Title", "id");
                            columns.CloseComponent();
                            columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.AutomationRule>>(104);
                            columns.AddComponentParameter(105, "Property", "attribute");
                            columns.AddComponentParameter(106, "Title", "Attribute");
                            columns.CloseComponent();
                            columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.AutomationRule>>(108);
                            columns.AddComponentParameter(109, "Property", "target_value");
                            columns.AddComponentParameter(110, "Title", "Target Value");
                            columns.CloseComponent();
                            columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.AutomationRule>>(112);
                            // Dotted property paths read the navigation properties that
                            // Grid0LoadData and the exports request through Expand.
                            columns.AddComponentParameter(113, "Property", "Group.name");
                            columns.AddComponentParameter(114, "Title", "Group");
                            columns.CloseComponent();
                            columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.AutomationRule>>(116);
                            columns.AddComponentParameter(117, "Property", "Tenant.name");
                            columns.AddComponentParameter(118, "Title", "Tenant");
                            columns.CloseComponent();
                            columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.AutomationRule>>(120);
                            columns.AddComponentParameter(121, "Filterable", false);
                            columns.AddComponentParameter(122, "Sortable", false);
                            columns.AddComponentParameter(123, "Width", "70px");
                            columns.AddComponentParameter(124, "TextAlign", TextAlign.Center);
                            // The template is called once per row. The lambda captures that row's
                            // automationRule, so each delete button targets its own record.
                            columns.AddAttribute(125, "Template", (RenderFragment<MELLETIX.Server.Models.melletix.AutomationRule>)(automationRule => cell =>
                            {
                                cell.OpenComponent<RadzenButton>(126);
                                cell.AddComponentParameter(127, "ButtonStyle", ButtonStyle.Danger);
                                cell.AddComponentParameter(128, "Icon", "delete");
                                cell.AddComponentParameter(129, "Size", ButtonSize.Medium);
                                cell.AddComponentParameter(130, "Shade", Shade.Lighter);
                                cell.AddComponentParameter(131, "Variant", Variant.Flat);
                                cell.AddComponentParameter(132, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, automationRule)));
                                // Stops the button's click from propagating to the grid row that
                                // contains it.
                                cell.AddEventStopPropagationAttribute(133, "onclick", true);
                                cell.CloseComponent();
                            }));
                            columns.CloseComponent();
                        }));
                        // Stores the grid instance after rendering. Search, reload after dialogs
                        // or delete, and export all depend on this reference.
                        col.AddComponentReferenceCapture(134, value => grid0 = (RadzenDataGrid<MELLETIX.Server.Models.melletix.AutomationRule>)value);
                        col.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
