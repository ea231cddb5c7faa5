using Microsoft.AspNetCore.Mvc;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class LessonsController
    {
        // a deleted lesson is kept inactive: the pages read lessons with "active eq true"
        public override async Task<IActionResult> Delete(int key)
        {
            var item = await context.Lessons.FindAsync(key);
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
