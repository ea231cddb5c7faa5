/*
 * Drives a page that creates a course, or loads and edits an existing one along with its active
 * lessons, ordered by their index field. When parameters are set, a missing or zero Id leaves a
 * blank course and any other Id loads that course. Lesson reordering swaps index values with a
 * neighbour and re-sorts the list. nextLessonIndex is shared by the reorder, load and add paths as
 * the index for the next new lesson. Saving validates the form, stamps audit and tenant fields,
 * upserts, then steps back in browser history.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    [Route("/AddEditCoursePage/{id:int?}")]
    public partial class AddEditCoursePage : ComponentBase
    {
        [Parameter]
        public int? Id { get; set; }

        [Inject]
        protected melletixService LmsService { get; set; }

        [Inject]
        protected DialogService DialogService { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected ILogger<AddEditCoursePage> Logger { get; set; }

        [Inject]
        protected IJSRuntime JsRuntime { get; set; }

        [CascadingParameter]
        public User CurrentUser { get; set; }

        /// <summary>
        /// Starts as an empty course so the create form has an object to bind to; a successful load
        /// for an existing Id replaces it.
        /// </summary>
        private Course course = new Course();

        private string title = "";

        private RadzenTemplateForm<Course> form;
        private RadzenDataGrid<Lesson> lessonGrid;

        /// <summary>
        /// Kept at one above the highest lesson index and passed to the add-lesson dialog.
        /// </summary>
        private int nextLessonIndex;
        /// <summary>
        /// Runs each time parameters are set, so a change of Id on the same page reloads or resets
        /// the title.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Id is null || Id == 0)
            {
                NewCourse();
            }
            else
            {
                await ExistingCourse((int)Id);
            }
        }

        private void NewCourse()
        {
            title = $"Create Course";
        }

        /// <summary>
        /// Example: with indexes 1, 2, 3, moving the lesson with index 2 down gives it 3 and its
        /// neighbour 2, so after re-sorting the order is 1, neighbour, moved lesson.
        /// </summary>
        private void MoveDown(Lesson lesson)
        {
            var i = 0;
            // Finds the lesson's position by reference equality.
            for (; i < course.Lessons.Count(); i++) 
            {
                if (course.Lessons.ElementAt(i) == lesson)
                {
                    break;
                }
            }
            // The last lesson has no lower neighbour, so nothing changes.
            if (i == course.Lessons.Count() - 1)
            {
                return;
            }
            var temp = course.Lessons.ElementAt(i + 1).index;
            course.Lessons.ElementAt(i + 1).index = course.Lessons.ElementAt(i).index;
            course.Lessons.ElementAt(i).index = temp;

            // Re-sorting makes the list order follow the swapped index values.
            course.Lessons = course.Lessons.OrderBy(x => x.index).ToList();

            nextLessonIndex = course.Lessons.Select(x => x.index).Max() + 1;
        }

        private void MoveUp(Lesson lesson)
        {
            var i = 0;
            for (; i < course.Lessons.Count(); i++)
            {
                if (course.Lessons.ElementAt(i) == lesson) 
                {
                    break; 
                }
            }
            // The first lesson cannot move further up.
            if (i == 0)
            {
                return;
            }
            var temp = course.Lessons.ElementAt(i - 1).index;
            course.Lessons.ElementAt(i - 1).index = course.Lessons.ElementAt(i).index;
            course.Lessons.ElementAt(i).index = temp;

            course.Lessons = course.Lessons.OrderBy(x => x.index).ToList();

            nextLessonIndex = course.Lessons.Select(x => x.index).Max() + 1;
        }

        private async Task ExistingCourse(int id)
        {
            title = $"Edit Course";

            try
            {
                // The expand argument asks for only active lessons.
                course = await LmsService.GetCourseById("Lessons($filter=active eq true)", id);

                course.Lessons = course.Lessons.OrderBy(x => x.index).ToList();
                // Max throws on an empty sequence, so a course with no lessons starts numbering at
                // 1.
                if (course.Lessons.Count > 0)
                {
                    nextLessonIndex = course.Lessons.Select(x => x.index).Max() + 1;
                }
                else
                {
                    nextLessonIndex = 1;
                }
            }
            catch (Exception e)
            {
                await DialogService.Alert("Failed to load course. Please refresh the page.", "Error");
                Logger.LogError(e.ToString());
            }
        }

        private async Task Save()
        {
            if (form?.EditContext.Validate() != true)
            {
                return;
            }
            try
            {
                course.modified = DateTime.UtcNow;
                // An id of 0 means the course has not been stored yet, so creation fields are set
                // only then and kept as loaded otherwise.
                course.created = course.id == 0 ? DateTime.UtcNow : course.created;
                course.modified_by = CurrentUser?.email ?? "";
                course.created_by = course.id == 0 ? CurrentUser?.email ?? "" : course.created_by;
                // Falls back to tenant 0 when no user is cascaded.
                course.tenant_id = CurrentUser?.selectedTenantId ?? 0;
                await LmsService.UpsertCourse(course);
                // Runs only after the upsert returns without throwing, so failures keep the user
                // on the page.
                await JsRuntime.InvokeVoidAsync("history.back");
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
                await DialogService.Alert("There was an issue saving the course. Please refresh and try again.", "Error");
            }
        }

        private async Task DeleteLesson(Lesson lesson)
        {
            var confirmed = await DialogService.Confirm("Are you sure you want to delete this lesson? This action cannot be undone.", "Confirm");
            if (confirmed != true)
            {
                return;
            }
            try
            {
                (await LmsService.DeleteLesson(lesson.id)).EnsureSuccessStatusCode();
                // Removal happens only after a success status, because EnsureSuccessStatusCode
                // throws into the catch otherwise.
                course.Lessons.Remove(lesson);
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
                await DialogService.Alert("There was an issue deleting the lesson. Please refresh and try again.", "Error");
            }
            // The refresh runs whether or not the delete succeeded.
            StateHasChanged();
            await lessonGrid?.Reload();
        }

        private void LessonClick(Lesson lesson)
        {
            NavigationManager.NavigateTo($"EditLesson/{lesson.id}");
        }

        //dialogs
        private async Task AddLesson()
        {
            // The dialog gets the course id and the index to assign; a null result means it closed
            // without a lesson.
            var result = await DialogService.OpenAsync<AddLessonDialog>("Add Lesson", new Dictionary<string, object>() { { "CourseId", course.id}, { "LessonIndex", nextLessonIndex } });
            if (result is not null)
            {
                // Advancing the counter keeps the next added lesson's index distinct from this
                // one.
                nextLessonIndex++;
                course.Lessons.Add(result);
                await lessonGrid?.Reload();
            }
        }
    }
}
