/*
 * Shows the certificate for one course completion to an authorized user at /certificate, with the
 * completion id read from the query string. On initialization it loads the completion along with
 * its user, course and file link, and only when a file link exists does it ask the service for a
 * URL to the certificate by the file's internal name. The hand-written render tree then depends on
 * that state: it draws nothing until the completion is loaded, an iframe once a URL is held, and a
 * skeleton placeholder row otherwise.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using RestSharp.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using MELLETIX.Client;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/certificate")]
    public class Certificate : ComponentBase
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
        /// <summary>
        /// Bound from the query string, so /certificate?coursecompletionid=5 gives 5; an absent
        /// value leaves the int default of 0.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int coursecompletionid {get; set;}

        public CourseCompletion courseCompletion {get;set;}

        string sasLink;

    
        protected override async Task OnInitializedAsync()
        {
            courseCompletion = await melletixService.GetCourseCompletionById("User,Course,FileLink", coursecompletionid);
            // The null-conditional check covers both a missing completion and one without a file
            // link, leaving sasLink null in either case.
            if(courseCompletion?.FileLink != null)
            {
                sasLink = await melletixService.GetCertificate(courseCompletion.FileLink.filename_internal);
            }            
        }

        protected async System.Threading.Tasks.Task CancelButtonClick(MouseEventArgs args)
        {
            // Closes the current dialog without returning a result.
            DialogService.Close(null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (courseCompletion == null)
            {
                // Rendering nothing keeps the page empty until the completion has loaded.
                return;
            }

            if (sasLink != null)
            {
                // Sequence numbers are fixed constants so Blazor's diffing can match each element
                // between renders; they must stay unique within this method.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "width:100%; height:80vh");
                builder.OpenElement(2, "iframe");
                builder.AddAttribute(3, "width", "100%");
                builder.AddAttribute(4, "height", "100%");
                builder.AddAttribute(5, "style");
                builder.AddAttribute(6, "src", sasLink);
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Reached when the completion loaded but no certificate URL was obtained.
            builder.OpenComponent<RadzenRow>(7);
            builder.AddComponentParameter(8, "Style", "height:60%; ");
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(10);
                row.AddComponentParameter(11, "Size", 12);
                row.AddComponentParameter(12, "ChildContent", (RenderFragment)(column =>
                {
                    column.AddMarkupContent(13, "<div class=\"skeleton\"></div>");
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

    }
}
