/*
 * Generic OData CRUD for one entity set. Get hands the whole set to EnableQuery, which applies the
 * client's $filter, $expand and paging. Get(key), Patch and Delete find a row by its int key, and
 * Post adds one. Each action is virtual, so a set's partial class can replace it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Data;

namespace MELLETIX.Server.Controllers.melletix
{
    // The OData actions every entity set under odata/melletix/ shares; a set's controller only names its type.
    [Authorize]
    public abstract partial class melletixControllerBase<T> : ODataController where T : class
    {
        protected readonly melletixContext context;

        protected melletixControllerBase(melletixContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Queries with more than ten levels of $expand or nested any/all, or with more than 1000
        /// nodes, are rejected instead of run.
        /// </summary>
        [HttpGet]
        [EnableQuery(MaxExpansionDepth = 10, MaxAnyAllExpressionDepth = 10, MaxNodeCount = 1000, HandleReferenceNavigationPropertyExpandFilter = true)]
        public virtual IQueryable<T> Get()
        {
            return context.Set<T>();
        }

        [HttpGet]
        [EnableQuery(MaxExpansionDepth = 10, MaxAnyAllExpressionDepth = 10, MaxNodeCount = 1000, HandleReferenceNavigationPropertyExpandFilter = true)]
        public virtual SingleResult<T> Get(int key)
        {
            // Reads the key by the name "id", so every T routed here needs an int property of that
            // name. SingleResult lets $expand and $select still apply to the one row.
            return SingleResult.Create(context.Set<T>().Where(i => EF.Property<int>(i, "id") == key));
        }

        [HttpPost]
        public virtual async Task<IActionResult> Post([FromBody] T item)
        {
            if (item == null)
            {
                return BadRequest();
            }
            context.Set<T>().Add(item);
            await context.SaveChangesAsync();
            // The entity now carries the key the database generated during SaveChangesAsync.
            return Created(item);
        }

        [HttpPatch]
        public virtual async Task<IActionResult> Patch(int key, [FromBody] Delta<T> patch)
        {
            var item = await context.Set<T>().FindAsync(key);
            if (item == null)
            {
                return NotFound();
            }
            // Only the properties present in the request body are changed; the rest keep their
            // stored values.
            patch.Patch(item);
            await context.SaveChangesAsync();
            return Updated(item);
        }

        [HttpDelete]
        public virtual async Task<IActionResult> Delete(int key)
        {
            var item = await context.Set<T>().FindAsync(key);
            if (item == null)
            {
                return NotFound();
            }
            // the rows that point at it are loaded, so that EF Core clears or removes them as each relationship says
            foreach (var collection in context.Entry(item).Collections)
            {
                await collection.LoadAsync();
            }
            context.Set<T>().Remove(item);
            await context.SaveChangesAsync();
            return NoContent();
        }
    }
}
