using Microsoft.AspNetCore.Mvc;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class CoursesController
    {
        // a deleted course is kept inactive: the pages list courses with "active eq true"
        public override async Task<IActionResult> Delete(int key)
        {
            var item = await context.Courses.FindAsync(key);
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
