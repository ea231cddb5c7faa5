/*
 * Runs the directory sign-in and the group and user sync flows in process. GraphFactory extends
 * MelletixFactory so that the app's "MSGraph" HttpClient sends its requests into a second
 * in-memory app, StandIn, which also serves the sign-in page. A test clicks a sync item on a page,
 * then ReturnFromSignIn disposes the rendered components, signs in at the address the page
 * navigated to, and navigates back to the returned address carrying a code. The page, or a direct
 * post to MSGraph/GetGroups, redeems the code, and GroupsOf reads the tenant's groups from
 * melletixContext to check the outcome.
 */
extern alias client;
extern alias stubs;
using System.Net;
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MELLETIX.Server.Data;
using client::MELLETIX.Client;
using client::MELLETIX.Client.Pages;

namespace MELLETIX.Tests;

// The server with its Microsoft identity platform and Graph calls going to the stand-in, run in process.
public class GraphFactory : MelletixFactory
{
    /// <summary>
    /// An in-memory host of the stubs Program, built with this factory and disposed in its Dispose.
    /// </summary>
    public readonly WebApplicationFactory<stubs::Program> StandIn = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        // ConfigureTestServices runs after the app's own registrations, so the MSGraph client's
        // primary handler becomes StandIn's TestServer handler and its requests never leave the
        // process.
        builder.ConfigureTestServices(services => services.AddHttpClient("MSGraph").ConfigurePrimaryHttpMessageHandler(() => StandIn.Server.CreateHandler()));
    }

    // signs in at the stand-in's authorize page as a person does; gives the address it sends the browser back to
    public async Task<string> SignIn(string authorizeUrl)
    {
        // Redirects are not followed, so the redirect after posting the login can be read from its
        // Location header.
        var browser = StandIn.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        Assert.Contains("Sign in to your account", await browser.GetStringAsync(authorizeUrl));
        // Every query parameter of the authorize address is posted back along with a login field,
        // so the sign-in sees the same client, scope and redirect it was opened with.
        var form = QueryHelpers.ParseQuery(new Uri(authorizeUrl).Query).ToDictionary(q => q.Key, q => q.Value.ToString());
        form["login"] = "adele.vance@contoso.example";
        return (await browser.PostAsync(authorizeUrl, new FormUrlEncodedContent(form))).Headers.Location.ToString();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        StandIn.Dispose();
    }
}

public class AzureSyncTests : IClassFixture<GraphFactory>
{
    private readonly GraphFactory factory;

    public AzureSyncTests(GraphFactory factory)
    {
        this.factory = factory;
    }

    private async Task<List<MELLETIX.Server.Models.melletix.Group>> GroupsOf(int tenantId)
    {
        // A new scope gives a new context, so the query sees what the app has saved rather than
        // entities cached by an earlier read.
        using var scope = factory.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<melletixContext>().Groups.Where(g => g.tenant_id == tenantId).OrderBy(g => g.name).ToListAsync();
    }

    // the browser leaves the app for the stand-in's sign-in page, and the sign-in sends it back with a code
    private async Task<string> ReturnFromSignIn(PageContext context)
    {
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        // The page has already navigated to the authorize address, and NavigationManager.Uri
        // supplies it once the components are disposed. The address the sign-in returns is then
        // navigated to.
        await context.DisposeComponentsAsync();
        var back = await factory.SignIn(navigation.Uri);
        navigation.NavigateTo(back);
        return back;
    }

    /// <summary>
    /// Pulls the code value out of the query string of the address the sign-in redirected to.
    /// </summary>
    private static string Code(string returnAddress) => QueryHelpers.ParseQuery(new Uri(returnAddress).Query)["code"];

    [Fact]
    public async Task SyncAzureGroupsBringsTheDirectorysGroupsIntoTheTenantsList()
    {
        var service = factory.ServiceFor("groupsync@example.com");
        var tenant = await Seed.Tenant(service, await Seed.User(service, "groupsync@example.com"), "Group Sync Co");
        using var context = new PageContext(factory, "groupsync@example.com");
        var user = await Seed.SignedIn(service, "groupsync@example.com");
        var page = context.RenderFor<Groups>(user);

        // Clicking the menu item sends the page to the authorize address, which ReturnFromSignIn
        // then follows.
        PageContext.Click(page, "li", item => item.TextContent.Trim() == "Sync Azure Groups");
        var back = await ReturnFromSignIn(context);

        Assert.StartsWith("http://localhost/groups?code=", back);
        // Rendering Groups again at the returned address lets the page redeem the code and list
        // the synced groups.
        var returned = context.RenderFor<Groups>(user);
        returned.WaitForAssertion(() => Assert.Contains("Health and Safety", returned.Markup));
        var groups = await GroupsOf(tenant.id);
        // GroupsOf sorts by name, so the third group's associated_azure_id can be compared against
        // a fixed id.
        Assert.Equal(["Engineering", "Health and Safety", "Sales"], groups.Select(g => g.name));
        Assert.Equal(Guid.Parse("0d6f1c2a-1111-4a5b-9c8d-000000000001"), groups[2].associated_azure_id);
    }

    [Fact]
    public async Task ASecondSyncUpdatesTheSameGroupsAndAnotherTenantGetsItsOwn()
    {
        var client = factory.ClientFor("resync@example.com");
        var service = factory.ServiceFor("resync@example.com");
        var tenant = await Seed.Tenant(service, await Seed.User(service, "resync@example.com"), "Resync Co");
        var other = factory.ServiceFor("othersync@example.com");
        var otherTenant = await Seed.Tenant(other, await Seed.User(other, "othersync@example.com"), "Other Sync Co");
        // Sync posts a code as the JSON body to the group sync endpoint. NewCode signs in at a
        // fixed authorize address and returns the fresh code from the redirect.
        async Task<HttpResponseMessage> Sync(HttpClient http, string code) => await http.PostAsJsonAsync("MSGraph/GetGroups?redirect_uri=http://localhost/groups", code);
        async Task<string> NewCode() => Code(await factory.SignIn("http://localhost/msidentity/organizations/oauth2/v2.0/authorize?client_id=9a1b2c3d-4e5f-4a6b-8c7d-0e1f2a3b4c5d&scope=groupmember.read.all&response_type=code&redirect_uri=http://localhost/groups"));

        var code = await NewCode();
        (await Sync(client, code)).EnsureSuccessStatusCode();
        var first = await GroupsOf(tenant.id);
        using (var scope = factory.Services.CreateScope())
        {
            // A group saved by the first sync is renamed locally. The second sync must bring back
            // the same ids and names, so existing groups are updated rather than duplicated.
            var db = scope.ServiceProvider.GetRequiredService<melletixContext>();
            (await db.Groups.FindAsync(first[0].id)).name = "Renamed here";
            await db.SaveChangesAsync();
        }
        // Posting a code already redeemed must give 400, while each fresh code succeeds, first for
        // this tenant and then for the other admin's.
        Assert.Equal(HttpStatusCode.BadRequest, (await Sync(client, code)).StatusCode);
        (await Sync(client, await NewCode())).EnsureSuccessStatusCode();
        (await Sync(factory.ClientFor("othersync@example.com"), await NewCode())).EnsureSuccessStatusCode();

        var second = await GroupsOf(tenant.id);
        Assert.Equal(first.Select(g => (g.id, g.name)), second.Select(g => (g.id, g.name)));
        // The other tenant's sync fills its own list with three groups, apart from the first
        // tenant's.
        Assert.Equal(3, (await GroupsOf(otherTenant.id)).Count);
    }

    [Fact]
    public async Task SyncAzureUsersComesBackToTheUsersPage()
    {
        var service = factory.ServiceFor("usersync@example.com");
        await Seed.Tenant(service, await Seed.User(service, "usersync@example.com"), "User Sync Co");
        using var context = new PageContext(factory, "usersync@example.com");
        var page = context.RenderFor<Users>(await Seed.SignedIn(service, "usersync@example.com"));

        PageContext.Click(page, "li", item => item.TextContent.Trim() == "Sync Azure Users (beta)");

        // Only the return address is checked: the sign-in must send the browser back to the Users
        // page with a code.
        Assert.StartsWith("http://localhost/Users?code=", await factory.SignIn(context.Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public async Task AzureSyncPageRunsTheSync()
    {
        var service = factory.ServiceFor("azuresync@example.com");
        var tenant = await Seed.Tenant(service, await Seed.User(service, "azuresync@example.com"), "Azure Sync Co");
        using var context = new PageContext(factory, "azuresync@example.com");
        // AzureSync is rendered with plain Render, with no user cascaded.
        var page = context.Render<AzureSync>();

        page.Find("button").Click();
        var back = await ReturnFromSignIn(context);
        context.Render<AzureSync>();

        Assert.StartsWith("http://localhost/azure-sync?code=", back);
        // The test doesn't await the sync the page starts after returning, so the tenant's groups
        // are polled up to 50 times, 100 ms apart (about five seconds), until three exist.
        for (var i = 0; i < 50 && (await GroupsOf(tenant.id)).Count < 3; i++)
        {
            await Task.Delay(100);
        }
        Assert.Equal(3, (await GroupsOf(tenant.id)).Count);
    }

    [Fact]
    public async Task MSGraphServiceReturnsTheDirectorysUsersWithTheirGroups()
    {
        // MSGraphService is built directly, with an empty configuration and a client from
        // ClientFor, outside any page.
        var graph = new MSGraphService(new TestNavigationManager(), factory.ClientFor("reader@example.com"), new ConfigurationBuilder().Build());

        var users = (await graph.GetAllUsersData()).ToList();
        var lee = await graph.GetCurrentUserData("7e2a9b10-bbbb-4c3d-8e5f-000000000002");

        // Users come back ordered by name, and the third has no groups. Looking up an id that
        // matches no one gives null rather than an error.
        Assert.Equal(["Adele Vance", "Lee Gu", "Megan Bowen"], users.Select(u => u.name));
        Assert.Equal("lee.gu@contoso.example", lee.email);
        Assert.Equal(["Engineering", "Health and Safety"], lee.groups.Select(g => g.name));
        Assert.Empty(users[2].groups);
        Assert.Null(await graph.GetCurrentUserData("nobody@contoso.example"));
        Assert.Contains("megan.bowen@contoso.example", await graph.GetExampleData());
    }
}
