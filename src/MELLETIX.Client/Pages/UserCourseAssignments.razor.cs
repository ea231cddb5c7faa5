/*
 * Shows one user's course assignments in two server-paged grids, one for open assignments (no
 * completion date) and one for closed ones, all built in code with a RenderTreeBuilder instead of
 * markup. Each grid asks for its own page through its LoadData callback, which builds an OData
 * filter from the tenant, the shared search text, the grid's column filters and the userid query
 * parameter. The grid references are captured during rendering and stored in fields, so the
 * search, add and delete handlers can reload the grids. Row checkboxes from both tabs add to a
 * single selection list, which the "Selected Only" export turns into an id list for the
 * server-side Excel export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// The page requires an authenticated user, and userid is read from the query string, for
    /// example userid=5.
    /// </summary>
    [Authorize]
    [Route("/user-course-assignments")]
    public class UserCourseAssignments : ComponentBase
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
        protected GlobalsService globals { get; set; }

        [Inject]
        protected ILogger<UserCourseAssignments> Logger { get; set; }

        /// <summary>
        /// This cascades from an ancestor component. Both load methods do nothing while it is null,
        /// and its selectedTenantId scopes every grid query to one tenant.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// This is zero when the query string has no userid. The grids then drop the user clause
        /// and show the whole tenant, but the exports still filter on user_id eq 0.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int userid { set; get; }

        /// <summary>
        /// Holds only the current page of open rows. GridOpenLoadData replaces it on every load,
        /// and BuildGrid binds it to the grid's Data.
        /// </summary>
        protected IEnumerable<CourseAssignment> courseAssignmentsOpen;

        protected IEnumerable<CourseAssignment> courseAssignmentsClosed;

        /// <summary>
        /// These are set by the reference capture in BuildGrid, so they stay null until the grids
        /// have rendered once.
        /// </summary>
        protected RadzenDataGrid<CourseAssignment> gridOpen;
        protected RadzenDataGrid<CourseAssignment> gridClosed;

        /// <summary>
        /// Loaded once in OnInitializedAsync. Its full_name goes into the add dialog's title and
        /// its id is passed to that dialog as userid.
        /// </summary>
        protected User SelectedUser;

        /// <summary>
        /// One list for both tabs and all pages, so checked rows stay selected while paging or
        /// switching tabs. The "Selected Only" export reads their ids from here.
        /// </summary>
        protected List<CourseAssignment> courseAssignmentsSelected = new List<CourseAssignment>();

        /// <summary>
        /// Both grids read this single field, so text typed into one tab's box also filters the
        /// other tab's grid on its next load.
        /// </summary>
        protected string search = "";
        /// <summary>
        /// Goes back to page 0 before reloading, because a skip kept from a later page could land
        /// past the end of the filtered results and show an empty page.
        /// </summary>
        protected async Task SearchOpen(ChangeEventArgs args)
        {
            search = $"{args.Value}";

            await gridOpen.GoToPage(0);

            await gridOpen.Reload();
        }

        /// <summary>
        /// Works like SearchOpen but pages and reloads the closed grid. It writes to the same
        /// search field.
        /// </summary>
        protected async Task SearchClosed(ChangeEventArgs args)
        {
            search = $"{args.Value}";

            await gridClosed.GoToPage(0);

            await gridClosed.Reload();
        }

        /// <summary>
        /// Removes backslashes and double quotes because the value is placed inside double-quoted
        /// string literals in the filter. For example, a"b\c becomes abc, and null becomes an empty
        /// string.
        /// </summary>
        string SearchFilterValue()
        {
            return (search ?? "").Replace("\\", "").Replace("\"", "");
        }

        /// <summary>
        /// Runs when the query userid or the cascaded user changes, and reloads both grids for the
        /// new values. On the first pass the grid references are still null, so the first load is
        /// left to the grids' own LoadData calls.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null && gridOpen != null && gridClosed != null)
            {
                await gridOpen.Reload();

                await gridClosed.Reload();
            }
        }

        /// <summary>
        /// Resolves the userid query parameter into the User whose name and id the add dialog
        /// needs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            SelectedUser = await melletixService.GetUserById(id: userid);
        }

        /// <summary>
        /// Joins five clauses with "and": the tenant, the search text matched against created_by or
        /// modified_by, the grid's own column filter (or "true"), "user_id eq N" when userid &gt; 0
        /// (or "true"), and date_completed eq null. For example, userid 5 with no search or column
        /// filter gives "(tenant_id eq T) and (contains(created_by,"") or contains(modified_by,""))
        /// and true and user_id eq 5 and date_completed eq null".
        /// </summary>
        protected async Task GridOpenLoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    // Course and User are expanded so the Course.name, User.full_name and
                    // User.email columns have values. A total count is requested only when the
                    // grid supplies both Top and Skip.
                    var userCourseAssignmentResult = await melletixService.GetCourseAssignments(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{SearchFilterValue()}"") or contains(modified_by,""{SearchFilterValue()}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed eq null", orderby: $"{args.OrderBy}", expand: "Course,User", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);

                    courseAssignmentsOpen = userCourseAssignmentResult.Value.AsODataEnumerable();

                    // The server's total goes to the grid as Count, so the pager can show pages
                    // beyond the current one.
                    countOpen = userCourseAssignmentResult.Count;

                }
                catch (System.Exception ex)
                {
                    // On failure, the rows and count from the previous load stay in the fields and
                    // only the exception message is logged.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Open Course Assignments" });
                    Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Total number of matching open rows, bound to the open grid's Count.
        /// </summary>
        protected int countOpen;

        /// <summary>
        /// Builds the same filter as GridOpenLoadData, except that the last clause is
        /// date_completed ne null, so each assignment appears in exactly one of the two grids.
        /// </summary>
        protected async Task GridClosedLoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    var userCourseAssignmentResult = await melletixService.GetCourseAssignments(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{SearchFilterValue()}"") or contains(modified_by,""{SearchFilterValue()}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed ne null", orderby: $"{args.OrderBy}", expand: "Course,User", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);

                    courseAssignmentsClosed = userCourseAssignmentResult.Value.AsODataEnumerable();

                    countClosed = userCourseAssignmentResult.Count;

                }
                catch (System.Exception ex)
                {
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Closed Course Assignments" });
                    Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Total number of matching closed rows, bound to the closed grid's Count.
        /// </summary>
        protected int countClosed;

        /// <summary>
        /// Keeps renewal_date in step with a changed completion date, changing only the passed row
        /// object and not calling the server. Permanent courses, and courses without a renewal
        /// period, keep their current renewal_date when a date is set.
        /// </summary>
        protected async Task CompletedDateChange(DateTime? args, CourseAssignment data)
        {
            if (args != null)
            {
                if (!data.Course.permanent)
                {
                    if (data.Course.renewal_period_months != null)
                    {
                        // AddMonths moves to the same day of the month and clamps to the month's
                        // length. For example, day 31 plus a 1-month period that ends in a 30-day
                        // month gives day 30 of that month.
                        data.renewal_date = ((DateTime)args).AddMonths((int)data.Course.renewal_period_months);
                    }
                }
            }

            // Clearing the completion date always clears renewal_date, whatever the course
            // settings.
            if(args == null)
            {
                data.renewal_date = null;
            }
        }

        /// <summary>
        /// Waits until the dialog closes, then reloads both grids, because the new assignment could
        /// have a completion date or not.
        /// </summary>
        protected async Task AddButtonClick(MouseEventArgs args)
        {
            await DialogService.OpenAsync<AddUserCourseAssignment>("Add Course Assignment for " + SelectedUser.full_name, new Dictionary<string, object> { {"userid", SelectedUser.id} });

            await gridOpen.Reload();
            await gridClosed.Reload();
        }

        protected async Task EditRow(DataGridRowMouseEventArgs<CourseAssignment> args)
        {
        }

        protected async Task GridDeleteButtonClick(MouseEventArgs args, CourseAssignment courseAssignment)
        {
            try
            {
                // Confirm returns a nullable bool, so comparing with true treats a dialog closed
                // without an answer as a no.
                if (await DialogService.Confirm("Are you sure you want to delete this record?") == true)
                {
                    var deleteResult = await melletixService.DeleteCourseAssignment(id: courseAssignment.id);
                    // Both grids are reloaded because the deleted row could have been in either
                    // one. A null result skips the reload.
                    if (deleteResult != null)
                    {
                        await gridOpen.Reload();
                        await gridClosed.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete CourseAssignment" });
            }
        }

        /// <summary>
        /// Asks the server for an Excel file of this user's assignments and passes the response
        /// stream to the browser. Each branch sends the same Expand and Select and changes only the
        /// filter, the export name and the download filename.
        /// </summary>
        protected async Task ExportClick(RadzenSplitButtonItem args)
        {
            HttpResponseMessage response = new HttpResponseMessage();

            string filename = "export";

            // The value comes from the items added in BuildToolbar. A null item or any other value
            // falls through to the default branch, which exports the same rows as "0".
            switch (args?.Value)
            {
                case "0"://all

                    // The Select list uses "as" aliases for nested fields, so the sheet gets flat
                    // column names such as CourseName and JobRole.
                    response = await melletixService.ExportCourseAssignmentsToExcel(new Query(){ Filter = $@"user_id eq {userid}", Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User", Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant" }, "CourseAssignmentsExport_All");

                    filename = "CourseAssignmentsExport_All.xlsx";

                    break;
                case "1"://open

                    response = await melletixService.ExportCourseAssignmentsToExcel(new Query() { Filter = $@"user_id eq {userid} and date_completed eq null", Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User", Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant" }, "CourseAssignmentsExport_Open");

                    filename = "CourseAssignmentsExport_Open.xlsx";

                    break;
                case "2"://closed

                    response = await melletixService.ExportCourseAssignmentsToExcel(new Query() { Filter = $@"user_id eq {userid} and date_completed ne null", Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User", Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant" }, "CourseAssignmentsExport_Closed");

                    filename = "CourseAssignmentsExport_Closed.xlsx";

                    break;
                case "3"://selected

                    // The selected ids are joined with commas; for example, ids 3 and 7 give "id
                    // in (3,7)". The user_id clause still applies, so selected rows that belong to
                    // another user are left out.
                    response = await melletixService.ExportCourseAssignmentsToExcel(new Query(){ Filter = $@"user_id eq {userid} and id in ({string.Join(",", courseAssignmentsSelected.Select(x => x.id))})", Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User", Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant" }, "CourseAssignmentsExport");

                    filename = "CourseAssignmentsExport.xlsx";

                    break;
                default://default to all

                    response = await melletixService.ExportCourseAssignmentsToExcel(new Query(){ Filter = $@"user_id eq {userid}", Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User", Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant" }, "CourseAssignmentsExport_All");

                    filename = "CourseAssignmentsExport_All.xlsx";

                    break;
            }

            // Only a successful response is streamed. The body is wrapped in a
            // DotNetStreamReference, which lets the JavaScript function downloadFileFromStream
            // read it together with the filename. For any other status, nothing happens.
            if (response.IsSuccessStatusCode)
            {
              var streamReference = new DotNetStreamReference(await response.Content.ReadAsStreamAsync());
              await JSRuntime.InvokeVoidAsync("downloadFileFromStream", filename ?? "", streamReference);
            }
        }

        /// <summary>
        /// Handles the header checkbox of one tab. The current page's rows are removed first, so
        /// checking adds each row once even if some were already selected, and unchecking clears
        /// only this page's rows.
        /// </summary>
        void SelectAllOnPage(bool args, bool open)
        {
            var pageItems = open ? courseAssignmentsOpen : courseAssignmentsClosed;

            courseAssignmentsSelected.RemoveAll(x => pageItems.Contains(x));

            if (args)
            {
                courseAssignmentsSelected.AddRange(pageItems);
            }
        }

        /// <summary>
        /// Lays out a page title, a toolbar row, and two tabs that each hold a search box and a
        /// grid. Both tabs are built by the same BuildGridTab code, with the open flag choosing
        /// which fields and handlers they use.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "UserCourseAssignments")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(0);
                stack.AddAttribute(1, "AlignItems", AlignItems.Center);
                stack.AddAttribute(2, "ChildContent", (RenderFragment)BuildToolbar);
                stack.CloseComponent();

                stack.OpenComponent<RadzenTabs>(3);
                stack.AddAttribute(4, "TabPosition", TabPosition.Top);
                // With client render mode, both tabs' content is built together, so both grid
                // references can be captured.
                stack.AddAttribute(5, "RenderMode", TabRenderMode.Client);
                stack.AddAttribute(6, "Tabs", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<RadzenTabsItem>(0);
                    tabs.AddAttribute(1, "Text", "Open Assignments");
                    tabs.AddAttribute(2, "ChildContent", (RenderFragment)(tab => BuildGridTab(tab, true)));
                    tabs.CloseComponent();

                    tabs.OpenComponent<RadzenTabsItem>(3);
                    tabs.AddAttribute(4, "Text", "Closed Assignments");
                    tabs.AddAttribute(5, "ChildContent", (RenderFragment)(tab => BuildGridTab(tab, false)));
                    tabs.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void BuildToolbar(RenderTreeBuilder row)
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddAttribute(1, "Size", 12);
            row.AddAttribute(2, "SizeMD", 6);
            row.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(0);
                column.AddAttribute(1, "Text", "Course Assignments");
                column.AddAttribute(2, "TextStyle", TextStyle.H3);
                column.AddAttribute(3, "TagName", TagName.H1);
                column.AddAttribute(4, "style", "margin: 0");
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(4);
            row.AddAttribute(5, "Size", 12);
            row.AddAttribute(6, "SizeMD", 6);
            row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(0);
                column.AddAttribute(1, "Orientation", Orientation.Horizontal);
                column.AddAttribute(2, "AlignItems", AlignItems.Center);
                column.AddAttribute(3, "JustifyContent", JustifyContent.End);
                column.AddAttribute(4, "Gap", "0.5rem");
                column.AddAttribute(5, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenSplitButton>(0);
                    buttons.AddAttribute(1, "Icon", "get_app");
                    buttons.AddAttribute(2, "Text", "Export");
                    // EventCallback.Factory.Create with this as receiver re-renders the page after
                    // ExportClick finishes.
                    buttons.AddAttribute(3, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, ExportClick));
                    buttons.AddAttribute(4, "Variant", Variant.Flat);
                    buttons.AddAttribute(5, "Shade", Shade.Lighter);
                    buttons.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
                    {
                        // The item values "0" to "3" must match the case labels in ExportClick.
                        AddExportItem(items, 0, "All", "0");
                        AddExportItem(items, 1, "All Open", "1");
                        AddExportItem(items, 2, "All Closed", "2");
                        AddExportItem(items, 3, "Selected Only", "3");
                    }));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(7);
                    buttons.AddAttribute(8, "Icon", "add_circle_outline");
                    buttons.AddAttribute(9, "Text", "Add");
                    buttons.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                    buttons.AddAttribute(11, "Variant", Variant.Flat);
                    buttons.CloseComponent();
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }

        /// <summary>
        /// Wrapping each item in a region gives it its own sequence-number space, so every item can
        /// use 0 to 2 inside it, while the sequence argument tells the items apart.
        /// </summary>
        void AddExportItem(RenderTreeBuilder items, int sequence, string text, string value)
        {
            items.OpenRegion(sequence);
            items.OpenComponent<RadzenSplitButtonItem>(0);
            items.AddAttribute(1, "Text", text);
            items.AddAttribute(2, "Value", value);
            items.CloseComponent();
            items.CloseRegion();
        }

        /// <summary>
        /// Chooses the search handler for this tab and places the search box above the grid. The
        /// box uses oninput, so the grid reloads on every keystroke, not only when the box loses
        /// focus.
        /// </summary>
        void BuildGridTab(RenderTreeBuilder tab, bool open)
        {
            Func<ChangeEventArgs, Task> searchHandler = open ? SearchOpen : SearchClosed;

            tab.OpenComponent<RadzenTextBox>(0);
            tab.AddAttribute(1, "Placeholder", "Search ...");
            tab.AddAttribute(2, "style", "display: block; width: 100%");
            tab.AddAttribute(3, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, searchHandler));
            tab.CloseComponent();

            tab.OpenComponent<RadzenRow>(4);
            tab.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "SizeMD", 12);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column => BuildGrid(column, open)));
                row.CloseComponent();
            }));
            tab.CloseComponent();
        }

        /// <summary>
        /// The open flag decides which rows, count and load callback go to the grid and which field
        /// keeps its reference. Data and Count are read from the fields on each render, so a reload
        /// followed by the re-render that EventCallback triggers shows the new page.
        /// </summary>
        void BuildGrid(RenderTreeBuilder column, bool open)
        {
            Func<LoadDataArgs, Task> loadData = open ? GridOpenLoadData : GridClosedLoadData;

            column.OpenComponent<RadzenDataGrid<CourseAssignment>>(0);
            column.AddAttribute(1, "ColumnWidth", "200px");
            column.AddAttribute(2, "AllowFiltering", true);
            column.AddAttribute(3, "FilterMode", FilterMode.SimpleWithMenu);
            column.AddAttribute(4, "AllowPaging", true);
            column.AddAttribute(5, "AllowSorting", true);
            column.AddAttribute(6, "ShowPagingSummary", true);
            column.AddAttribute(7, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
            column.AddAttribute(8, "Data", open ? courseAssignmentsOpen : courseAssignmentsClosed);
            column.AddAttribute(9, "Count", open ? countOpen : countClosed);
            column.AddAttribute(10, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, loadData));
            column.AddAttribute(11, "RowDoubleClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<CourseAssignment>>(this, EditRow));
            column.AddAttribute(12, "AllowColumnPicking", true);
            column.AddAttribute(13, "AllowColumnReorder", true);
            column.AddAttribute(14, "AllowPickAllColumns", true);
            column.AddAttribute(15, "Columns", (RenderFragment)(columns => BuildColumns(columns, open)));
            // This runs after the grid is rendered and stores the instance for Reload, GoToPage
            // and EditRow calls. The cast is needed because the capture gives back an object.
            column.AddComponentReferenceCapture(16, value =>
            {
                if (open)
                {
                    gridOpen = (RadzenDataGrid<CourseAssignment>)value;
                }
                else
                {
                    gridClosed = (RadzenDataGrid<CourseAssignment>)value;
                }
            });
            column.CloseComponent();
        }

        /// <summary>
        /// Builds one selection column, one edit-button column, the data columns and one delete
        /// column. The open flag only changes where the Course column goes and which grid the edit
        /// button calls.
        /// </summary>
        void BuildColumns(RenderTreeBuilder columns, bool open)
        {
            columns.OpenComponent<RadzenDataGridColumn<CourseAssignment>>(0);
            columns.AddAttribute(1, "Title", "");
            columns.AddAttribute(2, "Pickable", false);
            columns.AddAttribute(3, "Visible", true);
            columns.AddAttribute(4, "Width", "40px");
            columns.AddAttribute(5, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenCheckBox<bool>>(0);
                header.AddAttribute(1, "TriState", false);
                // The header checkbox affects only rows in the currently loaded page field, not
                // all matching rows on the server.
                header.AddAttribute(2, "Change", EventCallback.Factory.Create<bool>(this, (bool args) => SelectAllOnPage(args, open)));
                header.CloseComponent();
            }));
            columns.AddAttribute(6, "Template", (RenderFragment<CourseAssignment>)(x => cell =>
            {
                cell.OpenComponent<RadzenCheckBox<bool>>(0);
                cell.AddAttribute(1, "TriState", false);
                // The checked state is read from the selection list on each render, so a row stays
                // checked when its page is loaded again, as long as the list still contains an
                // equal object.
                cell.AddAttribute(2, "Value", courseAssignmentsSelected.Contains(x));
                cell.AddAttribute(3, "Change", EventCallback.Factory.Create<bool>(this, (bool args) =>
                {
                    if (args)
                    {
                        courseAssignmentsSelected.Add(x);
                    }
                    else
                    {
                        courseAssignmentsSelected.Remove(x);
                    }
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<CourseAssignment>>(7);
            columns.AddAttribute(8, "Title", "");
            columns.AddAttribute(9, "Pickable", false);
            columns.AddAttribute(10, "Visible", true);
            columns.AddAttribute(11, "Width", "90px");
            columns.AddAttribute(12, "Template", (RenderFragment<CourseAssignment>)(x => cell =>
            {
                cell.OpenComponent<RadzenButton>(0);
                cell.AddAttribute(1, "Icon", "edit");
                cell.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs args) =>
                {
                    // Putting the row into edit mode makes the grid render this column's
                    // EditTemplate for it.
                    await (open ? gridOpen : gridClosed).EditRow(x);
                }));
                cell.CloseComponent();
            }));
            // In edit mode the edit button is replaced by save and cancel buttons.
            columns.AddAttribute(13, "EditTemplate", (RenderFragment<CourseAssignment>)(x => cell =>
            {
                cell.OpenComponent<RadzenButton>(0);
                cell.AddAttribute(1, "Icon", "save");
                cell.CloseComponent();

                cell.OpenComponent<RadzenButton>(2);
                cell.AddAttribute(3, "Icon", "cancel");
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // The Course column uses sequence 21 in the open grid and 26 in the closed grid. This
            // puts it second or after Completed Date, and the distinct numbers let the diff treat
            // them as different columns.
            AddDataColumn(columns, 20, "User.full_name", "User Name", true);
            if (open)
            {
                AddDataColumn(columns, 21, "Course.name", "Course", true);
            }
            AddDataColumn(columns, 22, "User.email", "User Email", true);
            AddDataColumn(columns, 23, "due_date", "Due Date", true);
            AddDataColumn(columns, 24, "date_assigned", "Date Assigned", true);
            AddDataColumn(columns, 25, "date_completed", "Completed Date", true);
            if (!open)
            {
                AddDataColumn(columns, 26, "Course.name", "Course", true);
            }
            // The audit columns start hidden but remain pickable through column picking.
            AddDataColumn(columns, 27, "created", "created", false);
            AddDataColumn(columns, 28, "modified", "modified", false);
            AddDataColumn(columns, 29, "created_by", "createdby", false);
            AddDataColumn(columns, 30, "modified_by", "modifiedby", false);

            columns.OpenComponent<RadzenDataGridColumn<CourseAssignment>>(31);
            columns.AddAttribute(32, "Filterable", false);
            columns.AddAttribute(33, "Sortable", false);
            columns.AddAttribute(34, "Width", "70px");
            columns.AddAttribute(35, "TextAlign", TextAlign.Center);
            columns.AddAttribute(36, "Template", (RenderFragment<CourseAssignment>)(courseAssignment => cell =>
            {
                cell.OpenComponent<RadzenButton>(0);
                cell.AddAttribute(1, "ButtonStyle", ButtonStyle.Danger);
                cell.AddAttribute(2, "Icon", "delete");
                cell.AddAttribute(3, "Size", ButtonSize.Medium);
                cell.AddAttribute(4, "Shade", Shade.Lighter);
                cell.AddAttribute(5, "Variant", Variant.Flat);
                cell.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => GridDeleteButtonClick(args, courseAssignment)));
                // Stops the click from bubbling to the grid row, so pressing delete does not also
                // start row click handling.
                cell.AddEventStopPropagationAttribute(7, "onclick", true);
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }

        /// <summary>
        /// Adds one pickable data column bound to a property path, such as User.email, inside its
        /// own region. The region lets each call reuse sequence numbers 0 to 4 while the outer
        /// sequence tells the columns apart.
        /// </summary>
        void AddDataColumn(RenderTreeBuilder columns, int sequence, string property, string title, bool visible)
        {
            columns.OpenRegion(sequence);
            columns.OpenComponent<RadzenDataGridColumn<CourseAssignment>>(0);
            columns.AddAttribute(1, "Property", property);
            columns.AddAttribute(2, "Title", title);
            columns.AddAttribute(3, "Pickable", true);
            columns.AddAttribute(4, "Visible", visible);
            columns.CloseComponent();
            columns.CloseRegion();
        }
    }
}
