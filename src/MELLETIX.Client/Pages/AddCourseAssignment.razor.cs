/*
 * Backs a dialog that assigns one or more courses to a set of users picked individually or through
 * groups, all within the current user's selected tenant. OnParametersSetAsync builds a template
 * CourseAssignment and empty selection lists, and the selectCourse and selectUsersGroups dialogs
 * replace those lists. FormSubmit crosses each selected course with the distinct members of
 * selectedGroups, creating one assignment per pair from the template, then uploading and starting
 * a configured flow for it. Files chosen in the upload control are stored as blobs and added to
 * the template's FileLinks. The three load methods feed dropdowns from OData queries scoped to the
 * selected tenant.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text.Json;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class AddCourseAssignment
    {
        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; }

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
        protected IConfiguration Configuration { get; set; }

        [Inject]
        protected Microsoft.Extensions.Logging.ILogger<MELLETIX.Client.Pages.AddCourseAssignment> Logger { get; set; }

        [Inject]
        protected IAccessTokenProvider TokenProvider { get; set; }

        // the upload component posts from the browser itself, signed in with this header
        protected string uploadAuthorization;

        /// <summary>
        /// Cascaded in from the layout; OnParametersSetAsync sets nothing up while it is null.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Bound to the upload control; FormSubmit calls Upload on it for every created assignment.
        /// </summary>
        private RadzenUpload _uploadComp;

        /// <summary>
        /// True only while FormSubmit runs; it is reset after both success and a caught failure.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Set when any step of FormSubmit throws.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// Template whose field values are copied into every assignment FormSubmit creates; its id
        /// ends up holding the last created assignment's id.
        /// </summary>
        protected CourseAssignment courseAssignment;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Course> coursesForcourseId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.User> usersForuserId;

        /// <summary>
        /// Created empty by coursesForcourseIdLoadData and rebuilt from group members by
        /// groupsChange.
        /// </summary>
        protected List<MELLETIX.Server.Models.melletix.User> tempUserList;
        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groupList;

        /// <summary>
        /// Recipient source for FormSubmit, which may hold a placeholder group wrapping the current
        /// user or the loose individual picks.
        /// </summary>
        protected List<MELLETIX.Server.Models.melletix.Group> selectedGroups;
        protected List<MELLETIX.Server.Models.melletix.User> selectedUsers;
        protected List<UserGroupWrapper> selectedUsersGroups;
        protected List<MELLETIX.Server.Models.melletix.Course> selectedCourses;

        protected int usersForuserIdCount;
        protected int coursesForcourseIdCount;
        protected MELLETIX.Server.Models.melletix.Course coursesForcourseIdValue;
        protected MELLETIX.Server.Models.melletix.User usersForuserIdValue;
        protected bool isComplete;

        // Controls
        [Parameter]
        public int courseid { get; set; }
        [Parameter]
        public int? userid { get; set; }

        // Props
        [Parameter]
        public DateTime? selectedDate { get; set; }

        /// <summary>
        /// Runs whenever parameters are set, so each pass discards earlier selections and rebuilds
        /// the template.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null)
            {
                // Init vars
                courseAssignment = new CourseAssignment();
                // Every created assignment inherits this status through the template.
                courseAssignment.approval_status = "Pending Approval";
                // When no token can be obtained the header stays null.
                uploadAuthorization = (await TokenProvider.RequestAccessToken()).TryGetToken(out var token) ? $"Bearer {token.Value}" : null;
                selectedCourses = new();
                selectedUsers = new();
                selectedGroups = new();

                // Set incoming vals
                if (selectedDate.HasValue)
                {
                    courseAssignment.due_date = selectedDate;
                }
                // A course id in the parameters preselects that course so the user need not pick
                // it.
                if (courseid > 0)
                {
                    var course = await melletixService.GetCourseById(null, courseid);
                    selectedCourses.Add(course);
                    courseAssignment.course_id = courseid;
                }

                // Set only user group if not admin
                if (currentUser.selectedTenantRole != Server.Models.melletix.UserTenantAssignment.Role.Admin && currentUser.selectedTenantRole != Server.Models.melletix.UserTenantAssignment.Role.Instructor)
                {
                    // Users who are neither Admin nor Instructor get a single placeholder group
                    // holding only themselves, so FormSubmit assigns the courses to that user
                    // alone; the name is only a display label.
                    selectedGroups = new List<Server.Models.melletix.Group>
                    {
                        new()
                        {
                            name = "Will be assigned to: ",
                            UserGroupAssignments = new List<Server.Models.melletix.UserGroupAssignment>
                            {
                                new() { User = currentUser }
                            }
                        }
                    };
                }
            }
        }

        protected async Task coursesForcourseIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Restricts to the tenant and matches the search text against created_by; single
                // quotes are doubled for OData, so O'Brien is sent as O''Brien. A count is
                // requested only when both Top and Skip are given.
                var result = await melletixService.GetCourses(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                coursesForcourseId = result.Value.AsODataEnumerable();
                coursesForcourseIdCount = result.Count;
                // Resets the member list that groupsChange fills.
                tempUserList = new List<MELLETIX.Server.Models.melletix.User>();
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Course" });
            }
        }

        protected async Task groupsLoadData(LoadDataArgs args)
        {
            try
            {
                // Same tenant and created_by filter as the course query, but expands
                // UserGroupAssignments so each group carries its members.
                var result = await melletixService.GetGroups(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", expand: "UserGroupAssignments", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                groupList = result.Value.AsODataEnumerable();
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
                // The outer filter is by tenant only; the search text is applied inside the
                // expanded User as a match on first name, last name or email, and the user's job
                // role, business unit and group memberships are expanded too.
                var result = await melletixService.GetUserTenantAssignments(filter: $"tenant_id eq {currentUser.selectedTenantId}", orderby: $"{args.OrderBy}", expand: $"Tenant,User($filter=contains(first_name,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}') or contains(last_name,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}') or contains(email,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}');$expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                usersForuserId = result.Value.AsODataEnumerable().Select(x => x.User);
                // This count comes from the assignment query, whose filter is the tenant alone.
                usersForuserIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load User" });
            }
        }

        protected async Task FormSubmit()
        {
            submittingData = true;

            // Flattens the members of all selected groups and keeps one user per id, so someone
            // reached through two groups gets one assignment per course.
            var users = selectedGroups.SelectMany(x => x.UserGroupAssignments.Select(y => y.User)).DistinctBy(x => x.id);

            try
            {
                foreach (MELLETIX.Server.Models.melletix.Course course in selectedCourses)
                {
                    foreach (Server.Models.melletix.User user in users.ToList())
                    {
                        // Timestamps are UTC and stamped per assignment; the remaining fields are
                        // copied from the template.
                        CourseAssignment newAssignment = new CourseAssignment
                        {
                            created = DateTime.UtcNow,
                            modified = DateTime.UtcNow,
                            created_by = currentUser.email,
                            modified_by = currentUser.email,
                            course_id = course.id,
                            user_id = user.id,
                            tenant_id = currentUser.selectedTenantId,
                            due_date = courseAssignment.due_date,
                            date_assigned = DateTime.UtcNow,
                            date_completed = courseAssignment.date_completed,
                            passed = courseAssignment.passed,
                            renewal_date = courseAssignment.renewal_date,
                            helpfullness_rating = courseAssignment.helpfullness_rating,
                            difficulty_rating = courseAssignment.difficulty_rating,
                            time_spent = courseAssignment.time_spent,
                            proof_of_completion = courseAssignment.proof_of_completion,
                            comments_assign = courseAssignment.comments_assign,
                            comments_complete = courseAssignment.comments_complete,
                            approval_status = courseAssignment.approval_status
                        };

                        var assignment = await melletixService.CreateCourseAssignment(newAssignment);
                        // Copying the new id onto the template and re-rendering lets bindings see
                        // the newest assignment before Upload runs.
                        courseAssignment.id = assignment.id;
                        StateHasChanged();

                        await _uploadComp.Upload();

                        // The flow to start is read from the configuration key
                        // Flows:CourseAssignment and receives the assignment id and the
                        // recipient's email and full name.
                        await FlowService.RunFlow(Configuration["Flows:CourseAssignment"], assignment.id, user.email, user.full_name);
                    }
                }

                // Returns the template to the caller; if no course or no user was selected,
                // nothing is created and the dialog still closes.
                DialogService.Close(courseAssignment);
            }
            catch (System.Exception exception)
            {
                // A failure stops the remaining course and user pairs, but assignments already
                // created stay created.
                errorVisible = true;
                Logger.LogError($"{exception}");
            }
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // A null result tells the opener that nothing was saved.
            DialogService.Close(null);
        }

        protected async Task OnDateCompletedChange(DateTime? args)
        {
            // With no course chosen, the lookup is made for id 0.
            var course = await melletixService.GetCourseById(null, courseAssignment.course_id??0);
            // Permanent courses, or a cleared completion date, leave renewal_date unchanged.
            if(args != null && course.permanent == false)
            {
                var completeDate = (DateTime)args!;
                // A 12-month period gives the same day one year on; a null period gives the
                // completion date itself, and AddMonths clamps day 31 to the last day of a shorter
                // month.
                courseAssignment.renewal_date = completeDate.AddMonths(course.renewal_period_months??0);
            }

        }

        protected async Task groupsChange(object args)
        {
            // A null change leaves the list empty.
            tempUserList.Clear();
            if (args != null)
            {
                foreach (var group in selectedGroups)
                {
                    // Takes loaded users whose memberships include this group and removes
                    // duplicates by uid after each group.
                    tempUserList.AddRange(usersForuserId.Where(x => x.UserGroupAssignments.Select(y => y.group_id).Contains(group.id)));
                    tempUserList = tempUserList.DistinctBy(x => x.uid).ToList();
                }
            }
        }

        protected async Task selectCourse(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            var result = await DialogService.OpenAsync<SelectCourses>($"Select Course(s)", null, new DialogOptions() { Width = "50%" });
            // A cancelled dialog returns null and keeps the earlier course selection.
            if (result != null)
            {
                selectedCourses = result;
            }
        }

        protected async Task selectUsersGroups(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            var result = await DialogService.OpenAsync<SelectUsers>($"Select Users(s) or Group(s)", null, new DialogOptions() { Width = "50%" });
            if (result != null)
            {
                selectedUsersGroups = result;

                // Individual picks minus anyone already in a picked group, compared by id; picking
                // a group holding user 5 plus users 5 and 7 leaves only user 7 here.
                selectedUsers = selectedUsersGroups.Where(x => x.type == "user").Select(x => x.user).ExceptBy(selectedUsersGroups.Where(x => x.type == "group").Select(x => x.group).SelectMany(x => x.UserGroupAssignments.Select(y => y.User.id)), x => x.id).ToList();
                selectedGroups = selectedUsersGroups.Where(x => x.type == "group").Select(x => x.group).ToList();

                if (selectedUsers.Count() > 0)
                {
                    // Loose individuals are wrapped in a "No Group" placeholder so FormSubmit's
                    // flattening over selectedGroups reaches them.
                    selectedGroups.Add(new() { name = "No Group", UserGroupAssignments = selectedUsers.Select(x => new UserGroupAssignment() { User = x }).ToList() });
                }

            }
        }

        // File Upload
        async Task UploadAttachments(Radzen.FileInfo file)
        {

            // A blob record is created first and its content is uploaded into it afterwards.
            var uploadedFile = await melletixService.GetNewBlob();

            if (uploadedFile == null)
            {
                // Closes the dialog and alerts; the caller's loop still goes on to the next file.
                DialogService.Close(null);
                await DialogService.Alert("There was an issue saving " + file.Name + ". Please refresh the page and try uploading it again.", "Error");
                return;

            }

            uploadedFile.filename_display = file.Name;

            // The limit is 1024 * 1024 * 10 = 10,485,760 bytes, and reading a larger file through
            // this stream throws.
            bool result = await melletixService.UploadBlobCourseAssignmentData(uploadedFile, file.OpenReadStream(maxAllowedSize: 1024 * 1024 * 10));

            if (result == false)
            {
                DialogService.Close(null);
                await DialogService.Alert("There was an issue saving " + file.Name + ". Please refresh the page and try uploading it again.", "Error");
                return;
            }


            // Only fully uploaded files are attached to the template.
            courseAssignment.FileLinks.Add(uploadedFile);
        }

        async Task OnUploadSelect(UploadChangeEventArgs args)
        {
            // With no files selected it returns without clearing the control.
            if (!args.Files.Any())
            {
                return;
            }


            // Files are uploaded one after another, not in parallel.
            foreach (var file in args.Files)
            {
                await UploadAttachments(file);
            }

            // The control is cleared only after every file has been handled.
            await _uploadComp.ClearFiles();
            StateHasChanged();
        }


    }
}
