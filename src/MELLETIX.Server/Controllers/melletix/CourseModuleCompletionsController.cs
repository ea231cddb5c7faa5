using Microsoft.AspNetCore.Mvc;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class CourseModuleCompletionsController
    {
        // a lesson's module done (LessonAttemptDialog) may be the course's last one: its completion is closed then
        public override async Task<IActionResult> Post([FromBody] CourseModuleCompletion item)
        {
            var result = await base.Post(item);
            await CourseCompletionController.Close(context, HttpContext.RequestServices.GetRequiredService<IConfiguration>(), item?.course_completion_id);
            return result;
        }
    }
}
