/*
 * Loads one user's course assignments that have no completion date, limited to the current user's
 * selected tenant, and shows them in a grid inside a dialog where each can be given a due date.
 * Saving runs ValidateAssignments, which sets saveClicked and isValid and reloads the grid so that
 * courseAssignmentCellRender can outline empty due date cells in red. Only a valid result reaches
 * FormSubmit, which stamps and sends each assignment to the service and then closes the dialog.
 * Cancel closes the dialog without saving.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Radzen;
using Radzen.Blazor;

using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/complete-user-course")]
    public partial class CompleteUserCourse : ComponentBase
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

        [CascadingParameter]
        public User currentUser { get; set; }

        [Parameter]
        [SupplyParameterFromQuery]
        public int userid { get; set; }

        protected bool errorVisible;
        protected User user;

        protected IEnumerable<MELLETIX.Server.Models.melletix.CourseAssignment> courseAssignments;

        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.CourseAssignment> grid0;

        protected override async Task OnInitializedAsync()
        {
            // The user is fetched first because the assignment filter below uses user.id; userid
            // comes from the query string.
            user = await melletixService.GetUserById(id : userid);
            // For tenant 3 and user 7 the filter reads "( tenant_id eq 3 ) and ( user_id eq 7 and
            // date_completed eq null )", and expand pulls in the related User and Course records.
            var coursesPendingCompletion = await melletixService.GetCourseAssignments(filter:$@"( tenant_id eq {currentUser.selectedTenantId} ) and ( user_id eq {user.id} and date_completed eq null )", expand:"User,Course");

            courseAssignments = coursesPendingCompletion.Value.AsODataEnumerable();
        }

        /// <summary>
        /// Starts true so that cell rendering adds no red borders before the first save attempt.
        /// </summary>
        protected bool isValid = true;
        protected bool usersLoading;
        protected async Task ValidateAssignments()
        {
            //clicked save?
            saveClicked = true;
            bool bValid = true;


            //iterate over rows to find errors
            foreach (var item in grid0.PagedView.ToList())
            {
                // Each row without a due date raises its own notification, so three empty rows
                // show three error messages.
                if (!item.due_date.HasValue)
                {
                    bValid = false;
                    NotificationService.Notify(new NotificationMessage(){ Severity = NotificationSeverity.Error, Summary = "Error" ,Detail = @"Please fill out due date."
                    }
                    );
                }
            }

            //set bool valid

            isValid = bValid;


            //reload grid to trigger error highlight if user invalid
            await grid0.Reload();

            // The reload above has already re-run cell rendering with the new isValid, so borders
            // are updated whether or not submission follows.
            if (isValid)
            {
                await FormSubmit();
            }
        }

        /// <summary>
        /// Stays true once set, so later renders keep highlighting in step with isValid.
        /// </summary>
        protected bool saveClicked;

        protected async void courseAssignmentCellRender(DataGridCellRenderEventArgs<MELLETIX.Server.Models.melletix.CourseAssignment> args)
        {
            
            //highlight fields
            if (!isValid && saveClicked)
            {
                //due date field?
                if (args.Column?.Property == "due_date")
                {
                    //empty field?
                    if (!args.Data.due_date.HasValue)
                    {
                        //append style
                        if (args.Attributes.ContainsKey("style"))
                        {
                            // Appends to any style the grid already set rather than replacing it.
                            args.Attributes["style"] = args.Attributes["style"]?.ToString() + "border: 1px solid red;";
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
                            // When a due date has since been filled in while the form is still
                            // invalid, strips the red border text from the existing style.
                            args.Attributes["style"] = args.Attributes["style"].ToString().Replace("border: 1px solid red;", string.Empty);
                        }
                    } 
                }
            }
        }

        protected async System.Threading.Tasks.Task FormSubmit()
        {
            foreach (var item in courseAssignments)
            {
                // Each assignment gets the current UTC time and the signed-in user's email, and
                // updates are awaited one at a time in list order.
                item.modified = DateTime.UtcNow;
                item.modified_by = currentUser.email;
                await melletixService.UpdateCourseAssignment(item.id, item);
            }
            // Passing null gives the opener no result, the same as cancelling.
            DialogService.Close(null);
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }
    }
}
