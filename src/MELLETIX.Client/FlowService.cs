using RestSharp;

namespace MELLETIX.Client
{
    public class FlowService
    {
        public static async Task RunFlow(String url, int id, String email, String name)
        {

            var client = new RestClient(url ?? "");
            var request = new RestRequest("", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            var body = "{\r\n" + "\n" +
            $"         \"id\":{id},\r\n" +
            "\n" +
            $"         \"email\":\"{email}\",\r\n" +
            "\n" +
            $"         \"name\":\"{name}\"\r\n" +
            "\n" +
            $"}}";
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            await client.ExecuteAsync(request);
        }
    }
}
