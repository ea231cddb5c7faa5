/*
 * Serves CSV and Excel downloads of whichever melletixContext DbSet the route names, limited to
 * the caller's tenants. ApplyQuery finds the set by name, invokes Filter<T> through reflection for
 * its entity type, then applies $skip, $top and a Dynamic LINQ $select. Filter does the tenant
 * scoping, the $expand includes, an optional Radzen lambda tail, and the OData $filter and
 * $orderBy parsed against the odata/melletix model. Both endpoints enumerate the result and write
 * one column per simple-typed property of the row type, whether that is the entity or a $select
 * projection.
 */
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.OData.UriParser;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    // The export endpoints the client's Export<Set>ToExcel/ToCSV call: export/melletix/<set>/excel|csv(fileName='..')
    // for every entity set of melletixContext, with the query Radzen's Query.ToUrl appends: $filter and $orderBy in OData
    // syntax (parsed against the EDM of odata/melletix), $expand as dotted paths, $select with "A.B as C" projections.
    [Authorize]
    public partial class ExportmelletixController : Controller
    {
        private readonly melletixContext context;
        private readonly ODataOptions odataOptions;

        public ExportmelletixController(melletixContext context, IOptions<ODataOptions> odataOptions)
        {
            this.context = context;
            this.odataOptions = odataOptions.Value;
        }

        [HttpGet("/export/melletix/{set}/csv")]
        [HttpGet("/export/melletix/{set}/csv(fileName='{fileName}')")]
        public IActionResult ExportToCSV(string set, string fileName = null)
        {
            // A set name the context doesn't have gives 404.
            var query = ApplyQuery(set);
            if (query == null)
            {
                return NotFound();
            }
            // The columns come from the query's element type, so a $select projection exports only
            // its projected fields.
            var columns = Columns(query.ElementType);
            var csv = new StringBuilder().AppendLine(string.Join(",", columns.Select(c => c.Name)));
            foreach (var item in query)
            {
                // Values use the invariant culture; CsvValue quotes any value containing a comma,
                // quote or line break.
                csv.AppendLine(string.Join(",", columns.Select(c => CsvValue(c.GetValue(item)))));
            }
            // GetBytes writes UTF-8 with no byte-order mark; without a fileName the download is
            // "Export.csv".
            return File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv", $"{fileName ?? "Export"}.csv");
        }

        [HttpGet("/export/melletix/{set}/excel")]
        [HttpGet("/export/melletix/{set}/excel(fileName='{fileName}')")]
        public IActionResult ExportToExcel(string set, string fileName = null)
        {
            var query = ApplyQuery(set);
            if (query == null)
            {
                return NotFound();
            }
            var columns = Columns(query.ElementType);
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Sheet1");
            for (var c = 0; c < columns.Length; c++)
            {
                // The header takes row 1 and data starts at row 2.
                sheet.Cell(1, c + 1).Value = columns[c].Name;
            }
            var row = 1;
            foreach (var item in query)
            {
                row++;
                for (var c = 0; c < columns.Length; c++)
                {
                    var value = columns[c].GetValue(item);
                    // Enums are written as their names rather than numbers.
                    sheet.Cell(row, c + 1).Value = XLCellValue.FromObject(value is Enum ? value.ToString() : value, CultureInfo.InvariantCulture);
                }
            }
            // Column widths are fitted once all rows are written.
            sheet.Columns().AdjustToContents();
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"{fileName ?? "Export"}.xlsx");
        }

        // the set's rows as the query string asks for them; null when the context has no such set
        protected IQueryable ApplyQuery(string set)
        {
            // Only DbSet properties match, case-insensitively; for example, "coursecompletions"
            // finds CourseCompletions.
            var property = typeof(melletixContext).GetProperties().FirstOrDefault(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>) && string.Equals(p.Name, set, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                return null;
            }
            // Filter is generic, so reflection supplies T from the DbSet's type argument. The
            // property's exact name is passed so the EDM set lookup gets the right casing.
            var query = (IQueryable)GetType().GetMethod(nameof(Filter), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(property.PropertyType.GetGenericArguments()[0]).Invoke(this, [property.Name]);
            // A missing or non-numeric $skip or $top is ignored. Both apply after Filter's
            // ordering, so pages follow $orderBy.
            if (int.TryParse(Request.Query["$skip"], out var skip))
            {
                query = query.Skip(skip);
            }
            if (int.TryParse(Request.Query["$top"], out var top))
            {
                query = query.Take(top);
            }
            var select = $"{Request.Query["$select"]}";
            // "new (a, b as c)" makes a projected type, which changes the element type the
            // exporters read columns from.
            return string.IsNullOrEmpty(select) ? query : query.Select($"new ({select})");
        }

        // the set's rows of the caller's tenants with each dotted $expand path included, filtered and ordered. A page's $filter is OData
        // ("(tenant_id eq 5) and date_completed eq null"), optionally followed by " and " and the grid's own
        // filter, which Radzen writes as a C# lambda ("x => (x.name ?? \"\").Contains(\"a\")") and parses with its ExpressionParser.
        protected IQueryable Filter<T>(string set) where T : class
        {
            var tenants = context.TenantIdsOf(User.FindFirstValue("email") ?? User.FindFirstValue(ClaimTypes.Email));
            // Entities with tenant_id are scoped by it, and users by any tenant assignment. Any
            // other type has to have its own id among the caller's tenant ids.
            IQueryable<T> query = typeof(T).GetProperty("tenant_id") != null ? context.Set<T>().Where(x => tenants.Contains(EF.Property<int?>(x, "tenant_id")))
                : typeof(T) == typeof(User) ? (IQueryable<T>)context.Users.Where(u => u.UserTenantAssignments.Any(a => tenants.Contains(a.tenant_id)))
                : context.Set<T>().Where(x => tenants.Contains(EF.Property<int?>(x, "id")));
            foreach (var path in $"{Request.Query["$expand"]}".Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // Each path is a string Include such as "Course.Lessons", so nested navigations
                // load too.
                query = query.Include(path);
            }
            var filter = $"{Request.Query["$filter"]}";
            // Everything from the first "word =>" on is the lambda. For example, "(tenant_id eq 5)
            // and x => x.active" splits into "(tenant_id eq 5)" for OData and "x => x.active" for
            // Radzen.
            var lambda = Regex.Match(filter, @"\b\w+\s*=>");
            if (lambda.Success)
            {
                query = query.Where(Radzen.ExpressionParser.ParsePredicate<T>(filter[lambda.Index..], null));
                // This strips the "and" that joined the two parts, so the remaining OData text
                // parses alone.
                filter = Regex.Replace(filter[..lambda.Index], @"\s*\band\s*$", "");
            }

            var (model, services) = odataOptions.RouteComponents["odata/melletix"];
            var entitySet = model.EntityContainer.FindEntitySet(set);
            var orderBy = $"{Request.Query["$orderBy"]}";
            var queryContext = new ODataQueryContext(model, typeof(T), new ODataPath(new EntitySetSegment(entitySet)));
            // The route's own resolver is used, so name-resolution settings registered for
            // odata/melletix also apply here.
            var parser = new ODataQueryOptionParser(model, entitySet.EntityType, entitySet, new Dictionary<string, string> { ["$filter"] = filter, ["$orderby"] = orderBy })
            {
                Resolver = services.GetRequiredService<ODataUriResolver>()
            };
            // Turning null propagation off keeps the generated expressions free of null checks
            // that EF would otherwise have to translate into SQL.
            var settings = new ODataQuerySettings { HandleNullPropagation = HandleNullPropagationOption.False };
            IQueryable result = query;
            if (!string.IsNullOrEmpty(filter))
            {
                // An empty OData part, for example when the filter was only a lambda, skips this
                // step.
                result = new FilterQueryOption(filter, queryContext, parser).ApplyTo(result, settings);
            }
            return string.IsNullOrEmpty(orderBy) ? result : new OrderByQueryOption(orderBy, queryContext, parser).ApplyTo(result, settings);
        }

        // the columns of a row: its properties of simple types (navigations are left out)
        private static PropertyInfo[] Columns(Type type)
        {
            return type.GetProperties().Where(p => p.GetIndexParameters().Length == 0 && IsSimple(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType)).ToArray();
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        private static string CsvValue(object value)
        {
            // A null value becomes an empty cell, and surrounding whitespace is trimmed.
            var text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? "";
            return text.IndexOfAny([',', '"', '\r', '\n']) < 0 ? text : $"\"{text.Replace("\"", "\"\"")}\"";
        }
    }
}
