using Microsoft.AspNetCore.Mvc;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class CourseModulesController
    {
        // a deleted module is kept inactive: the pages read modules with "active eq true"
        public override async Task<IActionResult> Delete(int key)
        {
            var item = await context.CourseModules.FindAsync(key);
            if (item == null)
            {
                return NotFound();
            }
            item.active = false;
            await context.SaveChangesAsync();
            return NoContent();
        }
    }
}
