extern alias client;
using Bunit;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Radzen;
using client::MELLETIX.Client;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

// A bUnit context that renders the client's pages with the services Program.cs registers,
// the data service talking to the test server as the given user.
public class PageContext : BunitContext
{
    static PageContext()
    {
        // Applies to every WaitFor in every context, because pages wait on real requests to the
        // test server.
        DefaultWaitTimeout = TimeSpan.FromSeconds(15);
    }

    public PageContext(MelletixFactory factory, string email, IDictionary<string, string> settings = null)
    {
        // Loose mode answers JS calls that were not set up with defaults instead of throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
        // The service and the raw client are both built for the same address, so a page acts as
        // one user whichever it uses.
        Services.AddSingleton(factory.ServiceFor(email));
        Services.AddSingleton(factory.ClientFor(email));
        Services.AddSingleton<MSGraphService>();
        Services.AddSingleton<AutomationService>();
        Services.AddSingleton<GlobalsService>();
        Services.AddSingleton<FlowService>();
        // The token's value is the address, which the Bearer fallback in TestAuthHandler reads
        // back.
        Services.AddSingleton<IAccessTokenProvider>(new TokenProvider(email));
        Services.AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
        Services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        // Sources added later win, so settings override the keys of the copied
        // client.appsettings.json.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "client.appsettings.json")).AddInMemoryCollection(settings).Build());
    }

    // clicks the element the page shows now, again after a re-render of the page's own loads
    public static void Click<T>(IRenderedComponent<T> page, string selector, Func<AngleSharp.Dom.IElement, bool> which) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Single inside the wait retries until exactly one element matches. More than one keeps
        // failing until the timeout.
        page.WaitForAssertion(() => page.FindAll(selector).Single(which).Click());
    }

    // double-clicks a grid row, as Click does
    public static void DoubleClick<T>(IRenderedComponent<T> page, string text) where T : Microsoft.AspNetCore.Components.IComponent
    {
        page.WaitForAssertion(() => page.FindAll("tr.rz-data-row").Single(r => r.TextContent.Contains(text)).QuerySelector("td").DoubleClick());
    }

    // reads what a job leaves outside the page (database, stand-ins) until it is done, without blocking the renderer
    public static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        // At most 100 reads 100 ms apart, about ten seconds plus read time, then a
        // TimeoutException.
        for (var i = 0; i < 100; i++)
        {
            var result = await read();
            if (done(result))
            {
                return result;
            }
            await Task.Delay(100);
        }
        throw new TimeoutException();
    }

    // the signed-in user's access token, which the test server reads as their e-mail
    private class TokenProvider(string email) : IAccessTokenProvider
    {
        /// <summary>
        /// Expires at DateTimeOffset.MaxValue, so the token never counts as stale.
        /// </summary>
        public ValueTask<AccessTokenResult> RequestAccessToken() => ValueTask.FromResult(new AccessTokenResult(AccessTokenResultStatus.Success, new AccessToken { Value = email, Expires = DateTimeOffset.MaxValue }, null, null));

        public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) => RequestAccessToken();
    }

    // renders a page as the layout does: with the signed-in user cascaded
    public IRenderedComponent<T> RenderFor<T>(User currentUser, Action<ComponentParameterCollectionBuilder<T>> parameters = null) where T : Microsoft.AspNetCore.Components.IComponent
    {
        return Render<T>(builder =>
        {
            // Cascaded by type, so any User cascading parameter of the page receives it.
            builder.AddCascadingValue(currentUser);
            parameters?.Invoke(builder);
        });
    }
}
