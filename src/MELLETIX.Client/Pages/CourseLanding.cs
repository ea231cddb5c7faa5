/*
 * Blazor page that shows one course, the user's progress through it and whether their pass is
 * still current. On every parameter change, LoadData fetches the course and its active lessons and
 * sorts the lessons by index. It then calls LoadCompletion, which needs course to be loaded first.
 * Finally it sets completed, expired and expiration from the latest passed completion. StartCourse
 * reuses or creates an attempt, opens the lesson dialog at the next unfinished lesson, then
 * reloads everything. ReviewMaterial opens the first lesson read-only, without any attempt record.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MELLETIX.Client;
using MELLETIX.Client.Pages;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    [Route("/CourseLanding/{Id:int}")]
    public partial class CourseLanding
    {
        [Parameter]
        public int Id { get; set; }

        [Inject]
        protected melletixService LmsService { get; set; }

        [Inject]
        protected DialogService DialogService { get; set; }

        [Inject]
        protected Microsoft.Extensions.Logging.ILogger<CourseLanding> Logger{ get; set; }

        private Course course;
        private CourseCompletionProgress courseProgress;
        [CascadingParameter]
        public User CurrentUser { get; set; }

        private CourseCompletion inprogressCompletion;
        private bool completed;
        private bool expired;
        /// <summary>
        /// Stays at today unless a passed completion on a non-permanent course sets it.
        /// </summary>
        private DateTime expiration = DateTime.Today;
        /// <summary>
        /// Only updated when an unfinished attempt exists, so otherwise it keeps its earlier value.
        /// </summary>
        private double completionPercent;
        protected override async Task OnParametersSetAsync()
        {
            await LoadData();
            await base.OnParametersSetAsync();
        }

        private async Task ReviewMaterial()
        {
            if (course?.Lessons?.Count == 0) {
                return;
            }
            // CourseCompletionId 0 with ReviewOnly true lets the dialog show material without
            // recording against an attempt.
            await DialogService.OpenAsync<LessonAttemptDialog>(course?.name ?? "", new Dictionary<string, object>
            {
                { "LessonId", course?.Lessons?.FirstOrDefault()?.id ?? 0},
                { "CourseCompletionId", 0},
                { "ReviewOnly", true},
            });
        }

        private async Task StartCourse()
        {
            if(course?.Lessons?.Count == 0)
            {
                return;
            }
            try
            {
                // An unfinished attempt found by LoadCompletion is reused; a new record is created
                // only when none exists.
                if (inprogressCompletion == null)
                {
                    await StartNewAttempt();
                }
            }
            catch (Exception e)
            {
                await DialogService.Alert("There was an issue start the course attemp. Please refresh the page and try again.", "Error");
                Logger.LogError(e.ToString());
                return;
            }
            await DialogService.OpenAsync<LessonAttemptDialog>(course?.name ?? "", new Dictionary<string, object>
            {
                { "LessonId", GetNextLessonId()},
                { "CourseCompletionId", inprogressCompletion.id}
            });
            // Reloading after the dialog closes refreshes progress, completion percent and pass
            // status from whatever the lesson work saved.
            await LoadData();
            StateHasChanged();
        }

        /// <summary>
        /// Without progress data, picks the first lesson, which is the lowest index since LoadData
        /// sorted them. With progress, picks the lowest-Index lesson under 100 percent. For
        /// example, lessons at 100, 40 and 0 percent give the second one. When all are done, the
        /// result is 0.
        /// </summary>
        private int GetNextLessonId()
        {
            if (courseProgress == null)
            {
                return course.Lessons.FirstOrDefault()?.id ?? 0;
            }
            return courseProgress.LessonProgress.Where(x => x.PercentComplete < 100).MinBy(x => x.Index)?.LessonId ?? 0;
        }

        async Task StartNewAttempt()
        {
            if (inprogressCompletion != null) { return; }
            var newCompletion = new CourseCompletion()
            {
                tenant_id = CurrentUser?.selectedTenantId ?? 0,
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = CurrentUser?.email ?? "",
                modified_by = CurrentUser?.email ?? "",
                course_id = course?.id ?? 0,
                user_id = CurrentUser?.id ?? 0,
            };
            // The returned record's id is what StartCourse passes to the dialog as
            // CourseCompletionId.
            inprogressCompletion = await LmsService.CreateCourseCompletion(newCompletion);
        }
        async Task LoadCompletion()
        {
            // Cleared first so an attempt from an earlier load does not linger once it is
            // complete.
            inprogressCompletion = null;
            courseProgress = null;
            var completions = (await LmsService.GetCourseCompletions($"user_id eq {CurrentUser?.id ?? 0} and course_id eq {course.id}")).Value.AsODataEnumerable().ToList();
            if (completions.Count == 0) { return; }
            // The first record not marked complete is treated as the current attempt.
            var firstIncomplete = completions.FirstOrDefault(x => !x.complete);
            if (firstIncomplete != null)
            {
                inprogressCompletion = firstIncomplete;
                courseProgress = await LmsService.GetCourseCompletionProgress(inprogressCompletion.id);
                completionPercent = courseProgress.PercentComplete;
            }
        }

        async Task LoadData()
        {
            // A non-positive Id skips loading and leaves the previous state untouched.
            if (Id <= 0) { return; }
            try
            {
                course = await LmsService.GetCourseById($"Lessons($filter=active eq true; $expand=Modules($expand=CourseModuleCompletions)), CourseCompletions($filter=user_id eq {CurrentUser?.id ?? 0})", Id);
                course.Lessons = course.Lessons.OrderBy(x => x.index).ToList();
                await LoadCompletion();
                // Only passed completions count; the one with the latest date_completed decides
                // the status.
                var lastCompletion = course.CourseCompletions.Where(x => x.passed).MaxBy(x => x.date_completed);
                if (lastCompletion != null)
                {
                    if (course.permanent)
                    {
                        completed = true;
                        expired = false;
                        return;
                    }
                    // A null renewal period counts as one month. For example, a pass with a
                    // 12-month period expires 12 months after date_completed. A missing
                    // date_completed falls back to today, so it cannot yet be expired.
                    var renewalPeriod = course.renewal_period_months ?? 1;
                    expiration = (lastCompletion.date_completed ?? DateTime.Today).AddMonths(renewalPeriod);
                    completed = expiration >= DateTime.Today;
                    expired = DateTime.Today > expiration;
                    return;
                }
                // Reached only when no passed completion exists: not completed and treated as
                // expired.
                completed = false;
                expired = true;
            }
            catch (Exception e)
            {
                // Failures show an alert and log the exception; fields keep whatever was set
                // before the error.
                await DialogService.Alert("Failed to load course. Please refresh the page and try again.", "Error");
                Logger.LogError(e.ToString());
            }
        }
    }
}
