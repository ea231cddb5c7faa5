using Microsoft.AspNetCore.Mvc;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    public partial class LessonUpsertController : UpsertControllerBase
    {
        public LessonUpsertController(melletixContext context) : base(context)
        {
        }

        // the lesson with its modules' order (modules missing from the list are left alone); returns the saved lesson
        [HttpPost("/Lessons/Upsert")]
        public async Task<IActionResult> Upsert([FromBody] Lesson lesson)
        {
            var saved = await Save(lesson);
            foreach (var module in lesson.Modules ?? [])
            {
                // Only modules already in this lesson are reordered. Ids of other lessons' modules
                // are ignored, so no module is moved here.
                if (await context.CourseModules.FindAsync(module.id) is CourseModule row && row.lesson_id == saved.id)
                {
                    row.index = module.index;
                }
            }
            await context.SaveChangesAsync();
            return Ok(saved);
        }
    }
}
