/*
 * Code-behind for an authorized page that lists the selected tenant's quizzes in a Radzen data
 * grid, with search, paging, an inactive toggle and export. The grid calls Grid0LoadData, which
 * builds an OData filter from the user's selected tenant, the search text, the grid's own column
 * filter and the showInactive flag. It stores the page of rows and the total count in fields the
 * markup binds to. Row actions come from a split-button menu or a context menu that share the same
 * string codes, and they open dialogs or toggle a quiz's active flag, usually followed by a grid
 * reload that re-queries the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class Quizzes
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

        /// <summary>
        /// Holds the current page of rows. Grid0LoadData replaces it, along with count.
        /// </summary>
        protected IEnumerable<MELLETIX.Server.Models.melletix.Quiz> quizzes;
        /// <summary>
        /// Grid reference set by the markup. It is null until the grid renders, which
        /// OnParametersSetAsync checks before choosing how to load.
        /// </summary>
        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.Quiz> grid0;
        protected bool dataLoaded { get; set; } = false;

        /// <summary>
        /// Search text is escaped through ODataLiteral and used in a contains filter on name. The
        /// initial empty string matches every name.
        /// </summary>
        protected string search = "";
        /// <summary>
        /// When false, the query adds "active eq true", so quizzes marked inactive by delete are
        /// hidden.
        /// </summary>
        protected bool showInactive { get; set; }
        protected int count;

        /// <summary>
        /// Supplies selectedTenantId for every query. Loading does nothing while this is null.
        /// </summary>
        [CascadingParameter] public User currentUser { get; set; }

        protected async System.Threading.Tasks.Task Search(ChangeEventArgs args)
        {
            // Interpolation turns a null value into an empty string, which clears the search.
            search = $"{args.Value}";

            // Moving to the first page before reloading makes a new search start at page one, not
            // at a page the smaller result may not have.
            await grid0.GoToPage(0);

            await grid0.Reload();
        }

        /// <summary>
        /// Runs whenever parameters are set, for example when currentUser cascades in. dataLoaded
        /// stays false while the load is in progress.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null && grid0 != null)
            {
                dataLoaded = false;

                await grid0.Reload();

                dataLoaded = true;
            }
            else if (currentUser != null)
            {
                dataLoaded = false;

                // Before the grid has rendered its Reload cannot be used, so the first page is
                // loaded directly: 10 rows, skipping none.
                await Grid0LoadData(new Radzen.LoadDataArgs
                {
                    Top = 10,
                    Skip = 0
                });

                dataLoaded = true;
            }
        }

        protected async System.Threading.Tasks.Task Grid0LoadData(Radzen.LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    var searchLiteral = melletixService.ODataLiteral(search);
                    // An empty grid filter becomes "true". For tenant 5, search "alg" and
                    // showInactive false, the filter is "(tenant_id eq 5) and
                    // (contains(name,"alg")) and true and tenant_id eq 5 and active eq true". A
                    // total count is requested only when both Top and Skip are set.
                    var result = await melletixService.GetQuizzes(filter: $@"(tenant_id eq {currentUser.selectedTenantId}) and (contains(name,""{searchLiteral}"")) and {(string.IsNullOrEmpty(args.Filter) ? "true" : args.Filter)} and tenant_id eq {currentUser.selectedTenantId} and {(showInactive ? "true" : "active eq true")}", orderby: $"{args.OrderBy}", expand: "Tenant, Course", top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null);
                    quizzes = result.Value.AsODataEnumerable();
                    count = result.Count;
                }
                catch (System.Exception ex)
                {
                    // On any failure the user sees a notification, and quizzes and count keep
                    // their previous values.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Quizzes" });
                }
            }
        }

        protected async System.Threading.Tasks.Task AddButtonClick(MouseEventArgs args)
        {
            // The grid reloads after the dialog closes, whatever the dialog returned.
            await DialogService.OpenAsync<AddEditQuiz>("New Quiz", new Dictionary<string, object> { { "delayTransaction", false }
                    }, new DialogOptions { Width = globals.dialogueWidth });

            await grid0.Reload();
        }

        protected async System.Threading.Tasks.Task EditRow(Radzen.DataGridRowMouseEventArgs<MELLETIX.Server.Models.melletix.Quiz> args)
        {
            await DialogService.OpenAsync<AddEditQuiz>("Edit Quiz", new Dictionary<string, object> { { "quizid", args.Data.id } }, new DialogOptions { Width = globals.dialogueWidth });

            await grid0.Reload();
        }
        protected async System.Threading.Tasks.Task GridDeleteButtonClick(MELLETIX.Server.Models.melletix.Quiz item)
        {
            try
            {
                // Confirm can yield null when the dialog is dismissed. Comparing with true treats
                // that as a cancel.
                if (await DialogService.Confirm("Are you sure you want to delete this quiz?") == true)
                {
                    // Delete is a soft delete: the row's active flag is cleared and the whole quiz
                    // is sent to UpdateQuiz. The grid reloads only when the update returns a
                    // non-null result.
                    item.active = false;
                    if (await melletixService.UpdateQuiz(id: item.id, quiz: item) != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to delete Quiz" });
            }
        }
        protected async System.Threading.Tasks.Task GridRestoreButtonClick(MELLETIX.Server.Models.melletix.Quiz item)
        {
            try
            {
                if (await DialogService.Confirm("Are you sure you want to restore this quiz?") == true)
                {
                    // Restore mirrors delete, setting the active flag back to true through the
                    // same update call.
                    item.active = true;
                    if (await melletixService.UpdateQuiz(id: item.id, quiz: item) != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to restore Quiz" });
            }
        }

        protected async Task openQuizAttempt(MELLETIX.Server.Models.melletix.Quiz item)
        {
            // Opens the attempt dialog for this quiz. This method does not reload the grid itself.
            await DialogService.OpenAsync<QuizAttempt>("quiz-attempt", new Dictionary<string, object> { { "quizid", item.id } }, new DialogOptions { Width = globals.dialogueWidth });
        }

        protected async System.Threading.Tasks.Task ExportClick(RadzenSplitButtonItem args)
        {
            HttpResponseMessage response = new HttpResponseMessage();
            string filename = "export";
            // "csv" chooses the CSV export. A null argument or "xlsx" falls through to the Excel
            // export below.
            if (args?.Value == "csv")
            {
                // The export filter combines only the tenant and the grid's column filter. Select
                // lists each visible column that has a property, and renames nested paths:
                // "Course.name" becomes "Course.name as Coursename".
                response = await melletixService.ExportQuizzesToCSV(new Query
                {
                    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
                    OrderBy = $"{grid0.Query.OrderBy}",
                    Expand = "Tenant, Course",
                    Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
                }, "Statuses");

                filename = "Quizzes.csv";
            }

            if (args == null || args.Value == "xlsx")
            {
                response = await melletixService.ExportQuizzesToExcel(new Query
                {
                    Filter = $@"(tenant_id eq {currentUser.selectedTenantId}) and {(string.IsNullOrEmpty(grid0.Query.Filter) ? "true" : grid0.Query.Filter)}",
                    OrderBy = $"{grid0.Query.OrderBy}",
                    Expand = "Tenant, Course",
                    Select = string.Join(",", grid0.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
                }, "Statuses");

                filename = "Quizzes.xlsx";
            }

            // The response stream is wrapped in a stream reference and handed to the JavaScript
            // function downloadFileFromStream, which receives the chosen file name.
            if (response.IsSuccessStatusCode)
            {
                var streamRef = new DotNetStreamReference(await response.Content.ReadAsStreamAsync());
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", $"{filename}", streamRef);
            }
        }

        /// <summary>
        /// Codes: 0 edit, 1 attempt, 2 delete, 3 restore, 4 responses. Any other code runs no
        /// action, but the grid still reloads afterwards.
        /// </summary>
        protected async Task gridRowMenuSelect(RadzenSplitButtonItem item, Quiz quiz)
        {
            switch (item.Value)
            {
                case "0":
                    await DialogService.OpenAsync<AddEditQuiz>("Edit Quiz", new Dictionary<string, object> { { "quizid", quiz.id } }, new DialogOptions { Width = globals.dialogueWidth });
                    break;
                case "1":
                    await openQuizAttempt(quiz);
                    break;
                case "2":
                    await GridDeleteButtonClick(quiz);
                    break;
                case "3":
                    await GridRestoreButtonClick(quiz);
                    break;
                    case "4":
                    await DialogService.OpenAsync<QuizResponses>("Quiz Responses", new Dictionary<string, object> { { "quizid", quiz.id } }, new DialogOptions { Width = globals.dialogueWidth });
                    break;
            }

            await grid0.Reload();
        }
        protected async Task ShowContextMenuWithItems(MouseEventArgs args, MELLETIX.Server.Models.melletix.Quiz quiz)
        {
            // Offers edit, responses and attempt. It then adds Restore for an inactive quiz or
            // Delete for an active one, so only the applicable soft-delete action appears.
            ContextMenuService.Open(args, new List<ContextMenuItem>()
            {
                new ContextMenuItem(){ Text = "Edit Quiz", Value = "0", Icon = "edit" }, new ContextMenuItem(){ Text = "View Responses", Value = "4", Icon = "find_in_page" }, new ContextMenuItem(){ Text = "Attempt Quiz", Value = "1", Icon = "quiz" }, !quiz.active ? new ContextMenuItem() { Text = "Restore", Value = "3", Icon = "restore_from_trash" } :
                            new ContextMenuItem() { Text = "Delete", Value = "2", Icon = "delete" }
            }, async (e) => await OnContextMenuItemClick(e, quiz));
        }

        protected async Task OnContextMenuItemClick(MenuItemEventArgs args, MELLETIX.Server.Models.melletix.Quiz quiz)
        {
            // Value is an object, so a non-string value is ignored. The codes match
            // gridRowMenuSelect, but this handler does not reload the grid after edit or
            // responses.
            if (args.Value is string selectedValue)
            {
                switch (selectedValue)
                {
                    case "0":
                        await DialogService.OpenAsync<AddEditQuiz>("Edit Quiz", new Dictionary<string, object> { { "quizid", quiz.id } }, new DialogOptions { Width = globals.dialogueWidth });
                        break;
                    case "1":
                        await openQuizAttempt(quiz);
                        break;
                    case "2":
                        await GridDeleteButtonClick(quiz);
                        break;
                    case "3":
                        await GridRestoreButtonClick(quiz);
                        break;
                    case "4":
                     await DialogService.OpenAsync<QuizResponses>("Quiz Responses", new Dictionary<string, object> { { "quizid", quiz.id } }, new DialogOptions { Width = globals.dialogueWidth });
                    
                        break;                }
            }
        }
    }
}
