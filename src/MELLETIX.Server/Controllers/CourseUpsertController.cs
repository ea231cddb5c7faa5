/*
 * Saves a posted course through the base class, then applies the index of each of its lessons that
 * exists and belongs to it. For the older editor's payload it also saves the modules against the
 * course's first active lesson, creating one if needed. All of this is committed by the single
 * SaveChangesAsync at the end.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    public partial class CourseUpsertController : UpsertControllerBase
    {
        public CourseUpsertController(melletixContext context) : base(context)
        {
        }

        // the course with its lessons' order (lessons missing from the list are left alone); the older course editor
        // (AddEditCourse) also sends its modules, which belong to the course's first lesson
        [HttpPost("/Courses/Upsert")]
        public async Task<IActionResult> Upsert([FromBody] Course course)
        {
            var saved = await Save(course);
            foreach (var lesson in course.Lessons ?? [])
            {
                // Only an existing lesson of this same course takes the new index; its other
                // fields are left as they are.
                if (await context.Lessons.FindAsync(lesson.id) is Lesson row && row.course_id == saved.id)
                {
                    row.index = lesson.index;
                }
            }
            if (course.CourseModules?.Count > 0)
            {
                // Modules go to the lowest-index active lesson. saved.id > 0 keeps an unsaved
                // course from matching any lesson, in which case a lesson named after the course
                // is created.
                var lesson = await context.Lessons.Where(l => l.course_id == saved.id && saved.id > 0 && l.active).OrderBy(l => l.index).FirstOrDefaultAsync()
                    ?? await Save(new Lesson { name = saved.name, intro = "", index = 1, tenant_id = saved.tenant_id ?? 0 });
                lesson.Course = saved;
                foreach (var module in course.CourseModules)
                {
                    var row = await Save(module);
                    // A negative index marks the module inactive, and 0 or above marks it active.
                    row.active = module.index >= 0;
                    row.tenant_id ??= saved.tenant_id;
                    // Only a module without a lesson is moved under the first lesson.
                    if (row.lesson_id == 0)
                    {
                        row.Lesson = lesson;
                    }
                    // Only a quiz with id 0 is saved here; an existing quiz is left as it is.
                    if (module.Quiz?.id == 0)
                    {
                        row.Quiz = await SaveQuiz(module.Quiz);
                    }
                }
            }
            await context.SaveChangesAsync();
            return Ok(saved);
        }
    }
}
