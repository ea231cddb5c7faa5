using Microsoft.AspNetCore.Mvc;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    public partial class QuizUpsertController : UpsertControllerBase
    {
        public QuizUpsertController(melletixContext context) : base(context)
        {
        }

        // the quiz with its questions, options and answers; returns the saved quiz so callers can read its id
        [HttpPost("/Quizzes/Upsert")]
        public async Task<IActionResult> Upsert([FromBody] Quiz quiz)
        {
            var saved = await SaveQuiz(quiz);
            await context.SaveChangesAsync();
            return Ok(saved);
        }
    }
}
