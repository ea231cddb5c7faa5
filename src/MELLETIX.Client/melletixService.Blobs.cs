/*
 * Client-side calls for suggestions, user-check exports, course file blobs and quiz attempt
 * scores. Suggestion and score methods send OData requests relative to baseUri and either read
 * typed results or return the raw response. The two export pairs either navigate the browser to a
 * server export URL or fetch it with httpClient. Blob methods talk to the server's upload, blob
 * and delete routes and catch every exception, so callers get null or false, with most failures
 * written to logger.
 */
using System.Linq.Expressions;
using System.Text.Encodings.Web;
using Radzen;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

using MELLETIX.Client;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client
{
    public partial class melletixService
    {
        public async Task<Suggestion> CreateSuggestion(Suggestion suggestion = default(Suggestion))
        {
            // Serialized with ODataJsonSerializer and POSTed to the Suggestions set; the created
            // entity is read back from the response.
            var uri = new Uri(baseUri, $"Suggestions");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);

            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(suggestion), System.Text.Encoding.UTF8, "application/json");

            var result = await httpClient.SendAsync(httpRequestMessage);

            return await result.ReadAsync<Suggestion>();
        }
        /// <summary>
        /// Returns the raw response so callers inspect the status; with the default id 0 the
        /// request targets Suggestions(0).
        /// </summary>
        public async Task<HttpResponseMessage> DeleteSuggestion(int id = default(int))
        {
            var uri = new Uri(baseUri, $"Suggestions({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        public async Task<Suggestion> GetSuggestionById(string expand = default(string), int id = default(int))
        {
            var uri = new Uri(baseUri, $"Suggestions({id})");

            // The expand option is added to the query string so related entities can arrive in the
            // same response.
            uri = uri.GetODataUri(expand: expand);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<Suggestion>();
        }
        public async Task<HttpResponseMessage> UpdateSuggestion(int id = default(int), Suggestion suggestion = default(Suggestion))
        {
            var uri = new Uri(baseUri, $"Suggestions({id})");

            // PATCH sends the serialized entity as a partial update and, like delete, returns the
            // raw response.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);

            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(suggestion), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }

        public async Task ExportSpCheckexistingusersToExcel(string email, Query query = null, string fileName = null)
        {
          // forceLoad true makes the browser issue a full request, so the server's file response
          // downloads instead of being handled by client routing. fileName is URL-encoded and
          // falls back to Export, e.g. "my list" gives excel(fileName='my%20list'); a query
          // appends its options via ToUrl.
          navigationManager.NavigateTo(query != null ? query.ToUrl($"export/melletix/spcheckexistingusers/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')") : $"export/melletix/spcheckexistingusers/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')", true);
        }

        public async Task ExportSpCheckexistingusersToCSV(string email, Query query = null, string fileName = null)
        {
          // Same as the Excel export, using the csv route.
          navigationManager.NavigateTo(query != null ? query.ToUrl($"export/melletix/spcheckexistingusers/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')") : $"export/melletix/spcheckexistingusers/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')", true);
        }
        public async Task<FileLink> GetNewBlob()
        {
            try
            {
                // Any failure, including a non-success status from EnsureSuccessStatusCode,
                // returns null; names match case-insensitively, so camelCase JSON fills FileLink
                // properties.
                var response = await httpClient.GetAsync("upload/blob");
                response.EnsureSuccessStatusCode();
                return System.Text.Json.JsonSerializer.Deserialize<FileLink>(response.Content.ReadAsStream(), new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<bool> UploadBlobCourseData(FileLink file, System.IO.Stream fileStream)
        {
            try
            {
                // Two parts: "data" carries the FileLink as JSON and "file" streams the content
                // under filename_display. The stream is read but not disposed here, so the caller
                // owns it; a null file throws inside the try and ends as false.
                var multipartContent = new MultipartFormDataContent();
                multipartContent.Add(System.Net.Http.Json.JsonContent.Create(file), "data");
                multipartContent.Add(new StreamContent(fileStream), "file", file.filename_display);
                var response = await httpClient.PostAsync("upload/blob/UploadBlobCourseData",
                    multipartContent);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                return false;
            }
        }

        public async Task<string> GetBlobLinkCourseData(string filename_internal)
        {
            // A null name short-circuits with no request. The body is parsed as a JSON string
            // literal, so the quoted value becomes the plain link text.
            if (filename_internal == null) return null;
            try
            {
                var response = await httpClient.GetAsync("blob/GetCourseDataLink/" + filename_internal);
                response.EnsureSuccessStatusCode();
                return System.Text.Json.JsonSerializer.Deserialize<string>(response.Content.ReadAsStream(), new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                return null;
            }
        }

        public async Task<bool> DeleteBlobCourseData(string filename_internal)
        {
            if (filename_internal == null) return false;
            try
            {
                // The leading slash resolves this path from the host root, dropping any path in
                // BaseAddress, unlike the relative upload and link routes; deletion is requested
                // with GET.
                var response = await httpClient.GetAsync("/delete/blob/DeleteBlobCourseData/" + filename_internal);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                return false;
            }
        }

        public async Task<bool> UploadBlobCourseAssignmentData(FileLink file, System.IO.Stream fileStream)
        {
            try
            {
                // Mirrors UploadBlobCourseData with the course-assignment route; the same parts,
                // ownership and false-on-failure rules apply.
                var multipartContent = new MultipartFormDataContent();
                multipartContent.Add(System.Net.Http.Json.JsonContent.Create(file), "data");
                multipartContent.Add(new StreamContent(fileStream), "file", file.filename_display);
                var response = await httpClient.PostAsync("upload/blob/UploadBlobCourseAssignmentData",
                    multipartContent);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                return false;
            }
        }

        public async Task<string> GetBlobLinkCourseAssignmentData(string filename_internal)
        {
            if (filename_internal == null) return null;
            try
            {
                // Same null short-circuit and JSON-string parsing as GetBlobLinkCourseData.
                var response = await httpClient.GetAsync("blob/GetCourseAssignmentDataLink/" + filename_internal);
                response.EnsureSuccessStatusCode();
                return System.Text.Json.JsonSerializer.Deserialize<string>(response.Content.ReadAsStream(), new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                return null;
            }
        }

        public async Task<bool> DeleteBlobCourseAssignmentData(string filename_internal)
        {
            if (filename_internal == null) return false;
            try
            {
                // Also root-relative and sent as GET, like DeleteBlobCourseData.
                var response = await httpClient.GetAsync("/delete/blob/DeleteBlobCourseAssignmentData/" + filename_internal);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                return false;
            }
        }

        public async Task<HttpResponseMessage> ExportVQuizAttemptScoresToExcel(Query query = null, string fileName = null)
        {
          // Same file-name rule as the user-check exports, but the URL is fetched rather than
          // navigated to, so the caller gets the response and handles the file itself.
          var uri = query != null ? query.ToUrl($"export/melletix/vquizattemptscores/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')") : $"export/melletix/vquizattemptscores/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')";

          // The URI is made absolute from navigationManager.BaseUri, so it targets the app's own
          // origin whatever httpClient.BaseAddress is.
          return await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(navigationManager.BaseUri), uri)));
        }

        public async Task<HttpResponseMessage> ExportVQuizAttemptScoresToCSV(Query query = null, string fileName = null)
        {
          var uri = query != null ? query.ToUrl($"export/melletix/vquizattemptscores/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')") : $"export/melletix/vquizattemptscores/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : $"Export")}')";

          // CSV twin of the Excel fetch.
          return await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(navigationManager.BaseUri), uri)));
        }

        public async Task<ODataServiceResult<VQuizAttemptScore>> GetVQuizAttemptScores(Query query)
        {
            // Interpolation turns a null Filter or OrderBy into an empty string. A count is asked
            // for only when both Top and Skip are set, e.g. Top 10 and Skip 20 give count true for
            // a paged grid; with either one null it stays false.
            return await GetVQuizAttemptScores(filter: $"{query.Filter}", orderby: $"{query.OrderBy}", top: query.Top, skip: query.Skip, count: query.Top != null && query.Skip != null);
        }

        public async Task<ODataServiceResult<VQuizAttemptScore>> GetVQuizAttemptScores(string filter = default(string), string orderby = default(string), string expand = default(string), int? top = default(int?), int? skip = default(int?), bool? count = default(bool?), string format = default(string), string select = default(string))
        {
            var uri = new Uri(baseUri, $"VQuizAttemptScores");

            // GetODataUri adds the given options to the query string before the GET.
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select: select, count: count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            // The reply is read as an ODataServiceResult wrapping the score rows.
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<ODataServiceResult<VQuizAttemptScore>>();
        }
    }
}
