/*
 * A Blazor page bulk-creates course assignments inside a Radzen dialog: one record for every
 * chosen user paired with every chosen course. OnParametersSetAsync resets the form template,
 * loads the current tenant's courses and may preselect a user from the query string. The user
 * dropdown pulls matches on demand through usersForuserIdLoadData. The render tree is built by
 * hand, and AddFieldRow gives each field its label-and-input row. FormSubmit copies the template's
 * due date and completion values into each new record and closes the dialog, and CancelButtonClick
 * closes it with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
  [Authorize]
  [Route("/add-user-course-assignment")]
  public class AddUserCourseAssignment : ComponentBase
  {
    /// <summary>
    /// While true, BuildRenderTree draws a full-screen "Saving..." overlay; FormSubmit sets it
    /// around the create calls.
    /// </summary>
    protected bool submittingData = false;
    /// <summary>
    /// Bound to the danger alert's Visible attribute; FormSubmit sets it when any create call
    /// throws.
    /// </summary>
    protected bool errorVisible;
    /// <summary>
    /// Form-bound template rather than a saved record: its due date and completion fields are
    /// copied into every assignment FormSubmit creates, and it is replaced each time parameters are
    /// set.
    /// </summary>
    protected CourseAssignment courseAssignment;

    /// <summary>
    /// All courses of the current user's selected tenant, loaded once per parameter set and used as
    /// the course dropdown's data.
    /// </summary>
    protected IEnumerable<MELLETIX.Server.Models.melletix.Course> coursesForcourseId;



    /// <summary>
    /// Filled page by page by usersForuserIdLoadData as the user dropdown filters or scrolls.
    /// </summary>
    protected IEnumerable<MELLETIX.Server.Models.melletix.User> usersForuserId;

    /// <summary>
    /// Stays null until a course is picked in the dropdown; FormSubmit loops over it, so saving
    /// with nothing picked throws there, and the catch shows the error alert.
    /// </summary>
    protected List<Course> selectedCourses;


    /// <summary>
    /// Total match count handed to the user dropdown's Count attribute for paging.
    /// </summary>
    protected int usersForuserIdCount;
    protected int coursesForcourseIdCount;
    protected Course coursesForcourseIdValue;
    /// <summary>
    /// Set only when the query string carries a positive userid; otherwise null.
    /// </summary>
    protected User SelectedUser;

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

    /// <summary>
    /// When greater than 0, the user is preselected and the user dropdown is disabled, so
    /// assignments go only to that user.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public int userid { get; set; }

    protected override async Task OnInitializedAsync()
    {

    }
    /// <summary>
    /// Runs on every parameter change, so any values already typed into the form are discarded with
    /// the old template.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
      courseAssignment = new CourseAssignment();
      courseAssignment.user_id = userid;
      // the query string supplies no user when the page is left
      SelectedUser = userid > 0 ? await melletixService.GetUserById(id: userid) : null;
      // Needs the cascading currentUser to be supplied, since its selectedTenantId scopes the
      // course list.
      var result = await melletixService.GetCourses(filter: $"tenant_id eq {currentUser.selectedTenantId}");
      this.coursesForcourseId = result.Value.AsODataEnumerable();
      this.coursesForcourseIdCount = result.Count;

      // May hold a single null entry when no userid was given; FormSubmit filters nulls out before
      // creating records.
      selectedUsers = new List<User>()
      {
          SelectedUser
      };
    }

    [CascadingParameter] public User currentUser { get; set; }
    /// <summary>
    /// LoadData handler for the user dropdown: searches the tenant's user-tenant assignments and
    /// keeps only each assignment's User, so only users assigned to the selected tenant can be
    /// chosen.
    /// </summary>
    protected async Task usersForuserIdLoadData(LoadDataArgs args)
    {
      try
      {
        // The typed filter text goes through ODataLiteral before it is placed inside the quoted
        // contains() arguments below.
        var searchLiteral = melletixService.ODataLiteral(args.Filter);
        // A hit on first name, last name or email is enough; the expand pulls job role, business
        // unit and group assignments with each user.
        var result = await melletixService.GetUserTenantAssignments(filter: $@"tenant_id eq {currentUser.selectedTenantId} and (contains(User/first_name,'{searchLiteral}') or contains(User/last_name,'{searchLiteral}') or contains(User/email,'{searchLiteral}'))", 
          orderby: $"{args.OrderBy}", 
          expand: $@"Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", 
                top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
        usersForuserId = result.Value.AsODataEnumerable().Select(f => f.User);
        usersForuserIdCount = result.Count;
      }
      catch (Exception ex)
      {
        // On failure, the earlier user list and count stay as they were and only a notification is
        // shown.
        NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load User" });
      }
    }



    /// <summary>
    /// Creates one assignment for each user × course pair, awaiting each call in turn. Example: 2
    /// users and 3 courses give 6 CreateCourseAssignment calls. If one call throws, the records
    /// created before it remain, the dialog stays open and the error alert appears.
    /// </summary>
    protected async Task FormSubmit()
    {
      submittingData = true;
      try
      {
        // Read once from the template so every record shares the same due date.
        var dueDate = courseAssignment.due_date;
        foreach (var user in selectedUsers.Where(x => x != null))
        foreach (var course in selectedCourses)
        {
          // This local shadows the field; the this.courseAssignment reads below still refer to the
          // form template.
          CourseAssignment courseAssignment = new CourseAssignment();
          courseAssignment.course_id = course.id;
          courseAssignment.due_date = dueDate;
          courseAssignment.user_id = user.id;
          // DateTime.UtcNow is read separately for each timestamp, so created, modified and
          // date_assigned can differ by a few ticks.
          courseAssignment.created = DateTime.UtcNow;
          courseAssignment.modified = DateTime.UtcNow;
          courseAssignment.created_by = this.currentUser.email;
          courseAssignment.modified_by = this.currentUser.email;
          courseAssignment.tenant_id = this.currentUser.selectedTenantId;
          courseAssignment.date_assigned = DateTime.UtcNow;
          // Completion values are copied whether or not the Complete? switch is on, so anything
          // entered while the section was visible is saved too.
          courseAssignment.renewal_date = this.courseAssignment.renewal_date;
          courseAssignment.date_completed = this.courseAssignment.date_completed;
          courseAssignment.time_spent = this.courseAssignment.time_spent;
          courseAssignment.proof_of_completion = this.courseAssignment.proof_of_completion;
          courseAssignment.passed = this.courseAssignment.passed;
          courseAssignment.comments_complete = this.courseAssignment.comments_complete;
          courseAssignment.helpfullness_rating = this.courseAssignment.helpfullness_rating;
          courseAssignment.difficulty_rating = this.courseAssignment.difficulty_rating;
          await melletixService.CreateCourseAssignment(courseAssignment);
        }
        // The field is out of the loop's scope here, so the dialog result is the template, not any
        // of the created records.
        DialogService.Close(courseAssignment);
      }
      catch (Exception ex)
      {
        errorVisible = true;
      }
      // Reached after success and after failure, removing the overlay in both cases.
      submittingData = false;
    }

    protected async Task CancelButtonClick(MouseEventArgs args)
    {
      // A null result lets the dialog's caller tell a cancel from a save, which passes the
      // template.
      DialogService.Close(null);
    }

    /// <summary>
    /// UI-only flag that shows or hides the completion section; it is not stored on any record.
    /// </summary>
    protected bool isComplete = false;
    protected List<User> selectedUsers;
    /// <summary>
    /// Looks up the course by the template's course_id (0 when unset, via GetValueOrDefault). When
    /// a date is given and the course is not permanent, it sets the renewal date to the completion
    /// date plus renewal_period_months. Example: a completion date on the 10th with a 12-month
    /// period gives the 10th of the same month a year later; a null period adds 0 months. AddMonths
    /// moves a day-31 date to the last day of a shorter month. A cleared date leaves renewal_date
    /// unchanged.
    /// </summary>
    protected async Task OnDateCompletedChange(DateTime? args)
    {

      var course = await melletixService.GetCourseById(id: courseAssignment.course_id.GetValueOrDefault());
      if (args != null && !course.permanent)
      {
        courseAssignment.renewal_date = ((DateTime)args).AddMonths(course.renewal_period_months.GetValueOrDefault());
      }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Add CourseAssignment")));
      builder.CloseComponent();

      // FormSubmit awaits its service calls, so Blazor renders at the first await and this overlay
      // shows while saving is in progress.
      if (submittingData)
      {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
        builder.OpenComponent<RadzenProgressBarCircular>(4);
        builder.AddAttribute(5, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
        builder.AddAttribute(6, "Size", ProgressBarCircularSize.Large);
        builder.AddAttribute(7, "ProgressBarStyle", ProgressBarStyle.Primary);
        builder.AddAttribute(8, "Value", 100d);
        builder.AddAttribute(9, "ShowValue", true);
        builder.AddAttribute(10, "Mode", ProgressBarMode.Indeterminate);
        builder.AddAttribute(11, "Template", (RenderFragment)(template => template.AddContent(0, "Saving...")));
        builder.CloseComponent();
        builder.CloseElement();
      }

      builder.OpenComponent<RadzenColumn>(12);
      builder.AddAttribute(13, "SizeMD", 12);
      builder.AddAttribute(14, "ChildContent", (RenderFragment)RenderContent);
      builder.CloseComponent();
    }

    /// <summary>
    /// The template form wraps every field; its Submit event runs FormSubmit. The EditContext
    /// passed to ChildContent is not used by the field fragment.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
      builder.OpenComponent<RadzenAlert>(0);
      builder.AddAttribute(1, "Shade", Shade.Default);
      builder.AddAttribute(2, "Variant", Variant.Flat);
      builder.AddAttribute(3, "Size", AlertSize.Small);
      builder.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
      builder.AddAttribute(5, "Visible", errorVisible);
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, "Cannot save CourseAssignment")));
      builder.CloseComponent();

      builder.OpenComponent<RadzenTemplateForm<CourseAssignment>>(7);
      builder.AddAttribute(8, "Data", courseAssignment);
      // The template is created in OnParametersSetAsync, so the form stays hidden until parameters
      // have been set.
      builder.AddAttribute(9, "Visible", courseAssignment != null);
      builder.AddAttribute(10, "Submit", EventCallback.Factory.Create<CourseAssignment>(this, FormSubmit));
      builder.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
      builder.CloseComponent();
    }

    /// <summary>
    /// Each AddFieldRow call opens its own region, so the literal sequences 4 onward used after
    /// them do not clash with the numbers inside the rows.
    /// </summary>
    private void RenderFormFields(RenderTreeBuilder builder)
    {
      AddFieldRow(builder, 0, "Users", "User", input =>
      {
        // Multi-select bound to selectedUsers; data comes only through LoadData, with Count
        // enabling server-side paging and full_name as the chip text.
        input.OpenComponent<RadzenDropDown<List<User>>>(0);
        input.AddAttribute(1, "Data", usersForuserId);
        input.AddAttribute(2, "AllowClear", true);
        input.AddAttribute(3, "Disabled", userid > 0);
        input.AddAttribute(4, "Placeholder", "Choose User");
        input.AddAttribute(5, "style", "display: block; width: 100%");
        input.AddAttribute(6, "Name", "user_id");
        input.AddAttribute(7, "Count", usersForuserIdCount);
        input.AddAttribute(8, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, usersForuserIdLoadData));
        input.AddAttribute(9, "Multiple", true);
        input.AddAttribute(10, "Chips", true);
        input.AddAttribute(11, "AllowFiltering", true);
        input.AddAttribute(12, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
        input.AddAttribute(13, "TextProperty", "full_name");
        input.AddAttribute(14, "Value", selectedUsers);
        input.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<List<User>>(this, value => selectedUsers = value));
        input.AddAttribute(16, "ValueExpression", (Expression<Func<List<User>>>)(() => selectedUsers));
        input.CloseComponent();
      });

      AddFieldRow(builder, 1, "Course", "Course", input =>
      {
        // Multi-select over the course list loaded in OnParametersSetAsync; there is no LoadData
        // here, so it works on that list.
        input.OpenComponent<RadzenDropDown<List<Course>>>(0);
        input.AddAttribute(1, "Data", coursesForcourseId);
        input.AddAttribute(2, "TextProperty", "name");
        input.AddAttribute(3, "AllowClear", true);
        input.AddAttribute(4, "Multiple", true);
        input.AddAttribute(5, "Chips", true);
        input.AddAttribute(6, "AllowFiltering", true);
        input.AddAttribute(7, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
        input.AddAttribute(8, "Placeholder", "Choose Course");
        input.AddAttribute(9, "style", "display: block; width: 100%");
        input.AddAttribute(10, "Name", "course_id");
        input.AddAttribute(11, "Value", selectedCourses);
        input.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<List<Course>>(this, value => selectedCourses = value));
        input.AddAttribute(13, "ValueExpression", (Expression<Func<List<Course>>>)(() => selectedCourses));
        input.CloseComponent();
      });

      AddFieldRow(builder, 2, "Due Date", "due_date", input =>
      {
        // Writes straight into the template's due_date, which FormSubmit reads once for all
        // records.
        input.OpenComponent<RadzenDatePicker<DateTime?>>(0);
        input.AddAttribute(1, "DateFormat", "MM/dd/yyyy");
        input.AddAttribute(2, "style", "display: block; width: 100%");
        input.AddAttribute(3, "Name", "due_date");
        input.AddAttribute(4, "Value", courseAssignment.due_date);
        input.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => courseAssignment.due_date = value));
        input.AddAttribute(6, "ValueExpression", (Expression<Func<DateTime?>>)(() => courseAssignment.due_date));
        input.CloseComponent();
      });

      AddFieldRow(builder, 3, "Complete?", "completebool", input =>
      {
        input.OpenComponent<RadzenSwitch>(0);
        input.AddAttribute(1, "Name", "completebool");
        input.AddAttribute(2, "Value", isComplete);
        input.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => isComplete = value));
        input.AddAttribute(4, "ValueExpression", (Expression<Func<bool>>)(() => isComplete));
        input.CloseComponent();
      });

      builder.OpenComponent<RadzenRow>(4);
      builder.AddAttribute(5, "style", "margin-bottom: 1rem");
      // Bound to isComplete, so flipping the switch shows or hides the completion fields on the
      // next render.
      builder.AddAttribute(6, "Visible", isComplete);
      builder.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
      {
        row.OpenComponent<RadzenColumn>(0);
        row.AddAttribute(1, "Size", 12);
        row.AddAttribute(2, "ChildContent", (RenderFragment)RenderCompletionFields);
        row.CloseComponent();
      }));
      builder.CloseComponent();

      builder.OpenComponent<RadzenStack>(8);
      builder.AddAttribute(9, "Orientation", Orientation.Horizontal);
      builder.AddAttribute(10, "AlignItems", AlignItems.Center);
      builder.AddAttribute(11, "JustifyContent", JustifyContent.End);
      builder.AddAttribute(12, "Gap", "0.5rem");
      builder.AddAttribute(13, "ChildContent", (RenderFragment)(buttons =>
      {
        buttons.OpenComponent<RadzenButton>(0);
        buttons.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
        // A Submit-type button, so it triggers the form's Submit and therefore FormSubmit; Cancel
        // uses a Click handler instead.
        buttons.AddAttribute(2, "ButtonType", ButtonType.Submit);
        buttons.AddAttribute(3, "Icon", "save");
        buttons.AddAttribute(4, "Text", "Save");
        buttons.AddAttribute(5, "Variant", Variant.Flat);
        buttons.CloseComponent();
        buttons.OpenComponent<RadzenButton>(6);
        buttons.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
        buttons.AddAttribute(8, "Text", "Cancel");
        buttons.AddAttribute(9, "Variant", Variant.Flat);
        buttons.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
        buttons.CloseComponent();
      }));
      builder.CloseComponent();
    }

    /// <summary>
    /// Completion inputs, all bound to the template so FormSubmit copies them into every new
    /// record.
    /// </summary>
    private void RenderCompletionFields(RenderTreeBuilder builder)
    {
      AddFieldRow(builder, 0, "Date Completed", "date_completed", input =>
      {
        input.OpenComponent<RadzenDatePicker<DateTime?>>(0);
        input.AddAttribute(1, "DateFormat", "MM/dd/yyyy");
        input.AddAttribute(2, "style", "display: block; width: 100%");
        input.AddAttribute(3, "Name", "date_completed");
        // Change runs OnDateCompletedChange to recompute the renewal date, alongside ValueChanged,
        // which stores the picked date.
        input.AddAttribute(4, "Change", EventCallback.Factory.Create<DateTime?>(this, OnDateCompletedChange));
        input.AddAttribute(5, "Value", courseAssignment.date_completed);
        input.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => courseAssignment.date_completed = value));
        input.AddAttribute(7, "ValueExpression", (Expression<Func<DateTime?>>)(() => courseAssignment.date_completed));
        input.CloseComponent();
      });

      AddFieldRow(builder, 1, "Renewal Date", "renewal_date", input =>
      {
        input.OpenComponent<RadzenText>(0);
        // Read-only display; it is empty until OnDateCompletedChange sets a renewal date.
        input.AddAttribute(1, "Text", courseAssignment.renewal_date?.ToString("MM/dd/yyyy"));
        input.CloseComponent();
      });

      AddFieldRow(builder, 2, "Time Spent (hrs)", "time_spent", input =>
      {
        input.OpenComponent<RadzenNumeric<decimal?>>(0);
        input.AddAttribute(1, "style", "display: block; width: 100%");
        input.AddAttribute(2, "ShowUpDown", false);
        input.AddAttribute(3, "Name", "time_spent");
        input.AddAttribute(4, "Value", courseAssignment.time_spent);
        input.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => courseAssignment.time_spent = value));
        input.AddAttribute(6, "ValueExpression", (Expression<Func<decimal?>>)(() => courseAssignment.time_spent));
        input.CloseComponent();
      });

      AddFieldRow(builder, 3, "Proof of Completion", "proof_of_completion", input =>
      {
        input.OpenComponent<RadzenTextArea>(0);
        input.AddAttribute(1, "style", "display: block; width: 100%");
        input.AddAttribute(2, "Name", "proof_of_completion");
        input.AddAttribute(3, "Value", courseAssignment.proof_of_completion);
        input.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => courseAssignment.proof_of_completion = value));
        input.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => courseAssignment.proof_of_completion));
        input.CloseComponent();
      });

      AddFieldRow(builder, 4, "Passed?", "passed", input =>
      {
        input.OpenComponent<RadzenSwitch>(0);
        // No ValueChanged binding: the switch shows false for a null value and writes back only
        // through Change.
        input.AddAttribute(1, "Value", courseAssignment.passed.GetValueOrDefault());
        input.AddAttribute(2, "Name", "passed");
        input.AddAttribute(3, "Change", EventCallback.Factory.Create<bool>(this, value => courseAssignment.passed = value));
        input.CloseComponent();
      });

      AddFieldRow(builder, 5, "Completion Comments", "comments_complete", input =>
      {
        input.OpenComponent<RadzenTextArea>(0);
        input.AddAttribute(1, "style", "display: block; width: 100%");
        input.AddAttribute(2, "Rows", 3);
        input.AddAttribute(3, "Name", "comments_complete");
        input.AddAttribute(4, "Value", courseAssignment.comments_complete);
        input.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => courseAssignment.comments_complete = value));
        input.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => courseAssignment.comments_complete));
        input.CloseComponent();
      });

      AddFieldRow(builder, 6, "Helpfullness Rating", "helpfullness_rating", input =>
      {
        // The star rating is read-only and only mirrors the value; the slider below it is the
        // input, limited to 0 through 5.
        input.OpenComponent<RadzenRating>(0);
        input.AddAttribute(1, "Value", courseAssignment.helpfullness_rating.GetValueOrDefault());
        input.AddAttribute(2, "Change", EventCallback.Factory.Create<int>(this, value => courseAssignment.helpfullness_rating = value));
        input.AddAttribute(3, "ReadOnly", true);
        input.CloseComponent();
        input.OpenComponent<RadzenSlider<int?>>(4);
        input.AddAttribute(5, "style", "width:100%");
        input.AddAttribute(6, "Min", 0m);
        input.AddAttribute(7, "Max", 5m);
        input.AddAttribute(8, "Value", courseAssignment.helpfullness_rating);
        input.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => courseAssignment.helpfullness_rating = value));
        input.AddAttribute(10, "ValueExpression", (Expression<Func<int?>>)(() => courseAssignment.helpfullness_rating));
        input.CloseComponent();
      });

      AddFieldRow(builder, 7, "Difficulty Rating", "difficulty_rating", input =>
      {
        // Same pattern as helpfulness: a read-only star display mirrors the 0 to 5 slider that
        // edits the value.
        input.OpenComponent<RadzenRating>(0);
        input.AddAttribute(1, "Value", courseAssignment.difficulty_rating.GetValueOrDefault());
        input.AddAttribute(2, "Change", EventCallback.Factory.Create<int>(this, value => courseAssignment.difficulty_rating = value));
        input.AddAttribute(3, "ReadOnly", true);
        input.CloseComponent();
        input.OpenComponent<RadzenSlider<int?>>(4);
        input.AddAttribute(5, "style", "width:100%");
        input.AddAttribute(6, "Min", 0m);
        input.AddAttribute(7, "Max", 5m);
        input.AddAttribute(8, "Value", courseAssignment.difficulty_rating);
        input.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => courseAssignment.difficulty_rating = value));
        input.AddAttribute(10, "ValueExpression", (Expression<Func<int?>>)(() => courseAssignment.difficulty_rating));
        input.CloseComponent();
      });
    }

    /// <summary>
    /// Emits one labelled row: a 3-of-12 column for the label and a 9-of-12 column holding the
    /// caller's input fragment. The component string is passed to the label's Component attribute;
    /// each caller passes the same string as its input's Name. The region lets every caller number
    /// its frames from 0.
    /// </summary>
    private void AddFieldRow(RenderTreeBuilder builder, int sequence, string text, string component, RenderFragment input)
    {
      builder.OpenRegion(sequence);
      builder.OpenComponent<RadzenRow>(0);
      builder.AddAttribute(1, "style", "margin-bottom: 1rem");
      builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
      {
        row.OpenComponent<RadzenColumn>(0);
        row.AddAttribute(1, "SizeMD", 3);
        row.AddAttribute(2, "ChildContent", (RenderFragment)(label =>
        {
          label.OpenComponent<RadzenLabel>(0);
          label.AddAttribute(1, "Text", text);
          label.AddAttribute(2, "Component", component);
          label.AddAttribute(3, "style", "width: 100%");
          label.CloseComponent();
        }));
        row.CloseComponent();
        row.OpenComponent<RadzenColumn>(3);
        row.AddAttribute(4, "SizeMD", 9);
        row.AddAttribute(5, "ChildContent", input);
        row.CloseComponent();
      }));
      builder.CloseComponent();
      builder.CloseRegion();
    }
  }
}
