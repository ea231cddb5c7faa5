/*
 * Boots the WebAssembly client: mounts App and HeadOutlet, adds Radzen components, the app's
 * scoped services and OIDC sign-in bound from the AzureAdB2C section, then runs the host.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Radzen;
using MELLETIX.Client;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddRadzenComponents();
builder.Services.AddHttpClient("MELLETIX.Server", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress))
    .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>();
// Components that ask for a plain HttpClient get the named one, whose handler attaches the
// signed-in user's access token to requests under the base address.
builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("MELLETIX.Server"));
builder.Services.AddScoped<melletixService>();
builder.Services.AddScoped<MSGraphService>();
builder.Services.AddScoped<GlobalsService>();
builder.Services.AddScoped<FlowService>();
builder.Services.AddScoped<AutomationService>();
builder.Services.AddOidcAuthentication(options => builder.Configuration.Bind("AzureAdB2C", options.ProviderOptions));

await builder.Build().RunAsync();
