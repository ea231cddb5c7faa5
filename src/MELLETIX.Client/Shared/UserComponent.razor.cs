/*
 * Resolves the signed-in user's record. On initialization it awaits the cascaded authentication
 * state, reads name, surname and email from the claims into an ApplicationUser, and queries
 * melletixService for users with that email, keeping the first result in currentUser.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using MELLETIX.Server.Models;
using System.Linq;
using Radzen.Blazor;
using System.Text.Json;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Web;
using MELLETIX.Server.Models.melletix;
using System.Security.Claims;
namespace MELLETIX.Client.Shared
{
    public class UserComponent : ComponentBase
    {
        [Inject]
        public melletixService melletixService { get; set; }
        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationState { get; set; }
        [Parameter]
        public Server.Models.melletix.User currentUser { get; set; }
        protected override async Task OnInitializedAsync()
        {
            await BuildUser();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
        }
        public async Task BuildUser()
        {
            var authState = await AuthenticationState;


            if (authState != null)
            {
                ApplicationUser user = new ApplicationUser
                {
                    Name = authState.User.Claims.Where(x => x.Type == "name").FirstOrDefault()?.Value ?? "",
                    Surname = authState.User.Claims.Where(x => x.Type == "family_name").FirstOrDefault()?.Value ?? "",
                    Email = authState.User.Claims.Where(x => (x.Type == "emails" || x.Type == "email")).FirstOrDefault()?.Value ?? ""

                };
                // The email passes through the service's ODataLiteral before it is embedded in the
                // filter string.
                var safeEmail = melletixService.ODataLiteral(user.Email);
                var response = await melletixService.GetUsers(filter: $"email eq \"{safeEmail}\"");
                // currentUser stays null when no user matches the email.
                currentUser = response.Value.FirstOrDefault();


            }
        }
    }
}
