// Stand-in for the Power Automate (Azure Logic Apps) flows the browser triggers: it accepts each flow's post
// and records it; GET /flows/runs lists what was received.
using System.Collections.Concurrent;

namespace MELLETIX.Stubs;

public static class Flows
{
    private record Run(string Flow, DateTime Received, string Body);

    private static readonly ConcurrentQueue<Run> Runs = new();

    public static void Map(RouteGroupBuilder flows)
    {
        flows.MapPost("/{name}/triggers/manual/paths/invoke", async (string name, HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body);
            Runs.Enqueue(new Run(name, DateTime.UtcNow, await reader.ReadToEndAsync()));
            return Results.Accepted();
        });

        flows.MapGet("/runs", () => Results.Json(Runs));
    }
}
