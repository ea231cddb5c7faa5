using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    // The Upsert endpoints take the client's whole object graph (System.Text.Json, names as declared) and save it row by row;
    // a row of a tenant the caller has not joined, saved or posted, answers 403.
    [Authorize]
    public abstract class UpsertControllerBase : Controller
    {
        protected readonly melletixContext context;

        // the tenants the caller has joined, read once per request
        private List<int?> callerTenants;

        protected UpsertControllerBase(melletixContext context)
        {
            this.context = context;
        }

        public override void OnActionExecuted(ActionExecutedContext executed)
        {
            if (executed.Exception is UnauthorizedAccessException)
            {
                // The tenant check in Save throws this exception, and it becomes 403 instead of a
                // server error.
                executed.Result = Forbid();
                executed.ExceptionHandled = true;
            }
        }

        // inserts the row (id 0 or unknown) or updates its columns; navigations are left alone. An update keeps the
        // created values; the caller's e-mail stamps modified, and created where the payload lacks it.
        protected async Task<T> Save<T>(T item) where T : class
        {
            // The posted values are cloned, so resetting the id and stamping never touch the
            // posted object.
            var values = context.Entry(item).CurrentValues.Clone();
            var email = User.FindFirstValue("email") ?? User.FindFirstValue(ClaimTypes.Email);
            // Every saved type needs an "id" key. An id of 0, or one that is not stored, leads to
            // an insert.
            var row = await context.Set<T>().FindAsync(values["id"]);
            // Both the posted tenant and the stored row's tenant are checked, so a row is never
            // moved into or out of a tenant the caller has not joined. A null or non-positive
            // tenant is not checked.
            foreach (var tenant in new[] { TenantOf(values), row == null ? null : TenantOf(context.Entry(row).CurrentValues) })
            {
                callerTenants ??= await context.TenantIdsOf(email).ToListAsync();
                if (tenant > 0 && !callerTenants.Contains(tenant))
                {
                    throw new UnauthorizedAccessException();
                }
            }
            if (row == null)
            {
                // The id is reset so the database assigns it, even when the posted id was merely
                // unknown.
                values["id"] = 0;
                Stamp(values, "created", DateTime.UtcNow, false);
                Stamp(values, "created_by", email, false);
                // A new instance is built from the scalar values, so the posted graph's
                // navigations never get attached. Callers must use the returned row.
                row = (T)values.ToObject();
                context.Add(row);
            }
            else
            {
                var saved = context.Entry(row).CurrentValues;
                // The stored created values overwrite whatever the payload sent.
                Stamp(values, "created", saved.Properties.Any(p => p.Name == "created") ? saved["created"] : null, true);
                Stamp(values, "created_by", saved.Properties.Any(p => p.Name == "created_by") ? saved["created_by"] : null, true);
                saved.SetValues(values);
            }
            var current = context.Entry(row).CurrentValues;
            Stamp(current, "modified", DateTime.UtcNow, true);
            // Without an e-mail claim, the stored modified_by is kept.
            Stamp(current, "modified_by", email ?? (current.Properties.Any(p => p.Name == "modified_by") ? current["modified_by"] : null), true);
            return row;
        }

        private static int? TenantOf(PropertyValues values)
        {
            return values.Properties.Any(p => p.Name == "tenant_id") ? values["tenant_id"] as int? : null;
        }

        private static void Stamp(PropertyValues values, string name, object value, bool always)
        {
            // A value counts as missing when it is null, an empty string or a default DateTime. A
            // column the type lacks is skipped.
            if (values.Properties.Any(p => p.Name == name) && (always || values[name] == null || values[name] as string == "" || values[name] is DateTime { Ticks: 0 }))
            {
                values[name] = value;
            }
        }

        // a quiz with its questions, options and answers: questions flagged inactive stay (inactive), options and
        // answers missing from a question are deleted, and a question's uploaded image is linked to it
        protected async Task<Quiz> SaveQuiz(Quiz quiz)
        {
            var saved = await Save(quiz);
            if (quiz.id == 0)
            {
                saved.active = true;
            }
            foreach (var question in quiz.QuizQuestions ?? [])
            {
                var row = await Save(question);
                // Linking through the navigation sets the question's quiz key even when the quiz
                // itself is new.
                row.Quiz = saved;
                row.tenant_id ??= saved.tenant_id;
                var options = (question.QuizQuestionOptions ?? []).Select(o => o.id).ToList();
                var answers = (question.QuizQuestionAnswers ?? []).Select(a => a.id).ToList();
                // A new question has no stored options or answers to delete. Deletion keeps only
                // the ids the question posted.
                context.QuizQuestionOptions.RemoveRange(context.QuizQuestionOptions.Where(o => question.id > 0 && o.question_id == question.id && !options.Contains(o.id)));
                context.QuizQuestionAnswers.RemoveRange(context.QuizQuestionAnswers.Where(a => question.id > 0 && a.question_id == question.id && !answers.Contains(a.id)));
                foreach (var option in question.QuizQuestionOptions ?? [])
                {
                    var optionRow = await Save(option);
                    optionRow.QuizQuestion = row;
                    optionRow.tenant_id ??= saved.tenant_id;
                }
                foreach (var answer in question.QuizQuestionAnswers ?? [])
                {
                    var answerRow = await Save(answer);
                    answerRow.QuizQuestion = row;
                    answerRow.tenant_id ??= saved.tenant_id;
                }
                // The image link is attached only when its id names a FileLink that is already
                // stored.
                if (question.FileLink?.id > 0 && await context.FileLinks.FindAsync(question.FileLink.id) is FileLink link)
                {
                    link.QuizQuestion = row;
                }
            }
            return saved;
        }
    }
}
