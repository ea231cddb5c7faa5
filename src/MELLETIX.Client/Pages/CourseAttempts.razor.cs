/*
 * Shows a tenant's course completion records in two paged, filterable grids: one tab for
 * incomplete records and one for complete ones. Both grids fetch through the same OData-style
 * query, built from the current user's selected tenant and the optional user and course
 * parameters, and differ only in the "complete" flag. OnParametersSetAsync starts the first load
 * and toggles dataLoaded, which switches the render tree between a skeleton placeholder and the
 * tabbed grids. The grid references are captured during rendering and then reused for reloads
 * after an edit or a delete. The markup is built by hand in BuildRenderTree through a chain of
 * small render helpers.
 */
using MELLETIX.Server;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace MELLETIX.Client.Pages
{
    [Route("/course-attempts")]
    public class CourseAttempts : ComponentBase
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

        [Inject]
        public GlobalsService globals { get; set; }

        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Optional filter values: when null or not greater than zero, the matching query clause
        /// becomes "true", so records for every course or every user are shown.
        /// </summary>
        [Parameter]
        public int? courseid { get; set; }
        [Parameter]
        public int? userid { get; set; }
        /// <summary>
        /// Set to false around each load so BuildRenderTree shows the skeleton instead of the tabs;
        /// it stays false while currentUser is null, so nothing is ever fetched without a tenant.
        /// </summary>
        protected bool dataLoaded { get; set; } = false;

        /// <summary>
        /// Runs whenever the parameters or the cascading user change, so moving between users or
        /// courses refreshes both grids.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // The grids exist only after a render with dataLoaded true, so they are non-null only
            // after a successful first pass; in that case Reload makes each grid call its own
            // LoadData with its current paging, sorting and filter state.
            if (currentUser != null && attemptGrid != null && completionGrid != null)
            {
                dataLoaded = false;
                await attemptGrid.Reload();
                await completionGrid.Reload();
                dataLoaded = true;
            }
            else if (currentUser != null)
            {
                // First load: the grids don't exist yet, so the load handlers are called directly
                // with a first page of 10 rows. The grid then takes over paging through its
                // LoadData callback.
                dataLoaded = false;
                await AttemptGridLoadData(new Radzen.LoadDataArgs() { Top = 10, Skip = 0 });
                await CompletionGridLoadData(new Radzen.LoadDataArgs() { Top = 10, Skip = 0 });
                dataLoaded = true;
            }
        }

        protected IEnumerable<MELLETIX.Server.Models.melletix.CourseCompletion> courseAttempts;
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.CourseCompletion> attemptGrid;

        /// <summary>
        /// Total number of matching incomplete records, passed to the grid as Count so the pager
        /// can compute page numbers independently of the page currently held in courseAttempts.
        /// </summary>
        protected int attemptCount;

        protected async Task AttemptGridLoadData(LoadDataArgs args)
        {
            try
            {
                // For example, selectedTenantId 3, userid 5, courseid null and no grid filter give
                // "(tenant_id eq 3) and (true) and user_id eq 5 and true and complete eq false".
                // The grid's own filter expression is wrapped in parentheses so its "or" terms
                // cannot escape the "and" chain. A total count is requested only when both Top and
                // Skip are set. The expand list loads the navigation properties that the nested
                // column paths in gridColumns read.
                var result = await melletixService.GetCourseCompletions(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and ({(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)}) and {(userid is > 0 ? $"user_id eq {userid}" : "true")} and {(courseid is > 0 ? $"course_id eq {courseid}" : "true")} and complete eq false", orderby: $"{args.OrderBy}", expand: "Course,User,CourseAssignment", top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                courseAttempts = result.Value.AsODataEnumerable();
                attemptCount = result.Count;
            }
            catch (System.Exception ex)
            {
                // On failure only a notification is shown; courseAttempts and attemptCount keep
                // their previous values, so the grid keeps showing the last loaded page.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load CourseCompletions" });
            }
        }

        protected IEnumerable<MELLETIX.Server.Models.melletix.CourseCompletion> courseCompletions;
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.CourseCompletion> completionGrid;

        protected int completionCount;

        protected async Task CompletionGridLoadData(LoadDataArgs args)
        {
            try
            {
                // Same query as AttemptGridLoadData, except for "complete eq true", so a record
                // appears in exactly one of the two tabs.
                var result = await melletixService.GetCourseCompletions(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and ({(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)}) and {(userid is > 0 ? $"user_id eq {userid}" : "true")} and {(courseid is > 0 ? $"course_id eq {courseid}" : "true")} and complete eq true", orderby: $"{args.OrderBy}", expand: "Course,User,CourseAssignment", top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                courseCompletions = result.Value.AsODataEnumerable();
                completionCount = result.Count;
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load CourseCompletions" });
            }
        }
        /// <summary>
        /// Wired to RowSelect on both grids. It opens the attempt dialog for the clicked record
        /// with readMode set, and waits for the dialog to close before continuing.
        /// </summary>
        protected async Task EditRow(MELLETIX.Server.Models.melletix.CourseCompletion courseCompletion)
        {
            await DialogService.OpenAsync<AddEditCourseAttempt>("Course Attempt", new Dictionary<string, object> { { "coursecompletionid", courseCompletion.id }, { "readMode", true } }, new DialogOptions() { Width = globals.dialogueWidth });
            // Both grids are reloaded, not just the one that was clicked, so that both tabs
            // reflect whatever the dialog changed.
            await attemptGrid.Reload();
            await completionGrid.Reload();
        }

        protected async Task CompletionGridDeleteButtonClick(MouseEventArgs args, MELLETIX.Server.Models.melletix.CourseCompletion courseCompletion)
        {
            try
            {
                // Confirm returns a nullable bool; comparing with true treats a dismissed dialog
                // (null) the same as "No".
                if (await DialogService.Confirm("Are you sure you want to delete this record?", "Confirm") == true)
                {
                    var deleteResult = await melletixService.DeleteCourseCompletion(id: courseCompletion.id);
                    // Only the Complete grid is reloaded, since the record came from that tab; a
                    // null result skips the reload and leaves the row visible.
                    if (deleteResult != null)
                    {
                        await completionGrid.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete CourseCompletion" });
            }
        }

        protected async Task AttemptGridDeleteButtonClick(MouseEventArgs args, MELLETIX.Server.Models.melletix.CourseCompletion courseCompletion)
        {
            try
            {
                if (await DialogService.Confirm("Are you sure you want to delete this record?", "Confirm") == true)
                {
                    // Mirrors CompletionGridDeleteButtonClick but reloads the Incomplete grid,
                    // because the record came from that tab.
                    var deleteResult = await melletixService.DeleteCourseCompletion(id: courseCompletion.id);
                    if (deleteResult != null)
                    {
                        await attemptGrid.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete Course Completion" });
            }
        }

        /// <summary>
        /// Property paths and titles for the data columns, rendered in this order by
        /// RenderGridColumns for both grids. Dotted paths such as "Course.name" read the navigation
        /// properties requested through the expand list in the load queries.
        /// </summary>
        private static readonly (string Property, string Title)[] gridColumns = new[]
        {
            ("id", "id"),
            ("Course.name", "Course Name"),
            ("Course.course_number", "Course ID"),
            ("User.full_name", "User"),
            ("date_completed", "datecompleted"),
            ("comments", "comments"),
            ("time_spent", "timespent"),
            ("passed", "passed"),
            ("renewal_date", "renewaldate"),
            ("CourseAssignment.approval_status", "Course Assignment"),
            ("created", "created"),
            ("modified", "modified"),
            ("created_by", "createdby"),
            ("modified_by", "modifiedby")
        };

        /// <summary>
        /// Builds the page by hand: a page title, then a stack whose content depends on dataLoaded.
        /// Each RenderFragment lambda gets its own builder, so sequence numbers inside a lambda
        /// need only be consistent within that lambda.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "CourseCompletions")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                // While loading, the tabs are not rendered at all, so the grids and their captured
                // references do not exist until the first load completes.
                if (!dataLoaded)
                {
                    RenderLoadingPlaceholder(stack);
                    return;
                }
                RenderHeader(stack);
                RenderTabs(stack);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Skeleton layout that roughly matches the real page: a 60px row split 8/2/2 of the
        /// 12-column grid to stand in for the header, and a full-width 500px block for the tabs.
        /// </summary>
        private void RenderLoadingPlaceholder(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "Style", "height:60px; ");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                RenderSkeletonColumn(row, 8, null);
                RenderSkeletonColumn(row, 2, null);
                RenderSkeletonColumn(row, 2, null);
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(3);
            builder.AddComponentParameter(4, "Style", "height:500px;");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(row => RenderSkeletonColumn(row, 12, "height:100%")));
            builder.CloseComponent();
        }

        /// <summary>
        /// When style is null the Style parameter is not set, so the column keeps its default
        /// styling and only Size is applied.
        /// </summary>
        private static void RenderSkeletonColumn(RenderTreeBuilder builder, int size, string style)
        {
            builder.OpenComponent<RadzenColumn>(0);
            if (style != null)
            {
                builder.AddComponentParameter(1, "Style", style);
            }
            builder.AddComponentParameter(2, "Size", size);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(4, "<div class=\"skeleton\"></div>")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Header row: on medium screens and wider it holds two half-width columns (SizeMD 6), with
        /// the heading on the left and a right-aligned horizontal stack on the right; on smaller
        /// screens each column takes the full width (Size 12).
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "Size", 12);
                row.AddComponentParameter(5, "SizeMD", 6);
                row.AddAttribute(6, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(7);
                    column.AddComponentParameter(8, "Text", "CourseCompletions");
                    column.AddComponentParameter(9, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(10, "TagName", TagName.H1);
                    column.AddComponentParameter(11, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(12);
                row.AddComponentParameter(13, "Size", 12);
                row.AddComponentParameter(14, "SizeMD", 6);
                row.AddAttribute(15, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(16);
                    column.AddComponentParameter(17, "Orientation", Orientation.Horizontal);
                    column.AddComponentParameter(18, "AlignItems", AlignItems.Center);
                    column.AddComponentParameter(19, "JustifyContent", JustifyContent.End);
                    column.AddComponentParameter(20, "Gap", "0.5rem");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Client render mode puts both tab items in the page at once, so both grids are created
        /// and their references captured, which the reload path in OnParametersSetAsync and EditRow
        /// depends on.
        /// </summary>
        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(0);
            builder.AddComponentParameter(1, "TabPosition", TabPosition.Top);
            builder.AddComponentParameter(2, "RenderMode", TabRenderMode.Client);
            builder.AddAttribute(3, "Tabs", (RenderFragment)(tabs =>
            {
                // Each tab gets its own data, count, loader and delete handler; the lambda stores
                // the grid instance in the matching field.
                RenderGridTab(tabs, "Incomplete", courseAttempts, AttemptGridLoadData, attemptCount, AttemptGridDeleteButtonClick, grid => attemptGrid = grid);
                RenderGridTab(tabs, "Complete", courseCompletions, CompletionGridLoadData, completionCount, CompletionGridDeleteButtonClick, grid => completionGrid = grid);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one tab holding a full-width grid. data and count are read from the fields at
        /// render time, so each re-render hands the grid the latest page and total.
        /// </summary>
        private void RenderGridTab(RenderTreeBuilder builder, string text, IEnumerable<CourseCompletion> data, Func<LoadDataArgs, Task> loadData, int count, Func<MouseEventArgs, CourseCompletion, Task> deleteClick, Action<RadzenDataGrid<CourseCompletion>> captureGrid)
        {
            builder.OpenComponent<RadzenTabsItem>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tab =>
            {
                tab.OpenComponent<RadzenRow>(3);
                tab.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(5);
                    row.AddComponentParameter(6, "SizeMD", 12);
                    row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenDataGrid<CourseCompletion>>(8);
                        column.AddComponentParameter(9, "ColumnWidth", "200px");
                        column.AddComponentParameter(10, "AllowFiltering", true);
                        column.AddComponentParameter(11, "FilterMode", FilterMode.SimpleWithMenu);
                        column.AddComponentParameter(12, "AllowPaging", true);
                        column.AddComponentParameter(13, "AllowSorting", true);
                        column.AddComponentParameter(14, "ShowPagingSummary", true);
                        column.AddComponentParameter(15, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
                        column.AddComponentParameter(16, "Data", data);
                        // Creating the callback with this as the receiver makes the page re-render
                        // after loadData finishes, which is how the freshly loaded data and count
                        // reach the grid.
                        column.AddComponentParameter(17, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, loadData));
                        column.AddComponentParameter(18, "Count", count);
                        column.AddComponentParameter(19, "RowSelect", EventCallback.Factory.Create<CourseCompletion>(this, EditRow));
                        column.AddAttribute(20, "Columns", (RenderFragment)(columns => RenderGridColumns(columns, deleteClick)));
                        // Called by the renderer with the grid instance, which captureGrid assigns
                        // to attemptGrid or completionGrid.
                        column.AddComponentReferenceCapture(21, value => captureGrid((RadzenDataGrid<CourseCompletion>)value));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                tab.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one bound column per gridColumns entry, then an unbound action column with a
        /// delete button for each row.
        /// </summary>
        private void RenderGridColumns(RenderTreeBuilder builder, Func<MouseEventArgs, CourseCompletion, Task> deleteClick)
        {
            foreach (var gridColumn in gridColumns)
            {
                builder.OpenComponent<RadzenDataGridColumn<CourseCompletion>>(0);
                builder.AddComponentParameter(1, "Property", gridColumn.Property);
                builder.AddComponentParameter(2, "Title", gridColumn.Title);
                builder.CloseComponent();
            }

            // The action column has no Property, so filtering and sorting are switched off for it.
            builder.OpenComponent<RadzenDataGridColumn<CourseCompletion>>(3);
            builder.AddComponentParameter(4, "Filterable", false);
            builder.AddComponentParameter(5, "Sortable", false);
            builder.AddComponentParameter(6, "Width", "70px");
            builder.AddComponentParameter(7, "TextAlign", TextAlign.Center);
            // The template receives the row's record; the closure passes that record to
            // deleteClick, so each button deletes its own row.
            builder.AddAttribute(8, "Template", (RenderFragment<CourseCompletion>)(courseCompletion => button =>
            {
                button.OpenComponent<RadzenButton>(9);
                button.AddComponentParameter(10, "ButtonStyle", ButtonStyle.Danger);
                button.AddComponentParameter(11, "Icon", "delete");
                button.AddComponentParameter(12, "Size", ButtonSize.Medium);
                button.AddComponentParameter(13, "Shade", Shade.Default);
                button.AddComponentParameter(14, "Variant", Variant.Flat);
                button.AddComponentParameter(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => deleteClick(args, courseCompletion)));
                // Stops the click from reaching the row, otherwise the row's RowSelect would also
                // fire and open the edit dialog as the record is being deleted.
                button.AddEventStopPropagationAttribute(16, "onclick", true);
                button.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
