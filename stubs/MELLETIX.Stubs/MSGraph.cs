// Stand-in for the Microsoft identity platform (login.microsoftonline.com: authorize, token) and Microsoft Graph
// (graph.microsoft.com/v1.0: users, users/{id}, users/{id}/memberOf, groups), for the Azure directory sync.
// It serves one directory, read from directory.json beside this file: its users, groups and app registrations
// (client id and secret); any tenant segment in the path names that directory. The authorize page asks which
// directory account signs in and consents; access tokens are random strings it remembers. Not the real services.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace MELLETIX.Stubs;

public static class MSGraph
{
    private record Grant(string ClientId, string RedirectUri, string Scope);

    private static readonly ConcurrentDictionary<string, Grant> Codes = new();
    private static readonly ConcurrentDictionary<string, Grant> Tokens = new();

    public static void Map(RouteGroupBuilder identity, RouteGroupBuilder graph, string directoryFile)
    {
        var directory = JsonNode.Parse(File.ReadAllText(directoryFile))!;
        var users = directory["users"]!.AsArray();
        var groups = directory["groups"]!.AsArray();
        JsonNode? App(string? clientId) => directory["applications"]!.AsArray().FirstOrDefault(a => (string?)a!["appId"] == clientId);
        JsonNode? User(string id) => users.FirstOrDefault(u => (string?)u!["id"] == id || string.Equals((string?)u!["userPrincipalName"], id, StringComparison.OrdinalIgnoreCase));

        identity.MapGet("/{tenant}/oauth2/v2.0/authorize", (HttpRequest request) =>
            Form(request.Query.ToDictionary(q => q.Key, q => q.Value.ToString()), users, App(request.Query["client_id"]) == null ? "Unknown application (client_id)." : null));

        identity.MapPost("/{tenant}/oauth2/v2.0/authorize", async (HttpRequest request) =>
        {
            var form = (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString());
            var login = form.GetValueOrDefault("login", "").Trim();
            if (App(form.GetValueOrDefault("client_id")) == null || User(login) == null)
            {
                return Form(form, users, "This account is not in the directory.");
            }
            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            var redirectUri = form.GetValueOrDefault("redirect_uri", "");
            // Codes are single use, because the token endpoint removes them. Unlike the identity
            // platform, they never expire, and redirect_uri is not checked against the
            // application's registered redirect URIs.
            Codes[code] = new Grant(form["client_id"], redirectUri, form.GetValueOrDefault("scope", ""));
            var state = form.TryGetValue("state", out var value) ? $"&state={Uri.EscapeDataString(value)}" : "";
            return Results.Redirect($"{redirectUri}{(redirectUri.Contains('?') ? '&' : '?')}code={code}{state}");
        });

        identity.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var clientId = form["client_id"].ToString();
            if ((string?)App(clientId)?["secret"] != form["client_secret"])
            {
                return Results.Json(new { error = "invalid_client", error_description = "Unknown client or wrong secret." }, statusCode: 401);
            }
            // Any scope is accepted here, whereas the identity platform requires a
            // client_credentials scope ending in "/.default".
            var grant = form["grant_type"] == "client_credentials" ? new Grant(clientId, "", form["scope"].ToString()) : null;
            if (form["grant_type"] == "authorization_code" && Codes.TryRemove(form["code"].ToString(), out var coded) && coded.ClientId == clientId && coded.RedirectUri == form["redirect_uri"])
            {
                grant = coded;
            }
            if (grant == null)
            {
                return Results.Json(new { error = "invalid_grant", error_description = "The code is unknown or used, or was issued to another client or redirect_uri." }, statusCode: 400);
            }
            // Tokens are random hex strings rather than signed JWTs, and they never expire despite
            // expires_in. No id_token or refresh_token is returned, unlike the real token
            // endpoint.
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            Tokens[token] = grant;
            return Results.Json(new { token_type = "Bearer", scope = grant.Scope, expires_in = 3599, ext_expires_in = 3599, access_token = token });
        });

        graph.AddEndpointFilter(async (context, next) => Tokens.ContainsKey(context.HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", ""))
            ? await next(context)
            : Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty or invalid." } }, statusCode: 401));

        // These lists ignore query options such as $select, $filter and $top and return everything
        // in one response. Real Graph pages its results with @odata.nextLink.
        graph.MapGet("/v1.0/groups", () => List(groups.Select(g => g!.DeepClone())));
        graph.MapGet("/v1.0/users", () => List(users.Select(u => Without(u!, "memberOf"))));
        graph.MapGet("/v1.0/users/{id}", (string id) => User(id) is { } user ? Results.Json(Without(user, "memberOf")) : NotFound(id));
        graph.MapGet("/v1.0/users/{id}/memberOf", (string id) => User(id) is { } user
            ? List(groups.Where(g => user["memberOf"]!.AsArray().Any(m => (string?)m == (string?)g!["id"])).Select(g => { var group = g!.DeepClone(); group["@odata.type"] = "#microsoft.graph.group"; return group; }))
            : NotFound(id));
    }

    private static JsonNode Without(JsonNode item, string property)
    {
        var copy = item.DeepClone().AsObject();
        copy.Remove(property);
        return copy;
    }

    private static IResult List(IEnumerable<JsonNode> items) => Results.Json(new JsonObject { ["value"] = new JsonArray(items.ToArray()) });

    private static IResult NotFound(string id) =>
        Results.Json(new { error = new { code = "Request_ResourceNotFound", message = $"Resource '{id}' does not exist." } }, statusCode: 404);

    // the sign-in and consent page: which directory account signs in, and the permissions the application asks for
    private static IResult Form(Dictionary<string, string> query, JsonArray users, string? message)
    {
        var hidden = string.Concat(query.Where(q => q.Key != "login").Select(q => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(q.Key)}\" value=\"{WebUtility.HtmlEncode(q.Value)}\" />"));
        var accounts = string.Concat(users.Select(u => $"<option value=\"{WebUtility.HtmlEncode((string?)u!["userPrincipalName"])}\">{WebUtility.HtmlEncode((string?)u["displayName"])}</option>"));
        return Results.Content($"""
            <!DOCTYPE html>
            <html><head><meta charset="utf-8" /><title>Sign in to your account</title></head>
            <body style="font-family: sans-serif; max-width: 26rem; margin: 4rem auto;">
            <h1>Sign in to your account</h1>
            <p style="color: #b00020;">{WebUtility.HtmlEncode(message)}</p>
            <form method="post">
            {hidden}
            <p><label>Account<br /><input id="login" name="login" list="accounts" /></label></p>
            <datalist id="accounts">{accounts}</datalist>
            <p>The application asks for: {WebUtility.HtmlEncode(query.GetValueOrDefault("scope"))}</p>
            <p><button id="accept" type="submit">Accept</button></p>
            </form>
            </body></html>
            """, "text/html");
    }
}
