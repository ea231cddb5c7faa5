/*
 * Exercises the tenant pages end to end: each test seeds users and tenants through the client
 * service, renders a page with bUnit for a signed-in user, drives its inputs and buttons, then
 * reads the result back through the same service. Page saves finish after the click returns, so
 * results are polled with WaitForTenant rather than read once. Tests that open Radzen dialogs
 * render a RadzenDialog host first, because dialog markup appears there and not in the page. Each
 * test uses its own email, so users seeded by other tests on the shared factory do not affect its
 * lookups.
 */
extern alias client;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using client::MELLETIX.Client.Pages;
using client::MELLETIX.Server.Models.melletix;

namespace MELLETIX.Tests;

public class TenancyTests : IClassFixture<MelletixFactory>
{
    private readonly MelletixFactory factory;

    public TenancyTests(MelletixFactory factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task AddTenantMakesTheCreatorItsAcceptedAdmin()
    {
        var service = factory.ServiceFor("creator@example.com");
        var user = await Seed.User(service, "creator@example.com");
        using var context = new PageContext(factory, "creator@example.com");
        var page = context.RenderFor<AddTenant>(user);

        // An empty submit must stop at validation before the real name is entered.
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("name is required", page.Markup));

        page.Find("input[name=name]").Change("Acme");
        page.Find("form").Submit();

        var signedIn = await WaitForTenant(service, "creator@example.com");
        var assignment = signedIn.UserTenantAssignments.Single();
        Assert.Equal("Acme", assignment.Tenant.name);
        Assert.Equal(UserTenantAssignment.Role.Admin, assignment.tenant_role);
        Assert.True(assignment.user_accepted);
    }

    [Fact]
    public async Task AnInviteCodeJoinsTheTenantAndAWrongOneChangesNothing()
    {
        var admin = factory.ServiceFor("inviter@example.com");
        var adminUser = await Seed.User(admin, "inviter@example.com");
        var tenant = await Seed.Tenant(admin, adminUser, "Invited Co");
        var service = factory.ServiceFor("invitee@example.com");
        var user = await Seed.User(service, "invitee@example.com");
        // The assignment is created unaccepted, so it must not count as a tenant until the invite
        // code is used.
        await admin.CreateUserTenantAssignment(new UserTenantAssignment { tenant_id = tenant.id, user_id = user.id, tenant_role = UserTenantAssignment.Role.User, user_accepted = false });
        await admin.CreateInviteCode(new InviteCode { date_created = DateTime.UtcNow, invite_code = "654321", tenant_id = tenant.id, user_id = user.id });
        var signedIn = await Seed.SignedIn(service, "invitee@example.com");
        // The pending assignment must not appear in the lookup yet; otherwise the later join
        // proves nothing.
        Assert.Empty(signedIn.UserTenantAssignments);

        using var context = new PageContext(factory, "invitee@example.com");
        var dialogs = context.Render<RadzenDialog>();
        var page = context.RenderFor<JoinTenant>(signedIn);
        page.WaitForElement("input[placeholder='Enter invite code...']");

        // A wrong code must not open the confirmation dialog.
        page.Find("input[placeholder='Enter invite code...']").Change("111111");
        page.Find("button").Click();
        Assert.DoesNotContain("Join Tenant Confirmation", dialogs.Markup);

        page.Find("input[placeholder='Enter invite code...']").Change("654321");
        page.Find("button").Click();
        dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to join the tenant, \"Invited Co\"?", dialogs.Markup));
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Confirm")).Click();

        var joined = await WaitForTenant(service, "invitee@example.com");
        Assert.Equal("Invited Co", joined.UserTenantAssignments.Single().Tenant.name);
        // After joining, the page navigates to the root of bUnit's default base address.
        Assert.Equal("http://localhost/", context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public async Task ClosingTheCreateTenantDialogLeavesTheJoinPageAsItWas()
    {
        var service = factory.ServiceFor("undecided@example.com");
        var user = await Seed.SignedIn(service, (await Seed.User(service, "undecided@example.com")).email);
        using var context = new PageContext(factory, "undecided@example.com");
        var dialogs = context.Render<RadzenDialog>();
        var page = context.RenderFor<JoinTenant>(user);

        PageContext.Click(page, "button", b => b.TextContent.Contains("Create New Tenant"));
        dialogs.WaitForElement("input[name=name]");
        // Closing the dialog without submitting gives the page no tenant back.
        dialogs.Find(".rz-dialog-titlebar-close").Click();
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll("input[name=name]")));
        // The pause lets any continuation after the dialog closes run, so a late exception would
        // show in UnhandledException.
        await Task.Delay(300);
        Assert.False(context.Renderer.UnhandledException.IsCompleted);
        Assert.NotNull(page.Find("input[placeholder='Enter invite code...']"));
    }

    /// <summary>
    /// Polls about every 100 ms, up to 50 tries (roughly 5 seconds), until the user has an
    /// assignment, then returns that freshly loaded user; if none appears it throws
    /// TimeoutException.
    /// </summary>
    private static async Task<User> WaitForTenant(client::MELLETIX.Client.melletixService service, string email)
    {
        for (var i = 0; i < 50; i++)
        {
            var user = await Seed.SignedIn(service, email);
            if (user.UserTenantAssignments.Any())
            {
                return user;
            }
            await Task.Delay(100);
        }
        throw new TimeoutException("no accepted tenant for " + email);
    }
}
