/*
 * A Blazor page lets a signed-in user enter several new users in an editable grid and save them to
 * the currently selected tenant. OnParametersSetAsync seeds one blank row and loads
 * tenant-filtered business units, job roles, groups and user roles from melletixService. Cell
 * editors write straight onto the User objects held in newUsers. An email change looks up an
 * existing account and either flags the email as taken in this tenant or copies that account's
 * fields onto the row. Submit runs validateNewUsers, upserts each row, sends an invite code for
 * rows whose email is in emailInvites, drops saved rows, and closes the dialog once none remain.
 */
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Group = MELLETIX.Server.Models.melletix.Group;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authorized users can open this page; Cancel and Submit close it through DialogService,
    /// so it is also opened as a dialog.
    /// </summary>
    [Authorize]
    [Route("/add-user")]
    public class AddUser : ComponentBase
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

        /// <summary>
        /// Every data read and write on this page goes through this service: lookup lists, user
        /// search by email, user upsert and invite-code creation.
        /// </summary>
        [Inject]
        public melletixService melletixService { get; set; }

        /// <summary>
        /// Only Submit uses this service, to start the invite flow for rows whose email is in
        /// emailInvites.
        /// </summary>
        [Inject]
        public AutomationService AutomationService { get; set; }

        /// <summary>
        /// Supplies the tenant id and name and the email stamped into the audit fields. When it is
        /// null, nothing is loaded and the grid is hidden (Visible is currentUser != null). The
        /// handlers read it directly, so they assume it is set once the grid shows.
        /// </summary>
        [CascadingParameter]
        public User? currentUser { get; set; }

        /// <summary>
        /// While true, BuildRenderTree draws a full-screen "Saving..." overlay over the grid.
        /// </summary>
        protected bool submittingData = false;

        protected IEnumerable<UserCustom> azureUsers;

        /// <summary>
        /// Rows of the grid. Cell callbacks edit these objects in place, and Submit removes each
        /// row once it is saved, so only failed rows stay for another try.
        /// </summary>
        protected List<User> newUsers = new List<User>();

        /// <summary>
        /// Emails already assigned to the current tenant, filled by checkIfUserExists. Any row
        /// whose email is here fails validateNewUsers and shows the "already exists" message under
        /// its email.
        /// </summary>
        protected List<string> existingEmails = new List<string>();

        /// <summary>
        /// This list and the next three act as per-row flags set by validateNewUsers. The cell
        /// templates show the matching message only when validatingSubmit is true and the row is in
        /// the list.
        /// </summary>
        protected List<User> firstNameInvalid = new List<User>();

        protected List<User> lastNameInvalid = new List<User>();

        protected List<User> tenantRoleInvalid = new List<User>();

        protected List<User> emailInvalid = new List<User>();

        /// <summary>
        /// Rows whose email matched an account in another tenant. Their name and active fields were
        /// copied from that account and are disabled in the grid.
        /// </summary>
        protected List<User> existingUsersNewTenant = new List<User>();

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the grid has
        /// rendered once. Every handler that calls Reload or RefreshDataAsync depends on that.
        /// </summary>
        protected RadzenDataGrid<User> grid0;

        protected IEnumerable<BusinessUnit> businessUnitOptions;

        protected IEnumerable<UserJobRole> jobRoleOptions;

        protected IEnumerable<Group> groupOptions;

        protected IEnumerable<UserRole?> appRoles;

        protected UserRole? appRolesValue;

        /// <summary>
        /// Invite choices are keyed by email text, not by row object, so a row's switch follows its
        /// current email value.
        /// </summary>
        protected List<string> emailInvites = new List<string>();

        /// <summary>
        /// Runs each time parameters are set, including when the cascaded currentUser changes. It
        /// resets the grid to one blank row, clears the invite and validation lists, then loads the
        /// four lookup lists for the selected tenant.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {

            if (currentUser != null)
            {
                // The seed row already carries one tenant assignment, marked active and accepted.
                // Submit later overwrites its tenant_id and user_accepted.
                newUsers = new List<User>
                {
                    new User
                    {
                        created = DateTime.UtcNow,
                        modified = DateTime.UtcNow,
                        created_by = currentUser.email,
                        modified_by = currentUser.email,
                        login = false,
                        UserTenantAssignments = new List<UserTenantAssignment>
                        {
                            new UserTenantAssignment
                            {
                                tenant_id = currentUser.selectedTenantId,
                                active = true,
                                user_accepted = true
                            }
                        }
                    }
                };

                Console.WriteLine($"TenantId {currentUser?.selectedTenantId }");
                emailInvites = new List<string>();
                existingEmails = new List<string>();
                firstNameInvalid = new List<User>();
                lastNameInvalid = new List<User>();
                tenantRoleInvalid = new List<User>();
                emailInvalid = new List<User>();
                // The OData filter embeds the numeric tenant id directly. Each result's Value is
                // turned into the enumerable that the dropdowns bind to.
                var businessUnitResult = await melletixService.GetBusinessUnits(filter: $@"tenant_id eq {currentUser.selectedTenantId}");
                businessUnitOptions = businessUnitResult.Value.AsODataEnumerable();

                var jobRoleResult = await melletixService.GetUserJobRoles(filter: $@"tenant_id eq {currentUser.selectedTenantId}");
                jobRoleOptions = jobRoleResult.Value.AsODataEnumerable();

                var groupsResults = await melletixService.GetGroups(filter: $@"tenant_id eq {currentUser.selectedTenantId}");
                groupOptions = groupsResults.Value.AsODataEnumerable();

                var appRolesResult = await melletixService.GetUserRoles(filter: $@"tenant_id eq {currentUser.selectedTenantId}");
                appRoles = appRolesResult.Value.AsODataEnumerable();
            }
        }

        /// <summary>
        /// Closes the dialog with a null result, discarding every unsaved row.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }
        protected async Task Submit(MouseEventArgs args)
        {
            // If any row fails validation, no row is saved.
            var valid = await validateNewUsers();
            if (valid)
            {
                submittingData = true;

                // The loop iterates a snapshot because it removes rows from newUsers. Removing
                // while enumerating the live list would throw InvalidOperationException.
                foreach (var user in newUsers.ToList())
                {
                    try
                    {
                        // Tenant id is re-read at save time, falling back to 0 when currentUser is
                        // null. user_accepted is false for rows getting an invite and true
                        // otherwise; for example, an email in emailInvites is saved with
                        // user_accepted false.
                        user.UserTenantAssignments.First().tenant_id = currentUser?.selectedTenantId ?? 0;
                        user.UserTenantAssignments.First().user_accepted = !emailInvites.Contains(user.email);
                        // user.id is read after this upsert to link the invite code to the saved
                        // user.
                        await melletixService.UpsertUser(user);

                        if (emailInvites.Contains(user.email))
                        {
                            // Generate random 6-digit code
                            var code = RandomNumberGenerator.GetInt32(100000, 1000000);
                            // GetInt32 excludes its upper bound, so the code ranges from 100000 to
                            // 999999 and always has six digits. The invite is sent before the code
                            // is stored. If CreateInviteCode throws, the invite has already gone
                            // out and the row stays in the grid.
                            await AutomationService.flow_inviteUser(user, code.ToString(), currentUser.selectedTenantName);
                            await melletixService.CreateInviteCode(new InviteCode
                            {
                                date_created = DateTime.UtcNow,
                                invite_code = code.ToString(),
                                tenant_id = currentUser.selectedTenantId,
                                user_id = user.id
                            });
                        }
                        // A row is removed only after every step for it succeeded.
                        newUsers.Remove(user);
                    }
                    catch (Exception e)
                    {
                        // A failure on one row is logged and shown with that row's email, and the
                        // loop moves on to the next row.
                        Console.WriteLine(e.Message);
                        NotificationService.Notify(NotificationSeverity.Error, "Error", $"{user.email} was not saved: {e.Message}");
                        continue;
                    }
                }

                // The overlay comes off and the grid shows only the rows that failed. For example,
                // if one of three rows throws, one row remains and the dialog stays open; it
                // closes only when all rows saved.
                submittingData = false;
                await grid0.RefreshDataAsync();

                if (!newUsers.Any())
                {
                    DialogService.Close(null);
                }
            }
        }
        /// <summary>
        /// Each group uid is parsed with new Guid, which throws FormatException on a malformed
        /// string. The method returns the id of the first business unit, in businessUnitOptions
        /// order, whose associated_azure_id is among those Guids, or null if none match. A missing
        /// associated_azure_id is compared as Guid.Empty.
        /// </summary>
        protected async Task<int?> FindFirstBusinessUnit(UserCustom user)
        {
            var groupGuids = user.groups.Select(x => new Guid(x.uid)).ToList();
            foreach (var item in businessUnitOptions)
            {
                if (groupGuids.Contains(item.associated_azure_id ?? default(Guid)))
                {
                    return item.id;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same Guid matching against groupOptions to build one assignment per matching
        /// group, stamped with the current user's email. Unlike groupDropdownChanged, it leaves
        /// user_id unset.
        /// </summary>
        protected async Task<List<UserGroupAssignment>> CreateUserGroups(UserCustom u)
        {
            List<UserGroupAssignment> userGroupAssignments = new List<UserGroupAssignment>();
            var guids = u.groups.Select(x => new Guid(x.uid)).ToList();

            foreach (var g in groupOptions)
            {
                if (guids.Contains(g.associated_azure_id ?? default(Guid)))
                {
                    UserGroupAssignment assignment = new UserGroupAssignment()
                    {
                        created = DateTime.UtcNow,
                        modified = DateTime.UtcNow,
                        created_by = currentUser.email,
                        modified_by = currentUser.email,
                        group_id = g.id,
                        Group = g
                    };
                    userGroupAssignments.Add(assignment);
                }
            }
            return userGroupAssignments;
        }
        /// <summary>
        /// Appends a blank row shaped like the seed row. The grid is refreshed because it binds to
        /// the list instance and does not see the append on its own.
        /// </summary>
        protected async Task addNewUser(MouseEventArgs args)
        {
            var u = new User
            {
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = currentUser.email,
                modified_by = currentUser.email,
                login = false,
                UserTenantAssignments = new List<UserTenantAssignment>
                {
                    new UserTenantAssignment
                    {
                        tenant_id = currentUser.selectedTenantId,
                        active = true,
                        user_accepted = true
                    }
                }
            };


            newUsers.Add(u);
            await grid0.RefreshDataAsync();
        }

        protected async Task removeUser(MouseEventArgs args, User user)
        {
            newUsers.Remove(user);
            await grid0.RefreshDataAsync();
        }
        /// <summary>
        /// Toggles this row's email in emailInvites. List.Remove removes only the first matching
        /// string.
        /// </summary>
        protected async Task addEmailInvite(bool sendInvite, User user)
        {
            if (sendInvite)
            {
                emailInvites.Add(user.email);
            }
            else
            {
                emailInvites.Remove(user.email);
            }
        }

        /// <summary>
        /// Except adds only emails not yet listed and also drops duplicates among rows. For
        /// example, rows a, b, b with emailInvites [a] add just b. Switching off clears every
        /// invite.
        /// </summary>
        protected async Task addEmailInviteAll(bool sendInvite)
        {
            if (sendInvite)
            {
                emailInvites.AddRange(newUsers.Select(x => x.email).Except(emailInvites).ToList());
            }
            else
            {
                emailInvites.Clear();
            }
        }

        /// <summary>
        /// Nothing here sets it back to false, so after the first Save attempt the messages and
        /// highlights stay active.
        /// </summary>
        protected bool validatingSubmit = false;
        /// <summary>
        /// Checks every row and returns false if any rule fails.
        /// </summary>
        protected async Task<bool> validateNewUsers()
        {
            validatingSubmit = true;
            // This reload makes the grid re-render with validatingSubmit true, so
            // validationDisplay highlights cells. The lists it reads at this point still hold the
            // previous run's results.
            await grid0.Reload();
            var valid = true;
            foreach (var user in newUsers)
            {
                // An email taken in this tenant fails the row without using an invalid list. Its
                // message comes from existingEmails directly, whatever the value of
                // validatingSubmit.
                if (existingEmails.Contains(user.email))
                {
                    valid = false;
                }

                if (!Regex.IsMatch(user.email ?? String.Empty, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    emailInvalid.Add(user);
                    valid = false;
                }
                else
                {
                    emailInvalid.Remove(user);
                }

                // A name that is null, empty or only whitespace is invalid.
                if (user.first_name == null || user.first_name.Trim().Length == 0)
                {
                    firstNameInvalid.Add(user);
                    valid = false;
                }
                else
                {
                    firstNameInvalid.Remove(user);
                }

                if (user.last_name == null || user.last_name.Trim().Length == 0)
                {
                    lastNameInvalid.Add(user);
                    valid = false;
                }
                else
                {
                    lastNameInvalid.Remove(user);
                }

                // A missing first assignment, a null role or a role equal to 0 all count as no
                // role chosen.
                var tenantRole = user.UserTenantAssignments.FirstOrDefault()?.tenant_role;
                if (tenantRole == null || user.UserTenantAssignments.FirstOrDefault().tenant_role == 0)
                {
                    tenantRoleInvalid.Add(user);
                    valid = false;
                }
                else
                {
                    tenantRoleInvalid.Remove(user);
                }
            }

            // The second reload shows the messages from the lists just updated. It runs only when
            // validation failed, because on success Submit redraws the grid itself.
            if (!valid)
            {
                await grid0.Reload();
            }

            return valid;
        }

        /// <summary>
        /// CellRender callback, run for each cell while the grid renders. It matches columns by
        /// their Title text, so a column renamed in BuildRenderTree loses its highlight. It
        /// recomputes the email, name and role rules itself instead of reading the invalid lists,
        /// and adds a highlight border style to failing cells. A taken email is not highlighted.
        /// </summary>
        protected async void validationDisplay(DataGridCellRenderEventArgs<User> args)
        {
            if (validatingSubmit)
            {
                if (args.Column.Title=="Email")
                {
                    if (!Regex.IsMatch(args.Data.email ?? String.Empty, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                    {
                        args.Attributes.Add("style", "border: 2px solid #ef4a4aa6; border-radius: 22px;");
                    }
                }

                if (args.Column.Title == "First Name")
                {
                    if (args.Data.first_name == null || args.Data.first_name.Trim().Length == 0)
                    {
                        args.Attributes.Add("style", "border: 2px solid #ef4a4aa6; border-radius: 22px;");
                    }
                }

                if (args.Column.Title == "Last Name")
                {
                    if (args.Data.last_name == null || args.Data.last_name.Trim().Length == 0)
                    {
                        args.Attributes.Add("style", "border: 2px solid #ef4a4aa6; border-radius: 22px;");
                    }
                }

                if (args.Column.Title == "Tenant Role")
                {
                    if (args.Data.UserTenantAssignments.FirstOrDefault()?.tenant_role == null || args.Data.UserTenantAssignments.FirstOrDefault().tenant_role == 0)
                    {
                        args.Attributes.Add("style", "border: 2px solid #ef4a4aa6; border-radius: 22px;");
                    }
                }
            }
        }

        /// <summary>
        /// Runs when an email box's value is committed.
        /// </summary>
        protected async Task checkIfUserExists(User user)
        {
            // If the row was earlier linked to another tenant's account, the link is dropped by
            // resetting id to 0 before the new lookup. The copied names and active flag stay on
            // the row.
            if (existingUsersNewTenant.Remove(user))
            {
                user.id = 0;
            }
            // Single quotes are doubled so the email stays one OData string literal; for example,
            // O'Neil becomes 'O''Neil'. The tenant assignments are expanded so membership can be
            // checked below. Only the first match is used.
            var userResult = await melletixService.GetUsers(filter: $@"email eq '{user.email?.Replace("'", "''")}'", null, expand: "UserTenantAssignments");
            if (userResult.Value.Any())
            {
                var existingUser = userResult?.Value.FirstOrDefault();
                // If the account already belongs to the current tenant, its email blocks
                // submission. Otherwise the row takes the account's id, names and active flag, and
                // is locked.
                if (existingUser?.UserTenantAssignments?.Select(x => x.tenant_id).Contains(currentUser.selectedTenantId) ?? false)
                {
                    existingEmails.Add(user.email);
                }
                else
                {
                    user.id = existingUser.id;
                    user.first_name = existingUser.first_name;
                    user.last_name = existingUser.last_name;
                    user.active = existingUser.active;
                    existingUsersNewTenant.Add(user);
                    existingEmails.Remove(user.email);
                    // The reload lets the grid disable the name and active editors now that the
                    // row is in existingUsersNewTenant.
                    await grid0.Reload();
                }
            }
            else
            {
                // With no matching account, any earlier "already exists" flag for this email is
                // cleared.
                existingEmails.Remove(user.email);
            }
        }

        /// <summary>
        /// Writes the role into the row's first tenant assignment. Rows from the seed and from
        /// addNewUser always have exactly one.
        /// </summary>
        protected async Task tenantRolesChanged(UserTenantAssignment.Role role, User user)
        {
            user.UserTenantAssignments.First().tenant_role = role;
        }

        /// <summary>
        /// Replaces the row's whole group list with fresh assignments for the current selection.
        /// Each assignment carries its Group object, so the dropdown's Value, built from those
        /// Group objects, shows them as selected. user_id is the row's id: 0 for a new row, or the
        /// matched account's id.
        /// </summary>
        protected async Task groupDropdownChanged(User u, IEnumerable<Group> groups)
        {
            List<UserGroupAssignment> userGroupAssignments = new List<UserGroupAssignment>();
            foreach (var g in groups)
            {      
                UserGroupAssignment assignment = new UserGroupAssignment()
                {
                    created = DateTime.UtcNow,
                    modified = DateTime.UtcNow,
                    created_by = currentUser.email,
                    modified_by = currentUser.email,
                    group_id = g.id,
                    Group = g,
                    user_id = u.id,
                    User = u
                };
                userGroupAssignments.Add(assignment);
            }

            u.UserGroupAssignments = userGroupAssignments;
        }

        /// <summary>
        /// Builds the render tree by hand. Blazor compares renders by the sequence numbers, so each
        /// number must stay fixed at its place in the code. Reusing or reordering them can make
        /// diffing match the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add User")));
            builder.CloseComponent();

            // Submit sets the flag before its awaits, so renders between the saves show this
            // overlay.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(saving => saving.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenDataGrid<User>>(17);
                // The grid binds to the newUsers instance itself, which is why handlers that
                // change the list call RefreshDataAsync or Reload.
                content.AddComponentParameter(18, "Data", newUsers);
                content.AddComponentParameter(19, "Visible", currentUser != null);
                // Hooks validationDisplay into every cell render.
                content.AddComponentParameter(20, "CellRender", new Action<DataGridCellRenderEventArgs<User>>(validationDisplay));
                content.AddAttribute(21, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<User>>(22);
                    columns.AddComponentParameter(23, "Title", "");
                    columns.AddComponentParameter(24, "Width", "60px");
                    columns.AddAttribute(25, "HeaderTemplate", (RenderFragment)(header =>
                    {
                        header.OpenComponent<RadzenButton>(26);
                        header.AddComponentParameter(27, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, addNewUser));
                        header.AddComponentParameter(28, "Icon", "add");
                        header.CloseComponent();
                    }));
                    columns.AddAttribute(29, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenButton>(30);
                        // Each row's delete button captures that row object.
                        cell.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => removeUser(args, x)));
                        cell.AddComponentParameter(32, "Icon", "delete");
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(34);
                    columns.AddComponentParameter(35, "Title", "First Name");
                    columns.AddComponentParameter(36, "Property", "first_name");
                    columns.AddComponentParameter(37, "Width", "140px");
                    columns.AddAttribute(38, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenTextBox>(39);
                        cell.AddComponentParameter(40, "Style", "width:100%; font-size:9pt;");
                        // Locked for rows copied from an account in another tenant.
                        cell.AddComponentParameter(41, "Disabled", existingUsersNewTenant.Contains(x));
                        cell.AddComponentParameter(42, "Value", x.first_name);
                        cell.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => x.first_name = value));
                        cell.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => x.first_name));
                        cell.CloseComponent();
                        cell.OpenComponent<RadzenText>(46);
                        cell.AddComponentParameter(47, "Text", "Please enter a first name.");
                        cell.AddComponentParameter(48, "Visible", validatingSubmit && firstNameInvalid.Contains(x));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(50);
                    columns.AddComponentParameter(51, "Title", "Last Name");
                    columns.AddComponentParameter(52, "Property", "last_name");
                    columns.AddComponentParameter(53, "Width", "140px");
                    columns.AddAttribute(54, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenTextBox>(55);
                        cell.AddComponentParameter(56, "Style", "width:100%; font-size:9pt;");
                        cell.AddComponentParameter(57, "Disabled", existingUsersNewTenant.Contains(x));
                        cell.AddComponentParameter(58, "Value", x.last_name);
                        cell.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, value => x.last_name = value));
                        cell.AddComponentParameter(60, "ValueExpression", (Expression<Func<string>>)(() => x.last_name));
                        cell.CloseComponent();
                        cell.OpenComponent<RadzenText>(62);
                        cell.AddComponentParameter(63, "Text", "Please enter a last name.");
                        cell.AddComponentParameter(64, "Visible", validatingSubmit && lastNameInvalid.Contains(x));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(66);
                    columns.AddComponentParameter(67, "Title", "Email");
                    columns.AddComponentParameter(68, "Property", "email");
                    columns.AddComponentParameter(69, "Width", "200px");
                    columns.AddAttribute(70, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenTextBox>(71);
                        cell.AddComponentParameter(72, "Style", "width:100%; font-size:9pt;");
                        cell.AddComponentParameter(73, "Name", "email");
                        // Committing the email starts the account lookup for this row.
                        cell.AddComponentParameter(74, "Change", EventCallback.Factory.Create<string>(this, args => checkIfUserExists(x)));
                        cell.AddComponentParameter(75, "Value", x.email);
                        cell.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, value => x.email = value));
                        cell.AddComponentParameter(77, "ValueExpression", (Expression<Func<string>>)(() => x.email));
                        cell.CloseComponent();
                        cell.OpenComponent<RadzenText>(79);
                        cell.AddComponentParameter(80, "Text", "Account with email already exists in this tenant.");
                        // Unlike the other messages, this one does not wait for validatingSubmit.
                        cell.AddComponentParameter(81, "Visible", existingEmails.Contains(x.email));
                        cell.CloseComponent();
                        cell.OpenComponent<RadzenText>(83);
                        cell.AddComponentParameter(84, "Text", "Please enter a valid email.");
                        cell.AddComponentParameter(85, "Visible", validatingSubmit && emailInvalid.Contains(x));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(87);
                    columns.AddComponentParameter(88, "Title", "Business Unit");
                    columns.AddComponentParameter(89, "Property", "busuines_unit_id");
                    columns.AddComponentParameter(90, "Width", "140px");
                    columns.AddAttribute(91, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenDropDown<int?>>(92);
                        cell.AddComponentParameter(93, "Style", "width: 100%; font-size:9pt;");
                        cell.AddComponentParameter(94, "Data", businessUnitOptions);
                        cell.AddComponentParameter(95, "TextProperty", "name");
                        cell.AddComponentParameter(96, "ValueProperty", "id");
                        cell.AddComponentParameter(97, "Value", x.business_unit_id);
                        cell.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => x.business_unit_id = value));
                        cell.AddComponentParameter(99, "ValueExpression", (Expression<Func<int?>>)(() => x.business_unit_id));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(101);
                    columns.AddComponentParameter(102, "Title", "Job Role");
                    columns.AddComponentParameter(103, "Property", "job_role_id");
                    columns.AddComponentParameter(104, "Width", "140px");
                    columns.AddAttribute(105, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenDropDown<int?>>(106);
                        cell.AddComponentParameter(107, "Style", "width: 100%; font-size:9pt;");
                        cell.AddComponentParameter(108, "Data", jobRoleOptions);
                        cell.AddComponentParameter(109, "TextProperty", "name");
                        cell.AddComponentParameter(110, "ValueProperty", "id");
                        cell.AddComponentParameter(111, "value", x.job_role_id);
                        cell.AddComponentParameter(112, "valueChanged", EventCallback.Factory.Create<int?>(this, value => x.job_role_id = value));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(114);
                    columns.AddComponentParameter(115, "Title", "Groups");
                    columns.AddComponentParameter(116, "Width", "200px");
                    columns.AddAttribute(117, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenDropDown<IEnumerable<Group>>>(118);
                        cell.AddComponentParameter(119, "Style", "width:100%;font-size:9pt;");
                        cell.AddComponentParameter(120, "Data", groupOptions);
                        cell.AddComponentParameter(121, "TextProperty", "name");
                        cell.AddComponentParameter(122, "Change", EventCallback.Factory.Create<object>(this, args => groupDropdownChanged(x, args as IEnumerable<Group>)));
                        // The selected items are the Group objects on the row's assignments, the
                        // same objects from groupOptions that groupDropdownChanged stores.
                        cell.AddComponentParameter(123, "Value", x.UserGroupAssignments?.Select(y => y?.Group));
                        cell.AddComponentParameter(124, "Multiple", true);
                        cell.AddComponentParameter(125, "AllowFiltering", true);
                        cell.AddComponentParameter(126, "AllowClear", true);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(128);
                    columns.AddComponentParameter(129, "Title", "Tenant Role");
                    columns.AddComponentParameter(130, "Width", "140px");
                    columns.AddAttribute(131, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenDropDown<UserTenantAssignment.Role>>(132);
                        // The choices are every value of the Role enum. If it defines a member
                        // equal to 0, choosing it still fails validation.
                        cell.AddComponentParameter(133, "Data", Enum.GetValues(typeof(UserTenantAssignment.Role)).Cast<UserTenantAssignment.Role>());
                        cell.AddComponentParameter(134, "Placeholder", "Choose User Tenant Roles");
                        cell.AddComponentParameter(135, "style", "display: block; width: 100%");
                        // First() requires the row to have a tenant assignment.
                        cell.AddComponentParameter(136, "Value", x.UserTenantAssignments.First().tenant_role);
                        cell.AddComponentParameter(137, "Name", "app_role_id");
                        // The dropdown reports its value as object, which is cast back to Role.
                        cell.AddComponentParameter(138, "Change", EventCallback.Factory.Create<object>(this, args => tenantRolesChanged((UserTenantAssignment.Role)args, x)));
                        cell.AddAttribute(139, "Template", (RenderFragment<object>)(role => item =>
                        {
                            // Each item is labeled with the enum member's name.
                            item.AddContent(140, Enum.GetName(typeof(UserTenantAssignment.Role), role));
                        }));
                        cell.CloseComponent();
                        cell.OpenComponent<RadzenText>(142);
                        cell.AddComponentParameter(143, "Text", "Please assign a tenant role.");
                        cell.AddComponentParameter(144, "Visible", validatingSubmit && tenantRoleInvalid.Contains(x));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(146);
                    columns.AddComponentParameter(147, "Title", "Active");
                    columns.AddComponentParameter(148, "Property", "active");
                    columns.AddComponentParameter(149, "Width", "60px");
                    columns.AddAttribute(150, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenSwitch>(151);
                        cell.AddComponentParameter(152, "Disabled", existingUsersNewTenant.Contains(x));
                        cell.AddComponentParameter(153, "Value", x.active);
                        cell.AddComponentParameter(154, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => x.active = value));
                        cell.AddComponentParameter(155, "ValueExpression", (Expression<Func<bool>>)(() => x.active));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<User>>(157);
                    columns.AddComponentParameter(158, "Title", "Send Invite?");
                    columns.AddComponentParameter(159, "Width", "90px");
                    columns.AddAttribute(160, "HeaderTemplate", (RenderFragment)(header =>
                    {
                        header.OpenComponent<RadzenText>(161);
                        header.AddComponentParameter(162, "Text", "Send Invite?");
                        header.CloseComponent();
                        header.OpenComponent<RadzenSwitch>(164);
                        // This switch has no bound Value. It only adds or clears every invite
                        // through addEmailInviteAll.
                        header.AddComponentParameter(165, "Change", EventCallback.Factory.Create<bool>(this, addEmailInviteAll));
                        header.CloseComponent();
                    }));
                    columns.AddAttribute(166, "Template", (RenderFragment<User>)(x => cell =>
                    {
                        cell.OpenComponent<RadzenSwitch>(167);
                        // The switch shows on when emailInvites contains the row's current email.
                        cell.AddComponentParameter(168, "Value", emailInvites.Contains(x.email));
                        cell.AddComponentParameter(169, "Change", EventCallback.Factory.Create<bool>(this, args => addEmailInvite(args, x)));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                // Stores the rendered grid in grid0 for the handlers.
                content.AddComponentReferenceCapture(170, reference => grid0 = (RadzenDataGrid<User>)reference);
                content.CloseComponent();

                content.OpenComponent<RadzenStack>(172);
                content.AddComponentParameter(173, "Orientation", Orientation.Horizontal);
                content.AddComponentParameter(174, "AlignItems", AlignItems.Center);
                content.AddComponentParameter(175, "JustifyContent", JustifyContent.End);
                content.AddComponentParameter(176, "Gap", "0.5rem");
                content.AddAttribute(177, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(178);
                    buttons.AddComponentParameter(179, "ButtonStyle", ButtonStyle.Primary);
                    buttons.AddComponentParameter(180, "ButtonType", ButtonType.Submit);
                    buttons.AddComponentParameter(181, "Icon", "save");
                    buttons.AddComponentParameter(182, "Text", "Save");
                    buttons.AddComponentParameter(183, "Variant", Variant.Flat);
                    // Save runs Submit, which validates before saving anything.
                    buttons.AddComponentParameter(184, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    buttons.CloseComponent();
                    buttons.OpenComponent<RadzenButton>(186);
                    buttons.AddComponentParameter(187, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(188, "Text", "Cancel");
                    buttons.AddComponentParameter(189, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(190, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
