/*
 * Dialog code that lets the current user pick a course, users and groups from their selected
 * tenant and submit them as one course assignment. When parameters are set it loads the first ten
 * courses, users and groups. The same loaders take paging, sorting and typed filter text from
 * LoadDataArgs. Submit stamps the tenant onto the shared request, sends it, shows an alert on
 * failure and closes the dialog.
 */
using MELLETIX.Server.Models.melletix;
using MELLETIX.Server.Models.CustomModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Group = MELLETIX.Server.Models.melletix.Group;

namespace MELLETIX.Client.Pages;

public partial class AssignCourseDialog : ComponentBase
{
	[Inject]
	protected melletixService LmsService { get; set; } = null!;
	
	[Inject]
	protected DialogService DialogService { get; set; } = null!;

	[Inject] 
	protected ILogger<AssignCourseDialog> Logger { get; set; } = null!;
	
	[Parameter]
	public int CourseId { get; set; }

	[CascadingParameter] public User? CurrentUser { get; set; } = null!;
	
	private readonly AssignmentRequest _request = new();
	
	private IEnumerable<Course> _courses = Array.Empty<Course>();
	
	private IEnumerable<User> _users = Array.Empty<User>();
	
	private IEnumerable<Group> _groups = Array.Empty<Group>();
	
	protected override async Task OnParametersSetAsync()
	{
		await LoadCourses(new LoadDataArgs()
		{
			Top = 10
		});
		await LoadUsers(new LoadDataArgs()
		{
			Top = 10
		});
		await LoadGroups(new LoadDataArgs()
		{
			Top = 10
		});
	}
	
	private async Task Submit()
	{
		_request.TenantId = CurrentUser!.selectedTenantId;
		try
		{
			await LmsService.AssignCourse(_request);
		}
		catch (Exception e)
		{
			Logger.LogError(e.ToString());
			await DialogService.Alert("There was an issue creating the course assignment", "Error");
		}
		// Reached after success or after the error alert, so the dialog closes in both cases.
		DialogService.Close();
	}

	private async Task LoadCourses(LoadDataArgs args)
	{
		// The course list stays empty until a user is cascaded.
		if (CurrentUser == null)
			return;
		// Single quotes in the typed text are doubled to escape them inside the OData string
		// literal.
		var courses = await LmsService.GetCourses(
			filter: $"contains(name, '{args.Filter?.Replace("'", "''")}') and tenant_id eq {CurrentUser.selectedTenantId}",
			orderby: args.OrderBy,
			top: args.Top,
			skip: args.Skip
		);
		_courses = courses.Value;
	}
	
	private async Task LoadGroups(LoadDataArgs args)
	{
		var groups = await LmsService.GetGroups(
			filter: $"contains(name, '{args.Filter?.Replace("'", "''")}') and tenant_id eq {CurrentUser!.selectedTenantId}",
			orderby: args.OrderBy,
			top: args.Top,
			skip: args.Skip
		);
		_groups = groups.Value;
	}
	
	private async Task LoadUsers(LoadDataArgs args)
	{
		var users = await LmsService.GetUsers(
			filter: $"contains(full_name, '{args.Filter?.Replace("'", "''")}') and UserTenantAssignments/any(a: a/tenant_id eq {CurrentUser!.selectedTenantId})",
			orderby: args.OrderBy,
			expand: "UserTenantAssignments",
			top: args.Top,
			skip: args.Skip
		);
		// The expanded tenant assignments are checked again on the client, so only users assigned
		// to the selected tenant are kept.
		_users = users.Value.Where(x => x.UserTenantAssignments.Select(a => a.tenant_id).Contains(CurrentUser!.selectedTenantId)).ToList();
	}
}
