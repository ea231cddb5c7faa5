/*
 * Renders the remote authenticator view for the action taken from the route, and once a render
 * after the first shows a failed login, sends the user back to the root page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MELLETIX.Client.Pages;
[Route("/authentication/{action}")]
public class Authentication : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RemoteAuthenticatorView>(0);
        builder.AddComponentParameter(1, "Action", Action);
        builder.CloseComponent();
    }

    [Parameter]
    public string Action { get; set; }

    protected override void OnAfterRender(bool firstRender)
    {
        // The first render is skipped, so the view has rendered once before navigation; any other
        // action stays here.
        if (!firstRender && Action == "login-failed")
        {
            Navigation.NavigateTo("/", false, false);
        }
    }

    [Inject]
    private NavigationManager Navigation { get; set; }
}
