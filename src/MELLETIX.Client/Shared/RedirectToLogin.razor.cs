/*
 * Redirects to authentication/login as soon as it initializes, using NavigateToLogin so the login
 * request travels in navigation state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace MELLETIX.Client.Shared
{
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        NavigationManager Navigation { get; set; }
        protected override void OnInitialized()
        {
            Navigation.NavigateToLogin("authentication/login");
        }


    }
}
