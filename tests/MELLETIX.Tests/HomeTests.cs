/*
 * Checks that the home page shows a join prompt to a signed-in user with no tenant. After a tenant
 * is created for that user and the page is rendered again, it shows the due-courses count instead.
 */
extern alias client;
using Bunit;


namespace MELLETIX.Tests;

public class HomeTests : IClassFixture<MelletixFactory>
{
    private readonly MelletixFactory factory;

    public HomeTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task HomeOffersToJoinATenantUntilTheUserHasOne()
    {
        var service = factory.ServiceFor("home@example.com");
        var user = await Seed.User(service, "home@example.com", "Homer");
        using var context = new PageContext(factory, "home@example.com");

        // Seed.SignedIn is called for each render, so each page gets the user as stored at that
        // moment: here, before the tenant exists.
        var withoutTenant = context.RenderFor<client::MELLETIX.Client.Pages.Index>(await Seed.SignedIn(service, "home@example.com"));
        withoutTenant.WaitForAssertion(() => Assert.Contains("Get started by joining", withoutTenant.Markup));
        Assert.Contains("Welcome, Homer!", withoutTenant.Markup);

        await Seed.Tenant(service, user, "Home Co");
        var withTenant = context.RenderFor<client::MELLETIX.Client.Pages.Index>(await Seed.SignedIn(service, "home@example.com"));
        withTenant.WaitForAssertion(() => Assert.Contains("Courses Due (0)", withTenant.Markup));
        Assert.DoesNotContain("Get started by joining", withTenant.Markup);
    }
}
