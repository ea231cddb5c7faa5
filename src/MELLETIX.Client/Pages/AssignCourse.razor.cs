/*
 * Builds and saves course assignments for users of the current user's selected tenant. On
 * initialization it loads the course named by the courseid query value, then the tenant's users.
 * Picking users in the dropdown grid adds or removes pending CourseAssignment rows in an in-memory
 * list, which the data grid shows. Saving copies each pending row into a new CourseAssignment,
 * creates each through melletixService in turn, then closes the dialog. Deleting a row removes it
 * from the list and re-selects the remaining users in the dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client;
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Client.Pages;
using Microsoft.AspNetCore.Authorization;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/assign-course")]
    public partial class AssignCourse : ComponentBase
    {
        [Inject]
        protected IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        protected NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        protected DialogService DialogService { get; set; } = default!;

        [Inject]
        protected TooltipService TooltipService { get; set; } = default!;

        [Inject]
        protected ContextMenuService ContextMenuService { get; set; } = default!;

        [Inject]
        protected NotificationService NotificationService { get; set; } = default!;

        [Inject]
        public melletixService melletixService { get; set; } = default!;

        [Inject]
        protected GlobalsService globals { get; set; } = default!;

        /// <summary>
        /// Supplies selectedTenantId and email, which are read without a null check when loading
        /// users and when building assignments.
        /// </summary>
        [CascadingParameter]
        public User? currentUser { get; set; }

        // <summary>
        // The Course Id to assign to
        // <param name="courseid" />
        // </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int courseid { get; set; }

        protected Course course;
        protected IEnumerable<User> userList;
        protected IEnumerable<User> selectedUsers;
        protected int userListCount;
        protected RadzenDataGrid<CourseAssignment> grid0;
        /// <summary>
        /// Pending assignments that have not been saved yet; the grid and the save loop both work
        /// from this list.
        /// </summary>
        protected List<CourseAssignment> courseAssignments = new List<CourseAssignment>();
        protected bool usersLoading;
        protected bool saveClicked;
        protected bool isValid = true;
        protected RadzenDropDownDataGrid<IEnumerable<User>> userdropdowndatagrid;


        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            
            // The course is loaded first because new rows copy course.id and the course object
            // when users are picked.
            course = await melletixService.GetCourseById(id: courseid);
            await LoadUsers();
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close();
        }

        protected async System.Threading.Tasks.Task LoadUsers()
        {
            // Filters tenant assignments to the selected tenant and expands each User with its job
            // role, business unit and group assignments.
            var taResult = await melletixService.GetUserTenantAssignments(filter: $"tenant_id eq {currentUser.selectedTenantId}", expand: "Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))");
            // Projects each tenant assignment to its User; userListCount takes the count reported
            // with the query result.
            this.userList = taResult.Value.AsODataEnumerable().Select(x => x.User);
            userListCount = taResult.Count;
        }

        protected async void userListDropdownChange(Object args)
        {


            // A null selection is treated as empty, which removes every pending row.
            IEnumerable<User> users = (IEnumerable<User>)args ?? Enumerable.Empty<User>();
            // A smaller selection means users were removed. Example: three rows and two selected
            // users leave one row whose user id is not selected, and that row is dropped.
            // Otherwise any newly selected users get rows.
            if (users.Count() < courseAssignments.Count())
            {
                var usersToDel = courseAssignments.Select(x => x.User.id).Except(users.Select(x => x.id));
                courseAssignments.RemoveAll(x => usersToDel.Contains(x.user_id.GetValueOrDefault()));
            }
            else
            {
                // New users are found with Except on User objects (default equality), while
                // removals above compare ids.
                var userToIns = users.Except(courseAssignments.Select(x => x.User));
                foreach (var user in userToIns)
                {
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
                        tenant_id = currentUser.selectedTenantId

                    };
                    // Inserting at index 0 puts the newest row first, and EditRow opens it so its
                    // fields can be filled in.
                    courseAssignments.Insert(0, newCourseAssignment);
                    await grid0.EditRow(newCourseAssignment);
                }
            }

            await grid0.Reload();
            StateHasChanged();

        }

        protected async System.Threading.Tasks.Task ValidateAssignments()
        {
            saveClicked = true;

            // isValid is set to true right before the check, so the submit below runs on each
            // save.
            isValid = true;

            if (isValid)
            {
                await submitAssignments();
            }

            await grid0.Reload();
        }

        protected async void courseAssignmentCellRender(DataGridCellRenderEventArgs<CourseAssignment> args)
        {
            // Only after a save with isValid false does this strip the red border style from
            // date_assigned cells.
            if ((!isValid && saveClicked))
            {
                if (args.Column?.Property == "date_assigned")
                {
                    if(args.Attributes.ContainsKey("style"))
                         args.Attributes["style"] = args.Attributes["style"].ToString().Replace("border: 1px solid red;", string.Empty);
                }
            }
        }

        protected async System.Threading.Tasks.Task submitAssignments()
        {
            if (isValid)
            {
                // Iterates a copy of the list. Each fresh entity carries only keys and scalar
                // fields, without the Course and User objects. Creates run one at a time; if one
                // throws, earlier ones stay created and the dialog stays open.
                foreach (CourseAssignment assignment in courseAssignments.ToList())
                {
                    CourseAssignment newAssignment = new CourseAssignment
                    {
                        course_id = assignment.course_id,
                        user_id = assignment.user_id,
                        date_assigned = assignment.date_assigned,
                        created = assignment.created,
                        modified = assignment.modified,
                        created_by = assignment.created_by,
                        modified_by = assignment.modified_by,
                        due_date = assignment.due_date,
                        comments_assign = assignment.comments_assign, tenant_id = currentUser.selectedTenantId
                    };
                    await melletixService.CreateCourseAssignment(newAssignment);
                }

                // Reached only after every assignment has been created.
                DialogService.Close();
            }
        }

        protected async System.Threading.Tasks.Task deleteClick(MouseEventArgs args, CourseAssignment item)
        {

            var result = await DialogService.Confirm("Delete this item?");
            // Confirm yields a nullable bool, so only an explicit true deletes.
            if (result == true)
            {
                courseAssignments.Remove(item);
                // Drops the removed user from the selection by id.
                selectedUsers = selectedUsers.Where(x => x.id != item.user_id);

                foreach (CourseAssignment a in courseAssignments)
                {
                    // Re-selects the user of each remaining row so the dropdown matches the list.
                    await this.userdropdowndatagrid.SelectItem(a.User, false);

                }

                await grid0.Reload();
                await userdropdowndatagrid.Reload();
                StateHasChanged();
            }
        }
    }
}
