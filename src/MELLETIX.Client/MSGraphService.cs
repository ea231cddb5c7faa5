/*
 * Reads user data from the server's /MSGraph routes over the injected HttpClient and deserializes
 * it into UserCustom objects with default, case-sensitive System.Text.Json options.
 */
using System.Net;
using Radzen;
using RestSharp;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using RestResponse = RestSharp.RestResponse;
using MELLETIX.Server.Models;
namespace MELLETIX.Client
{
    public class MSGraphService
    {
        private readonly HttpClient httpClient;
        private readonly NavigationManager navigationManager;

        public MSGraphService(NavigationManager navigationManager, HttpClient httpClient, IConfiguration configuration)
        {
            this.httpClient = httpClient;
            this.navigationManager = navigationManager;
        }

        public async Task<string> GetExampleData()
        {
            // The body is returned whatever the status code, so an error page or message comes
            // back as ordinary text.
            var response = await httpClient.GetAsync("/MSGraph/GetExampleData");
            return await response.Content.ReadAsStringAsync();
        }


        public async Task<UserCustom> GetCurrentUserData(string id)
        {
            var response = await httpClient.GetAsync("/MSGraph/getCurrentUserData/"+id);

            // Only 200 counts as success; any other status, including other 2xx codes such as 204,
            // yields null rather than an exception, so callers must null-check.
            if(response.StatusCode == HttpStatusCode.OK)
            {
                return await JsonSerializer.DeserializeAsync<UserCustom>(await response.Content.ReadAsStreamAsync());
            }
            else
            {
                return null;
            }
        }

        public async Task<IEnumerable<UserCustom>> GetAllUsersData()
        {
            var response = await httpClient.GetAsync("/MSGraph/GetAllUserData");

            // Same rule as for a single user: a non-200 reply gives null, not an empty list.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return await JsonSerializer.DeserializeAsync<UserCustom[]>(await response.Content.ReadAsStreamAsync());
            }
            else
            {
                return null;
            }
        }


        public async Task getAccessToken(IConfiguration configuration)
        {

        }
    }
}
