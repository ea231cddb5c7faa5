/*
 * Tests MainLayout and the sign-in components. RenderLayout signs a user in through bUnit's test
 * authorization with name, family_name and email claims. It renders the layout around a
 * placeholder or a given body, then waits until the layout has loaded its current user from the
 * server. Tests then drive the navigation menu, the tenant dropdown and dialogs, and check the
 * markup or the saved rows. One test calls the server's HTTP API directly to check that an
 * anonymous call is refused.
 */
extern alias client;
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MELLETIX.Server.Data;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Client.Shared;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

public class LayoutTests : IClassFixture<MelletixFactory>
{
    private readonly MelletixFactory factory;

    public LayoutTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    private IRenderedComponent<MainLayout> RenderLayout(PageContext context, string email, string name = "Lay", string familyName = "Out", Microsoft.AspNetCore.Components.RenderFragment body = null)
    {
        var authorization = context.AddAuthorization();
        authorization.SetAuthorized(name);
        authorization.SetClaims(new Claim("name", name), new Claim("family_name", familyName), new Claim("email", email));
        // The layout imports this JavaScript module; setting it up gives that import a module to
        // return in the test.
        context.JSInterop.SetupModule("../src/animate-logo.js");
        var layout = context.Render<MainLayout>(parameters => parameters.Add(p => p.Body, body ?? (b => b.AddMarkupContent(0, "<p>page</p>"))));
        // currentUser?.id is null until the layout has loaded the user, and null > 0 is false, so
        // this waits for a stored user with a real id.
        layout.WaitForState(() => layout.Instance.currentUser?.id > 0);
        return layout;
    }

    private static void ClickMenu(IRenderedComponent<MainLayout> layout, string text)
    {
        // Matches a menu item only by its exact text, so an item whose text merely contains the
        // word is not picked.
        PageContext.Click(layout, "li.rz-navigation-item", item => item.QuerySelector(".rz-navigation-item-text").TextContent == text);
    }

    [Fact]
    public async Task AnUnauthenticatedCallIsRefused()
    {
        // With no e-mail, no X-Test-Email header is sent, so TestAuthHandler returns no result and
        // the Test scheme's challenge answers 401.
        var response = await factory.ClientFor(null).GetAsync("odata/melletix/Users");

        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task FirstSignInCreatesTheUserFromTheClaimsAndTheSecondFindsIt()
    {
        using (var first = new PageContext(factory, "new.o'comer@example.com"))
        {
            var layout = RenderLayout(first, "new.o'comer@example.com", "New", "Comer");
            layout.WaitForAssertion(() => Assert.Contains("Feedback", layout.Markup));
            // an apostrophe in the address is taken as text by every lookup of the signed-in user
            await Task.Delay(300);
            Assert.False(first.Renderer.UnhandledException.IsCompleted);
        }
        // Lets the first sign-in's writes land before a second context looks the same user up.
        await Task.Delay(500);
        using (var second = new PageContext(factory, "new.o'comer@example.com"))
        {
            var layout = RenderLayout(second, "new.o'comer@example.com", "New", "Comer");
            layout.WaitForAssertion(() => Assert.Contains("Feedback", layout.Markup));
        }

        // Exactly one row for the address shows that the second sign-in found the first one's user
        // instead of creating another.
        var user = Assert.Single(factory.Saved(db => db.Users.Where(u => u.email == "new.o'comer@example.com").ToList()));
        Assert.Equal("New", user.first_name);
        Assert.Equal("Comer", user.last_name);
        Assert.Equal("new.o'comer@example.com", user.created_by);
    }

    [Fact]
    public async Task TheMenuFollowsTheRoleOfTheSelectedTenant()
    {
        var service = factory.ServiceFor("switcher@example.com");
        var user = await Seed.User(service, "switcher@example.com");
        await Seed.Tenant(service, user, "Admin Co");
        // The user holds two tenants: the first with Seed.Tenant's default role, which shows
        // "Course Management", and the second with the User role, which does not.
        await Seed.Tenant(service, user, "Learner Co", UserTenantAssignment.Role.User);
        using var context = new PageContext(factory, "switcher@example.com");
        var layout = RenderLayout(context, "switcher@example.com");
        layout.WaitForAssertion(() => Assert.Contains("Course Management", layout.Markup));

        // Switching the selected tenant in the dropdown rebuilds the menu for that tenant's role,
        // and switching back restores it.
        PageContext.Click(layout, ".rz-dropdown-item", i => i.TextContent.Contains("Learner Co"));

        layout.WaitForAssertion(() => Assert.DoesNotContain("Course Management", layout.Markup));
        Assert.Contains("Courses", layout.Markup);
        PageContext.Click(layout, ".rz-dropdown-item", i => i.TextContent.Contains("Admin Co"));
        layout.WaitForAssertion(() => Assert.Contains("Course Management", layout.Markup));
    }

    [Fact]
    public async Task FeedbackSavesASuggestionAndNeedsItsText()
    {
        var service = factory.ServiceFor("feedback@example.com");
        var user = await Seed.User(service, "feedback@example.com");
        var tenant = await Seed.Tenant(service, user, "Feedback Co");
        using var context = new PageContext(factory, "feedback@example.com");
        var layout = RenderLayout(context, "feedback@example.com");
        layout.WaitForAssertion(() => Assert.Contains("Feedback Co", layout.Markup));

        ClickMenu(layout, "Feedback");
        // An empty submit must be refused with "Suggestion Required" before any text is typed.
        layout.WaitForElement(".rz-dialog form").Submit();
        layout.WaitForAssertion(() => Assert.Contains("Suggestion Required", layout.Markup));
        layout.Find(".rz-dialog textarea").Change("More quizzes, please");
        layout.Find(".rz-dialog form").Submit();

        // The dialog closes only after a valid save. The row is then checked for its text and for
        // the tenant that was selected when it was sent.
        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll(".rz-dialog")));
        var saved = factory.Saved(db => db.Suggestions.Single(s => s.email == "feedback@example.com"));
        Assert.Equal("More quizzes, please", saved.comments);
        Assert.Equal(tenant.id, saved.tenant_id);
    }

    [Fact]
    public async Task PrivacyPolicyOpensTheTerms()
    {
        await Seed.User(factory.ServiceFor("reader@example.com"), "reader@example.com");
        using var context = new PageContext(factory, "reader@example.com");
        var layout = RenderLayout(context, "reader@example.com");

        ClickMenu(layout, "Privacy Policy");

        layout.WaitForAssertion(() => Assert.Contains("T.O.M.E. Terms of Use", layout.Find(".rz-dialog").TextContent));
    }

    [Fact]
    public void LogOutAndAProtectedPageGoToTheSignInEndpoints()
    {
        // No e-mail is given, so only bUnit's authorization state signs the user in; no server
        // call is needed here.
        using var context = new PageContext(factory, null);
        context.AddAuthorization().SetAuthorized("Leaver");
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        // Rendering RedirectToLogin navigates straight away; bUnit's navigation manager records
        // the target URI.
        context.Render<RedirectToLogin>();
        Assert.EndsWith("authentication/login", navigation.Uri);

        var display = context.Render<LoginDisplay>();
        Assert.Contains("Hello, Leaver!", display.Markup);
        // bUnit writes event handlers into the markup as blazor:onclick attributes. That attribute
        // is used here to pick the clickable "Log Out" div rather than any other div with the same
        // text.
        display.FindAll("div").First(d => d.TextContent == "Log Out" && d.GetAttribute("blazor:onclick") != null).Click();
        Assert.EndsWith("authentication/logout", navigation.Uri);
    }

    [Fact]
    public async Task APageOpenedByItsRouteStartsWithTheSignedInUser()
    {
        var service = factory.ServiceFor("cold@example.com");
        await Seed.Tenant(service, await Seed.User(service, "cold@example.com"), "Cold Co");
        using var context = new PageContext(factory, "cold@example.com");

        // Renders the page as the layout's body with no cascaded user from RenderFor, so the page
        // can only get the signed-in user from the layout.
        var layout = RenderLayout(context, "cold@example.com", body: b => { b.OpenComponent<AddEditCategory>(0); b.CloseComponent(); });

        layout.WaitForAssertion(() => Assert.Contains("Add Sub Category", layout.Markup));
    }
}
