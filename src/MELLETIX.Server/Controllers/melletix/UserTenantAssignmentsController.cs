using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.UriParser;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class UserTenantAssignmentsController
    {
        // The pages search the assignments' users with a filter on the expanded User ("User($filter=...;$expand=...)"),
        // a projection EF Core cannot translate. The rows of the query's own $filter are read from the database
        // with everything the pages expand, and the rest of the query runs on them in memory.
        public override IQueryable<UserTenantAssignment> Get()
        {
            IQueryable<UserTenantAssignment> rows = context.UserTenantAssignments
                .Include(i => i.Tenant)
                .Include(i => i.User).ThenInclude(i => i.UserJobRole)
                .Include(i => i.User).ThenInclude(i => i.BusinessUnit)
                .Include(i => i.User).ThenInclude(i => i.UserGroupAssignments).ThenInclude(i => i.Group)
                .AsSplitQuery();
            var options = new ODataQueryOptions<UserTenantAssignment>(new ODataQueryContext(Request.GetModel(), typeof(UserTenantAssignment), Request.ODataFeature().Path), Request);
            if (options.Filter != null)
            {
                rows = (IQueryable<UserTenantAssignment>)options.Filter.ApplyTo(rows, new ODataQuerySettings());
            }
            return rows.ToList().AsQueryable();
        }
    }
}
