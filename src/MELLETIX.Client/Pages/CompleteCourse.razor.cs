/*
 * Assigns one course, picked by the courseid query value, to users chosen from the directory list
 * that MSGraphService returns. On start the course and the user list load. Each change in the user
 * dropdown either drops a row from courseAssignments or adds rows for the newly picked user: that
 * user's open assignments, or else a fresh unsaved row, shown in grid0 in edit mode.
 * ValidateAssignments flags rows without a due date, sets isValid and then calls
 * submitAssignments, which saves every row and closes the dialog only when isValid is true.
 * courseAssignmentCellRender reads isValid and saveClicked to outline empty due-date cells in red.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/complete-course")]
    public partial class CompleteCourse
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
        protected MSGraphService MSGraphService { get; set; }


        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Filled from the query string and read once in OnInitializedAsync to load the course.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int courseid {get; set;}
        protected Course course;

        protected IEnumerable<UserCustom> userList;
        /// <summary>
        /// Rows bound to grid0 and saved on submit. New rows go in at index 0, so the latest pick
        /// shows first. A row whose id is not above zero has not been saved yet.
        /// </summary>
        protected List<CourseAssignment> courseAssignments =  new List<CourseAssignment>();

        protected int userListCount;


        protected RadzenDataGrid<CourseAssignment> grid0;
        protected bool usersLoading;
        /// <summary>
        /// isValid starts true, so no red outlines show before the first save attempt. Both flags
        /// are set in ValidateAssignments.
        /// </summary>
        protected bool saveClicked;
        protected bool isValid=true;

        protected override async Task OnInitializedAsync()
        {
            // The course must be loaded before any pick, since later filters and new rows use
            // course.id.
            course = await melletixService.GetCourseById(id: courseid);

            await LoadUsers();
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Closes the dialog with a null result and saves nothing.
            DialogService.Close(null);
        }
        protected async Task LoadUsers()
        {
            usersLoading = true;
            // the directory's users: picking one that has no user yet creates it
            userList = await MSGraphService.GetAllUsersData();
            // Count is cached once after loading rather than recounted on each render.
            userListCount = userList.Count();
            usersLoading = false;
        }

        // grabbing the the newly added adusers when something changes in the user radzendropdowndatagrid
        protected async void userListDropdownChange(object args)
        {
            // The dropdown passes its whole current selection. A selection smaller than the row
            // list is read as one deselection. Any other change is read as one new pick, taken as
            // the last item of the selection.
            if (((IEnumerable<UserCustom>)args).Count() < courseAssignments.Count())
            {
                // find the extra guid that the user want to delete
                Guid? useruidToDel = courseAssignments.Select(x => x.User.uid).Except(((IEnumerable<UserCustom>)args).Select(x => new Guid(x.uid))).FirstOrDefault();
                var removedAssignment = courseAssignments.Find(x => x.User.uid == useruidToDel);
                courseAssignments.Remove(removedAssignment);
            }
            else
            {

                // Loads the users linked to the selected tenant, so the picked directory user can
                // be matched by uid to a local User.
                var tenantAssignments = await melletixService.GetUserTenantAssignments(filter: $"tenant_id eq {currentUser.selectedTenantId}",
                                                               expand: "Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))");
                var tenantUsers = tenantAssignments.Value.AsODataEnumerable().Select(x => x.User);
                var addedUser = ((IEnumerable<UserCustom>)args).LastOrDefault();

                User user = tenantUsers.Where(x => x.uid == new Guid(addedUser.uid)).FirstOrDefault();
                if (user == null)
                {
                    // Splits at the first space: "X Y Z" gives first name "X" and last name "Y Z",
                    // while "X" alone gives an empty last name.
                    int spaceIndex = addedUser.name.IndexOf(' ');
                    User newUser = new User
                    {
                        uid = new Guid(addedUser.uid),
                        email = addedUser.email,
                        first_name = spaceIndex >= 0 ? addedUser.name.Substring(0, spaceIndex) : addedUser.name,
                        last_name = spaceIndex >= 0 ? addedUser.name.Substring(spaceIndex + 1) : string.Empty,
                        active = true,
                        created = DateTime.Now,
                        modified = DateTime.Now,
                        created_by = currentUser.email,
                        modified_by = currentUser.email,

                    };
                    // The created user supplies the id that the assignment query and the new row
                    // below need.
                    user = await melletixService.CreateUser(newUser);
                }

                // getting the data of courseassignments of the user in course, if there is return that row to set that row editmode
                var openAssignmentsResult = await melletixService.GetCourseAssignments(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and (course_id eq {course.id} and user_id eq {user.id} and date_completed eq null)",
                                                                                   expand: "User,Course");
                var openAssignments = openAssignmentsResult.Value.AsODataEnumerable();
                if (openAssignments != null && openAssignments.Count() > 0)
                {
                    courseAssignments.InsertRange(0, openAssignments);
                    await grid0.EditRows(openAssignments);
                }
                //if couse assignment no result, create new courseAssignment,set it to edit mode, and insert to course assignment's data
                else
                {
                    // The new row has no id, so submitAssignments creates it rather than updating
                    // it. Its due_date stays empty until the user fills it in.
                    CourseAssignment newCourseAssignment = new CourseAssignment
                    {
                        course_id = course.id,
                        Course = course,
                        User = user,
                        user_id = user.id,
                        date_assigned = DateTime.Now,
                        created = DateTime.Now,
                        modified = DateTime.Now,
                        created_by = currentUser.email,
                        modified_by = currentUser.email,
                        tenant_id = currentUser.selectedTenantId,
                    };
                    courseAssignments.Insert(0, newCourseAssignment);
                    await grid0.EditRow(newCourseAssignment);
                }
            }
            // The handler is async void and runs after several awaits, so the grid reload and
            // StateHasChanged are needed to show the changed rows.
            await grid0.Reload();
            StateHasChanged();
        }


        protected async Task ValidateAssignments()
        {
            saveClicked = true;
            bool isAllConfirmed = true;
            // Only rows in the grid's current paged view are checked. Each row missing a due date
            // raises its own notification.
            foreach (var courseassignment in grid0.PagedView.ToList())
            {
                if (courseassignment.due_date == null)
                {
                    isAllConfirmed = false;
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Please fill out due date." });
                }
            }
            isValid = isAllConfirmed;
            // Reloading reruns courseAssignmentCellRender, so outlines follow the new isValid
            // value.
            await grid0.Reload();
            // Called even when validation failed; submitAssignments then does nothing and the
            // dialog stays open.
            await submitAssignments();
        }
        protected async void courseAssignmentCellRender(DataGridCellRenderEventArgs<CourseAssignment> args)
        {
            if (!isValid && saveClicked)
            {
                // Only due_date cells are styled. The red border is appended to any existing
                // style, or just that text is removed once a date exists, so other style parts are
                // kept.
                if (args.Column?.Property == "due_date")
                {
                    if (args.Data.due_date == null)
                    {
                        if (args.Attributes.ContainsKey("style"))
                            args.Attributes["style"] += $"border: 1px solid red;";
                        else
                            args.Attributes.Add("style", $"border: 1px solid red;");    
                    }
                    else if (args.Attributes.ContainsKey("style"))
                            args.Attributes["style"] = args.Attributes["style"].ToString().Replace("border: 1px solid red;", string.Empty);
                }
            }
        }

        protected async Task submitAssignments()
        {
            if (isValid)
            {
                // Iterates over a snapshot of the row list.
                foreach (var courseAssignment in courseAssignments.ToList())
                {
                    CourseAssignment newAssignment = new CourseAssignment();
                    newAssignment.course_id = courseAssignment.course_id;
                    newAssignment.user_id = courseAssignment.user_id;
                    newAssignment.date_assigned = courseAssignment.date_assigned;
                    newAssignment.created = courseAssignment.created;
                    newAssignment.modified = courseAssignment.modified;
                    newAssignment.created_by = courseAssignment.created_by;
                    newAssignment.modified_by = courseAssignment.modified_by;
                    newAssignment.due_date = courseAssignment.due_date;
                    newAssignment.comments_assign = courseAssignment.comments_assign;
                    newAssignment.tenant_id = currentUser.selectedTenantId;
                    // An id above zero means the row came from the database, and the row itself is
                    // sent to update it. Otherwise a copy is created with the tenant set from
                    // currentUser; the copy leaves the Course and User objects unset.
                    if (courseAssignment.id > 0)
                    {
                        await melletixService.UpdateCourseAssignment(courseAssignment.id, courseAssignment);
                    }
                    else
                    {
                        await melletixService.CreateCourseAssignment(newAssignment);
                    }
                }
                // Reached only after every save has been awaited.
                DialogService.Close();
            }
        }
    }
}
