/*
 * Hosts the server in-process and gives tests three ways in: an HttpClient whose requests carry
 * the signed-in e-mail, the client's data service built on that HttpClient, and a scoped database
 * context for reading what was saved. The SQLite database exists only while some connection to it
 * is open, so the factory holds one open from construction until disposal; the server's
 * connections reach the same database through the shared cache. Authentication is replaced by
 * TestAuthHandler, which turns the e-mail into claims.
 */
extern alias client;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using melletixService = client::MELLETIX.Client.melletixService;

// the pages' tests wait on renders and requests: one class at a time keeps their timing steady on a small machine
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELLETIX.Tests;

// The real server on an in-memory SQLite database; requests are signed in by the X-Test-Email header
// (or, as the pages' upload components send it, "Authorization: Bearer <e-mail>").
public class MelletixFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new GUID per factory gives each test class its own database name, so classes never see
    /// each other's rows. Mode=Memory with Cache=Shared makes every connection opened with this
    /// name use the same in-memory database.
    /// </summary>
    private readonly string connectionString = $"Data Source=melletix{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
    private readonly SqliteConnection keepAlive;

    public MelletixFactory()
    {
        keepAlive = new SqliteConnection(connectionString);
        // Opened before the server starts, this connection keeps the database alive between the
        // server's short-lived connections; closing it drops every table.
        keepAlive.Open();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The server reads its connection string from this setting key, so it uses the in-memory
        // database instead of its configured one.
        builder.UseSetting("ConnectionStrings:melletixConnection", connectionString);
        builder.ConfigureTestServices(services =>
        {
            services.AddAuthentication(TestAuthHandler.Scheme)
                .AddScheme<AuthenticationSchemeOptions, TestAuthHandler>(TestAuthHandler.Scheme, null);
            // PostConfigure runs after every Configure call, so these defaults override whatever
            // schemes the app itself registered. Every protected endpoint then authenticates and
            // challenges with the Test scheme.
            services.PostConfigure<AuthenticationOptions>(options =>
            {
                options.DefaultScheme = TestAuthHandler.Scheme;
                options.DefaultAuthenticateScheme = TestAuthHandler.Scheme;
                options.DefaultChallengeScheme = TestAuthHandler.Scheme;
            });
        });
    }

    // an HttpClient signed in as email (none: anonymous)
    public HttpClient ClientFor(string email)
    {
        // The handler is placed in the client's pipeline ahead of the in-process server, so each
        // request gets the header just before it is sent.
        var client = CreateDefaultClient(new SignedInHandler(email));
        client.BaseAddress = new Uri("http://localhost/");
        return client;
    }

    // the client's own service, talking to this server as email
    public melletixService ServiceFor(string email)
    {
        // The service needs a NavigationManager, and none exists outside a renderer, so
        // TestNavigationManager supplies one. The configuration is empty.
        return new melletixService(new TestNavigationManager(), ClientFor(email), new ConfigurationBuilder().Build(), NullLogger<melletixService>.Instance);
    }

    // reads what the server saved
    public T Saved<T>(Func<MELLETIX.Server.Data.melletixContext, T> read)
    {
        // Each read gets a fresh scope and context, so it sees what is stored now and not entities
        // cached by an earlier read. The context is disposed on return, so the lambda must
        // materialise its result (for example with Single or ToList) rather than return a query.
        using var scope = Services.CreateScope();
        return read(scope.ServiceProvider.GetRequiredService<MELLETIX.Server.Data.melletixContext>());
    }

    protected override void Dispose(bool disposing)
    {
        // The server is shut down first, and then the last connection is closed, which drops the
        // database.
        base.Dispose(disposing);
        keepAlive.Dispose();
    }

    private class SignedInHandler(string email) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (email != null)
            {
                // A null e-mail adds no header, so the request stays anonymous.
                request.Headers.Add("X-Test-Email", email);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}

public class TestAuthHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string Scheme = "Test";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var email = Request.Headers["X-Test-Email"].ToString();
        // The header wins when both are present; otherwise a bearer token is used as the e-mail.
        // For example, "Bearer x" yields "x", because "Bearer " is 7 characters and [7..] keeps
        // the rest.
        email = email == "" && Request.Headers.Authorization.ToString().StartsWith("Bearer ") ? Request.Headers.Authorization.ToString()[7..] : email;
        if (string.IsNullOrEmpty(email))
        {
            // NoResult, rather than Fail, leaves the request anonymous, so the scheme's challenge
            // is what refuses protected calls.
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        // Both the email and name claims carry the e-mail; the server's user lookup has nothing
        // else to go on.
        var identity = new ClaimsIdentity([new Claim("email", email), new Claim("name", email)], Scheme);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
    }
}

public class TestNavigationManager : NavigationManager
{
    public TestNavigationManager()
    {
        // Base URI and current URI both start at the server's root, matching the HttpClient's base
        // address.
        Initialize("http://localhost/", "http://localhost/");
    }

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        // Navigation only records the new absolute URI; nothing is loaded.
        Uri = ToAbsoluteUri(uri).ToString();
    }
}
