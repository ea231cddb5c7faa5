/*
 * Lets a user assign courses to another user within the current user's selected tenant. On load it
 * fetches the target user's assignments, splits them into open and closed lists by whether a
 * completion date is set, and offers the tenant's courses that are not yet assigned. Picking
 * courses in the drop-down adds unsaved assignments to the open grid. Edits, deletions and
 * completions only change the in-memory lists. SaveButtonClick then deletes what left both lists,
 * creates rows whose id is 0, updates the rest and closes the dialog.
 */
using MELLETIX.Server.Models.melletix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/assign-user")]
    public partial class AssignUser
    {
        /// <summary>
        /// Supplies selectedTenantId, which scopes every query, and email, which is stamped into
        /// created_by and modified_by.
        /// </summary>
        [CascadingParameter]
        public Server.Models.melletix.User currentUser {get;set;}
        /// <summary>
        /// Read from the query string, so the page is opened as /assign-user?userid=5 to edit user
        /// 5.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int userid { get; set; }
        protected Server.Models.melletix.User user;

        protected IEnumerable<Server.Models.melletix.Course> courseList;
        /// <summary>
        /// Courses currently shown as selected in the drop-down; the delete handlers narrow it when
        /// a pending assignment is removed.
        /// </summary>
        protected IEnumerable<Server.Models.melletix.Course> selectedCourses;

        protected List<CourseAssignment> openCourseAssignments;
        protected List<CourseAssignment> closedCourseAssignments;
    
        protected int courseListCount;
        protected int openCourseAssignmentsCount;
        protected int closedCourseAssignmentsCount;
        /// <summary>
        /// Assignments created from the drop-down and not yet saved, newest first. Its count is
        /// what courseListDropdownChange compares the selection against to tell an addition from a
        /// removal.
        /// </summary>
        protected List<CourseAssignment> courseAssignmentsNew = new List<CourseAssignment>();
        protected List<CourseAssignment> courseAssignmentsDeleted = new List<CourseAssignment>();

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
        protected GlobalsService globals {get;set;}

        protected RadzenDataGrid<Server.Models.melletix.CourseAssignment> openAssignmentGrid;
        protected RadzenDataGrid<Server.Models.melletix.CourseAssignment> closedAssignmentGrid;
        protected RadzenDropDownDataGrid<IEnumerable<Server.Models.melletix.Course>> courseDropDown;
        protected RadzenDataGrid<Server.Models.melletix.CourseAssignment> grid0;
        protected bool coursesLoading;
        protected bool saveClicked;
        protected bool errorVisible;
        protected bool usersLoading;
        protected bool isValid = true;

        /// <summary>
        /// Every assignment loaded at start. SaveButtonClick deletes the ones that are no longer in
        /// either the open or the closed list.
        /// </summary>
        protected List<Server.Models.melletix.CourseAssignment> courseAssignments;

        protected override async Task OnInitializedAsync()
        {
          // Loads the user with their assignments and each assignment's Course; LoadCourses relies
          // on these nested courses.
          user = await melletixService.GetUserById(expand:"CourseAssignments,CourseAssignments($expand=Course)", id:userid);

            var courseAssignmentsResult = await melletixService.GetCourseAssignments(filter:$"(tenant_id eq {currentUser.selectedTenantId}) and ( user_id eq {user.id} )", expand:"User,Course");
            // Materialised once into courseAssignments, then filtered twice: a null date_completed
            // means open, any value means closed.
            var results = courseAssignmentsResult.Value.AsODataEnumerable();

          courseAssignments = results.ToList();

            openCourseAssignments = results.Where(x => x.date_completed == null).ToList();

            openCourseAssignmentsCount = openCourseAssignments.Count();

            closedCourseAssignments = results.Where(x => x.date_completed != null).ToList();

            closedCourseAssignmentsCount = closedCourseAssignments.Count();

            // courseidsToSkip is a concrete list, so courseList below stays a deferred query that
            // filters against a fixed set of ids.
            var courseidsToSkip = results.Select(x => x.course_id).ToList();
            var coursesResult = await melletixService.GetCourses(filter:$"tenant_id eq {currentUser.selectedTenantId}", expand:"Category,InstructionType,Provider,Status,Tenant");
            // Offers only courses with no existing assignment for this user, open or closed.
            courseList = coursesResult.Value.AsODataEnumerable().Where(x => !courseidsToSkip.Contains(x.id));

            courseListCount = courseList.Count();

          
        }
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Closes without any service call, so nothing changed in the lists is persisted.
            DialogService.Close(null);
        }
        protected async Task LoadCourses()
        {
            coursesLoading = true;
            var coursesResult = await melletixService.GetCourses(filter:$"tenant_id eq {currentUser.selectedTenantId}", expand:"Category,InstructionType,Provider,Status,Tenant");
            // Except uses the default equality of Course to drop the courses already attached to
            // the user's loaded assignments.
            var assignedCourses = user.CourseAssignments.Select(x => x.Course); 
            courseList = coursesResult.Value.AsODataEnumerable().Except(assignedCourses);
            courseListCount = courseList.Count();
            coursesLoading = false;
        }

        /// <summary>
        /// Only acts after a save attempt has left isValid false. It then outlines an empty
        /// due_date cell in red, or strips that outline once a date is present. For example, an
        /// existing style "width: 5px;" becomes "width: 5px;border: 1px solid red;".
        /// </summary>
        protected async void courseAssignmentCellRender(DataGridCellRenderEventArgs<CourseAssignment> args)
        {
          if(!isValid && saveClicked)
          {
            if(args.Column?.Property == "due_date")
            {
                if (args.Data.due_date == null)
                {
                    if (args.Attributes.ContainsKey("style"))
                    {
                        args.Attributes["style"] += "border: 1px solid red;";
                    }
                    else
                    {
                        args.Attributes.Add("style", "border: 1px solid red;");
                    }
                }
                else
                {
                    if (args.Attributes.ContainsKey("style"))
                    {
                        // Removes exactly the text the branch above appends, leaving any other
                        // style entries as they were.
                        args.Attributes["style"] = args.Attributes["style"].ToString().Replace("border: 1px solid red;", String.Empty);
                    }
                }
            }

          }
        }

        protected async void courseListDropdownChange(object args)
        {
          var selCourses =  args as IEnumerable<Server.Models.melletix.Course>;          
          // If the selection now holds more courses than there are pending assignments, courses
          // were added. For example, with 1 pending and 2 selected, it takes this branch;
          // otherwise something was deselected.
          if(selCourses.Count() > courseAssignmentsNew.Count())
          {
            List<CourseAssignment> courseAssignmentsToIns = new List<CourseAssignment>();

            // Skips courses already attached to an open assignment, so re-raised selections do not
            // create duplicates.
            foreach(var c in 
                selCourses.Except(openCourseAssignments.Select(x => x.Course)))
            {
                // id is left at its default of 0, which SaveButtonClick reads as never saved.
                var assignment = new CourseAssignment {        
                        course_id = c.id,       
                        Course = c,
                        User = user,
                        user_id = user.id,
                        date_assigned = DateTime.Now,
                        created = DateTime.Now,
                        modified = DateTime.Now,
                        created_by = currentUser.email,
                        modified_by = currentUser.email,
                        tenant_id = currentUser.selectedTenantId,
                        date_completed = null
                };
                // Inserting at index 0 puts the newest assignments first.
                courseAssignmentsToIns.Insert(0, assignment);
            }

            

            if(courseAssignmentsToIns != null && courseAssignmentsToIns.Count > 0)
            {
                courseAssignmentsNew.InsertRange(0, courseAssignmentsToIns);
                openCourseAssignments.InsertRange(0, courseAssignmentsToIns);
                // Opens the new rows in edit mode so their fields, such as due_date, can be filled
                // in.
                await openAssignmentGrid.EditRows(courseAssignmentsToIns);

            }
          }
          else
          {
            List<CourseAssignment> courseAssignmentsToDel = new List<CourseAssignment>();
            foreach(var x in courseAssignmentsNew)
            {
              // GetValueOrDefault turns a null course_id into 0 before it is compared with the
              // selected ids.
              if(!selCourses.Select(c => c.id).Contains(x.course_id.GetValueOrDefault()))
              {
                courseAssignmentsToDel.Add(x);
              }
            }
            // All three lists are rebuilt, matching by course_id, so a deselected course
            // disappears from every view.
            openCourseAssignments = openCourseAssignments.Where(x => !courseAssignmentsToDel.Select(y => y.course_id).Contains(x.course_id)).ToList();
            closedCourseAssignments = closedCourseAssignments.Where(x => !courseAssignmentsToDel.Select(y => y.course_id).Contains(x.course_id)).ToList();
            courseAssignmentsNew = courseAssignmentsNew.Where(x => !courseAssignmentsToDel.Select(y => y.course_id).Contains(x.course_id)).ToList();
          }
          await openAssignmentGrid.Reload();
          StateHasChanged();
              
        }

        protected async Task editOpenClick(MouseEventArgs args, CourseAssignment item)
        {
            await openAssignmentGrid.EditRow(item);
        }
        protected async Task editClosedClick(MouseEventArgs args, CourseAssignment item)
        {
            await closedAssignmentGrid.EditRow(item);
        }

        protected async Task deleteOpenClick(MouseEventArgs args, CourseAssignment item)
        {
            var result = await DialogService.Confirm("Delete this item?", "Confirm");
            // Asks for confirmation, then removes the row only from the in-memory list. A row that
            // was already saved stays in courseAssignments, so SaveButtonClick deletes it.
            if ((bool)result)
            {
                openCourseAssignments.Remove(item);
                await openAssignmentGrid.Reload();
                // A pending row also has its course taken out of the drop-down's selection. The
                // remaining courses are then passed back to SelectItem with false.
                if(courseAssignmentsNew.Contains(item))
                {
                    courseAssignmentsNew.Remove(item);
                    selectedCourses = selectedCourses.Where(x => x.id != item.course_id);
                    foreach(var x in selectedCourses)
                    {
                    await courseDropDown.SelectItem(x,false);
                    }
                    await courseDropDown.Reload();
                    StateHasChanged();
                }
            }
        }

        protected async Task deleteClosedClick(MouseEventArgs args, CourseAssignment item)
        {
            // Does the same as deleteOpenClick, but for the closed list and grid.
            var result = await DialogService.Confirm("Delete this item?", "Confirm");
            if ((bool)result)
            {
                closedCourseAssignments.Remove(item);
                await closedAssignmentGrid.Reload();
                if(courseAssignmentsNew.Contains(item))
                {
                    courseAssignmentsNew.Remove(item);
                    selectedCourses = selectedCourses.Where(x => x.id != item.course_id);
                    foreach(var x in selectedCourses)
                    {
                        await courseDropDown.SelectItem(x,false);
                    }
                    await courseDropDown.Reload();
                    StateHasChanged();
                }
            }
        }

        protected async Task DateCompleteChange(DateTime? dateCompleted, CourseAssignment item)
        {
            // A cleared date (null) does nothing, so a completed assignment is never moved back to
            // the open list here.
            if(dateCompleted.HasValue)
            {
                item.modified = DateTime.Now;
                item.modified_by = currentUser.email;
                // Removed from open before its date is set, then placed first in closed, and both
                // counts are recomputed.
                openCourseAssignments.Remove(item);
                openCourseAssignmentsCount = openCourseAssignments.Count();
                item.date_completed = dateCompleted.Value;
                closedCourseAssignments.Insert(0,item);
                closedCourseAssignmentsCount = closedCourseAssignments.Count();
                await openAssignmentGrid.Reload();
                await closedAssignmentGrid.Reload();

                StateHasChanged();
            }
        }


        protected async Task SaveButtonClick()
        {
          // Runs first: deletes every loaded assignment that the user removed from both lists,
          // matched by CourseAssignment's default equality.
          var assignmentsToRemove = courseAssignments.Except(openCourseAssignments).Except(closedCourseAssignments);
          foreach (var x in assignmentsToRemove.ToList())
          {
              await melletixService.DeleteCourseAssignment(x.id);
          }

          // Rows are read from the grid's PagedView rather than the lists. ToList takes a snapshot
          // before the service calls are awaited.
          foreach (var x in openAssignmentGrid.PagedView.ToList())
          {
            // id 0 marks an assignment built in courseListDropdownChange, so it is created; any
            // other id is updated in place.
            if (x.id == 0)
            {
              await melletixService.CreateCourseAssignment(x);
            }
            else
            {
              await melletixService.UpdateCourseAssignment(x.id, x);
            }
          }

          foreach (var x in closedAssignmentGrid.PagedView.ToList())
          {
            if (x.id == 0)
            {
              await melletixService.CreateCourseAssignment(x);
            }
            else
            {
              await melletixService.UpdateCourseAssignment(x.id, x);
            }
          }

          // Closes the dialog only after every delete, create and update call has completed.
          DialogService.Close(null);
        }
    }
}
