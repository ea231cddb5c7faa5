/*
 * Edits one course assignment inside a dialog. OnInitializedAsync loads the assignment with its
 * FileLinks and a bearer token for the upload component, and every later handler relies on that
 * loaded courseAssignment. The course and user dropdowns page through tenant-filtered OData
 * queries. Selecting files uploads each one to a new blob and adds its FileLink to the in-memory
 * assignment. FormSubmit saves the assignment, runs the upload component, and closes the dialog
 * with the saved object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Client.Pages;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/edit-course-assignment")]
    public partial class EditCourseAssignment
    {
        /// <summary>
        /// Set true while FormSubmit runs and reset afterwards, whether the save succeeded or
        /// failed.
        /// </summary>
        protected bool submittingData = false;

        /// <summary>
        /// Taken once from whether date_completed had a value at load; nothing shown updates it
        /// afterwards.
        /// </summary>
        protected bool isComplete = false;

        /// <summary>
        /// Kept so DeleteFile can reload the attachment list, which re-runs fileGridLoadData.
        /// </summary>
        RadzenDataGrid<FileLink> _fileGrid;
        /// <summary>
        /// FormSubmit calls Upload on this component, and OnUploadSelect clears its selection.
        /// </summary>
        RadzenUpload _uploadComp;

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

        [Inject]
        protected IAccessTokenProvider TokenProvider { get; set; }

        // the upload component posts from the browser itself, signed in with this header
        protected string uploadAuthorization;

        /// <summary>
        /// Read from the query string, so "/edit-course-assignment?id=5" loads assignment 5.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        [CascadingParameter]
        public User currentUser { get; set; }
        protected bool errorVisible;

        protected CourseAssignment courseAssignment;

        protected IEnumerable<Course> coursesForcourseId;

        protected IEnumerable<User> usersForuserId;

        protected IEnumerable<FileLink> fileLinks;

        protected int coursesForcourseIdCount;

        protected Course coursesForcourseIdValue;

        protected List<string> approvalOptions;
        

        protected int usersForuserIdCount;

        protected User usersForuserIdValue;

        protected override async Task OnInitializedAsync()
        {
            // Expanding FileLinks populates the collection that UploadAttachments later appends
            // to.
            courseAssignment = await melletixService.GetCourseAssignmentById(id: id, expand: "FileLinks");
            // If TryGetToken fails, the header stays null rather than holding an empty "Bearer "
            // value.
            uploadAuthorization = (await TokenProvider.RequestAccessToken()).TryGetToken(out var token) ? $"Bearer {token.Value}" : null;
            isComplete = courseAssignment.date_completed.HasValue;
            approvalOptions = new List<string>() { "Approved", "Rejected", "Pending Approval" };
        }

        protected async Task coursesForcourseIdLoadData(LoadDataArgs args)
        {
            try
            {
                // The typed text is matched against created_by, and single quotes are doubled for
                // the OData literal, so O'Neil becomes O''Neil. With no text, the literal is
                // empty. A total count is requested only when both Top and Skip are set.
                var result = await melletixService.GetCourses(top: args.Top, skip: args.Skip, filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{args.OrderBy}", count: args.Top != null && args.Skip != null);
                coursesForcourseId = result.Value.AsODataEnumerable();
                coursesForcourseIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Course" });
            }
        }
        protected async Task usersForuserIdLoadData(LoadDataArgs args)
        {
            try
            {
                string filter = $"tenant_id eq {currentUser.selectedTenantId}";
                // The same escaped text is tested against first_name, last_name and email in a
                // nested filter on the expanded User, which also expands its job role, business
                // unit and group assignments with their groups.
                string expand = $"Tenant,User($filter=contains(first_name,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}') or contains(last_name,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}') or contains(email,'{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}');$expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))";
                var result = await melletixService.GetUserTenantAssignments(filter: filter, top: args.Top, skip: args.Skip, orderby: $"{args.OrderBy}", expand: expand, count: args.Top != null && args.Skip != null);

                // The query returns tenant assignments, so each row is projected to its User for
                // the dropdown.
                usersForuserId = result.Value.AsODataEnumerable().Select(x => x.User);
                usersForuserIdCount = result.Count;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load User" });
            }
        }

        protected async Task fileGridLoadData(LoadDataArgs args)
        {
            try
            {
                // Takes no paging arguments and loads every link for this assignment in the
                // selected tenant, so it needs courseAssignment already loaded.
                var result = await melletixService.GetFileLinks(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and course_assignment_id eq {courseAssignment.id}");
                fileLinks = result.Value;
            }
            catch (System.Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load attachments" });
            }
        }

        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // Stamps the change in UTC with the current user's email before sending the
                // update.
                courseAssignment.modified = DateTime.UtcNow;
                courseAssignment.modified_by = currentUser.email;

                await melletixService.UpdateCourseAssignment(id, courseAssignment);

                // Runs only after the update succeeds. A failure in either step shows the error
                // and leaves the dialog open.
                await _uploadComp.Upload();

                DialogService.Close(courseAssignment);
            }
            catch (System.Exception)
            {
                errorVisible = true;
            }

            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }
        protected async Task OnDateCompletedChange(DateTime? args)
        {
            // Fetches the course on every change. A null course_id looks up id 0.
            Course course = await melletixService.GetCourseById(id: courseAssignment.course_id.GetValueOrDefault());
            // Clearing the date or choosing a permanent course leaves renewal_date unchanged.
            if (args != null && course.permanent == false)
            {
                var selectedDate = args.Value;
                // The renewal falls the same day N months later. A null period gives 0 months, so
                // renewal equals the completion date.
                courseAssignment.renewal_date = selectedDate.AddMonths(course.renewal_period_months.GetValueOrDefault());
            }
        }
        /// <summary>
        /// Creates a blob record, names it after the chosen file, streams the content into it and,
        /// on success, adds the record to the assignment.
        /// </summary>
        private async Task UploadAttachments(Radzen.FileInfo file)
        {
            // Get a new blob
            FileLink uploadedFile = await melletixService.GetNewBlob();

            // Check that the file was created
            if (uploadedFile == null)
            {
                // Closes the dialog before alerting, so no further edits happen in it.
                DialogService.Close(null);
                await DialogService.Alert("There was an issue saving " + file.Name + ". Please refresh the page and try uploading it again.", "Error");
                // Error handling
                return;
            }

            uploadedFile.filename_display = file.Name;

            // Attempt to upload the attachment to the new blob
            bool complete = await melletixService.UploadBlobCourseAssignmentData(uploadedFile, file.OpenReadStream(10 * 1024 * 1024));

            // Check that the file was saved correctly
            if (!complete)
            {
                DialogService.Close(null);
                await DialogService.Alert("There was an issue saving " + file.Name + ". Please refresh the page and try uploading it again.", "Error");
                // Error handling
                return;
            }

            // Only appended to the in-memory collection here.
            courseAssignment.FileLinks.Add(uploadedFile);
        }

        private async Task OnUploadSelect(UploadChangeEventArgs args)
        {
            // An empty selection returns early, without clearing or re-rendering.
            if (!args.Files.Any())
            {
                return;
            }

            // Files upload one after another. A failed file returns from UploadAttachments, but
            // the loop still moves on to the remaining files.
            foreach (Radzen.FileInfo file in args.Files)
            {
                await UploadAttachments(file);
            }

            // Clears the selection once every file has been handled, then re-renders to show the
            // new links.
            await _uploadComp.ClearFiles();

            StateHasChanged();
        }
        protected async Task<string> getSasLink(string guid)
        {
            return await melletixService.GetBlobLinkCourseAssignmentData(guid);
        }

        protected async Task OpenFile(FileLink file)
        {
            // filename_internal names the blob, and the returned link is opened in a new browser
            // tab through window.open.
            var sasLink = await getSasLink(file.filename_internal);

            await JSRuntime.InvokeVoidAsync("open", sasLink, "_blank");
        }

        protected async Task DeleteFile(FileLink file)
        {
            // Confirm can return null when the dialog is dismissed, and comparing to true treats
            // that as no.
            if ((await DialogService.Confirm("Are you sure you want to delete " + file.filename_display + "?", "Confirm delete file")) == true)
            {
                // The blob is removed before its FileLink record, and the grid then reloads from
                // the server.
                await melletixService.DeleteBlobCourseAssignmentData(file.filename_internal);

                await melletixService.DeleteFileLink(file.id);

                await _fileGrid.Reload();

                StateHasChanged();
            }
        }
    }
}
