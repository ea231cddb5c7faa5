/*
 * Loads one file link by its id when the component starts and resolves a download URL for it, then
 * exposes the record, that URL and a loaded flag to the markup. The URL comes from one of two
 * service calls, chosen by whether the record belongs to a course assignment. Selecting a link
 * fetches a fresh URL the same way and asks a JavaScript function to download the file under its
 * display name.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/file-link-view")]
    public partial class FileLinkView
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
        public int? courseid { get; set; }

        [Parameter]
        public int? assignmentid { get; set; }

        [Parameter]
        public int? completionid { get; set; }

        [Parameter]
        public int filelinkid { get; set; }
        protected MELLETIX.Server.Models.melletix.FileLink filelink;
        protected string saslink;

        protected bool dataLoaded { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // filelinkid is a non-nullable int, so if the caller passes no value the lookup is
            // made with 0.
            var result = await melletixService.GetFileLinkById(id: filelinkid);

            if (result != null)
            {
                filelink = result;
                var blobLink = await GetBlobLink(result);
                // saslink stays null when either the record or its URL comes back null, and the
                // markup has to cope with that.
                if (blobLink != null)
                {
                    saslink = blobLink;                    
                } 
            }

            // This is set after both awaits and on every path, so the view stops waiting even when
            // no record was found.
            dataLoaded = true;
        }

        protected async Task fileLinkSelected(FileLink fileLink)
        {
            if (fileLink == null) { return; }
            // A new URL is requested on each selection rather than reusing saslink.
            var url = await GetBlobLink(fileLink);
            await JSRuntime.InvokeVoidAsync("triggerFileDownload", fileLink.filename_display, url);
             
        }

        // assignment attachments live in the course-assignment container, course files and certificates in the course one
        protected Task<string> GetBlobLink(FileLink fileLink)
        {
            // The service's task is returned without being awaited, so any failure surfaces in the
            // caller's await.
            return fileLink.course_assignment_id != null ? melletixService.GetBlobLinkCourseAssignmentData(fileLink.filename_internal) : melletixService.GetBlobLinkCourseData(fileLink.filename_internal);
        }
    }
}
