/*
 * Renders an AuthorizeView. Signed-in users see a profile menu with a greeting, a Gravatar keyed
 * on the identity name, a Profile item and a Log Out item; anyone else sees a link to
 * authentication/login.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Radzen.Blazor;

namespace MELLETIX.Client.Shared
{
    public class Logout : ComponentBase
    {
        [Inject]
        NavigationManager Navigation { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<RadzenProfileMenu>(2);
                authorized.AddAttribute(3, "Template", (RenderFragment)(template =>
                {
                    template.OpenComponent<RadzenText>(4);
                    // A null identity name produces "Hello, !", since concatenation treats null as
                    // empty.
                    template.AddComponentParameter(5, "Text", "Hello, " + context.User.Identity?.Name + "!");
                    template.CloseComponent();
                    template.OpenComponent<RadzenGravatar>(6);
                    template.AddComponentParameter(7, "Email", context.User.Identity?.Name);
                    template.CloseComponent();
                }));
                authorized.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<RadzenProfileMenuItem>(9);
                    items.AddComponentParameter(10, "Text", "Profile");
                    items.CloseComponent();
                    items.OpenComponent<RadzenProfileMenuItem>(11);
                    items.AddComponentParameter(12, "Text", "Log Out");
                    // Log Out uses the item's Path to go to the relative Logout route rather than
                    // a click handler.
                    items.AddComponentParameter(13, "Path", "Logout");
                    items.CloseComponent();
                }));
                authorized.CloseComponent();
            }));
            // Anonymous branch: a static markup link to the login path.
            builder.AddAttribute(14, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.AddMarkupContent(15, "<a href=\"authentication/login\">Log in</a>");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Navigates to the logout path through NavigateToLogout, which records in history state
        /// that a logout was requested, so the authentication page goes ahead with sign-out.
        /// </summary>
        public void BeginLogOut()
        {            
            Navigation.NavigateToLogout("authentication/logout");
        }
        public void ViewProfile()
        {
        }
    }


}
