/*
 * Shows a searchable, paged grid of quiz attempt scores for the signed-in user's selected tenant,
 * optionally narrowed to one quiz, and exports that data to CSV or Excel. Each load builds an
 * OData filter from the tenant, the quiz id and the search text, then stores the returned page and
 * total count. Typing a search resets the grid to its first page and reloads it. Export rebuilds
 * the tenant and quiz conditions, adds the grid's own filter, ordering and visible columns, and
 * streams the file to the browser through a JavaScript function.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen.Blazor;
using Radzen;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/quiz-responses")]
    public partial class QuizResponses
    {
        /// <summary>
        /// Rows of the page currently shown; replaced on each successful load.
        /// </summary>
        protected IEnumerable<MELLETIX.Server.Models.melletix.VQuizAttemptScore> quizAttemptsView;

        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.VQuizAttemptScore> attemptgrid;

        /// <summary>
        /// Total matching rows from the service, requested only when both Top and Skip are set.
        /// </summary>
        protected int attemptcount;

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

        protected bool dataLoaded { get; set; } = false;

        [Parameter]
        public int quizid { get; set; }

        [Parameter]
        public int? courseid { get; set; }

        /// <summary>
        /// The current user.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Raw search text; an empty value adds no text condition.
        /// </summary>
        protected string search = "";

        protected async Task Search(ChangeEventArgs args)
        {
            search = $"{args.Value}";

            // Returning to page 0 first makes the narrowed results start at their first page
            // rather than at the page the user was on.
            await attemptgrid.GoToPage(0);

            await attemptgrid.Reload();
        }

        protected override async Task OnParametersSetAsync()
        {
            // An existing grid is reloaded with its own paging and sorting; before the grid
            // exists, the first page of ten rows is fetched directly.
            if (currentUser != null && attemptgrid != null)
            {
                dataLoaded = false;

                await attemptgrid.Reload();

                dataLoaded= true;
            }
            else if (currentUser != null)
            {
                dataLoaded = false;

                await Grid0LoadData(new Radzen.LoadDataArgs { Top = 10, Skip = 0 });

                dataLoaded = true;
            }
        }


        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {
                    // The search text is passed through ODataLiteral before it is placed inside
                    // the quoted contains() arguments.
                    var searchLiteral = melletixService.ODataLiteral(search);
                    // Each optional condition collapses to true, e.g. tenant 5, quizid 0 and empty
                    // search give "tenant_id eq 5 and true and (true)", while quizid 7 and search
                    // abc give "tenant_id eq 5 and quiz_id eq 7 and (contains(quiz_name,"abc") or
                    // ...)".
                    var result = await melletixService.GetVQuizAttemptScores(filter: $@"tenant_id eq {currentUser.selectedTenantId} and {(quizid > 0 ? $"quiz_id eq {quizid}" : "true")} and ({(search != null && search != string.Empty ? $@"contains(quiz_name,""{searchLiteral}"") or contains(full_name,""{searchLiteral}"") or contains(course_name,""{searchLiteral}"")" : "true")})", orderby: $"{args.OrderBy}", expand: null, top: args.Top, skip: args.Skip, count: args.Top != null && args.Skip != null, select: null);
                    quizAttemptsView = result.Value.AsODataEnumerable();
                    attemptcount = result.Count;
                }
                catch (System.Exception)
                {
                    // On failure the previous rows and count are kept and only a notification is
                    // shown.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Quiz Attempts" });
                }
            }
        }

        /// <summary>
        /// Opens the quiz editor for the clicked row's id, then reloads the attempt grid so it
        /// shows any change.
        /// </summary>
        protected async Task EditRow(DataGridRowMouseEventArgs<MELLETIX.Server.Models.melletix.Quiz> args)
        {
            await DialogService.OpenAsync<AddEditQuiz>("Edit Quiz", new Dictionary<string, object>() { {"quizid", args.Data.id} }, new DialogOptions(){Width= globals.dialogueWidth});

            await attemptgrid.Reload();
        }

        protected async Task ExportClick(Radzen.Blazor.RadzenSplitButtonItem args)
        {
            var response = new HttpResponseMessage();
            string filename = "export";

            // CSV is chosen only by the value "csv"; a null item falls through to the Excel branch
            // below.
            if (args?.Value == "csv")
            {
                // Only visible columns with a property are exported, and a dotted path such as
                // "Quiz.name" becomes "Quiz.name as Quizname".
                response = await melletixService.ExportVQuizAttemptScoresToCSV(new Query
{
    Filter = $@"tenant_id eq {currentUser.selectedTenantId} and {(quizid > 0 ? $"quiz_id eq {quizid}" : "true")} and {(string.IsNullOrEmpty(attemptgrid.Query.Filter) ? "true" : attemptgrid.Query.Filter)}",
    OrderBy = $"{attemptgrid.Query.OrderBy}",
    Select = string.Join(",", attemptgrid.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
}, "Quizzes");

                filename = "Quizzes.csv";
            }

            if (args == null || args.Value == "xlsx")
            {
                response = await melletixService.ExportVQuizAttemptScoresToExcel(new Query
{
    Filter = $@"tenant_id eq {currentUser.selectedTenantId} and {(quizid > 0 ? $"quiz_id eq {quizid}" : "true")} and {(string.IsNullOrEmpty(attemptgrid.Query.Filter) ? "true" : attemptgrid.Query.Filter)}",
    OrderBy = $"{attemptgrid.Query.OrderBy}",
    Select = string.Join(",", attemptgrid.ColumnsCollection.Where(c => c.GetVisible() && !string.IsNullOrEmpty(c.Property)).Select(c => c.Property.Contains(".") ? c.Property + " as " + c.Property.Replace(".", "") : c.Property))
}, "Quizzes");

                filename = "Quizzes.xlsx";
            }

            if (response.IsSuccessStatusCode)
            {
                // The using declaration disposes the stream reference once the JavaScript download
                // call returns.
                using var streamRef = new DotNetStreamReference(await response.Content.ReadAsStreamAsync());
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", filename ?? "", streamRef);
            }
        }
    }
}
