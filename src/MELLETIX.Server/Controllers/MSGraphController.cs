using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    // The Azure directory sync: reads the organisation's users and groups from Microsoft Graph with tokens of the
    // Microsoft identity platform (addresses, client id and secret under "MSGraph" in appsettings.json).
    [Authorize]
    [Route("MSGraph")]
    public partial class MSGraphController : ControllerBase
    {
        private readonly melletixContext context;
        private readonly IConfiguration configuration;
        private readonly HttpClient httpClient;

        private record GraphObject(string id, string displayName, string description, string mail, string userPrincipalName);
        private record GraphList(GraphObject[] value, [property: JsonPropertyName("@odata.nextLink")] string nextLink);

        public MSGraphController(melletixContext context, IConfiguration configuration, IHttpClientFactory httpClientFactory)
        {
            this.context = context;
            this.configuration = configuration;
            this.httpClient = httpClientFactory.CreateClient("MSGraph");
        }

        // redeems the code the Groups and AzureSync pages got back at redirect_uri and saves the organisation's groups
        // as the tenant's groups, the one already synced from the same Azure group (associated_azure_id) updated
        [HttpPost("GetGroups")]
        public async Task<IActionResult> GetGroups([FromBody] string code, [FromQuery] string redirect_uri)
        {
            var email = User.FindFirst("emails")?.Value ?? User.FindFirst("email")?.Value ?? User.FindFirst(ClaimTypes.Email)?.Value;
            // the pages come back from the sign-in with the app started afresh, so the tenant is the one MainLayout
            // selects at start: the user's first accepted tenant
            var tenantId = await context.UserTenantAssignments.Where(a => a.User.email == email && a.user_accepted).OrderBy(a => a.id).Select(a => a.tenant_id).FirstOrDefaultAsync();
            if (tenantId == null)
            {
                return Forbid();
            }
            var token = await Token(new() { ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = redirect_uri, ["scope"] = "user.readbasic.all groupmember.read.all" });
            if (token == null)
            {
                return BadRequest();
            }
            var existing = await context.Groups.Where(g => g.tenant_id == tenantId && g.associated_azure_id != null).ToListAsync();
            var groups = new List<Group>();
            foreach (var azureGroup in await List(token, "groups"))
            {
                var group = existing.FirstOrDefault(g => g.associated_azure_id == Guid.Parse(azureGroup.id));
                if (group == null)
                {
                    group = new Group { created = DateTime.UtcNow, created_by = email, tenant_id = tenantId, associated_azure_id = Guid.Parse(azureGroup.id), active = true };
                    context.Groups.Add(group);
                }
                group.name = azureGroup.displayName;
                group.notes = azureGroup.description;
                group.modified = DateTime.UtcNow;
                group.modified_by = email;
                groups.Add(group);
            }
            await context.SaveChangesAsync();
            return Ok(groups);
        }

        // the raw Graph answer for the organisation's users
        [HttpGet("GetExampleData")]
        public async Task<IActionResult> GetExampleData()
        {
            var response = await Graph(await AppToken(), "users");
            return Content(await response.Content.ReadAsStringAsync(), "application/json");
        }

        // one directory user (id: object id or user principal name) with its groups
        [HttpGet("getCurrentUserData/{id}")]
        public async Task<IActionResult> GetCurrentUserData(string id)
        {
            var token = await AppToken();
            var response = await Graph(token, $"users/{Uri.EscapeDataString(id)}");
            if (!response.IsSuccessStatusCode)
            {
                return StatusCode((int)response.StatusCode);
            }
            return Ok(await UserCustom(token, await response.Content.ReadFromJsonAsync<GraphObject>()));
        }

        [HttpGet("GetAllUserData")]
        public async Task<IActionResult> GetAllUserData()
        {
            var token = await AppToken();
            var users = new List<UserCustom>();
            foreach (var user in await List(token, "users"))
            {
                users.Add(await UserCustom(token, user));
            }
            return Ok(users);
        }

        private async Task<UserCustom> UserCustom(string token, GraphObject user)
        {
            var groups = await List(token, $"users/{user.id}/memberOf");
            return new UserCustom { uid = user.id, name = user.displayName, email = user.mail ?? user.userPrincipalName, groups = groups.Select(g => new GroupCustom { uid = g.id, name = g.displayName }) };
        }

        // the application's own token, for the calls no one signs in for
        private Task<string> AppToken()
        {
            return Token(new() { ["grant_type"] = "client_credentials", ["scope"] = "https://graph.microsoft.com/.default" });
        }

        private async Task<string> Token(Dictionary<string, string> form)
        {
            form["client_id"] = configuration["MSGraph:ClientId"];
            form["client_secret"] = configuration["MSGraph:ClientSecret"];
            var response = await httpClient.PostAsync($"{configuration["MSGraph:Authority"]}/oauth2/v2.0/token", new FormUrlEncodedContent(form));
            return response.IsSuccessStatusCode ? (await response.Content.ReadFromJsonAsync<TokenResponse>()).access_token : null;
        }

        private async Task<HttpResponseMessage> Graph(string token, string path)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(configuration["MSGraph:GraphBaseAddress"]), path));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await httpClient.SendAsync(request);
        }

        // every page of a Graph collection
        private async Task<List<GraphObject>> List(string token, string path)
        {
            var items = new List<GraphObject>();
            for (var next = path; next != null;)
            {
                var page = await (await Graph(token, next)).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<GraphList>();
                items.AddRange(page.value);
                next = page.nextLink;
            }
            return items;
        }
    }
}
