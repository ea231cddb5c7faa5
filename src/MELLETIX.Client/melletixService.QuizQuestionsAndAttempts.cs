/*
 * Wraps the OData endpoints for quiz questions, question answers, question options, quiz attempts,
 * attempt responses and suggestions in typed asynchronous calls on the shared melletixService.
 * Every request follows the same path: build a URI, create an HttpRequestMessage, pass it to a
 * matching partial On... hook, and only then send it through the class's httpClient. Entity calls
 * resolve against the baseUri field, while exports resolve against the navigation manager's base
 * address. Create, get-by-id and list calls deserialize the body with Radzen's ReadAsync; delete,
 * update and export calls return the raw HttpResponseMessage. Each Radzen.Query list overload
 * reduces to its string-parameter overload, so each collection's URI building lives in one place.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Security.Claims;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

using Radzen;

using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client
{
    public partial class melletixService
    {
        /// <summary>
        /// Posts a new question and returns the entity that ReadAsync deserializes from the
        /// response body, so any values the server fills in appear only in the returned object, not
        /// in the argument passed in.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizQuestion> CreateQuizQuestion(MELLETIX.Server.Models.melletix.QuizQuestion quizquestion = default(MELLETIX.Server.Models.melletix.QuizQuestion))
{
            // Relative resolution follows standard URI rules: a baseUri whose path ends in a
            // slash, such as /odata/melletix/, gives /odata/melletix/QuizQuestions, but without
            // the trailing slash the last segment of baseUri would be replaced instead of
            // extended.
            var uri = new Uri(baseUri, $"QuizQuestions");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            // The StringContent carries UTF-8 text labelled application/json. The body is attached
            // before the hook runs, so a hook implementation can inspect or replace it.
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizquestion), Encoding.UTF8, "application/json");
            // If no part of the partial class gives this hook a body, C# drops the call entirely.
            // If one does, it runs with the finished request just before sending, which makes it
            // the place to add headers or log.
            OnCreateQuizQuestion(httpRequestMessage);
            // The inner await sends the request and the outer await reads and deserializes the
            // body. SendAsync does not throw for error status codes, so any failure surfaces
            // through ReadAsync.
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizQuestion>();
        }
/// <summary>
/// These partial hooks are declarations without bodies. Their position among the methods has no
/// effect, as OnDeleteQuizQuestion being declared before DeleteQuizQuestion shows.
/// </summary>
partial void OnCreateQuizQuestion(HttpRequestMessage httpRequestMessage);
partial void OnDeleteQuizQuestion(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Sends DELETE to the keyed resource and returns the unread response. The caller must
        /// check IsSuccessStatusCode and owns the response's disposal.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteQuizQuestion(int id = default(int))
{
            // The key uses OData key syntax in parentheses: id 42 gives QuizQuestions(42), the
            // same address used by get, update and delete. The default id of 0 would target
            // QuizQuestions(0).
            var uri = new Uri(baseUri, $"QuizQuestions({id})");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
            OnDeleteQuizQuestion(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizQuestionById(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Fetches one question by key. expand comes before id in the parameter list, so positional
        /// callers must pass it first or use named arguments.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizQuestion> GetQuizQuestionById(string expand = default(string), int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizQuestions({id})");
            // GetODataUri adds the expand value as an OData $expand option on the keyed address,
            // asking the server to include the named related entities in the body.
            uri = uri.GetODataUri(expand: expand);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizQuestionById(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizQuestion>();
        }
partial void OnUpdateQuizQuestion(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// The id in the URI selects the row to change, separately from any key held in the
        /// serialized body. The response comes back unread, so success must be checked by the
        /// caller.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateQuizQuestion(int id = default(int), MELLETIX.Server.Models.melletix.QuizQuestion quizquestion = default(MELLETIX.Server.Models.melletix.QuizQuestion))
{
            var uri = new Uri(baseUri, $"QuizQuestions({id})");
            // The verb is built from the string PATCH rather than a predefined HttpMethod
            // property. The method sent on the wire is the same either way.
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), uri);
            // No change tracking is applied here, so the body holds whatever ODataJsonSerializer
            // writes for the whole object.
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizquestion), Encoding.UTF8, "application/json");
            OnUpdateQuizQuestion(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizQuestionAnswersToExcel(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Requests an Excel export of question answers and returns the raw response, whose content
        /// is the file. The caller decides how to save or stream it.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizQuestionAnswersToExcel(Radzen.Query query = null, string fileName = null)
{
            // The file name is URL-encoded and placed in single quotes inside the path, with null
            // or empty falling back to Export. For example, fileName Week 1 becomes
            // excel(fileName='Week%201'). When a query is given, ToUrl appends its options to that
            // path; otherwise the bare path is used.
            var uri = query != null ? query.ToUrl($"export/melletix/quizquestionanswers/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizquestionanswers/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            // Exports resolve against navigationManager.BaseUri, not the baseUri used by the
            // entity calls, so they reach routes served under the application's own base address.
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizQuestionAnswersToExcel(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizQuestionAnswersToCSV(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Has the same shape as the Excel export but targets the csv route. The file-name rule is
        /// written out in both methods, so a change to it must be made in each.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizQuestionAnswersToCSV(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/quizquestionanswers/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizquestionanswers/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizQuestionAnswersToCSV(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizQuestionAnswers(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Adapts a Radzen grid Query. query must not be null, because its members are read
        /// directly.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizQuestionAnswer>> GetQuizQuestionAnswers(Radzen.Query query)
{
            // Interpolating Filter and OrderBy turns null into an empty string. A count is
            // requested only when both Top and Skip are set: Top 10 with Skip 20 sends count true,
            // so the result carries a total for paging, while Top 10 alone sends false. Expand and
            // select are sent as null.
            return await GetQuizQuestionAnswers(filter: $"{query.Filter}", orderby: $"{query.OrderBy}", expand: null, top: query.Top, skip: query.Skip, count: query.Top.HasValue && query.Skip.HasValue, format: null, select: null);
        }
        /// <summary>
        /// Builds the QuizQuestionAnswers collection URI and lets GetODataUri attach the supplied
        /// values as OData system query options ($filter, $top, $skip, $orderby, $expand, $select,
        /// $count). The body deserializes into ODataServiceResult, which holds the page of items
        /// and the count when one was requested.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizQuestionAnswer>> GetQuizQuestionAnswers(string filter = default(string), string orderby = default(string), string expand = default(string), int? top = default(int?), int? skip = default(int?), bool? count = default(bool?), string format = default(string), string select = default(string))
{
            var uri = new Uri(baseUri, $"QuizQuestionAnswers");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select: select, count: count);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizQuestionAnswers(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizQuestionAnswer>>();
        }
partial void OnCreateQuizQuestionAnswer(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Uses the same POST flow as CreateQuizQuestion against QuizQuestionAnswers. The order is:
        /// create the message, fill it, run the hook, send. Moving the hook after SendAsync would
        /// leave it unable to affect the request.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizQuestionAnswer> CreateQuizQuestionAnswer(MELLETIX.Server.Models.melletix.QuizQuestionAnswer quizquestionanswer = default(MELLETIX.Server.Models.melletix.QuizQuestionAnswer))
{
            var uri = new Uri(baseUri, $"QuizQuestionAnswers");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizquestionanswer), Encoding.UTF8, "application/json");
            OnCreateQuizQuestionAnswer(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizQuestionAnswer>();
        }
partial void OnDeleteQuizQuestionAnswer(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Removes one answer by key. The response is handed back undisposed, so ownership passes
        /// to the caller.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteQuizQuestionAnswer(int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizQuestionAnswers({id})");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
            OnDeleteQuizQuestionAnswer(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizQuestionAnswerById(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Performs a keyed GET for one answer; with the default id of 0 the address becomes
        /// QuizQuestionAnswers(0).
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizQuestionAnswer> GetQuizQuestionAnswerById(string expand = default(string), int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizQuestionAnswers({id})");
            uri = uri.GetODataUri(expand: expand);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizQuestionAnswerById(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizQuestionAnswer>();
        }
partial void OnUpdateQuizQuestionAnswer(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Sends a PATCH for one answer to QuizQuestionAnswers(id). The hook sees both the keyed
        /// URI and the finished JSON body before sending.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateQuizQuestionAnswer(int id = default(int), MELLETIX.Server.Models.melletix.QuizQuestionAnswer quizquestionanswer = default(MELLETIX.Server.Models.melletix.QuizQuestionAnswer))
{
            var uri = new Uri(baseUri, $"QuizQuestionAnswers({id})");
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizquestionanswer), Encoding.UTF8, "application/json");
            OnUpdateQuizQuestionAnswer(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizQuestionOptionsToExcel(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Exports question options to Excel. With query null and fileName null, the relative path
        /// is export/melletix/quizquestionoptions/excel(fileName='Export'), resolved against the
        /// navigation base address.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizQuestionOptionsToExcel(Radzen.Query query = null, string fileName = null)
{
            // An empty string and null both select the Export fallback, because the check uses
            // string.IsNullOrEmpty. A name of only spaces is not empty and is encoded as %20
            // sequences.
            var uri = query != null ? query.ToUrl($"export/melletix/quizquestionoptions/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizquestionoptions/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizQuestionOptionsToExcel(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizQuestionOptionsToCSV(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Provides the CSV counterpart for question options; only the csv segment differs from the
        /// Excel route.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizQuestionOptionsToCSV(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/quizquestionoptions/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizquestionoptions/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizQuestionOptionsToCSV(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizQuestionOptions(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Maps a grid Query onto the option list call. Top 20 with Skip null sends count false, so
        /// no total is requested for that page.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizQuestionOption>> GetQuizQuestionOptions(Radzen.Query query)
{
            return await GetQuizQuestionOptions(filter: $"{query.Filter}", orderby: $"{query.OrderBy}", expand: null, top: query.Top, skip: query.Skip, count: query.Top.HasValue && query.Skip.HasValue, format: null, select: null);
        }
        /// <summary>
        /// Provides the string-parameter list call for QuizQuestionOptions. Every option left at
        /// its null default is passed to GetODataUri as null.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizQuestionOption>> GetQuizQuestionOptions(string filter = default(string), string orderby = default(string), string expand = default(string), int? top = default(int?), int? skip = default(int?), bool? count = default(bool?), string format = default(string), string select = default(string))
{
            var uri = new Uri(baseUri, $"QuizQuestionOptions");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select: select, count: count);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizQuestionOptions(httpRequestMessage);
            // Deserialization targets ODataServiceResult of QuizQuestionOption, so the response
            // must have the OData collection shape rather than a bare array.
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizQuestionOption>>();
        }
partial void OnCreateQuizQuestionOption(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Posts a new question option and returns the server's copy of it.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizQuestionOption> CreateQuizQuestionOption(MELLETIX.Server.Models.melletix.QuizQuestionOption quizquestionoption = default(MELLETIX.Server.Models.melletix.QuizQuestionOption))
{
            var uri = new Uri(baseUri, $"QuizQuestionOptions");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizquestionoption), Encoding.UTF8, "application/json");
            OnCreateQuizQuestionOption(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizQuestionOption>();
        }
partial void OnDeleteQuizQuestionOption(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Deletes one option. Id 7 addresses QuizQuestionOptions(7), and the status code is left
        /// for the caller to check.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteQuizQuestionOption(int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizQuestionOptions({id})");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
            OnDeleteQuizQuestionOption(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizQuestionOptionById(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Fetches one option, with an optional expand applied through GetODataUri.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizQuestionOption> GetQuizQuestionOptionById(string expand = default(string), int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizQuestionOptions({id})");
            uri = uri.GetODataUri(expand: expand);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizQuestionOptionById(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizQuestionOption>();
        }
partial void OnUpdateQuizQuestionOption(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Sends a PATCH for one option. Because id and body are separate arguments, a mismatch
        /// between them is not detected here.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateQuizQuestionOption(int id = default(int), MELLETIX.Server.Models.melletix.QuizQuestionOption quizquestionoption = default(MELLETIX.Server.Models.melletix.QuizQuestionOption))
{
            var uri = new Uri(baseUri, $"QuizQuestionOptions({id})");
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizquestionoption), Encoding.UTF8, "application/json");
            OnUpdateQuizQuestionOption(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizAttemptsToExcel(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Exports quiz attempts to Excel through the navigation-based export route.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizAttemptsToExcel(Radzen.Query query = null, string fileName = null)
{
            // The query's options are appended by ToUrl after the file-name path, so the path
            // segment stays the same whether or not a query is given.
            var uri = query != null ? query.ToUrl($"export/melletix/quizattempts/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizattempts/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizAttemptsToExcel(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizAttemptsToCSV(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Provides the CSV export of quiz attempts, built the same way as the Excel one.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizAttemptsToCSV(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/quizattempts/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizattempts/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizAttemptsToCSV(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizAttempts(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Maps a grid Query to the attempt list call. Skip 0 counts as set, so Top 10 with Skip 0
        /// still requests a count.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizAttempt>> GetQuizAttempts(Radzen.Query query)
{
            return await GetQuizAttempts(filter: $"{query.Filter}", orderby: $"{query.OrderBy}", expand: null, top: query.Top, skip: query.Skip, count: query.Top.HasValue && query.Skip.HasValue, format: null, select: null);
        }
        /// <summary>
        /// Provides the string-parameter list call for QuizAttempts, built on the same GetODataUri
        /// pattern as the other collections.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizAttempt>> GetQuizAttempts(string filter = default(string), string orderby = default(string), string expand = default(string), int? top = default(int?), int? skip = default(int?), bool? count = default(bool?), string format = default(string), string select = default(string))
{
            var uri = new Uri(baseUri, $"QuizAttempts");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select: select, count: count);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizAttempts(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizAttempt>>();
        }
partial void OnCreateQuizAttempt(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Posts a new attempt and returns the deserialized server response.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizAttempt> CreateQuizAttempt(MELLETIX.Server.Models.melletix.QuizAttempt quizattempt = default(MELLETIX.Server.Models.melletix.QuizAttempt))
{
            var uri = new Uri(baseUri, $"QuizAttempts");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizattempt), Encoding.UTF8, "application/json");
            OnCreateQuizAttempt(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizAttempt>();
        }
partial void OnDeleteQuizAttempt(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Deletes an attempt by key and returns the unread response.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteQuizAttempt(int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizAttempts({id})");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
            OnDeleteQuizAttempt(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizAttemptById(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Fetches one attempt by key. The expand option is applied after the key is placed in the
        /// path, so it lands in the query string.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizAttempt> GetQuizAttemptById(string expand = default(string), int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizAttempts({id})");
            uri = uri.GetODataUri(expand: expand);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizAttemptById(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizAttempt>();
        }
partial void OnUpdateQuizAttempt(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Sends a PATCH for one attempt to QuizAttempts(id) with the serialized object as the
        /// body.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateQuizAttempt(int id = default(int), MELLETIX.Server.Models.melletix.QuizAttempt quizattempt = default(MELLETIX.Server.Models.melletix.QuizAttempt))
{
            var uri = new Uri(baseUri, $"QuizAttempts({id})");
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizattempt), Encoding.UTF8, "application/json");
            OnUpdateQuizAttempt(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizAttemptResponsesToExcel(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Exports attempt responses to Excel using the quizattemptresponses route.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizAttemptResponsesToExcel(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/quizattemptresponses/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizattemptresponses/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizAttemptResponsesToExcel(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportQuizAttemptResponsesToCSV(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Provides the CSV export of attempt responses.
        /// </summary>
        public async Task<HttpResponseMessage> ExportQuizAttemptResponsesToCSV(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/quizattemptresponses/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/quizattemptresponses/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportQuizAttemptResponsesToCSV(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizAttemptResponses(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Maps a grid Query to the attempt response list call, under the same count rule of Top
        /// and Skip both being set.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizAttemptResponse>> GetQuizAttemptResponses(Radzen.Query query)
{
            return await GetQuizAttemptResponses(filter: $"{query.Filter}", orderby: $"{query.OrderBy}", expand: null, top: query.Top, skip: query.Skip, count: query.Top.HasValue && query.Skip.HasValue, format: null, select: null);
        }
        /// <summary>
        /// Provides the string-parameter list call for QuizAttemptResponses.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizAttemptResponse>> GetQuizAttemptResponses(string filter = default(string), string orderby = default(string), string expand = default(string), int? top = default(int?), int? skip = default(int?), bool? count = default(bool?), string format = default(string), string select = default(string))
{
            var uri = new Uri(baseUri, $"QuizAttemptResponses");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select: select, count: count);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizAttemptResponses(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.QuizAttemptResponse>>();
        }
partial void OnCreateQuizAttemptResponse(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Posts a new attempt response and returns the body the server sends back.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizAttemptResponse> CreateQuizAttemptResponse(MELLETIX.Server.Models.melletix.QuizAttemptResponse quizattemptresponse = default(MELLETIX.Server.Models.melletix.QuizAttemptResponse))
{
            var uri = new Uri(baseUri, $"QuizAttemptResponses");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizattemptresponse), Encoding.UTF8, "application/json");
            OnCreateQuizAttemptResponse(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizAttemptResponse>();
        }
partial void OnDeleteQuizAttemptResponse(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Deletes one attempt response by key.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteQuizAttemptResponse(int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizAttemptResponses({id})");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
            OnDeleteQuizAttemptResponse(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetQuizAttemptResponseById(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Fetches one attempt response by key.
        /// </summary>
        public async Task<MELLETIX.Server.Models.melletix.QuizAttemptResponse> GetQuizAttemptResponseById(string expand = default(string), int id = default(int))
{
            var uri = new Uri(baseUri, $"QuizAttemptResponses({id})");
            uri = uri.GetODataUri(expand: expand);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetQuizAttemptResponseById(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<MELLETIX.Server.Models.melletix.QuizAttemptResponse>();
        }
partial void OnUpdateQuizAttemptResponse(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Sends a PATCH for one attempt response. The unread response must be checked for success
        /// by the caller.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateQuizAttemptResponse(int id = default(int), MELLETIX.Server.Models.melletix.QuizAttemptResponse quizattemptresponse = default(MELLETIX.Server.Models.melletix.QuizAttemptResponse))
{
            var uri = new Uri(baseUri, $"QuizAttemptResponses({id})");
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), uri);
            httpRequestMessage.Content = new StringContent(Radzen.ODataJsonSerializer.Serialize(quizattemptresponse), Encoding.UTF8, "application/json");
            OnUpdateQuizAttemptResponse(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportSuggestionsToExcel(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Exports suggestions to Excel. Suggestions expose exports and listing here, but no
        /// create, get-by-id, update or delete calls.
        /// </summary>
        public async Task<HttpResponseMessage> ExportSuggestionsToExcel(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/suggestions/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/suggestions/excel(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportSuggestionsToExcel(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnExportSuggestionsToCSV(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Provides the CSV export of suggestions.
        /// </summary>
        public async Task<HttpResponseMessage> ExportSuggestionsToCSV(Radzen.Query query = null, string fileName = null)
{
            var uri = query != null ? query.ToUrl($"export/melletix/suggestions/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')") : $"export/melletix/suggestions/csv(fileName='{(!string.IsNullOrEmpty(fileName) ? UrlEncoder.Default.Encode(fileName) : "Export")}')";
            var absoluteUri = new Uri(new Uri(navigationManager.BaseUri), uri);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, absoluteUri);
            OnExportSuggestionsToCSV(httpRequestMessage);
            return await httpClient.SendAsync(httpRequestMessage);
        }
        partial void OnGetSuggestions(HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Maps a grid Query to the suggestion list call.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Suggestion>> GetSuggestions(Radzen.Query query)
{
            return await GetSuggestions(filter: $"{query.Filter}", orderby: $"{query.OrderBy}", expand: null, top: query.Top, skip: query.Skip, count: query.Top.HasValue && query.Skip.HasValue, format: null, select: null);
        }
        /// <summary>
        /// Builds the Suggestions collection URI with the supplied OData options and returns the
        /// deserialized page and optional count.
        /// </summary>
        public async Task<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Suggestion>> GetSuggestions(string filter = default(string), string orderby = default(string), string expand = default(string), int? top = default(int?), int? skip = default(int?), bool? count = default(bool?), string format = default(string), string select = default(string))
{
            var uri = new Uri(baseUri, $"Suggestions");
            uri = uri.GetODataUri(filter: filter, top: top, skip: skip, orderby: orderby, expand: expand, select: select, count: count);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            OnGetSuggestions(httpRequestMessage);
            return await (await httpClient.SendAsync(httpRequestMessage)).ReadAsync<Radzen.ODataServiceResult<MELLETIX.Server.Models.melletix.Suggestion>>();
        }
    }
}
