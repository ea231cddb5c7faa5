/*
 * Drives a page of course assignments for the signed-in user's selected tenant, split into three
 * Radzen grids: open (no completion date), closed (completed and approved) and pending (completed
 * and awaiting approval). Once the cascading user is known, OnParametersSetAsync loads the
 * tenant's users and courses and fills the first page of each grid. Each grid then pages, sorts
 * and filters through its own LoadData method, which builds an OData filter from the tenant, the
 * search text, the grid filter and the optional course and user parameters. Dialogs, inline edits
 * and deletes write through melletixService and then reload the grids, and ExportClick streams an
 * Excel file to the browser.
 */
using MELLETIX.Server;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class CourseAssignments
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
        protected ILogger<CourseAssignment> Logger { get; set; }
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Set to false at the start of each parameter load and back to true only after all three
        /// grids have loaded, so it stays false if no user is present.
        /// </summary>
        protected bool dataLoaded { get; set; } = false;

        /// <summary>
        /// Its ids become the id list of the "3" export in ExportClick, and an empty list exports
        /// nothing.
        /// </summary>
        protected List<CourseAssignment> courseAssignmentsSelected = new List<CourseAssignment>();

        /// <summary>
        /// Each grid's rows and total count are replaced wholesale by its LoadData method; a failed
        /// load leaves the previous rows in place.
        /// </summary>
        protected IEnumerable<CourseAssignment> courseAssignmentsOpen;
        protected IEnumerable<CourseAssignment> courseAssignmentsClosed;
        protected IEnumerable<CourseAssignment> courseAssignmentsPending;

        protected RadzenDataGrid<CourseAssignment> gridOpen;
        protected RadzenDataGrid<CourseAssignment> gridClosed;
        protected RadzenDataGrid<CourseAssignment> gridPending;
        /// <summary>
        /// Shared by the closed and pending grids: both GridClosedLoadData and GridPendingLoadData
        /// read it, which is why SearchClosed reloads both.
        /// </summary>
        protected string searchClosed = "";
        /// <summary>
        /// Jumps to the first page before reloading, so a narrower search result never opens on a
        /// page number past its end.
        /// </summary>
        protected async Task SearchOpen(ChangeEventArgs args)
        {
            searchOpen = $"{args.Value}";

            await gridOpen.GoToPage(0);

            await gridOpen.Reload();
        }
        protected string searchOpen = "";
        /// <summary>
        /// Only the closed and pending grids read searchClosed, so both are reloaded, but only the
        /// closed grid is reset to page 0.
        /// </summary>
        protected async Task SearchClosed(ChangeEventArgs args)
        {
            searchClosed = $"{args.Value}";

            await gridClosed.GoToPage(0);

            await gridClosed.Reload();

            await gridPending.Reload();
        }
        protected int countOpen;
        protected int countClosed;
        protected int countPending;

        protected IEnumerable<User> users;

        protected int usersCount;

        protected IEnumerable<Course> courses;

        protected int coursesCount;

        /// <summary>
        /// When greater than zero, courseid and userid restrict every grid query and every export
        /// to that course or user; zero or less adds a literal "true" term instead.
        /// </summary>
        [Parameter]
        public int courseid { get; set; }

        [Parameter]
        public int userid { get; set; }

        /// <summary>
        /// Runs each time the parameters change, so a new courseid or userid reloads everything;
        /// with no cascading user nothing is fetched and dataLoaded is left unchanged.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null)
            {
                this.dataLoaded = false;
                // Users are reached through their tenant assignments so that only users of the
                // selected tenant come back, with job role, business unit and group memberships
                // expanded.
                var getusersResult = await melletixService.GetUserTenantAssignments(filter: $"tenant_id eq {currentUser.selectedTenantId}", expand: "Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))");

                users = getusersResult.Value.AsODataEnumerable()
                   .Select(x => x.User);

                // This is the count returned for the tenant-assignment query, so it counts
                // assignment rows rather than distinct users.
                usersCount = getusersResult.Count;

                var getcoursesResult = await melletixService.GetCourses(filter: $"tenant_id eq {currentUser.selectedTenantId}", expand: null);

                courses = getcoursesResult.Value.AsODataEnumerable();

                coursesCount = getcoursesResult.Count;

                // Seeds all three grids with their first ten rows; later pages come from the grids
                // calling these same methods with their own LoadDataArgs.
                await GridOpenLoadData(new LoadDataArgs() { Top = 10, Skip = 0 });

                await GridClosedLoadData(new LoadDataArgs() { Top = 10, Skip = 0 });

                await GridPendingLoadData(new LoadDataArgs() { Top = 10, Skip = 0 });

                this.dataLoaded = true;
            }
        }

        /// <summary>
        /// Open means date_completed is null. The filter ANDs the tenant, a search term matched
        /// against created_by or modified_by, the grid's own filter (or "true" when it is empty),
        /// and the course and user terms. For example, with tenant 4, courseid 7 and userid 0 the
        /// last part reads "course_id eq 7 and true and date_completed eq null".
        /// </summary>
        protected async Task GridOpenLoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    // The search text is passed through ODataLiteral before being placed inside
                    // the quoted contains() arguments of the filter.
                    var searchLiteral = melletixService.ODataLiteral(searchOpen);
                    // A total count is requested only when both Top and Skip are set, since the
                    // grid needs it for paging; without them countOpen takes whatever Count the
                    // unpaged result carries.
                    var result = await melletixService.GetCourseAssignments(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed eq null", orderby: $"{args.OrderBy}", expand: "Course,User", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);

                    courseAssignmentsOpen = result.Value.AsODataEnumerable(); countOpen = result.Count;
                }
                catch (System.Exception ex)
                {
                    // Failures are shown to the user and logged by message only; the exception is
                    // not rethrown.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Open Course Assignments" });

                    Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Closed means a completion date is set and approval_status is "Approved"; otherwise the
        /// filter is built the same way as for the open grid.
        /// </summary>
        protected async Task GridClosedLoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    var searchLiteral = melletixService.ODataLiteral(searchClosed);
                    var result = await melletixService.GetCourseAssignments(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed ne null and approval_status eq ""Approved""", orderby: $"{args.OrderBy}", expand: "Course,User", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);

                    courseAssignmentsClosed = result.Value.AsODataEnumerable(); countClosed = result.Count;
                }
                catch (System.Exception ex)
                {
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Closed Course Assignments" });

                    Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Pending uses the same filter as the closed grid except that approval_status must be
        /// "Pending Approval", and it searches with searchClosed rather than a search text of its
        /// own.
        /// </summary>
        protected async Task GridPendingLoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    var searchLiteral = melletixService.ODataLiteral(searchClosed);
                    var result = await melletixService.GetCourseAssignments(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed ne null and approval_status eq ""Pending Approval""", orderby: $"{args.OrderBy}", expand: "Course,User", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);

                    courseAssignmentsPending = result.Value.AsODataEnumerable(); countPending = result.Count;
                }
                catch (System.Exception ex)
                {
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Closed Course Assignments" });

                    Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// The courseid and userid arguments hide the page parameters of the same name. A positive
        /// courseid opens the add dialog prefilled with that course, otherwise a positive userid
        /// prefills the user, and with neither the assign dialog opens instead.
        /// </summary>
        protected async Task OpenCourseAssignment(MouseEventArgs args, int courseid = 0, int userid = 0)
        {
            if (courseid > 0)
            {
                await DialogService.OpenAsync<AddEditCourseAssignment>("Add Course Assignment", new Dictionary<string, object>() { { "courseid", courseid } });

                // After any of the three dialogs only the open and closed grids are reloaded; the
                // pending grid keeps its current rows.
                await gridOpen.Reload();

                await gridClosed.Reload();
            }
            else if (userid > 0)
            {
                await DialogService.OpenAsync<AddEditCourseAssignment>("Add Course Assignment", new Dictionary<string, object>() { { "userid", userid } });

                await gridOpen.Reload();

                await gridClosed.Reload();
            }
            else
            {
                await DialogService.OpenAsync<AssignCourseDialog>("Add Course Assignment");

                await gridOpen.Reload();

                await gridClosed.Reload();
            }
        }
        /// <summary>
        /// Waits for the edit dialog to close before reloading, so the grids reflect whatever the
        /// dialog saved or deleted.
        /// </summary>
        protected async Task EditRow(DataGridRowMouseEventArgs<CourseAssignment> args)
        {
            await DialogService.OpenAsync<EditCourseAssignment>("Edit Course Assignment", new Dictionary<string, object> { { "id", args.Data.id } });

            await ReloadGrids();
        }

        // a saved or deleted assignment may leave or join any of the three tabs
        protected async Task ReloadGrids()
        {
            await gridOpen.Reload();

            await gridClosed.Reload();

            await gridPending.Reload();
        }
        /// <summary>
        /// Nothing is deleted unless the confirm dialog returns true; a null delete result skips
        /// the reload.
        /// </summary>
        protected async Task GridDeleteButtonClick(MouseEventArgs args, CourseAssignment courseAssignment)
        {
            try
            {
                if (await DialogService.Confirm("Are you sure you want to delete this record?") == true)
                {
                    var deleteResult = await melletixService.DeleteCourseAssignment(id: courseAssignment.id);
                    if (deleteResult != null)
                    {
                        await ReloadGrids();
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception, including one from the confirm dialog or the reload, ends here;
                // it is shown but not logged.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete Course Assignment" });
            }
        }

        /// <summary>
        /// Recomputes renewal_date on the edited row when a completion date is picked, as that date
        /// plus the course's renewal_period_months, with a null period counting as zero months.
        /// AddMonths clamps to the month's last day, so a 31st plus one month lands on the last day
        /// of a shorter month. Clearing the date or a permanent course leaves renewal_date as it
        /// was.
        /// </summary>
        protected async Task dateCompletedChange(System.DateTime? args, CourseAssignment data)
        {
            if (args != null && !data.Course.permanent)
            {
                var completedDate = (DateTime)args;

                data.renewal_date = completedDate.AddMonths(data.Course.renewal_period_months.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Saves the row, then leaves inline edit mode before reloading all grids, because the
        /// saved values may move the row to a different tab.
        /// </summary>
        protected async Task updateAssignmentOpen(CourseAssignment data)
        {
            await melletixService.UpdateCourseAssignment(id: data.id, courseAssignment: data);

            gridOpen.CancelEditRow(data);

            await ReloadGrids();
        }
        /// <summary>
        /// Same sequence as updateAssignmentOpen, but leaves edit mode on the closed grid.
        /// </summary>
        protected async Task updateAssignmentClosed(CourseAssignment data)
        {
            await melletixService.UpdateCourseAssignment(id: data.id, courseAssignment: data);

            gridClosed.CancelEditRow(data);

            await ReloadGrids();
        }
        /// <summary>
        /// Same sequence as updateAssignmentOpen, but leaves edit mode on the pending grid.
        /// </summary>
        protected async Task updateAssignmentPending(CourseAssignment data)
        {
            await melletixService.UpdateCourseAssignment(id: data.id, courseAssignment: data);

            gridPending.CancelEditRow(data);

            await ReloadGrids();
        }

        /// <summary>
        /// The split button value picks the export scope: "0" everything, "1" open, "2" closed and
        /// approved, "3" the selected rows. Any other value, or a null item from the main button,
        /// exports everything. Each scope keeps the tenant, course and user terms but ignores the
        /// search text and the grid filters.
        /// </summary>
        protected async Task ExportClick(Radzen.Blazor.RadzenSplitButtonItem args)
        {
            // Stays as an empty response only if no branch assigns it; every path below replaces
            // it with the server's reply.
            var response = new HttpResponseMessage();

            // The server gets a name without an extension, while the browser download name set in
            // each branch adds ".xlsx".
            var filename = "export";

            if (args != null)
            {
                switch (args.Value)
                {
                    case "0":
                        {
                            response = await melletixService.ExportCourseAssignmentsToExcel(new Radzen.Query
                            {
                                Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")}",
                                Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User",
                                Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant"
                            }, fileName: "CourseAssignmentsExport_All");

                            filename = "CourseAssignmentsExport_All.xlsx";
                        }

                        break;
                    case "1":
                        {
                            response = await melletixService.ExportCourseAssignmentsToExcel(new Radzen.Query
                            {
                                Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed eq null",
                                Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User",
                                Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant"
                            }, fileName: "CourseAssignmentsExport_Open");

                            filename = "CourseAssignmentsExport_Open.xlsx";
                        }

                        break;
                    case "2":
                        {
                            response = await melletixService.ExportCourseAssignmentsToExcel(new Radzen.Query
                            {
                                Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and date_completed ne null and approval_status eq 'Approved'",
                                Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User",
                                Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant"
                            }, fileName: "CourseAssignmentsExport_Closed");

                            filename = "CourseAssignmentsExport_Closed.xlsx";
                        }

                        break;
                    case "3":
                        {
                            // With no rows selected the id term becomes "false", so the query
                            // matches no rows; for ids 3 and 9 it reads "id in (3,9)".
                            response = await melletixService.ExportCourseAssignmentsToExcel(new Radzen.Query
                            {
                                Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")} and {(this.courseAssignmentsSelected.Any() ? $"id in ({string.Join(",", this.courseAssignmentsSelected.Select(x => x.id))})" : "false")}",
                                Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User",
                                Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant"
                            }, fileName: "CourseAssignmentsExport");

                            filename = "CourseAssignmentsExport.xlsx";
                        }

                        break;
                    default:
                        {
                            response = await melletixService.ExportCourseAssignmentsToExcel(new Radzen.Query
                            {
                                Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")}",
                                Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User",
                                Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant"
                            }, fileName: "CourseAssignmentsExport_All");

                            filename = "CourseAssignmentsExport_All.xlsx";
                        }

                        break;
                }
            }
            else
            {
                response = await melletixService.ExportCourseAssignmentsToExcel(new Radzen.Query
                {
                    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(courseid > 0 ? $"course_id eq {courseid}" : "true")} and {(userid > 0 ? $"user_id eq {userid}" : "true")}",
                    Expand = "Course,User,User.BusinessUnit,User.UserJobRole,Course.InstructionType,Course.Category,Course.Status,Course.Provider,Course.User",
                    Select = "Course.name as CourseName,Course.description as CourseDescription,Course.Category.name as CourseCategory,Course.InstructionType.name as CourseInstructionType,Course.link,Course.certification_on_completion,Course.estimated_hours,Course.price,Course.notes,Course.permanent,course.Status.name as CourseStatus,Course.Provider.name as CourseProvider,Course.User.full_name as CourseOwner,Course.instructor,User.full_name,User.email,User.UserJobRole.name as JobRole,User.BusinessUnit.name as BusinessUnit,due_date,date_assigned,date_completed,passed,renewal_date,helpfullness_rating,difficulty_rating,time_spent,proof_of_completion,comments_assign,comments_complete,Tenant.name as Tenant"
                }, fileName: "CourseAssignmentsExport_All");

                filename = "CourseAssignmentsExport_All.xlsx";
            }

            // Only a successful response is downloaded; a failed export returns without any
            // notification.
            if (response.IsSuccessStatusCode)
            {
                // The response body goes to the browser-side "downloadFileFromStream" function as
                // a DotNetStreamReference, so the file is read as a stream rather than passed in
                // as a single string argument.
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", filename ?? "", new DotNetStreamReference(await response.Content.ReadAsStreamAsync()));
            }
        }
    }
}
