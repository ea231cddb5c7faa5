/*
 * Posts one JSON object with an id, email and name to the given URL, turning any response
 * RestSharp does not mark successful into an HttpRequestException.
 */
using System.Text.Json;
using RestSharp;

namespace MELLETIX.Client
{
    public class FlowService
    {
        public static async Task RunFlow(String url, int id, String email, String name)
        {

            using var client = new RestClient(url ?? "");
            var request = new RestRequest("", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            // Hand-built body: email and name go through JsonEncodedText so quotes and backslashes
            // are escaped, null becomes empty, and the int id stays unquoted.
            var body = "{\r\n" + "\n" +
            $"         \"id\":{id},\r\n" +
            "\n" +
            $"         \"email\":\"{JsonEncodedText.Encode(email ?? "")}\",\r\n" +
            "\n" +
            $"         \"name\":\"{JsonEncodedText.Encode(name ?? "")}\"\r\n" +
            "\n" +
            $"}}";
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            var response = await client.ExecuteAsync(request);
            if (!response.IsSuccessful)
            {
                throw new HttpRequestException($"The flow answered {(int)response.StatusCode} {response.ErrorMessage}", response.ErrorException);
            }
        }
    }
}
