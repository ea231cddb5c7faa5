/*
 * Blazor page at /groups that lists the groups of the current user's selected tenant in a Radzen
 * data grid, with paging, sorting, column filters and free-text search. It also lets the user add,
 * edit, delete and export rows, and start an Azure sign-in that redirects back here with a code.
 * The grid asks for each page through Grid0LoadData. That method builds an OData filter from the
 * tenant id, the search text and the grid's own filter, calls melletixService.GetGroups, and
 * stores the rows and the total in the groups and count fields that BuildRenderTree hands back to
 * the grid. The search, add, edit and delete handlers finish by calling grid0.Reload, which runs
 * LoadData again. grid0 is only set by reference capture once the grid renders, and dataLoaded
 * chooses between skeleton placeholders and the real layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
  /// <summary>
  /// Requires an authenticated user. The page is reached at /groups, which is also the redirect
  /// target of the sign-in request in AddButtonClick.
  /// </summary>
  [Authorize]
  [Route("/groups")]
  public class Groups : ComponentBase
  {
    /// <summary>
    /// Current page of rows, replaced on each successful load and bound to the grid's Data. It is
    /// null until the first load succeeds.
    /// </summary>
    protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groups;

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the grid has
    /// rendered once. The handlers that use it are only reachable from controls rendered alongside
    /// the grid.
    /// </summary>
    protected RadzenDataGrid<MELLETIX.Server.Models.melletix.Group> grid0;
    /// <summary>
    /// Total number of matching rows reported by the server, which the pager uses to work out the
    /// number of pages.
    /// </summary>
    protected int count;

    /// <summary>
    /// Starts as an empty string rather than null, because Grid0LoadData calls Replace on it before
    /// any search has been typed.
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
    /// While false, BuildRenderTree draws skeleton blocks instead of the search box, buttons and
    /// grid.
    /// </summary>
    protected bool dataLoaded { get; set; }

    /// <summary>
    /// Loads are skipped while this is null, and its selectedTenantId scopes every query and
    /// export.
    /// </summary>
    [CascadingParameter]
    public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

    /// <summary>
    /// Filled from the ?code= query parameter when the authorization endpoint redirects back to
    /// /groups. Grid0LoadData consumes it once.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public string code { get; set; }

    [Inject]
    public IConfiguration configuration { get; set; }

    [Inject]
    protected HttpClient http { get; set; }

    /// <summary>
    /// Jumps back to the first page before reloading. Without this, a user on page 3 whose search
    /// now matches only one page of rows would be left on an empty page.
    /// </summary>
    protected async System.Threading.Tasks.Task Search(ChangeEventArgs args)
    {
      search = $"{args.Value}";
      await grid0.GoToPage(0);

      await grid0.Reload();
    }

    /// <summary>
    /// Runs on every parameter change, including when the cascading user arrives. Once the grid
    /// exists, Reload goes through LoadData with the grid's current paging. Before that,
    /// Grid0LoadData is called directly with the first page of 10 rows, which matches the 10 entry
    /// in PageSizeOptions. Because Top and Skip are both set, a total count is also requested.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
      if (currentUser != null)
      {
        if (grid0 != null)
        {
          dataLoaded = false;
          await grid0.Reload();
          dataLoaded = true;
        }
        else
        {
          dataLoaded = false;
          await Grid0LoadData(new LoadDataArgs
          {
            Top = 10,
            Skip = 0
          });
          dataLoaded = true;
        }
      }
    }

    /// <summary>
    /// Fetches one page of groups for the grid. It is called by the grid's LoadData event with the
    /// grid's paging, sorting and filter, and directly by OnParametersSetAsync.
    /// </summary>
    protected async System.Threading.Tasks.Task Grid0LoadData(LoadDataArgs args)
    {
      if (currentUser != null)
      {
        try
        {
          // Removes backslashes and double quotes because the text is placed inside double-quoted
          // literals in the filter below. For example, a"b\c becomes abc.
          var searchText = search.Replace("\\", "").Replace("\"", "");
          // The code is copied and cleared before the first await, so a load that starts while
          // this one is still running does not send it a second time.
          if (code != null){
            var azureCode = code;
            code = null;
            // NavigateTo(uri, forceLoad: false, replace: true) removes the code from the address
            // bar without a full reload and replaces the history entry, so going back does not
            // bring the code back.
            NavigationManager.NavigateTo("groups", false, true);
            // Sends the code as a JSON string to the server's MSGraph/GetGroups endpoint. The
            // redirect_uri matches the one in the authorize request built in AddButtonClick, which
            // OAuth 2.0 requires when a code is exchanged.
            var response = await http.PostAsJsonAsync<String>($"MSGraph/GetGroups?redirect_uri={NavigationManager.BaseUri}groups", azureCode);
            var newGroups = JsonSerializer.Deserialize<List<MELLETIX.Server.Models.melletix.Group>>(response.Content.ReadAsStream());
          }
          var searchLiteral = melletixService.ODataLiteral(searchText);
          // The filter is the tenant clause, then an OR of contains tests on created_by,
          // modified_by, name and notes, then the grid's filter or the literal true when the grid
          // has none, and then the tenant clause again. For tenant 5 with no column filter, this
          // gives (tenant_id eq 5) and (contains(created_by,"…") or …) and true and tenant_id eq
          // 5. A count is requested only when both Top and Skip are given.
          var result = await melletixService.GetGroups(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"") or contains(name,""{searchLiteral}"") or contains(notes,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and tenant_id eq {currentUser.selectedTenantId}", orderby: $"{args.OrderBy}",top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
          groups = result.Value.AsODataEnumerable();
          count = result.Count;
        }
        catch (System.Exception ex)
        {
          // Any failure, whether in the code exchange or in the query, ends up in this one generic
          // notification. groups and count keep their previous values.
          NotificationService.Notify(new NotificationMessage
          {
            Severity = NotificationSeverity.Error,
            Summary = $"Error",
            Detail = $"Unable to load Groups"
          });
        }
      }
    }

    /// <summary>
    /// A null item or the value "0" opens the AddGroup dialog and waits for it to close. The value
    /// "1" sends the browser to the configured authority's authorize endpoint with
    /// response_mode=query, so the code comes back as a query parameter on /groups.
    /// </summary>
    protected async System.Threading.Tasks.Task AddButtonClick(RadzenSplitButtonItem args)
    {
      if (args == null || args.Value == "0"){
        await DialogService.OpenAsync<AddGroup>("Add New Group", options: new DialogOptions()
        {
          Width = globals.dialogueWidth
        });
      }
      else if (args.Value == "1")
      {
        NavigationManager.NavigateTo($"{configuration["MSGraph:Authority"]}/oauth2/v2.0/authorize?client_id={configuration["MSGraph:ClientId"]}&scope=user.readbasic.all%20groupmember.read.all&response_type=code&redirect_uri={NavigationManager.BaseUri}groups&response_mode=query");
      }

      await grid0.Reload();
    }

    /// <summary>
    /// Runs on a row double-click. It passes the row's id to EditGroup, waits for the dialog to
    /// close, and then reloads so any edits show up.
    /// </summary>
    protected async System.Threading.Tasks.Task EditRow(DataGridRowMouseEventArgs<MELLETIX.Server.Models.melletix.Group> args)
    {
      await DialogService.OpenAsync<EditGroup>("Edit Group", new Dictionary<string, object> { {"id", args.Data.id} }, options: new DialogOptions()
      {
        Width = "1000px"
      });
      await grid0.Reload();
    }

    /// <summary>
    /// Confirm returns a nullable bool, so only an explicit yes continues and dismissing the dialog
    /// does nothing. The grid is reloaded only when DeleteGroup returns a non-null result.
    /// </summary>
    protected async System.Threading.Tasks.Task GridDeleteButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args, MELLETIX.Server.Models.melletix.Group group)
    {
      try
      {
        if (await DialogService.Confirm("Are you sure you want to delete this record?") == true)
        {
          var deleteResult = await melletixService.DeleteGroup(id:group.id);
          if (deleteResult != null)
          {
            await grid0.Reload();
          }
        }
      }
      catch (System.Exception ex)
      {
        NotificationService.Notify(new NotificationMessage
        {
          Severity = NotificationSeverity.Error,
          Summary = $"Error",
          Detail = $"Unable to delete Group"
        });
      }
    }

    /// <summary>
    /// Exports the rows matching the grid's current column filter and sort order, plus the tenant
    /// clause, as CSV or Excel. The search text is not part of the export filter.
    /// </summary>
    protected async System.Threading.Tasks.Task ExportClick(RadzenSplitButtonItem args)
    {
      var response = new HttpResponseMessage();
      var filename = "export";
      if (args?.Value == "csv")
      {
        // Select lists the visible columns that have a Property. Here only name and notes do,
        // because the delete column has none, so the result is name,notes. A dotted property such
        // as Tenant.name would be written as Tenant.name as Tenantname.
        response = await melletixService.ExportGroupsToCSV(new Query
{
          Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
          OrderBy = $"{grid0.Query.OrderBy}",
          Expand = "Tenant",
          Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
        }, $"Groups");
        filename = $"Groups.csv";

      }

      // A null item, from clicking the main part of the button, also exports to Excel.
      if (args == null || args.Value == "xlsx")
      {
        response = await melletixService.ExportGroupsToExcel(new Query
{
          Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
          OrderBy = $"{grid0.Query.OrderBy}",
          Expand = "Tenant",
          Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
        }, $"Groups");
        filename = $"Groups.xlsx";

      }

      // The response body is streamed to the browser through a DotNetStreamReference, and the
      // JavaScript function downloadFileFromStream saves it under the chosen file name.
      if (response.IsSuccessStatusCode)
      {
        var stream = await response.Content.ReadAsStreamAsync();
        var streamRef = new DotNetStreamReference(stream: stream);

        await JSRuntime.InvokeVoidAsync("downloadFileFromStream", filename ?? "export", streamRef);
      }
     }

    /// <summary>
    /// The render tree is built by hand. Each sequence number marks a fixed position that Blazor's
    /// diffing uses to match frames between renders, so the numbers must stay constant literals and
    /// unique within each builder. Gaps between them are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Groups")));
      builder.CloseComponent();

      builder.OpenComponent<RadzenStack>(4);
      builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
      {
        // Draws a 60px row split 8/2/2 and a 500px full-width block, then returns early. Because
        // of that return, the grid is not rendered and grid0 is not captured while loading.
        if (!dataLoaded)
        {
          stack.OpenComponent<RadzenRow>(6);
          stack.AddAttribute(7, "Style", "height:60px; ");
          stack.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
          {
            row.OpenComponent<RadzenColumn>(9);
            row.AddAttribute(10, "Size", 8);
            row.AddAttribute(11, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(12, "<div class=\"skeleton\"></div>")));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(14);
            row.AddAttribute(15, "Size", 2);
            row.AddAttribute(16, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(17, "<div class=\"skeleton\"></div>")));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(19);
            row.AddAttribute(20, "Size", 2);
            row.AddAttribute(21, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(22, "<div class=\"skeleton\"></div>")));
            row.CloseComponent();
          }));
          stack.CloseComponent();

          stack.OpenComponent<RadzenRow>(24);
          stack.AddAttribute(25, "Style", "height:500px;");
          stack.AddAttribute(26, "ChildContent", (RenderFragment)(row =>
          {
            row.OpenComponent<RadzenColumn>(27);
            row.AddAttribute(28, "Style", "height:100%");
            row.AddAttribute(29, "Size", 12);
            row.AddAttribute(30, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(31, "<div class=\"skeleton\"></div>")));
            row.CloseComponent();
          }));
          stack.CloseComponent();
          return;
        }

        stack.OpenComponent<RadzenRow>(32);
        stack.AddAttribute(33, "AlignItems", AlignItems.Center);
        stack.AddAttribute(34, "ChildContent", (RenderFragment)(row =>
        {
          row.OpenComponent<RadzenColumn>(35);
          row.AddAttribute(36, "Size", 12);
          row.AddAttribute(37, "SizeMD", 6);
          row.AddAttribute(38, "ChildContent", (RenderFragment)(column =>
          {
            column.OpenComponent<RadzenText>(39);
            column.AddAttribute(40, "Text", "Groups");
            column.AddAttribute(41, "TextStyle", TextStyle.H3);
            column.AddAttribute(42, "TagName", TagName.H1);
            column.AddAttribute(43, "style", "margin: 0");
            column.CloseComponent();
          }));
          row.CloseComponent();

          row.OpenComponent<RadzenColumn>(45);
          row.AddAttribute(46, "Size", 12);
          row.AddAttribute(47, "SizeMD", 6);
          row.AddAttribute(48, "ChildContent", (RenderFragment)(column =>
          {
            column.OpenComponent<RadzenStack>(49);
            column.AddAttribute(50, "Orientation", Orientation.Horizontal);
            column.AddAttribute(51, "AlignItems", AlignItems.Center);
            column.AddAttribute(52, "JustifyContent", JustifyContent.End);
            column.AddAttribute(53, "Gap", "0.5rem");
            column.AddAttribute(54, "ChildContent", (RenderFragment)(buttons =>
            {
              // The Value of each item, xlsx or csv, is what ExportClick checks.
              buttons.OpenComponent<RadzenSplitButton>(55);
              buttons.AddAttribute(56, "Icon", "get_app");
              buttons.AddAttribute(57, "Text", "Export");
              buttons.AddAttribute(58, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, ExportClick));
              buttons.AddAttribute(59, "Variant", Variant.Flat);
              buttons.AddAttribute(60, "Shade", Shade.Default);
              buttons.AddAttribute(61, "ChildContent", (RenderFragment)(items =>
              {
                items.OpenComponent<RadzenSplitButtonItem>(62);
                items.AddAttribute(63, "Text", "Excel");
                items.AddAttribute(64, "Value", "xlsx");
                items.CloseComponent();

                items.OpenComponent<RadzenSplitButtonItem>(66);
                items.AddAttribute(67, "Text", "CSV");
                items.AddAttribute(68, "Value", "csv");
                items.CloseComponent();
              }));
              buttons.CloseComponent();

              // The item values "0" and "1" are the ones matched in AddButtonClick.
              buttons.OpenComponent<RadzenSplitButton>(70);
              buttons.AddAttribute(71, "Icon", "add_circle_outline");
              buttons.AddAttribute(72, "Text", "Add New Group");
              buttons.AddAttribute(73, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, AddButtonClick));
              buttons.AddAttribute(74, "Variant", Variant.Flat);
              buttons.AddAttribute(75, "ChildContent", (RenderFragment)(items =>
              {
                items.OpenComponent<RadzenSplitButtonItem>(76);
                items.AddAttribute(77, "Text", "Add New Group");
                items.AddAttribute(78, "Value", "0");
                items.CloseComponent();

                items.OpenComponent<RadzenSplitButtonItem>(80);
                items.AddAttribute(81, "Text", "Sync Azure Groups");
                items.AddAttribute(82, "Value", "1");
                items.CloseComponent();
              }));
              buttons.CloseComponent();
            }));
            column.CloseComponent();
          }));
          row.CloseComponent();
        }));
        stack.CloseComponent();

        stack.OpenComponent<RadzenTextBox>(84);
        stack.AddAttribute(85, "Placeholder", "Search ...");
        stack.AddAttribute(86, "style", "display: block; width: 100%");
        // Bound to oninput, so every keystroke calls Search and causes a server reload.
        stack.AddAttribute(87, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
        stack.CloseComponent();

        stack.OpenComponent<RadzenRow>(89);
        stack.AddAttribute(90, "ChildContent", (RenderFragment)(row =>
        {
          row.OpenComponent<RadzenColumn>(91);
          row.AddAttribute(92, "SizeMD", 12);
          row.AddAttribute(93, "ChildContent", (RenderFragment)(column =>
          {
            column.OpenComponent<RadzenDataGrid<MELLETIX.Server.Models.melletix.Group>>(94);
            column.AddAttribute(95, "ColumnWidth", "200px");
            column.AddAttribute(96, "AllowFiltering", true);
            column.AddAttribute(97, "FilterMode", FilterMode.SimpleWithMenu);
            column.AddAttribute(98, "AllowPaging", true);
            column.AddAttribute(99, "AllowSorting", true);
            column.AddAttribute(100, "ShowPagingSummary", true);
            column.AddAttribute(101, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
            // Data and Count come from the fields set in Grid0LoadData. The grid does its paging,
            // sorting and filtering by raising LoadData rather than working on these rows itself.
            column.AddAttribute(102, "Data", groups);
            column.AddAttribute(103, "Count", count);
            column.AddAttribute(104, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, Grid0LoadData));
            column.AddAttribute(105, "RowDoubleClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<MELLETIX.Server.Models.melletix.Group>>(this, EditRow));
            column.AddAttribute(106, "Columns", (RenderFragment)(columns =>
            {
              columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.Group>>(107);
              columns.AddAttribute(108, "Property", "name");
              columns.AddAttribute(109, "Title", "Group");
              columns.CloseComponent();

              columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.Group>>(111);
              columns.AddAttribute(112, "Property", "notes");
              columns.AddAttribute(113, "Title", "Notes");
              columns.CloseComponent();

              columns.OpenComponent<RadzenDataGridColumn<MELLETIX.Server.Models.melletix.Group>>(115);
              columns.AddAttribute(116, "Filterable", false);
              columns.AddAttribute(117, "Sortable", false);
              columns.AddAttribute(118, "Width", "70px");
              columns.AddAttribute(119, "TextAlign", TextAlign.Center);
              // Each row's template captures that row's group for the delete handler. Stopping
              // onclick propagation keeps the button click from reaching the row's own click
              // handling.
              columns.AddAttribute(120, "Template", (RenderFragment<MELLETIX.Server.Models.melletix.Group>)(group => cell =>
              {
                cell.OpenComponent<RadzenButton>(121);
                cell.AddAttribute(122, "ButtonStyle", ButtonStyle.Danger);
                cell.AddAttribute(123, "Icon", "delete");
                cell.AddAttribute(124, "Size", ButtonSize.Medium);
                cell.AddAttribute(125, "Shade", Shade.Default);
                cell.AddAttribute(126, "Variant", Variant.Flat);
                cell.AddAttribute(127, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, args => GridDeleteButtonClick(args, group)));
                cell.AddEventStopPropagationAttribute(128, "onclick", true);
                cell.CloseComponent();
              }));
              columns.CloseComponent();
            }));
            // Runs after the grid renders, which is what gives the other handlers a usable grid0.
            column.AddComponentReferenceCapture(129, value => grid0 = (RadzenDataGrid<MELLETIX.Server.Models.melletix.Group>)value);
            column.CloseComponent();
          }));
          row.CloseComponent();
        }));
        stack.CloseComponent();
      }));
      builder.CloseComponent();
    }
  }
}
