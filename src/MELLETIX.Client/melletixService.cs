/*
 * Gives the client UI typed async calls to the server's HTTP endpoints. It keeps no mutable state
 * beyond the injected client and two base addresses, so calls need no particular order. Each
 * entity set under odata/melletix/ (automation rules, business units, categories, course
 * assignments, courses) gets a list query, a read by key, a create, a PATCH update and a delete,
 * plus Excel and CSV export URLs built against the application root. Each Radzen.Query overload
 * turns the grid query into OData options and passes them to the string-parameter overload. The
 * custom endpoints for assigning courses, grading quizzes, reading completion progress and
 * requesting uploads throw on a non-success status, while the delete, update and export calls
 * return the raw response for the caller to check.
 */
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Radzen;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Server.Data;

namespace MELLETIX.Client
{
    public partial class melletixService
    {
        /// <summary>
        /// Relative paths passed to this client, such as api/assign/course, are resolved against
        /// its BaseAddress; the OData and export calls pass absolute URIs instead.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Absolute root of the OData service. It ends in a slash, so new Uri(baseUri, "Courses")
        /// appends the segment instead of replacing the last one.
        /// </summary>
        private readonly Uri baseUri;
        /// <summary>
        /// Kept for its BaseUri, which the export and upsert URLs are built on so that they sit
        /// outside odata/melletix/.
        /// </summary>
        private readonly NavigationManager navigationManager;
        private readonly ILogger<melletixService> logger;

        public melletixService(NavigationManager navigationManager, HttpClient httpClient, IConfiguration configuration, ILogger<melletixService> logger)
        {
            this.httpClient = httpClient;
            this.logger = logger;
            this.navigationManager = navigationManager;
            // NavigationManager.BaseUri always ends with a slash, so a base path of /app/ gives
            // /app/odata/melletix/. Without the trailing slash after melletix, new Uri(baseUri,
            // "Courses") would resolve to /app/odata/Courses and drop the melletix segment.
            this.baseUri = new Uri($"{navigationManager.BaseUri}odata/melletix/");
        }
        // a text as it may stand inside a quoted literal of a $filter: GetODataUri turns every " into ', so both quotes are doubled
        public static string ODataLiteral(string value)
        {
            // Null becomes an empty literal. Single quotes are doubled first, then double quotes,
            // and neither step adds the other character, so the order does not change the result:
            // it's "x" becomes it''s ""x"".
            return (value ?? "").Replace("'", "''").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Posts the request as JSON and checks only the status; no body is read. A non-2xx status
        /// throws HttpRequestException from EnsureSuccessStatusCode.
        /// </summary>
        public async System.Threading.Tasks.Task AssignCourse(MELLETIX.Server.Models.CustomModels.AssignmentRequest request)
        {
        var httpResponseMessage = await httpClient.PostAsync($"api/assign/course", JsonContent.Create(request));

            httpResponseMessage.EnsureSuccessStatusCode();

        }
        /// <summary>
        /// Posts the completion record and reads the grade result from the response body.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.CustomModels.QuizGradeResult> GradeQuiz(MELLETIX.Server.Models.melletix.CourseModuleCompletion moduleCompletion)
        {
        var httpResponseMessage = await httpClient.PostAsync($"data/QuizGrade/grade", JsonContent.Create(moduleCompletion));

            // The status is checked before the body is read, so an error response is never
            // deserialized as a grade.
            httpResponseMessage.EnsureSuccessStatusCode();

                        // ReferenceHandler.Preserve lets the reader resolve $id/$ref metadata for
                        // payloads with shared or cyclic references, and case-insensitive matching
                        // accepts camelCase property names. A new options object is built on every
                        // call.
                        return await JsonSerializer.DeserializeAsync
                        <MELLETIX.Server.Models.CustomModels.QuizGradeResult>(await httpResponseMessage.Content.ReadAsStreamAsync(), new JsonSerializerOptions()
            { 
                PropertyNameCaseInsensitive = true,
                ReferenceHandler = ReferenceHandler.Preserve
            });
        }
        /// <summary>
        /// Fetches completion progress for one id, passed as a query-string value rather than a
        /// path key.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Data.CourseCompletionProgress> GetCourseCompletionProgress(int id)
        {
        // The id is an int, so it formats as plain digits that need no escaping.
        var httpResponseMessage = await httpClient.GetAsync($"data/CompletionProgress/CourseCompletion?id={id}");

            httpResponseMessage.EnsureSuccessStatusCode();

                        // Uses the same reader settings as GradeQuiz, so responses that carry
                        // reference metadata also resolve here.
                        return await JsonSerializer.DeserializeAsync
                        <MELLETIX.Server.Data.CourseCompletionProgress>(await httpResponseMessage.Content.ReadAsStreamAsync(), new JsonSerializerOptions()
            { 
                PropertyNameCaseInsensitive = true,
                ReferenceHandler = ReferenceHandler.Preserve
            });
        }
        /// <summary>
        /// Asks the server for an upload target before any file content is sent. The
        /// UploadRequestResponse is read with case-insensitive names but without reference-metadata
        /// handling.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.UploadRequestResponse> RequestFileUpload(int? courseId,string filename,int tenantId,int? quizQuestionId = null)
        {
        // The leading slash makes the path root-relative, so it resolves against the host of
        // BaseAddress and ignores any path in it. A null courseId formats as an empty value
        // (courseId=), while a null quizQuestionId is sent as 0 through GetValueOrDefault. For
        // example, courseId 3 with no quiz question gives courseId=3&…&quizQuestionId=0.
        var httpResponseMessage = await httpClient.GetAsync($"/upload/blob/uploadrequest?courseId={courseId}&filename={filename}&tenantId={tenantId}&quizQuestionId={quizQuestionId.GetValueOrDefault()}");

            httpResponseMessage.EnsureSuccessStatusCode();

                        return await JsonSerializer.DeserializeAsync
                        <MELLETIX.Server.Models.UploadRequestResponse>(await httpResponseMessage.Content.ReadAsStreamAsync(), new JsonSerializerOptions()
            { 
                PropertyNameCaseInsensitive = true
            });
        }
          /// <summary>
          /// Builds the export URL as a function-style path segment that carries the file name;
          /// when a query is given, query.ToUrl appends the grid's filter and sort options. A null
          /// or empty name falls back to Export; any other name is percent-encoded, so "Q1 rules"
          /// becomes fileName='Q1%20rules'.
          /// </summary>
          public async Task<HttpResponseMessage> ExportAutomationRulesToExcel(Radzen.Query query = null, string fileName = null)
          {
            var uri = query != null ? query.ToUrl($"export/melletix/automationrules/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/automationrules/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";

            // Resolved against the application root rather than baseUri. The response is returned
            // unchecked so the caller can read both the file stream and the status.
            return await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(navigationManager.BaseUri), uri)));
          }

          /// <summary>
          /// CSV counterpart of the Excel export; only the format segment of the path differs.
          /// </summary>
          public async Task<HttpResponseMessage> ExportAutomationRulesToCSV(Radzen.Query query = null, string fileName = null)
          {
            var uri = query != null ? query.ToUrl($"export/melletix/automationrules/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/automationrules/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";

            return await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(navigationManager.BaseUri), uri)));
          }

        /// <summary>
        /// Interpolating Filter and OrderBy turns a null into an empty string rather than passing
        /// null. A count is requested only when Top and Skip both have values: Top 10 with Skip 20
        /// asks for one, Top 10 alone does not. A null query throws NullReferenceException on the
        /// first property read.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.AutomationRule>> GetAutomationRules(Radzen.Query query)
        {
            return await GetAutomationRules(filter:$"{query.Filter}", orderby:$"{query.OrderBy}", expand:null, top:query.Top, skip:query.Skip, count:query.Top.HasValue && query.Skip.HasValue, format:null, select:null);
        }

        /// <summary>
        /// Adds the given options to the AutomationRules collection URI with GetODataUri, sends a
        /// GET and reads the body as an ODataServiceResult of rules.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.AutomationRule>> GetAutomationRules(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"AutomationRules");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.AutomationRule>>();
        }
        /// <summary>
        /// Posts a new rule and returns the entity read back from the response body.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.AutomationRule> CreateAutomationRule( MELLETIX.Server.Models.melletix.AutomationRule automationRule = null)
        {
            var uri = new Uri(baseUri, $"AutomationRules");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            // The body is written by ODataJsonSerializer, not System.Text.Json directly, so create
            // and update payloads for the OData routes share one serializer.
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(automationRule), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.AutomationRule>();
        }
        /// <summary>
        /// The id forms the key segment: 7 addresses AutomationRules(7), and the default 0
        /// addresses AutomationRules(0). The response is returned without a status check.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteAutomationRule(int id = 0)
        {
            var uri = new Uri(baseUri, $"AutomationRules({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Reads one rule by key. Only expand is forwarded; filter, paging, ordering, select and
        /// count are all passed as null.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.AutomationRule> GetAutomationRuleById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"AutomationRules({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.AutomationRule>();
        }
        /// <summary>
        /// Sends a PATCH and returns the raw response. The key in the URI comes from id, not from
        /// the serialized entity, so the two must agree.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateAutomationRule(int id = 0, MELLETIX.Server.Models.melletix.AutomationRule automationRule = null)
        {
            var uri = new Uri(baseUri, $"AutomationRules({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(automationRule), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Exports business units to Excel. The file-name and query rules are the same as for the
        /// automation-rule export; only the request message is built as a separate step.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportBusinessUnitsToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/businessunits/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/businessunits/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            // For a base path of /app/ this gives
            // /app/export/melletix/businessunits/excel(fileName='Export') when no name is given.
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV counterpart of the business-unit export.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportBusinessUnitsToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/businessunits/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/businessunits/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Skip 0 still counts as a value, so Top 25 with Skip 0 requests a count; the filter and
        /// order by texts become empty strings when null.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.BusinessUnit>> GetBusinessUnits(Radzen.Query query)
        {
            return await GetBusinessUnits(filter:$"{query.Filter}", orderby:$"{query.OrderBy}", expand:null, top:query.Top, skip:query.Skip, count:query.Top.HasValue && query.Skip.HasValue, format:null, select:null);
        }

        /// <summary>
        /// Lists business units: the given OData options are added to the BusinessUnits URI, and
        /// the body is read as an ODataServiceResult.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.BusinessUnit>> GetBusinessUnits(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"BusinessUnits");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.BusinessUnit>>();
        }
        /// <summary>
        /// Posts a new business unit through ODataJsonSerializer and returns the entity parsed from
        /// the response.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.BusinessUnit> CreateBusinessUnit( MELLETIX.Server.Models.melletix.BusinessUnit businessUnit = null)
        {
            var uri = new Uri(baseUri, $"BusinessUnits");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(businessUnit), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.BusinessUnit>();
        }
        /// <summary>
        /// Deletes BusinessUnits(id) and returns the response unchecked; the caller decides how to
        /// treat a failed status.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteBusinessUnit(int id = 0)
        {
            var uri = new Uri(baseUri, $"BusinessUnits({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Reads one business unit by key, with expand as the only option forwarded.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.BusinessUnit> GetBusinessUnitById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"BusinessUnits({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.BusinessUnit>();
        }
        /// <summary>
        /// Sends a PATCH to BusinessUnits(id) with the serialized entity and returns the raw
        /// response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateBusinessUnit(int id = 0, MELLETIX.Server.Models.melletix.BusinessUnit businessUnit = null)
        {
            var uri = new Uri(baseUri, $"BusinessUnits({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(businessUnit), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Exports categories to Excel. A null query skips ToUrl, so the bare export path is
        /// requested with no filter or sort.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportCategoriesToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/categories/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/categories/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV counterpart of the category export, with the same file-name fallback to Export.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportCategoriesToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/categories/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/categories/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// With neither Top nor Skip set, both are passed as null and no count is requested, so the
        /// server returns the list without paging options.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Category>> GetCategories(Radzen.Query query)
        {
            return await GetCategories(filter:$"{query.Filter}", orderby:$"{query.OrderBy}", expand:null, top:query.Top, skip:query.Skip, count:query.Top.HasValue && query.Skip.HasValue, format:null, select:null);
        }

        /// <summary>
        /// Lists categories: the given OData options are added to the Categories URI, and the body
        /// is read as an ODataServiceResult.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Category>> GetCategories(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Categories");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Category>>();
        }
        /// <summary>
        /// Posts a new category to the OData set and returns the created entity read from the body.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Category> CreateCategory( MELLETIX.Server.Models.melletix.Category category = null)
        {
            var uri = new Uri(baseUri, $"Categories");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(category), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Category>();
        }
        /// <summary>
        /// Posts to Categories/Upsert under the application root, not under odata/melletix/. It
        /// serializes with System.Text.Json's default options rather than ODataJsonSerializer, so
        /// property names keep their C# casing. The response is awaited but neither checked nor
        /// returned.
        /// </summary>
        public async System.Threading.Tasks.Task UpsertCategory( MELLETIX.Server.Models.melletix.Category category = null)
        {
            // Plain string concatenation works because BaseUri ends with a slash: /app/ gives
            // /app/Categories/Upsert.
            var uri = new Uri(navigationManager.BaseUri + $"Categories/Upsert");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(category), System.Text.Encoding.UTF8, "application/json");

            await httpClient.SendAsync(httpRequestMessage);

        }

        /// <summary>
        /// Deletes Categories(id) and returns the response for the caller to check.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteCategory(int id = 0)
        {
            var uri = new Uri(baseUri, $"Categories({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Reads one category by key, with expand as the only option forwarded.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Category> GetCategoryById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Categories({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Category>();
        }
        /// <summary>
        /// Sends a PATCH to Categories(id) through ODataJsonSerializer and returns the raw
        /// response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateCategory(int id = 0, MELLETIX.Server.Models.melletix.Category category = null)
        {
            var uri = new Uri(baseUri, $"Categories({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(category), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Exports course assignments to Excel, resolved against the application root like the
        /// other exports.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportCourseAssignmentsToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/courseassignments/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/courseassignments/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV counterpart of the course-assignment export.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportCourseAssignmentsToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/courseassignments/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/courseassignments/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Passes the grid query's filter, order, paging and count flag to the string overload
        /// below, with no expand or select.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.CourseAssignment>> GetCourseAssignments(Radzen.Query query)
        {
            return await GetCourseAssignments(filter:$"{query.Filter}", orderby:$"{query.OrderBy}", expand:null, top:query.Top, skip:query.Skip, count:query.Top.HasValue && query.Skip.HasValue, format:null, select:null);
        }

        /// <summary>
        /// Lists course assignments: the given OData options are added to the CourseAssignments
        /// URI, and the body is read as an ODataServiceResult.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.CourseAssignment>> GetCourseAssignments(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"CourseAssignments");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.CourseAssignment>>();
        }
        /// <summary>
        /// Posts a new course assignment and returns the entity read from the response body.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseAssignment> CreateCourseAssignment( MELLETIX.Server.Models.melletix.CourseAssignment courseAssignment = null)
        {
            var uri = new Uri(baseUri, $"CourseAssignments");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseAssignment), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseAssignment>();
        }
        /// <summary>
        /// Deletes CourseAssignments(id); the default id of 0 addresses CourseAssignments(0).
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteCourseAssignment(int id = 0)
        {
            var uri = new Uri(baseUri, $"CourseAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Reads one course assignment by key; the other OData options are sent as null.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseAssignment> GetCourseAssignmentById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"CourseAssignments({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseAssignment>();
        }
        /// <summary>
        /// Sends a PATCH to CourseAssignments(id) and returns the raw response so the caller can
        /// inspect the status.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateCourseAssignment(int id = 0, MELLETIX.Server.Models.melletix.CourseAssignment courseAssignment = null)
        {
            var uri = new Uri(baseUri, $"CourseAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseAssignment), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Exports courses to Excel; a given file name is percent-encoded before it is placed
        /// between the quotes.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportCoursesToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/courses/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/courses/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV counterpart of the course export.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportCoursesToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/courses/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/courses/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Converts the grid query and passes it on, with count requested only when both Top and
        /// Skip are set.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Course>> GetCourses(Radzen.Query query)
        {
            return await GetCourses(filter:$"{query.Filter}", orderby:$"{query.OrderBy}", expand:null, top:query.Top, skip:query.Skip, count:query.Top.HasValue && query.Skip.HasValue, format:null, select:null);
        }

        /// <summary>
        /// Lists courses: the given OData options are added to the Courses URI, and the body is
        /// read as an ODataServiceResult of courses.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Course>> GetCourses(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Courses");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Course>>();
        }
        /// <summary>
        /// Posts a new course through ODataJsonSerializer and returns the entity parsed from the
        /// response.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Course> CreateCourse( MELLETIX.Server.Models.melletix.Course course = null)
        {
            var uri = new Uri(baseUri, $"Courses");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(course), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Course>();
        }
    }
}
