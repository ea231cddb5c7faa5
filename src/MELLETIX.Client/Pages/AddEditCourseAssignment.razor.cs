/*
 * A dialog page for creating course assignments in the current user's selected tenant: it shows
 * one editable row per assignment and saves each new row through melletixService.
 * OnParametersSetAsync rebuilds the list as a single row seeded from the courseid, userid and
 * selectedDate inputs, then loads the tenant's courses, users and groups that the row dropdowns
 * list. The Add button puts further blank rows at the top of the list. Save posts every row whose
 * id is still 0, writes the returned id back, and closes the dialog through DialogService. Cancel
 * closes it with a null result.
 */
using System.Linq.Expressions;
using MELLETIX.Client.Shared;
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users can open the page; courseid and userid come from the query string
    /// of this route.
    /// </summary>
    [Authorize]
    [Route("/add-edit-course-assignment")]
    public class AddEditCourseAssignment : ComponentBase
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
        public FlowService FlowService { get; set; }

        [Inject]
        protected ILogger<AddEditCourseAssignment> Logger { get; set; }
        /// <summary>
        /// Cascaded from an ancestor component; while it is null, OnParametersSetAsync seeds and
        /// loads nothing, so the page renders no assignment rows.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Pre-selects the course of the first row when greater than zero; a null value also fails
        /// that test because the lifted comparison is false.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int? courseid { get; set; }

        [Parameter]
        [SupplyParameterFromQuery]
        public int? userid { get; set; }
        /// <summary>
        /// This is not read from the query string, so only a caller that passes component
        /// parameters can set it; it becomes the due date of the first row.
        /// </summary>
        [Parameter]
        public DateTime? selectedDate { get; set; }
        /// <summary>
        /// While true, BuildRenderTree draws a full-screen overlay with a "Saving..." spinner over
        /// the form.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// FormSubmit sets this when saving fails; it drives the Visible flag of the danger alert.
        /// </summary>
        protected bool errorVisible;

        RadzenUpload _uploadComp;
        /// <summary>
        /// Each entry renders as one card row; entries with id 0 have not been created on the
        /// server yet.
        /// </summary>
        public List<CourseAssignment> assignments { get; set; } = new List<CourseAssignment>();
        protected IEnumerable<MELLETIX.Server.Models.melletix.Course> courses;
        protected IEnumerable<MELLETIX.Server.Models.melletix.User> users;
        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groups;
        /// <summary>
        /// Filled by both loaders with users and groups tagged by UserGroupType; it must exist
        /// before they run because they append to it.
        /// </summary>
        protected List<UserGroup> usergroups;

        /// <summary>
        /// This runs on every parameter set, not just the first, so each run replaces the list and
        /// drops any rows the user added.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null)
            {
                // The new row inherits the tenant the current user has selected, matching the
                // tenant filter used by every load query.
                assignments = new List<CourseAssignment> { new CourseAssignment { tenant_id = currentUser.selectedTenantId } };
                // This is created before the loaders run; otherwise their AddRange calls would
                // throw, the catch blocks would show an error, and no data would load.
                usergroups = new List<UserGroup>();
                if (courseid > 0)
                {
                    assignments.First().course_id = courseid;
                }
                if (selectedDate.HasValue)
                {
                    assignments.First().due_date = selectedDate;
                }
                if (userid > 0)
                {
                    assignments.First().user_id = userid;
                }
                // Empty LoadDataArgs mean no filter text, ordering or paging, so each loader
                // fetches its full list for the tenant.
                await coursesForcourseIdLoadData(new LoadDataArgs());

                await usersForuserIdLoadData(new LoadDataArgs());
                await groupsLoadData(new LoadDataArgs());
            }
        }

        protected async Task coursesForcourseIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Single quotes in the filter text are doubled to escape them inside the OData
                // string literal, so O'Brien becomes O''Brien. A total count is requested only
                // when both Top and Skip are set.
                var result = await melletixService.GetCourses(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                // If the call or this conversion throws, courses keeps its previous value and only
                // a notification is shown.
                courses = result.Value.AsODataEnumerable();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Course" });
            }
        }
        protected async Task groupsLoadData(LoadDataArgs args)
        {
            try
            {
                // Expanding UserGroupAssignments brings each group's member links back in the same
                // response.
                var result = await melletixService.GetGroups(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", expand: "UserGroupAssignments", top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                groups = result.Value.AsODataEnumerable();
                // Each group is appended as a UserGroup with the group type, next to any users
                // appended by the user loader.
                usergroups.AddRange(groups.Select(x => new MELLETIX.Server.Models.UserGroup { id = x.id, name = x.name, type = UserGroup.UserGroupType.group }));
            }
            catch
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Groups" });
            }
        }
        protected async Task usersForuserIdLoadData(LoadDataArgs args)
        {
            try
            {
                // The query targets the user-tenant assignment records, so tenant scoping applies
                // there and users are reached through the User navigation.
                string filter = $@"tenant_id eq {currentUser.selectedTenantId}";
                string orderby = $"{args.OrderBy}";
                // The search text is applied inside the User expansion and matches first name,
                // last name or email. The nested $expand also fetches job role, business unit and
                // group memberships with their groups.
                string expand = $@"Tenant,User($filter=contains(first_name,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}') or contains(last_name,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}') or contains(email,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}');$expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))";
                var result = await melletixService.GetUserTenantAssignments(filter: filter, orderby: orderby, expand: expand, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null));
                // Only the expanded User of each tenant assignment is kept.
                users = result.Value.AsODataEnumerable().Select(x => x.User);//select user type
                // Users are appended with the user type and full_name as the display name.
                usergroups.AddRange(users.Select(x => new UserGroup { id = x.id, name = x.full_name, type = UserGroup.UserGroupType.user }));


            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load User" });
            }
        }
        protected async System.Threading.Tasks.Task SelectUserGroup(object args)
        {
            Console.WriteLine(args);
        }
        /// <summary>
        /// Because this runs as an event callback, Blazor re-renders at the first awaited call, so
        /// the saving overlay is shown while the requests are pending.
        /// </summary>
        protected async System.Threading.Tasks.Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // Rows that already have an id are skipped. After a partial failure, a second Save
                // posts only the rows that were not created yet.
                foreach (var assignment in assignments.Where(x => x.id == 0))
                {
                    // A single UtcNow reading is shared by the created, modified and assigned
                    // timestamps.
                    assignment.created = assignment.modified = assignment.date_assigned = DateTime.UtcNow;
                    assignment.created_by = assignment.modified_by = currentUser.email;
                    // The server-assigned id is stored back on the row, which marks it as saved
                    // for the id == 0 test.
                    assignment.id = (await melletixService.CreateCourseAssignment(assignment)).id;
                }

                // This is reached only when every new row was created; the dialog closes with a
                // null result.
                DialogService.Close(null);
            }
            catch (Exception ex)
            {
                errorVisible = true;
                Logger.LogError(ex.ToString());
            }
            // This runs after both the success path and the failure path, so the overlay is always
            // removed.
            submittingData = false;
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            // The dialog closes with a null result, and nothing is posted.
            DialogService.Close(null);
        }



        private async Task UploadAttachments(Radzen.FileInfo file, CourseAssignment assignment)
        {
            var uploadedFile = await melletixService.GetNewBlob();
            if (uploadedFile == null)
            {
                DialogService.Close(null);
                await DialogService.Alert($@"There was an issue saving {file.Name}. Please refresh the page and try uploading it again.", $@"Error");
                return;
            }
            uploadedFile.filename_display = file.Name;
            var success = await melletixService.UploadBlobCourseAssignmentData(uploadedFile, file.OpenReadStream(10485760));
            if (!success)
            {
                DialogService.Close(null);
                await DialogService.Alert($@"There was an issue saving {file.Name}. Please refresh the page and try uploading it again.", $@"Error");
                return;
            }
            assignment.FileLinks.Add(uploadedFile);
        }
        private async Task OnUploadSelect(UploadChangeEventArgs args, CourseAssignment assignment)
        {
            if (!args.Files.Any())
                return;
            foreach (var file in args.Files)
            {
                await UploadAttachments(file, assignment);
            }

            await _uploadComp.ClearFiles();
            this.StateHasChanged();
        }

        /// <summary>
        /// The switch passes its new state here: true stamps today's local date, and false clears
        /// the date, which also hides the completion date picker on the next render.
        /// </summary>
        protected async Task CompleteAssignment(bool args, CourseAssignment assignment)
        {
            if (args)
            {
                assignment.date_completed = DateTime.Today;
            }
            else
            {
                assignment.date_completed = null;
            }
        }

        /// <summary>
        /// The render tree is written by hand with fixed sequence numbers, which Blazor uses to
        /// match elements between renders. A number may repeat only where the same code runs in a
        /// loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add Edit Course Assignment")));
            builder.CloseComponent();
            if (submittingData)
            {
                // The fixed overlay with a semi-transparent background blocks clicks on the form
                // while the save is running.
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(template => template.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(17);
                column.AddComponentParameter(18, "Shade", Shade.Lighter);
                column.AddComponentParameter(19, "Variant", Variant.Flat);
                column.AddComponentParameter(20, "Size", AlertSize.Small);
                column.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
                // The alert is always in the tree; only its Visible flag follows errorVisible.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save Course Assignment")));
                column.CloseComponent();

                column.OpenComponent<RadzenStack>(26);
                column.AddComponentParameter(27, "Orientation", Orientation.Vertical);
                // Delegating to BuildAssignmentList lets the header, the Add button and one card
                // per assignment render inside the vertical stack.
                column.AddAttribute(28, "ChildContent", (RenderFragment)BuildAssignmentList);
                column.CloseComponent();

                // The numbering jumps to 137 here so these numbers stay clear of the 29 to 135
                // range used by the list and row builders.
                column.OpenComponent<RadzenStack>(137);
                column.AddComponentParameter(138, "Orientation", Orientation.Horizontal);
                column.AddComponentParameter(139, "AlignItems", AlignItems.Center);
                column.AddComponentParameter(140, "JustifyContent", JustifyContent.End);
                column.AddComponentParameter(141, "Gap", "0.5rem");
                column.AddAttribute(142, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(143);
                    buttons.AddComponentParameter(144, "ButtonStyle", ButtonStyle.Primary);
                    buttons.AddComponentParameter(145, "ButtonType", ButtonType.Submit);
                    buttons.AddComponentParameter(146, "Icon", "save");
                    buttons.AddComponentParameter(147, "Text", "Save");
                    buttons.AddComponentParameter(148, "Variant", Variant.Flat);
                    // The Save button's Click handler runs FormSubmit.
                    buttons.AddComponentParameter(149, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(150);
                    buttons.AddComponentParameter(151, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(152, "Text", "Cancel");
                    buttons.AddComponentParameter(153, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(154, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    buttons.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildAssignmentList(RenderTreeBuilder list)
        {
            list.OpenComponent<RadzenStack>(29);
            list.AddComponentParameter(30, "Orientation", Orientation.Horizontal);
            list.AddAttribute(31, "ChildContent", (RenderFragment)(header =>
            {
                // There are five captions at 20% width each, which together fill the header row.
                foreach (var caption in new[] { "Course", "User/Group", "Due Date", "Complete?", "Comments" })
                {
                    header.OpenComponent<RadzenText>(32);
                    header.AddComponentParameter(33, "Style", "width:20%;");
                    header.AddComponentParameter(34, "Text", caption);
                    header.CloseComponent();
                }
            }));
            list.CloseComponent();

            list.OpenComponent<RadzenButton>(52);
            list.AddComponentParameter(53, "Style", "width:2rem;");
            list.AddComponentParameter(54, "Icon", "add");
            // The new row goes at index 0, so it appears at the top. The EventCallback re-renders
            // the component after the click, so the card shows up at once.
            list.AddComponentParameter(55, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args =>
            {
                assignments.Insert(0, new CourseAssignment { tenant_id = currentUser.selectedTenantId });
            }));
            list.CloseComponent();

            // Each card's lambda captures its own assignment because a C# foreach variable is
            // scoped to each iteration, so edits reach the correct row.
            foreach (var assignment in assignments)
            {
                list.OpenComponent<RadzenCard>(56);
                list.AddComponentParameter(57, "Style", "width:100%;");
                list.AddAttribute(58, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenStack>(59);
                    card.AddComponentParameter(60, "Orientation", Orientation.Horizontal);
                    card.AddAttribute(61, "ChildContent", (RenderFragment)(row => BuildAssignmentRow(row, assignment)));
                    card.CloseComponent();
                }));
                list.CloseComponent();
            }
        }

        private void BuildAssignmentRow(RenderTreeBuilder row, CourseAssignment assignment)
        {
            // The course picker is bound to course_id through the Value, ValueChanged and
            // ValueExpression triple that @bind-Value would produce.
            row.OpenComponent<RadzenDropDownDataGrid<int?>>(62);
            row.AddComponentParameter(63, "Data", courses);
            row.AddComponentParameter(64, "TextProperty", "name");
            row.AddComponentParameter(65, "ValueProperty", "id");
            row.AddComponentParameter(66, "AllowClear", true);
            row.AddComponentParameter(67, "AllowFiltering", true);
            row.AddComponentParameter(68, "Value", assignment.course_id);
            row.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { assignment.course_id = value; }));
            row.AddComponentParameter(70, "ValueExpression", (Expression<Func<int?>>)(() => assignment.course_id));
            row.AddAttribute(71, "Columns", (RenderFragment)(columns =>
            {
                // Each call uses five sequence numbers, from start to start+3 with a gap of one,
                // so the starts 72, 77, 82, 87 and 92 never overlap.
                AddDropDownColumn(columns, 72, "name", "Course Name", "240px");
                AddDropDownColumn(columns, 77, "Category", "Category", "100px");
                AddDropDownColumn(columns, 82, "InstructionType", "Instruction", "100px");
                AddDropDownColumn(columns, 87, "instructor", "Instructor", "100px");
                AddDropDownColumn(columns, 92, "Provider", "Provider", "100px");
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenDropDownDataGrid<UserGroup>>(97);
            // If users is null, the null-conditional chain yields null Data. If groups is null, ??
            // [] supplies an empty list so Union still runs.
            row.AddComponentParameter(98, "Data", users?.Select(x => new UserGroup { id = x.id, name = x.full_name, type = UserGroup.UserGroupType.user })
                .Union(groups?.Select(x => new UserGroup { id = x.id, name = x.name, type = UserGroup.UserGroupType.group }) ?? []));
            row.AddComponentParameter(99, "TextProperty", "name");
            row.AddComponentParameter(100, "Change", EventCallback.Factory.Create<object>(this, SelectUserGroup));
            row.AddComponentParameter(101, "AllowColumnResize", true);
            row.AddAttribute(102, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDropDownDataGridColumn>(103);
                columns.AddComponentParameter(104, "Property", "name");
                columns.AddComponentParameter(105, "Title", "Name");
                columns.AddComponentParameter(106, "Width", "100px");
                // The template reads name through dynamic because the column passes each item as
                // object.
                columns.AddAttribute(107, "Template", (RenderFragment<object>)(x => cell => cell.AddContent(108, ((dynamic)x).name)));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDropDownDataGridColumn>(110);
                columns.AddComponentParameter(111, "Property", "type");
                columns.AddComponentParameter(112, "Title", "Type");
                columns.AddComponentParameter(113, "Width", "200px");
                columns.AddAttribute(114, "Template", (RenderFragment<object>)(x => cell => cell.AddContent(115, ((dynamic)x).type)));
                columns.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenDatePicker<DateTime?>>(117);
            row.AddComponentParameter(118, "Value", assignment.due_date);
            row.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { assignment.due_date = value; }));
            row.AddComponentParameter(120, "ValueExpression", (Expression<Func<DateTime?>>)(() => assignment.due_date));
            row.CloseComponent();

            row.OpenComponent<RadzenSwitch>(122);
            // The switch shows on whenever a completion date is set.
            row.AddComponentParameter(123, "Value", assignment.date_completed.HasValue);
            row.AddComponentParameter(124, "Change", EventCallback.Factory.Create<bool>(this, args => CompleteAssignment(args, assignment)));
            row.CloseComponent();

            row.OpenComponent<RadzenDatePicker<DateTime?>>(126);
            // The completion date picker appears only after the switch has set a date.
            row.AddComponentParameter(127, "Visible", assignment.date_completed.HasValue);
            row.AddComponentParameter(128, "Value", assignment.date_completed);
            row.AddComponentParameter(129, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { assignment.date_completed = value; }));
            row.AddComponentParameter(130, "ValueExpression", (Expression<Func<DateTime?>>)(() => assignment.date_completed));
            row.CloseComponent();

            row.OpenComponent<RadzenTextArea>(132);
            row.AddComponentParameter(133, "Value", assignment.comments_assign);
            row.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { assignment.comments_assign = value; }));
            row.AddComponentParameter(135, "ValueExpression", (Expression<Func<string>>)(() => assignment.comments_assign));
            row.CloseComponent();
        }

        /// <summary>
        /// This adds one grid column with the given property, title and width. It uses four
        /// consecutive sequence numbers starting at sequence, so callers must space their starts at
        /// least four apart.
        /// </summary>
        private static void AddDropDownColumn(RenderTreeBuilder columns, int sequence, string property, string title, string width)
        {
            columns.OpenComponent<RadzenDropDownDataGridColumn>(sequence);
            columns.AddComponentParameter(sequence + 1, "Property", property);
            columns.AddComponentParameter(sequence + 2, "Title", title);
            columns.AddComponentParameter(sequence + 3, "Width", width);
            columns.CloseComponent();
        }
    }
}
