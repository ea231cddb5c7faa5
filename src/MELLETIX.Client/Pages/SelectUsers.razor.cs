/*
 * A dialog for picking users and groups from the current user's selected tenant. The grid calls
 * Grid0LoadData to fill one paged list that shows users first and then groups, filtered by the
 * search text. Row select and deselect events build up itemsSelected. Save closes the dialog with
 * that list, and Cancel closes it with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

using MELLETIX.Server.Models.melletix;
namespace MELLETIX.Client.Pages
{
    public partial class SelectUsers : ComponentBase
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

        protected IEnumerable<MELLETIX.Server.Models.melletix.User> users;
        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groups;
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

        /// <summary>
        /// The grid goes back to page 0 before reloading, so that the new search text is not
        /// applied at the previous skip offset.
        /// </summary>
        protected async System.Threading.Tasks.Task Search(ChangeEventArgs args)
        {
            search = $"{args.Value}";

            await grid0.GoToPage(0);

            await grid0.Reload();
        }
        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            try
            {

                    // The search text is escaped once and then used in both the user query and the
                    // group query, so both lists are filtered by the same text.
                    var searchLiteral = melletixService.ODataLiteral(search);
                    var resultUser = await melletixService.GetUserTenantAssignments(filter: $@"tenant_id eq {currentUser.selectedTenantId} and (contains(User/first_name,""{searchLiteral}"") or contains(User/last_name,""{searchLiteral}"") or contains(User/email,""{searchLiteral}""))", orderby: args.OrderBy ?? "", expand: "Tenant,User($expand=UserJobRole,BusinessUnit,UserGroupAssignments,UserGroupAssignments($expand=Group))", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                    // Each tenant assignment is turned into its User, so the rows hold users and
                    // not assignments.
                    users = resultUser.Value.AsODataEnumerable().Select(x => x.User);

                // The group page takes up where the users end. Example: with a page size of 10, a
                // skip of 20 and 25 users in total, the user query returns 5 rows. The group query
                // then gets top 10-5=5 and skip max(0,20-25)=0. With a skip of 30, users return 0
                // rows and groups get top 10 and skip 5. The grid's own column filter
                // (args.Filter) is applied only to groups.
                var resultGroup = await melletixService.GetGroups(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(created_by,""{searchLiteral}"") or contains(modified_by,""{searchLiteral}"") or contains(name,""{searchLiteral}"") or contains(notes,""{searchLiteral}"")) and {( string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and tenant_id eq {currentUser.selectedTenantId}", orderby: args.OrderBy ?? "", expand: "UserGroupAssignments,UserGroupAssignments($expand=User)", top: args.Top - users.Count(), skip: Math.Max(0, (args.Skip ?? 0) - resultUser.Count), count:args.Top!=null && args.Skip!=null);
                groups = resultGroup.Value.AsODataEnumerable();

                usersgroups = new List<UserGroupWrapper>();
                usersgroups.AddRange(users.Select(x => new UserGroupWrapper { user = x, type = "user" }));
                usersgroups.AddRange(groups.Select(x => new UserGroupWrapper { group = x, type = "group" }));
                // The pager total is the user total plus the group total, which matches the
                // combined list.
                count = resultUser.Count + resultGroup.Count;

            }
            catch (Exception)
            {

                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Unable to load Courses" });
            }
        }
        protected List<UserGroupWrapper> usersgroups;
        protected Radzen.Blazor.RadzenDataGrid<UserGroupWrapper> grid0;
        protected int count;

        /// <summary>
        /// This collects rows as the grid raises selection events. Save hands it back to whoever
        /// opened the dialog.
        /// </summary>
        protected List<UserGroupWrapper> itemsSelected = new List<UserGroupWrapper>();
        protected async Task rowSelected(UserGroupWrapper row)
        {

            itemsSelected.Add(row);


        }
        protected async Task rowDeselected(UserGroupWrapper row)
        {

            // Remove takes out only the first entry that matches the row.
            itemsSelected.Remove(row);

        }
        protected string search = "";
        protected async System.Threading.Tasks.Task SaveButtonClick(MouseEventArgs args)
        {


            // The caller gets the selected wrappers as the dialog result. Each wrapper's type
            // field tells a user from a group.
            DialogService.Close(itemsSelected);
        }
        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            // A null result lets the caller tell a cancel apart from a save with nothing selected.
            DialogService.Close(null);
        }
    }

}
