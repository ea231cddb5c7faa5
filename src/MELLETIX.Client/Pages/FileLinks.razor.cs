/*
 * Lists the file links attached to a course, a course assignment or a course completion, chosen by
 * ids from the query string, and opens a dialog for one link when it is picked. Loading starts in
 * OnParametersSetAsync, which calls Grid0LoadData directly before the data list exists and reloads
 * the list afterwards. Grid0LoadData fetches the parent record with its FileLinks expanded and
 * keeps the collection and its size in fields. Search stores the typed text, returns to the first
 * page and reloads. A selected link opens FileLinkView in a dialog, keyed by the link's id.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/file-links")]
    public partial class FileLinks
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

        /// <summary>
        /// For example, /file-links?courseid=5 sets courseid to 5 and leaves the other two ids
        /// null.
        /// </summary>
        [Parameter, SupplyParameterFromQuery]
        public int? courseid { get; set; }

        [Parameter, SupplyParameterFromQuery]
        public int? assignmentid { get; set; }

        [Parameter, SupplyParameterFromQuery]
        public int? completionid { get; set; }

        protected IEnumerable<FileLink> filelinks;

        protected RadzenDataList<FileLink> _filelist;
        protected int count;

        protected string search = "";

        protected bool dataLoaded { get; set; }

        protected async Task Search(ChangeEventArgs args)
        {
            // Interpolation turns a null value into an empty string, so search is never null.
            search = $"{args.Value}";

            // Going back to page 0 first keeps a shorter result set from opening on a page past
            // its end.
            await _filelist.GoToPage(0);

            await _filelist.Reload();
        }
        protected override async Task OnParametersSetAsync()
        {
            // currentUser is cascaded and may still be null here, and then nothing loads until a
            // later parameter set supplies it. _filelist stays null until the list has rendered
            // and its reference is captured, so the first load has to call Grid0LoadData directly.
            if (currentUser != null && _filelist != null)
            {
                dataLoaded = false;
                await _filelist.Reload();
                dataLoaded = true;
            }
            else if (currentUser != null)
            {
                dataLoaded = false;
                await Grid0LoadData(new LoadDataArgs()
                {
                    Top = 10,
                    Skip = 0,
                    
                });
                dataLoaded = true;
            }

        }

        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            if (currentUser != null)
            {
                try
                {

                    // These lifted comparisons are false for null, zero or negative ids, and the
                    // first positive id wins. For example, with courseid=3 and assignmentid=7 the
                    // links of course 3 are shown. If no id is positive, filelinks and count keep
                    // their previous values.
                    if (courseid > 0)
                    {
                        var result = await melletixService.GetCourseById(
                            expand: "FileLinks",
                            id: (int)courseid);
                        // A null result or null FileLinks makes this line or Count() throw, and
                        // the catch below handles it.
                        filelinks = result.FileLinks;
                        count = filelinks.Count();
                    }
                    else if (assignmentid > 0)
                    {
                        var result = await melletixService.GetCourseAssignmentById(
                            expand: "FileLinks",
                            id: (int)assignmentid
                            );
                        filelinks = result.FileLinks;
                        count = filelinks.Count();
                    }
                    else if (completionid > 0)
                    {
                        var result = await melletixService.GetCourseCompletionById(
                            expand: "FileLinks",
                            id: (int)completionid);
                        filelinks = result.FileLinks;
                        count = filelinks.Count();
                    }
                    
                   
                }
                catch (Exception)
                {
                    // Any exception from the three branches ends here as an error notification,
                    // and filelinks keeps whatever it held before.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Categories" });
                }
            }
        }

        protected async Task fileLinkSelected(FileLink fileLink)
        {
            if (fileLink == null) { return; }

            // The key "filelinkid" must match FileLinkView's parameter name. A null display name
            // becomes an empty dialog title.
            await DialogService.OpenAsync<FileLinkView>(fileLink.filename_display ?? "", new Dictionary<string, object> { { "filelinkid", fileLink.id } }, new DialogOptions { Width = globals.dialogueWidth });

        }
    }
}
