/*
 * Header widget that fills a full-width row whose content depends on authentication state through
 * AuthorizeView. Signed-in users get a profile menu headed by a greeting and a Gravatar image,
 * both taken from the identity name, with items for editing the profile, logging out and moving to
 * the tenant join page. Anonymous users get a plain link to authentication/login. Each menu item
 * is wrapped in a div whose onclick calls one of the three navigation methods below.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;
using System.Threading.Tasks;

namespace MELLETIX.Client.Shared
{
    public class LoginDisplay : ComponentBase
    {
        [Inject]
        NavigationManager Navigation { get; set; }

        [Inject]
        IConfiguration Configuration { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "Style", "width:100%;");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<AuthorizeView>(3);
                row.AddAttribute(4, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                {
                    authorized.OpenComponent<RadzenColumn>(5);
                    authorized.AddComponentParameter(6, "Size", 12);
                    authorized.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenProfileMenu>(8);
                        column.AddComponentParameter(9, "Style", "width:100%;");
                        column.AddAttribute(10, "Template", (RenderFragment)(template =>
                        {
                            template.OpenElement(11, "div");
                            template.AddAttribute(12, "style", "display:inline-flex; justify-content:right; align-items:center; width:100%");
                            template.OpenComponent<RadzenText>(13);
                            template.AddComponentParameter(14, "style", "padding-right: 1rem; margin:0px;");
                            // If the identity has no name the text is still built, giving "Hello,
                            // !", because string concatenation treats null as empty.
                            template.AddComponentParameter(15, "Text", "Hello, " + context.User.Identity?.Name + "!");
                            template.CloseComponent();
                            template.OpenComponent<RadzenGravatar>(16);
                            // The identity name is passed as the Gravatar email, so the avatar is
                            // looked up by whatever value the name holds.
                            template.AddComponentParameter(17, "Email", context.User.Identity?.Name);
                            template.CloseComponent();
                            template.CloseElement();
                        }));
                        column.AddAttribute(18, "ChildContent", (RenderFragment)(items =>
                        {
                            // The click handler sits on the surrounding div rather than on the
                            // menu item, so a click on the item bubbles up to it.
                            items.OpenElement(19, "div");
                            items.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewProfile));
                            items.OpenComponent<RadzenProfileMenuItem>(21);
                            items.AddComponentParameter(22, "Text", "Profile");
                            items.CloseComponent();
                            items.CloseElement();

                            items.OpenElement(23, "div");
                            items.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginLogOut));
                            items.OpenComponent<RadzenProfileMenuItem>(25);
                            items.AddComponentParameter(26, "Text", "Log Out");
                            items.CloseComponent();
                            items.CloseElement();

                            items.OpenElement(27, "div");
                            items.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewTenant));
                            items.OpenComponent<RadzenProfileMenuItem>(29);
                            items.AddComponentParameter(30, "Text", "Join or Create New Tenant");
                            items.CloseComponent();
                            items.CloseElement();
                        }));
                        column.CloseComponent();
                    }));
                    authorized.CloseComponent();
                }));
                row.AddAttribute(31, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    notAuthorized.OpenComponent<RadzenColumn>(32);
                    notAuthorized.AddComponentParameter(33, "Size", 12);
                    notAuthorized.AddAttribute(34, "ChildContent", (RenderFragment)(column =>
                    {
                        column.AddMarkupContent(35, "<a href=\"authentication/login\">Log in</a>");
                    }));
                    notAuthorized.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// NavigateToLogout, from the WebAssembly authentication library, goes to the logout path
        /// with history state marking the logout as requested, which the authentication page checks
        /// before it signs the user out.
        /// </summary>
        public async Task BeginLogOut(MouseEventArgs args)
        {
            Navigation.NavigateToLogout("authentication/logout");
        }
        public void ViewProfile()
        {
            // Sends the browser to the Azure AD B2C authorize endpoint of the configured authority
            // with the profile edit policy. It asks for an id token and an access token, forces a
            // fresh sign-in with prompt=login and returns to the app's BaseUri. If the
            // AzureAdB2C:Authority setting is missing, the null concatenates as empty and the
            // target becomes the relative path /oauth2/v2.0/authorize...
            Navigation.NavigateTo(Configuration["AzureAdB2C:Authority"] + "/oauth2/v2.0/authorize?p=B2C_1A_PROFILEEDIT&client_id=YOUR_CLIENT_ID&nonce=defaultNonce&redirect_uri=" + Navigation.BaseUri + "&scope=openid%20https%3A%2F%2Fsample-tenant.example%2FYOUR_API_APP_ID%2FAPI.Access&response_type=id_token%20token&prompt=login", false);
        }
		public void NewTenant()
		{
			// A relative path, resolved against the app's base URI; forceLoad false keeps it a
			// client-side route change.
			Navigation.NavigateTo("join-tenant", false);
		}
	}


}
