extern alias stubs;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace MELLETIX.Tests;

// The Power Automate stand-in on a real port, since FlowService posts with its own RestClient.
public class FlowStandIn : WebApplicationFactory<stubs::Program>
{
    public FlowStandIn()
    {
        UseKestrel(0);
        StartServer();
    }

    /// <summary>
    /// For flow "f" this is the base address plus "flows/f/triggers/manual/paths/invoke".
    /// </summary>
    public string Url(string flow) => new Uri(ClientOptions.BaseAddress, $"flows/{flow}/triggers/manual/paths/invoke").ToString();

    public async Task<List<string>> Bodies(string flow)
    {
        // Reads every recorded run and keeps the bodies posted to this flow, in the order
        // returned.
        var runs = await CreateClient().GetFromJsonAsync<List<Run>>("flows/runs");
        return runs.Where(r => r.flow == flow).Select(r => r.body).ToList();
    }

    private record Run(string flow, string body);
}
