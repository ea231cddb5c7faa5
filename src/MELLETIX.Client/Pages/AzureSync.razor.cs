/*
 * Blazor page that loads the local groups through melletixService when it initializes. If the
 * query string carries an authorization code, it also posts that code to the server's
 * MSGraph/GetGroups endpoint to fetch groups in the same Group model. The sync button sends the
 * browser to an OAuth 2.0 authorize endpoint built from configuration, with the redirect pointing
 * back to this page, so the returned code binds to the code parameter on the next load. The render
 * tree is built by hand: a page title, a heading row and a row holding the sync button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Radzen;
using Radzen.Blazor;

using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Server.Models;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using System.IO;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// This route path must match the azure-sync path used in the redirect_uri of both the
    /// authorize URL and the server post.
    /// </summary>
    [Route("/azure-sync")]
    public class AzureSync : ComponentBase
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

        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groups;

        protected RadzenDataGrid<MELLETIX.Server.Models.melletix.Group> grid0;

        [CascadingParameter]
        protected MELLETIX.Server.Models.ApplicationUser user { get; set; }

        protected int count;

        /// <summary>
        /// Bound from the code query parameter that the authorize endpoint appends when it
        /// redirects back with response_mode=query; it is null on a plain visit.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public string code { get; set; }

        [Inject]
        public IConfiguration configuration { get; set; }

        [Inject]
        protected HttpClient http { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                List<MELLETIX.Server.Models.melletix.Group> azureGroups;
                var result = await melletixService.GetGroups();
                groups = result.Value.AsODataEnumerable();
                // Only a redirect back from the authorize step carries a code, so the server call
                // is skipped otherwise.
                if(code != null)
                {
                    // The code goes as the JSON body, and the redirect_uri passed must be the same
                    // one SyncButtonClick sends, since the server receives it with the code.
                    var groupsResponse = await http.PostAsJsonAsync($"MSGraph/GetGroups?redirect_uri={NavigationManager.BaseUri}azure-sync", code);
                    // The response stream is deserialized into the same Group model used for local
                    // groups.
                    azureGroups = JsonSerializer.Deserialize<List<MELLETIX.Server.Models.melletix.Group>>(await groupsResponse.Content.ReadAsStreamAsync());
                }
            }
            catch (System.Exception)
            {
                // A failure in the local fetch, the post or the deserialization all lead to this
                // one notification, and groups stays null if the first call failed.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = $"Error",
                    Detail = $"Unable to load Groups"
                });
            }
        }
        protected async System.Threading.Tasks.Task SyncButtonClick(MouseEventArgs args)
        {
            // The scope values are space-separated and encoded as %20. With response_mode=query,
            // the code comes back in the query string and binds to the code property.
            NavigationManager.NavigateTo($"{configuration["MSGraph:Authority"]}/oauth2/v2.0/authorize?client_id={configuration["MSGraph:ClientId"]}&scope=user.readbasic.all%20groupmember.read.all&response_type=code&redirect_uri={NavigationManager.BaseUri}azure-sync&response_mode=query");

            await OnInitializedAsync();

        }

        /// <summary>
        /// Sequence numbers are tied to source positions so the renderer can match frames between
        /// renders; they must stay unique and increasing within each builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Azure Sync")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<RadzenRow>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(6);
                row.AddAttribute(7, "Size", 12);
                row.AddAttribute(8, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(9);
                    column.AddAttribute(10, "Text", "AzureSync");
                    column.AddAttribute(11, "TextStyle", TextStyle.H3);
                    column.AddAttribute(12, "TagName", TagName.H1);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n");
            builder.OpenComponent<RadzenRow>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(16);
                row.AddAttribute(17, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenButton>(18);
                    column.AddAttribute(19, "Text", "Sync from Azure");
                    // Creating the callback with this as receiver makes the component re-render
                    // after SyncButtonClick completes.
                    column.AddAttribute(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SyncButtonClick));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected string search = "";
    }
}
