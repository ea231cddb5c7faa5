/*
 * Client wrappers over the server's OData endpoints for courses, completions, modules, file links,
 * groups, lookups, tenants, users and their assignments, plus export, upsert and v2 endpoints.
 * Each method builds one URI, sends one request through the shared httpClient, and either returns
 * the raw HttpResponseMessage or reads the body into a model. OData calls resolve against baseUri
 * and serialize with ODataJsonSerializer. Exports, upserts and v2 posts resolve against
 * navigationManager.BaseUri, and the upserts and v2 posts serialize with System.Text.Json and
 * graphOptions. Only CreateCourseCompletionv2 checks a status code itself; every other method
 * leaves that to ReadAsync or to the caller.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Radzen;

namespace MELLETIX.Client
{
    public partial class melletixService
    {
        /// <summary>
        /// Example: id 7 with expand "CourseModules" requests Courses(7) with an $expand option.
        /// Every other option is passed as null, so expand is the only one that can be added.
        /// submitCourseModules calls this to learn which module ids the server still holds.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Course> GetCourseById(string expand = null, int id = 0)
        {
            // The key is formatted straight into the path, so the default id of 0 requests
            // Courses(0).
            var uri = new Uri(baseUri, $"Courses({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Course>();
        }
        /// <summary>
        /// The whole serialized course goes out as the PATCH body, addressed by the id argument
        /// rather than by the object's own id. The response is returned unread, so the caller
        /// judges success. The course editor shown here saves through UpsertCourse instead.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateCourse(int id = 0, MELLETIX.Server.Models.melletix.Course course = null)
        {
            var uri = new Uri(baseUri, $"Courses({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(course), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// The DELETE carries no body. Only the key in the path selects the row, and the response
        /// is handed back for the caller to check.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteCourse(int id = 0)
        {
            var uri = new Uri(baseUri, $"Courses({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Every non-null argument becomes the matching OData option. For example, top 10 with skip
        /// 20 asks for the third page of ten, and count true asks for the total alongside that
        /// page.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.CourseCompletion>> GetCourseCompletions(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"CourseCompletions");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.CourseCompletion>>();
        }
        /// <summary>
        /// Fetches one completion by key. Passing expand pulls related rows in the same request
        /// instead of a second call.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseCompletion> GetCourseCompletionById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"CourseCompletions({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseCompletion>();
        }
        /// <summary>
        /// The server's copy comes back as the return value, and the argument is left as it was.
        /// Unlike the upsert methods, nothing is written back into the object passed in.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseCompletion> CreateCourseCompletion( MELLETIX.Server.Models.melletix.CourseCompletion courseCompletion = null)
        {
            var uri = new Uri(baseUri, $"CourseCompletions");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseCompletion), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseCompletion>();
        }
        /// <summary>
        /// The key comes from id, not from the serialized object, and the unread response goes back
        /// to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateCourseCompletion(int id = 0, MELLETIX.Server.Models.melletix.CourseCompletion courseCompletion = null)
        {
            var uri = new Uri(baseUri, $"CourseCompletions({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseCompletion), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// The key in the path decides which completion is removed; there is no body.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteCourseCompletion(int id = 0)
        {
            var uri = new Uri(baseUri, $"CourseCompletions({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Reads one module by key, and the optional expand works the same way as in the other
        /// by-id reads.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseModule> GetCourseModuleById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"CourseModules({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseModule>();
        }
        /// <summary>
        /// submitCourseModules calls this for modules without an id and discards the result. The
        /// local module therefore keeps id 0 until the course is fetched again.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseModule> CreateCourseModule( MELLETIX.Server.Models.melletix.CourseModule courseModule = null)
        {
            var uri = new Uri(baseUri, $"CourseModules");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseModule), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseModule>();
        }
        /// <summary>
        /// submitCourseModules patches every module with a positive id here after stamping its
        /// modified fields. It does not read the response that comes back.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateCourseModule(int id = 0, MELLETIX.Server.Models.melletix.CourseModule courseModule = null)
        {
            var uri = new Uri(baseUri, $"CourseModules({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseModule), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Called once for each id the server copy has and the local list lacks. It runs before any
        /// update or create in that save.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteCourseModule(int id = 0)
        {
            var uri = new Uri(baseUri, $"CourseModules({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Posts one module completion and returns the server's reading of the body; the argument
        /// object is not changed.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.CourseModuleCompletion> CreateCourseModuleCompletion( MELLETIX.Server.Models.melletix.CourseModuleCompletion courseModuleCompletion = null)
        {
            var uri = new Uri(baseUri, $"CourseModuleCompletions");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(courseModuleCompletion), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.CourseModuleCompletion>();
        }
        /// <summary>
        /// Example: filter "tenant_id eq 3" with orderby "name" becomes the $filter and $orderby
        /// options on FileLinks.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.FileLink>> GetFileLinks(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"FileLinks");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.FileLink>>();
        }
        /// <summary>
        /// Reads one file link by key, with an optional expand for related rows.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.FileLink> GetFileLinkById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"FileLinks({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.FileLink>();
        }
        /// <summary>
        /// Sends DELETE FileLinks(id) and returns the response unread.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteFileLink(int id = 0)
        {
            var uri = new Uri(baseUri, $"FileLinks({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// The path sits under the app's base address, not baseUri. The file name is URL-encoded
        /// and falls back to Export when null or empty. For example, "My groups" becomes
        /// fileName='My%20groups', and an apostrophe is encoded too, so it cannot close the quoted
        /// literal.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportGroupsToExcel(Radzen.Query query = null, string fileName = null)
        {
            // With a query, ToUrl adds the query's options to this same export path. Without one,
            // the bare path is requested, which carries no filter at all.
            var uri = query != null ? query.ToUrl($"export/melletix/groups/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/groups/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Uses the same URL scheme as the Excel variant, with csv in place of excel; the name
        /// encoding and the Export fallback are identical.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportGroupsToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/groups/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/groups/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Example: top 10, skip 0 and count true request the first ten groups along with the total
        /// count for a pager.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Group>> GetGroups(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Groups");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Group>>();
        }
        /// <summary>
        /// Reads one group by key. Expand can bring its assignments or other related rows in the
        /// same call.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Group> GetGroupById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Groups({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Group>();
        }
        /// <summary>
        /// Posts a new group and returns the parsed response, so any id assigned by the server is
        /// found in the return value.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Group> CreateGroup( MELLETIX.Server.Models.melletix.Group group = null)
        {
            var uri = new Uri(baseUri, $"Groups");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(group), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Group>();
        }
        /// <summary>
        /// Patches Groups(id) with the serialized group. The caller checks the returned status.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateGroup(int id = 0, MELLETIX.Server.Models.melletix.Group group = null)
        {
            var uri = new Uri(baseUri, $"Groups({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(group), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Deletes Groups(id) without a body and returns the raw response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteGroup(int id = 0)
        {
            var uri = new Uri(baseUri, $"Groups({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Posts one default assignment for a group and returns the server's reading of it.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.GroupDefaultAssignment> CreateGroupDefaultAssignment( MELLETIX.Server.Models.melletix.GroupDefaultAssignment groupDefaultAssignment = null)
        {
            var uri = new Uri(baseUri, $"GroupDefaultAssignments");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(groupDefaultAssignment), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.GroupDefaultAssignment>();
        }
        /// <summary>
        /// Patches an existing default assignment addressed by id and returns the unread response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateGroupDefaultAssignment(int id = 0, MELLETIX.Server.Models.melletix.GroupDefaultAssignment groupDefaultAssignment = null)
        {
            var uri = new Uri(baseUri, $"GroupDefaultAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(groupDefaultAssignment), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Removes one default assignment by key, leaving the group itself untouched by this call.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteGroupDefaultAssignment(int id = 0)
        {
            var uri = new Uri(baseUri, $"GroupDefaultAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Reads the instruction-type lookup list with optional paging, sorting and filtering.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.InstructionType>> GetInstructionTypes(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"InstructionTypes");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.InstructionType>>();
        }
        /// <summary>
        /// Reads one instruction type by key, with an optional expand.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.InstructionType> GetInstructionTypeById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"InstructionTypes({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.InstructionType>();
        }
        /// <summary>
        /// Posts a new instruction type and returns the body the server sent back.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.InstructionType> CreateInstructionType( MELLETIX.Server.Models.melletix.InstructionType instructionType = null)
        {
            var uri = new Uri(baseUri, $"InstructionTypes");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(instructionType), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.InstructionType>();
        }
        /// <summary>
        /// Patches InstructionTypes(id) and hands back the unread response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateInstructionType(int id = 0, MELLETIX.Server.Models.melletix.InstructionType instructionType = null)
        {
            var uri = new Uri(baseUri, $"InstructionTypes({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(instructionType), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Lists invite codes with the usual options. A caller looking up a single code would pass
        /// it in filter, since this wrapper has no by-key read for invite codes.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.InviteCode>> GetInviteCodes(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"InviteCodes");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.InviteCode>>();
        }
        /// <summary>
        /// Posts a new invite code and returns the stored copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.InviteCode> CreateInviteCode( MELLETIX.Server.Models.melletix.InviteCode inviteCode = null)
        {
            var uri = new Uri(baseUri, $"InviteCodes");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(inviteCode), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.InviteCode>();
        }
        /// <summary>
        /// Reads one lesson by key. Lessons are written through UpsertLesson, so expand is the way
        /// to see a lesson's related rows after a save.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Lesson> GetLessonById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Lessons({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Lesson>();
        }
        /// <summary>
        /// Deletes Lessons(id) and returns the response for the caller to check.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteLesson(int id = 0)
        {
            var uri = new Uri(baseUri, $"Lessons({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Provider lookup list; a non-null count asks for the total alongside the page.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Provider>> GetProviders(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Providers");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Provider>>();
        }
        /// <summary>
        /// Reads one provider by key, with an optional expand.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Provider> GetProviderById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Providers({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Provider>();
        }
        /// <summary>
        /// Posts a new provider and returns the server's copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Provider> CreateProvider( MELLETIX.Server.Models.melletix.Provider provider = null)
        {
            var uri = new Uri(baseUri, $"Providers");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(provider), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Provider>();
        }
        /// <summary>
        /// Patches Providers(id) with the serialized provider and returns the raw response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateProvider(int id = 0, MELLETIX.Server.Models.melletix.Provider provider = null)
        {
            var uri = new Uri(baseUri, $"Providers({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(provider), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Quiz export under the app's base address; the name is encoded the same way as in the
        /// other exports.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportQuizzesToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/quizzes/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizzes/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV twin of the quiz export; only the final path segment differs.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportQuizzesToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/quizzes/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizzes/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Lists quizzes with any OData options, for example orderby "title desc" for reverse title
        /// order.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Quiz>> GetQuizzes(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Quizzes");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Quiz>>();
        }
        /// <summary>
        /// Reads one quiz by key. Expand can include the quiz's questions or other related rows in
        /// one request.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Quiz> GetQuizById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Quizzes({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Quiz>();
        }
        /// <summary>
        /// Posts a new quiz through the OData endpoint. UpsertQuiz is the variant that sends the
        /// whole object graph and writes the id back.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Quiz> CreateQuiz( MELLETIX.Server.Models.melletix.Quiz quiz = null)
        {
            var uri = new Uri(baseUri, $"Quizzes");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(quiz), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Quiz>();
        }
        /// <summary>
        /// Patches Quizzes(id) and returns the response unread.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateQuiz(int id = 0, MELLETIX.Server.Models.melletix.Quiz quiz = null)
        {
            var uri = new Uri(baseUri, $"Quizzes({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(quiz), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Status lookup list; a filter and paging pass straight through as OData options.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Status>> GetStatuses(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Statuses");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Status>>();
        }
        /// <summary>
        /// Reads one status by key, with an optional expand.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Status> GetStatusById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Statuses({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Status>();
        }
        /// <summary>
        /// Posts a new status and returns the stored copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Status> CreateStatus( MELLETIX.Server.Models.melletix.Status status = null)
        {
            var uri = new Uri(baseUri, $"Statuses");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(status), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Status>();
        }
        /// <summary>
        /// Patches Statuses(id) with the serialized status object.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateStatus(int id = 0, MELLETIX.Server.Models.melletix.Status status = null)
        {
            var uri = new Uri(baseUri, $"Statuses({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(status), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Lists sub-categories with the same options as the other list reads.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.SubCategory>> GetSubCategories(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"SubCategories");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.SubCategory>>();
        }
        /// <summary>
        /// Deletes SubCategories(id) and returns the raw response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteSubCategory(int id = 0)
        {
            var uri = new Uri(baseUri, $"SubCategories({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Lists tenants. A caller restricting them to a user's assignments would go through
        /// GetUserTenantAssignments and its filter instead.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Tenant>> GetTenants(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Tenants");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Tenant>>();
        }
        /// <summary>
        /// Reads one tenant by key, with an optional expand.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Tenant> GetTenantById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Tenants({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Tenant>();
        }
        /// <summary>
        /// Posts a new tenant and returns the server's copy, including any id it assigned.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Tenant> CreateTenant( MELLETIX.Server.Models.melletix.Tenant tenant = null)
        {
            var uri = new Uri(baseUri, $"Tenants");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(tenant), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Tenant>();
        }
        /// <summary>
        /// Patches Tenants(id) and returns the unread response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateTenant(int id = 0, MELLETIX.Server.Models.melletix.Tenant tenant = null)
        {
            var uri = new Uri(baseUri, $"Tenants({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(tenant), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.User>> GetUsers(Radzen.Query query)
        {
            // Adapter for a Radzen Query. String interpolation turns a null Filter or OrderBy into
            // an empty string, and a count is requested only when both Top and Skip are set.
            // Example: Top 10 with Skip 0 gives count true, while Top 10 alone gives false.
            return await GetUsers(filter:$"{query.Filter}", orderby:$"{query.OrderBy}", expand:null, top:query.Top, skip:query.Skip, count:query.Top.HasValue && query.Skip.HasValue, format:null, select:null);
        }

        /// <summary>
        /// Full-parameter user list that the Query overload forwards to.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.User>> GetUsers(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"Users");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.User>>();
        }
        /// <summary>
        /// Reads one user by key. Expand can bring in role, group or tenant assignments in the same
        /// request.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.User> GetUserById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"Users({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.User>();
        }
        /// <summary>
        /// Posts a new user through the OData endpoint and returns the body read back. UpsertUser
        /// instead sends the graph and updates the argument's id.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.User> CreateUser( MELLETIX.Server.Models.melletix.User user = null)
        {
            var uri = new Uri(baseUri, $"Users");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(user), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.User>();
        }
        /// <summary>
        /// Reads one user-group assignment by key, with an optional expand.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserGroupAssignment> GetUserGroupAssignmentById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"UserGroupAssignments({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserGroupAssignment>();
        }
        /// <summary>
        /// Posts one user-group assignment and returns the stored copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserGroupAssignment> CreateUserGroupAssignment( MELLETIX.Server.Models.melletix.UserGroupAssignment userGroupAssignment = null)
        {
            var uri = new Uri(baseUri, $"UserGroupAssignments");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userGroupAssignment), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserGroupAssignment>();
        }
        /// <summary>
        /// Patches UserGroupAssignments(id) with the serialized assignment.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateUserGroupAssignment(int id = 0, MELLETIX.Server.Models.melletix.UserGroupAssignment userGroupAssignment = null)
        {
            var uri = new Uri(baseUri, $"UserGroupAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userGroupAssignment), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Deletes one user-group assignment by key; the user and the group rows are not part of
        /// this call.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteUserGroupAssignment(int id = 0)
        {
            var uri = new Uri(baseUri, $"UserGroupAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Lists job roles with the usual options.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.UserJobRole>> GetUserJobRoles(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"UserJobRoles");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.UserJobRole>>();
        }
        /// <summary>
        /// Posts a new job role and returns the stored copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserJobRole> CreateUserJobRole( MELLETIX.Server.Models.melletix.UserJobRole userJobRole = null)
        {
            var uri = new Uri(baseUri, $"UserJobRoles");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userJobRole), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserJobRole>();
        }
        /// <summary>
        /// Lists user roles with any OData options.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.UserRole>> GetUserRoles(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"UserRoles");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.UserRole>>();
        }
        /// <summary>
        /// Posts a new user role and returns the server's reading of the body.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserRole> CreateUserRole( MELLETIX.Server.Models.melletix.UserRole userRole = null)
        {
            var uri = new Uri(baseUri, $"UserRoles");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userRole), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserRole>();
        }
        /// <summary>
        /// Posts one user-role assignment and returns the stored copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserRoleAssignment> CreateUserRoleAssignment( MELLETIX.Server.Models.melletix.UserRoleAssignment userRoleAssignment = null)
        {
            var uri = new Uri(baseUri, $"UserRoleAssignments");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userRoleAssignment), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserRoleAssignment>();
        }
        /// <summary>
        /// Example: filter "user_id eq 5" with expand "Tenant" lists one user's tenant links
        /// together with the tenant rows.
        /// </summary>
        public async System.Threading.Tasks.Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.UserTenantAssignment>> GetUserTenantAssignments(string filter = null, string orderby = null, string expand = null, int? top = null, int? skip = null, bool? count = null, string format = null, string select = null)
        {
            var uri = new Uri(baseUri, $"UserTenantAssignments");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select:select, count:count);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.UserTenantAssignment>>();
        }
        /// <summary>
        /// Reads one user-tenant assignment by key, with an optional expand.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserTenantAssignment> GetUserTenantAssignmentById(string expand = null, int id = 0)
        {
            var uri = new Uri(baseUri, $"UserTenantAssignments({id})");
            uri = uri.GetODataUri(filter:null, top:null, skip:null, orderby:null, expand:expand, select:null,count:null);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserTenantAssignment>();
        }
        /// <summary>
        /// Posts one user-tenant assignment and returns the stored copy.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.UserTenantAssignment> CreateUserTenantAssignment( MELLETIX.Server.Models.melletix.UserTenantAssignment userTenantAssignment = null)
        {
            var uri = new Uri(baseUri, $"UserTenantAssignments");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userTenantAssignment), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            return await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.UserTenantAssignment>();
        }
        /// <summary>
        /// Patches UserTenantAssignments(id) and returns the unread response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> UpdateUserTenantAssignment(int id = 0, MELLETIX.Server.Models.melletix.UserTenantAssignment userTenantAssignment = null)
        {
            var uri = new Uri(baseUri, $"UserTenantAssignments({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Patch, uri);
            httpRequestMessage.Content = new StringContent(ODataJsonSerializer.Serialize(userTenantAssignment), System.Text.Encoding.UTF8, "application/json");

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Instruction-type export under the app's base address; without a query the whole export
        /// path is requested with no filter.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportInstructionTypesToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/instructiontypes/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/instructiontypes/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV twin of the instruction-type export, with the same name encoding and the same Export
        /// fallback.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportInstructionTypesToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/instructiontypes/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/instructiontypes/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Deletes InstructionTypes(id) and returns the raw response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteInstructionType(int id = 0)
        {
            var uri = new Uri(baseUri, $"InstructionTypes({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Provider export, built the same way as the other Excel exports.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportProvidersToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/providers/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/providers/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV twin of the provider export.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportProvidersToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/providers/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/providers/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Deletes Providers(id) and returns the response for the caller to check.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteProvider(int id = 0)
        {
            var uri = new Uri(baseUri, $"Providers({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        /// <summary>
        /// Status export. When called from LookupGrid, the query already carries the tenant clause
        /// and the visible-column select.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportStatusesToExcel(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/statuses/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/statuses/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// CSV twin of the status export.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> ExportStatusesToCSV(Radzen.Query query = null, string fileName = null)
        {
            var uri = query != null ? query.ToUrl($"export/melletix/statuses/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/statuses/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var fullUri = new Uri(new Uri(navigationManager.BaseUri), uri);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, fullUri);

            return await httpClient.SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// Deletes Statuses(id) and returns the raw response.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteStatus(int id = 0)
        {
            var uri = new Uri(baseUri, $"Statuses({id})");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);

            return await httpClient.SendAsync(httpRequestMessage);
        }
        // the upserts post the whole object graph; a back reference (such as a group assignment's User) is left out
        private static readonly JsonSerializerOptions graphOptions = new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.IgnoreCycles };

        /// <summary>
        /// Sends the whole course, nested objects included, in one POST, then copies the returned
        /// id onto the argument. Only the top-level id is written back; nested objects in the
        /// argument keep the ids they had.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Course> UpsertCourse( MELLETIX.Server.Models.melletix.Course course = null)
        {
            // Joined by plain concatenation onto navigationManager.BaseUri, which in Blazor ends
            // with a slash, so the path sits under the app root and outside baseUri.
            var uri = new Uri(navigationManager.BaseUri + $"Courses/Upsert");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            // IgnoreCycles writes a repeated reference as null. Without it, System.Text.Json would
            // throw on the cycle between a parent and its children.
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(course, graphOptions), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            var result = await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Course>();
            // The argument is changed in place. This is how SubmitCourse turns a course with id 0
            // into a stored one without reassigning its own field.
            course.id = result.id;
            return result;
        }
        /// <summary>
        /// Posts the lesson graph and writes the returned id back onto the argument, the same way
        /// UpsertCourse does.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Lesson> UpsertLesson( MELLETIX.Server.Models.melletix.Lesson lesson = null)
        {
            var uri = new Uri(navigationManager.BaseUri + $"Lessons/Upsert");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(lesson, graphOptions), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            var result = await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Lesson>();
            // After this line, later saves of the same lesson object carry the stored id.
            lesson.id = result.id;
            return result;
        }
        /// <summary>
        /// Posts the quiz graph to Quizzes/Upsert and keeps the returned id on the argument.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.Quiz> UpsertQuiz( MELLETIX.Server.Models.melletix.Quiz quiz = null)
        {
            var uri = new Uri(navigationManager.BaseUri + $"Quizzes/Upsert");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(quiz, graphOptions), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            var result = await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.Quiz>();
            quiz.id = result.id;
            return result;
        }
        /// <summary>
        /// Posts the user graph. Assignments hanging off the user travel in the same request, with
        /// back links cut by graphOptions.
        /// </summary>
        public async System.Threading.Tasks.Task<MELLETIX.Server.Models.melletix.User> UpsertUser( MELLETIX.Server.Models.melletix.User user = null)
        {
            var uri = new Uri(navigationManager.BaseUri + $"Users/Upsert");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(user, graphOptions), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            var result = await httpResponseMessage.ReadAsync<MELLETIX.Server.Models.melletix.User>();
            // Only the user's own id is copied back; the nested assignments in the argument keep
            // the ids they had.
            user.id = result.id;
            return result;
        }
        /// <summary>
        /// Posts to CourseCompletions/v2 and returns nothing. Success is judged solely by the
        /// status code.
        /// </summary>
        public async System.Threading.Tasks.Task CreateCourseCompletionv2( MELLETIX.Server.Models.melletix.CourseCompletion courseCompletion = null)
        {
            var uri = new Uri(navigationManager.BaseUri + $"CourseCompletions/v2");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(courseCompletion, graphOptions), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            // A non-success status raises HttpRequestException here; it is the only method in this
            // class that fails on status by itself.
            httpResponseMessage.EnsureSuccessStatusCode();
        }
        /// <summary>
        /// Posts a quiz attempt to QuizAttempts/v2, serialized with graphOptions.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CreateQuizAttemptv2( MELLETIX.Server.Models.melletix.QuizAttempt quizAttempt = null)
        {
            var uri = new Uri(navigationManager.BaseUri + $"QuizAttempts/v2");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(quizAttempt, graphOptions), System.Text.Encoding.UTF8, "application/json");

            var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            // The response body is read as a single JSON boolean, and its meaning is set by the
            // server.
            return await httpResponseMessage.ReadAsync<bool>();
        }
        // a certificate is a course-data file: its read link comes the same way
        public async System.Threading.Tasks.Task<string> GetCertificate(string filename_internal)
        {
            // The internal file name is passed through unchanged, and the caller receives whatever
            // link string GetBlobLinkCourseData returns.
            return await GetBlobLinkCourseData(filename_internal);
        }
    }
}
