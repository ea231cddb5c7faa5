/*
 * Builds or edits a course in steps. OnParametersSetAsync waits for the cascaded user, then loads
 * the course with its lessons, modules, files and quizzes, and flattens the lesson modules into
 * one numbered CourseModules list. The lookup loaders fill the dropdown sources, and each query is
 * limited to the user's selected tenant. Leaving the first step with a valid form calls
 * FormSubmit, which stamps the audit fields, creates or updates the course through
 * melletixService, then reloads it with the same expansion. Adding, moving, removing and attaching
 * files or quizzes only change the in-memory CourseModules list, and a removed module that is
 * already saved is flagged with index -1 rather than dropped.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using System;
using Azure.Storage.Blobs;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class AddEditCourse
    {
        protected bool errorVisible;
        /// <summary>
        /// Null until the first load, and OnParametersSetAsync treats non-null as already loaded,
        /// so later parameter changes never reload it or overwrite the user's edits.
        /// </summary>
        protected Course course;


        RadzenUpload _uploadComp;
        /// <summary>
        /// True while a blob upload runs; paired with moduleUploadingIndex so the loader shows on
        /// the module receiving the file.
        /// </summary>
        protected bool uploadingFile = false;
        /// <summary>
        /// Set by OnStepChange, and leaving step 0 for another step is what triggers a save.
        /// </summary>
        protected int currentStep = 0;
        protected int previousStep = 0;
        RadzenButton courseSubmitButton;
        RadzenSteps radzenSteps;
        protected bool dataLoaded = false;
        /// <summary>
        /// Stays true for the whole of FormSubmit, including a failed call, because it is reset
        /// only after the catch.
        /// </summary>
        protected bool submittingData;

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected DialogService DialogService { get; set; }

        [Inject]
        protected TooltipService TooltipService { get; set; }

        [Inject]
        protected ContextMenuService ContextMenuService { get; set; }

        [Inject]
        protected NotificationService NotificationService { get; set; }

        [Inject]
        public melletixService melletixService { get; set; }

        [Inject]
        public GlobalsService globals { get; set; }

        /// <summary>
        /// Null until the layout cascades it; every query and audit stamp here reads its
        /// selectedTenantId, id or email.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }


        /// <summary>
        /// Null or 0 means a new course.
        /// </summary>
        [Parameter]
        public int? courseid { get; set; }

        // loads once the layout has cascaded the signed-in user: the lookups below read its tenant
        protected override async Task OnParametersSetAsync()
        {
            // Skips the load until the user exists and after a course has been loaded once.
            if (currentUser == null || course != null)
            {
                return;
            }
            // When no route value arrives, the id falls back to EditCourseId.
            courseid ??= EditCourseId;
            dataLoaded = false;
            // This empty course stays in place when there is no id or the lookup returns null, so
            // the page then shows a blank new-course form.
            course = new Server.Models.melletix.Course();

            if (courseid != null && courseid > 0)
            {
                var result = await melletixService.GetCourseById(expand: courseExpand, id: (int)courseid);

                if (result != null)
                {
                    course = result;
                    // Replaces CourseModules with the lesson modules renumbered from 0.
                    course.CourseModules = ModulesOf(course);
                }
            }

            //Create default models if needed
            //Course Modules start with a basic module
            if (course.CourseModules == null)
            {
                // A new course starts with one Basic module at index 0.
                course.CourseModules = new List<CourseModule>()
                {
                    new CourseModule()
                    {
                        index = 0,
                        course_module_type = CourseModule.ModuleType.Basic
                    }
                };
            }
            else
            {
                // Each module already bound to a file goes through moduleFileSelected so its
                // content_link is fetched again; this relies on FileLink being expanded by
                // courseExpand, and the calls run one after another.
                foreach (var item in course.CourseModules.Where(x => x.file_link_id != null))
                {
                    await moduleFileSelected(item.FileLink, item);
                }
            }

            // Both loaders run after course is set because their filters read course.id; a new
            // course (id 0) gets unattached files and quizzes with course_id eq 0.
            await fileLinksForFileLinkIdLoadData(new LoadDataArgs());
            await quizzesForQuizIdLoadData(new LoadDataArgs());

            // Set only after every lookup above has finished.
            dataLoaded = true;
        }

        // Course.CourseModules is no column: the modules shown here are those of the course's lessons, numbered in order
        protected const string courseExpand = "Tenant,Category,InstructionType,Status,Provider,FileLinks,GroupDefaultAssignments,Lessons($filter=active eq true;$expand=Modules($filter=active eq true;$expand=FileLink,Quiz($expand=QuizQuestions($filter=active eq true;$expand=QuizQuestionOptions)))),Quizzes";

        /// <summary>
        /// Orders lessons by index and each lesson's modules by index, concatenates them and
        /// overwrites each module's index with a running counter. For example, lesson 0 with
        /// modules at 0 and 1 plus lesson 1 with a module at 0 give indexes 0, 1 and 2. Lessons and
        /// each lesson's Modules must be loaded.
        /// </summary>
        internal static List<CourseModule> ModulesOf(Course course)
        {
            var index = 0;
            // The Select mutates the module entities in place, and ToList forces it to run exactly
            // once.
            return course.Lessons.OrderBy(x => x.index).SelectMany(x => x.Modules.OrderBy(m => m.index)).Select(m => { m.index = index++; return m; }).ToList();
        }

        protected IEnumerable<Server.Models.melletix.SubCategory> subcategoriesForsubcategoryId;
        /// <summary>
        /// A narrowed view of subcategoriesForsubcategoryId, rebuilt by category_idChange.
        /// </summary>
        protected IEnumerable<Server.Models.melletix.SubCategory> subCategoriesFiltered;
        protected async Task subcategoriesForsubcategoryIdLoadData(LoadDataArgs args)
        {
            try
            {
                // A count is requested only when both Top and Skip are given, that is for paged
                // loads, and no ordering is applied.
                var result = await melletixService.GetSubCategories(filter: $"tenant_id eq {currentUser.selectedTenantId}", orderby: null, expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), select: null);
                subcategoriesForsubcategoryId = result.Value.AsODataEnumerable();
                subcategoriesForsubcategoryIdCount = result.Count;
            }
            catch (Exception ex)
            {
                // The exception is swallowed after the notification, and the previous list and
                // count stay as they were.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Sub-Category"
                });
            }
        }
        protected IEnumerable<Server.Models.melletix.Category> categoriesForcategoryId;
        protected async Task categoriesForcategoryIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Filters by tenant and by created_by containing the typed text, with single
                // quotes doubled for the OData literal, so O'Neil becomes 'O''Neil'. An empty
                // filter yields contains(created_by, '') and matches every row.
                var result = await melletixService.GetCategories(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{(!string.IsNullOrEmpty(args.OrderBy) ? args.OrderBy : "" )}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), null);
                categoriesForcategoryId = result.Value.AsODataEnumerable();
                categoriesForcategoryIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Category"
                });
            }
        }
        protected IEnumerable<Server.Models.melletix.InstructionType> instructionTypesForinstructionTypeId;
        protected async Task instructionTypesForinstructionTypeIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Same query shape as the category loader, applied to instruction types.
                var result = await melletixService.GetInstructionTypes(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{(!string.IsNullOrEmpty(args.OrderBy) ? args.OrderBy : "" )}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), null);
                instructionTypesForinstructionTypeId = result.Value.AsODataEnumerable();
                instructionTypesForinstructionTypeIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load InstructionType"
                });
            }
        }
        protected IEnumerable<Server.Models.melletix.Provider> providersForproviderId;
        protected async Task providersForproviderIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Same query shape as the category loader, applied to providers.
                var result = await melletixService.GetProviders(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{(!string.IsNullOrEmpty(args.OrderBy) ? args.OrderBy : "" )}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), null);
                providersForproviderId = result.Value.AsODataEnumerable();
                providersForproviderIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Provider"
                });
            }
        }
        protected IEnumerable<Server.Models.melletix.Status> statusesForstatusId;
        protected async Task statusesForstatusIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Same query shape as the category loader, applied to statuses.
                var result = await melletixService.GetStatuses(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{(!string.IsNullOrEmpty(args.OrderBy) ? args.OrderBy : "" )}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), null);
                statusesForstatusId = result.Value.AsODataEnumerable();
                statusesForstatusIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Status"
                });
            }
        }
        protected IEnumerable<Server.Models.melletix.Tenant> tenantsFortenantId;
        protected async Task tenantsFortenantIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Same tenant and created_by filter, run against tenants.
                var result = await melletixService.GetTenants(filter: $"(tenant_id eq {currentUser.selectedTenantId}) and contains(created_by, '{(!string.IsNullOrEmpty(args.Filter) ? args.Filter.Replace("'", "''") : "")}')", orderby: $"{(!string.IsNullOrEmpty(args.OrderBy) ? args.OrderBy : "" )}", expand: null, top: args.Top, skip: args.Skip, count: (args.Top != null && args.Skip != null), null);
                tenantsFortenantId = result.Value.AsODataEnumerable();
                tenantsFortenantIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Tenant"
                });
            }
        }
        protected IEnumerable<Server.Models.melletix.FileLink> fileLinksForFileLinkId;
        protected RadzenTemplateForm<Server.Models.melletix.Course> courseForm;
        /// <summary>
        /// Each ...Count field holds result.Count from the last load of its list, which the paged
        /// dropdowns read.
        /// </summary>
        protected int subcategoriesForsubcategoryIdCount;

        protected Server.Models.melletix.SubCategory subcategoriesForsubcategoryIdValue;

        protected int categoriesForcategoryIdCount;

        protected Server.Models.melletix.Category categoriesForcategoryIdValue;

        protected int instructionTypesForinstructionTypeIdCount;

        protected Server.Models.melletix.InstructionType instructionTypesForinstructionTypeIdValue;

        protected int providersForproviderIdCount;

        protected Server.Models.melletix.Provider providersForproviderIdValue;

        protected int statusesForstatusIdCount;

        protected Server.Models.melletix.Status statusesForstatusIdValue;

        protected int tenantsFortenantIdCount;

        protected Server.Models.melletix.Tenant tenantsFortenantIdValue;

        protected int fileLinksForFileLinkIdCount;

        protected Server.Models.melletix.Tenant fileLinksForFileLinkIdValue;
        protected IEnumerable<Server.Models.melletix.Quiz> quizzesForQuizId;

        protected int quizzesForQuizIdCount;

        protected Server.Models.melletix.Tenant quizzesForQuizIdValue;

        /// <summary>
        /// Filters the already loaded subcategories in memory, so those must be loaded first. The
        /// query is deferred, so it reads course.category_id again each time it is enumerated.
        /// </summary>
        protected async Task category_idChange(object args)
        {
            subCategoriesFiltered = subcategoriesForsubcategoryId.Where(x => x.category_id == course.category_id);
        }

        protected async Task fileLinksForFileLinkIdLoadData(LoadDataArgs args)
        {
            try
            {
                // A saved course with id 12 gets "course_id eq 12 and tenant_id eq T". A new
                // course gets files tied to no course, completion or assignment, which lets it
                // pick up files uploaded before its first save.
                var result = await melletixService.GetFileLinks(filter: $"{(course?.id > 0 ? $"course_id eq {course.id}" : "( course_id eq null and course_completion_id eq null and course_assignment_id eq null )")} and tenant_id eq {currentUser.selectedTenantId}", orderby: null, expand: null, top: null, skip: null, count: null, select: null);
                fileLinksForFileLinkId = result.Value.AsODataEnumerable();
                fileLinksForFileLinkIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Files"
                });
            }
        }

        protected async Task quizzesForQuizIdLoadData(LoadDataArgs args)
        {
            try
            {
                // Questions and their options are expanded so that a module's quiz can be shown
                // without another call.
                var result = await melletixService.GetQuizzes(filter: $"course_id eq {course.id} and tenant_id eq {currentUser.selectedTenantId}", orderby: null, expand: "QuizQuestions($expand=QuizQuestionOptions)", top: null, skip: null, count: null, select: null);
                quizzesForQuizId = result.Value.AsODataEnumerable();
                quizzesForQuizIdCount = result.Count;
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Unable to load Files"
                });
            }
        }
        /// <summary>
        /// Stamps the audit fields, then saves or updates the course and reloads it from the
        /// server.
        /// </summary>
        protected async Task FormSubmit()
        {
            submittingData = true;

            //basic model items
            course.created = course.id == 0 ? System.DateTime.UtcNow : course.created;
            course.modified = System.DateTime.UtcNow;
            course.created_by = course.id == 0 ? currentUser.email : course.created_by;
            course.modified_by = currentUser.email;
            // The tenant is reset to the currently selected one even for an existing course.
            course.tenant_id = currentUser.selectedTenantId;
            course.owner_id = course.id == 0 ? currentUser.id : course.owner_id;

            try
            {
                // Id 0 means the course has never been stored.
                if (course.id == 0)
                {
                    await CreateCourse();
                }
                else
                {
                    await UpdateCourse();
                }

                // Re-fetches the course so that ids, lessons and modules come from the server, and
                // CourseModules is rebuilt by ModulesOf, which replaces the in-memory module list.
                if (course != null)
                {
                    course = await melletixService.GetCourseById(id: course.id, expand: courseExpand);
                    course.CourseModules = ModulesOf(course);

                }

                NotificationService.Notify(NotificationSeverity.Success, "Course Created");
            }
            catch (Exception ex)
            {
                // Any failure in create, update or reload ends here, and course keeps whatever
                // value it had reached.
                NotificationService.Notify(NotificationSeverity.Error, $"Error: {ex.Message}");
            }

            // Placed after the try/catch so that the busy state clears on both success and
            // failure.
            submittingData = false;
        }
        /// <summary>
        /// Stamps the audit fields and swaps course for the object the server returns. If that
        /// object has no modules, it gets the default Basic module again.
        /// </summary>
        protected async Task CreateCourse()
        {
            course.created = System.DateTime.UtcNow;
            course.modified = System.DateTime.UtcNow;
            course.created_by = currentUser.email;
            course.modified_by = currentUser.email;
            course.tenant_id = currentUser.selectedTenantId;
            course.owner_id = currentUser.id;
            course = await melletixService.CreateCourse(course);


            //if successfull add basic module
            if (course.CourseModules == null)
            {
                course.CourseModules = new List<CourseModule>() {
                    new CourseModule(){
                        index = 0,
                        course_module_type = CourseModule.ModuleType.Basic
                    }
                };
            }
        }
        protected async Task UpdateCourse()
        {
            course.modified = System.DateTime.UtcNow;
            course.modified_by = currentUser.email;
            // Sends the whole course, including whatever CourseModules it currently carries.
            await melletixService.UpdateCourse(course.id, course);
        }
        /// <summary>
        /// Only calls the service; the page neither navigates away nor clears course.
        /// </summary>
        protected async Task DeleteCourse()
        {
            await melletixService.DeleteCourse(id: course.id);
        }
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Closes the hosting dialog with a null result.
            DialogService.Close(null);
        }

        /// <summary>
        /// For each file, asks the service for an upload SAS URI, streams the file straight to that
        /// blob, reloads the file list, finds the new entry by display name and binds it to the
        /// module.
        /// </summary>
        private async Task UploadChange(UploadChangeEventArgs args, CourseModule module)
        {
            if (!args.Files.Any())
                return;
            foreach (var file in args.Files)
            {
                //Azure implementation
                var fileUrl = await melletixService.RequestFileUpload(courseId: course.id, filename: $"{file.Name}", tenantId: currentUser.selectedTenantId);

                //create blob and upload to azure.
                BlobClient blobClient = new BlobClient(new Uri(fileUrl.SasUri));
                // 1024L * 1024 * 1024 = 1,073,741,824 bytes (1 GiB) is the largest size
                // OpenReadStream allows; a bigger browser file throws.
                var fileData = file.OpenReadStream(1024L * 1024 * 1024);

                //show loader in ui
                uploadingFile = true;
                // Holds the module's id, which is 0 for a module not yet saved.
                moduleUploadingIndex = module.id;

                await blobClient.UploadAsync(fileData);

                //refresh file links and show new file
                await fileLinksForFileLinkIdLoadData(new LoadDataArgs());
                // Matches on display name only, so when names repeat the first returned entry
                // wins.
                var newFile = fileLinksForFileLinkId.FirstOrDefault(x => x.filename_display == file.Name);

                await moduleFileSelected(newFile, module);

                //clean up
                uploadingFile = false;
                // -1 means no module is uploading.
                moduleUploadingIndex = -1;

            }
        }

        /// <summary>
        /// Appends a Basic module whose index is the current list count, which also counts saved
        /// modules flagged -1.
        /// </summary>
        protected async Task AddNewModule()
        {
            course.CourseModules.Add(new CourseModule()
            {
                index = course.CourseModules.Count(),
                course_module_type = CourseModule.ModuleType.Basic
            ,
                tenant_id = currentUser.selectedTenantId
            });
        }

        /// <summary>
        /// Swaps the item's index with its upper neighbour. ElementAt(newIndex) assumes list
        /// position equals index, which holds because each move re-sorts the list. For example, an
        /// item at 2 sends the module at position 1 to 2 and takes 1 itself.
        /// </summary>
        protected async Task MoveModuleUp(MouseEventArgs args, CourseModule item)
        {
            if (item.index == 0) return; //if this is the first index dont move

            var orgIndex = item.index;
            var newIndex = item.index - 1;

            course.CourseModules.ElementAt(newIndex).index = orgIndex;
            item.index = newIndex;

            //reorder the list
            course.CourseModules = course.CourseModules.OrderBy(x => x.index).ToList();
        }
        /// <summary>
        /// The mirror of MoveModuleUp. The last index is Count - 1, so with 3 modules an item at 2
        /// stays put.
        /// </summary>
        protected async Task MoveModuleDown(MouseEventArgs args, CourseModule item)
        {
            if (item.index == course.CourseModules.Count() - 1) return; //if this is the last index dont move

            var orgIndex = item.index;
            var newIndex = item.index + 1;

            course.CourseModules.ElementAt(newIndex).index = orgIndex;
            item.index = newIndex;

            //reorder the list
            course.CourseModules = course.CourseModules.OrderBy(x => x.index).ToList();
        }

        /// <summary>
        /// Renumbers the other modules 0..n-1 in their current order. A saved module stays in the
        /// list with index -1, while an unsaved one is removed outright. For example, removing
        /// index 1 from 0, 1, 2 leaves 0 and 1.
        /// </summary>
        protected async Task RemoveModule(MouseEventArgs args, CourseModule item)
        {
            //reset index on all remaining items.
            var count = 0;
            foreach (var module in course.CourseModules.OrderBy(x => x.index).Except(new[] { item }))
            {
                module.index = count;
                count = count + 1;
            }

            if (item.id > 0)
            {
                item.index = -1; //flag as deleted
            }
            else
            {
                course.CourseModules.Remove(item);
            }

        }

        /// <summary>
        /// Binds both the file id and the navigation object, then asks the service for a blob link
        /// built from the internal filename and stores it as the module's content_link.
        /// </summary>
        protected async Task moduleFileSelected(Server.Models.melletix.FileLink fileLink, CourseModule module)
        {
            module.file_link_id = fileLink.id;
            module.FileLink = fileLink;

            //Azure stuff
            module.content_link = await melletixService.GetBlobLinkCourseData(fileLink.filename_internal);
        }

        /// <summary>
        /// Records the step change, and when leaving step 0 saves the course only if the form is
        /// valid; an invalid form still lets the step change.
        /// </summary>
        protected async Task OnStepChange(int index)
        {
            previousStep = currentStep;
            currentStep = index;

            if (previousStep == 0 && currentStep != 0)
            {
                if (courseForm.IsValid)
                    await FormSubmit();
            }

            // Sets the label of the next button for the new step.
            switch (index)
            {
                case 0:
                    nextText = "Save & Add Content";
                    break;
                case 1:
                    nextText = "Review & Complete";
                    break;
                case 2:
                    nextText = "Finish";
                    break;
                default:
                    break;
            }

            // Calls a page-level JavaScript function named ToTop, which must exist.
            await JSRuntime.InvokeVoidAsync("ToTop");
        }

        /// <summary>
        /// Opens AddEditQuiz with delayTransaction true. A returned quiz with id &gt; 0 is already
        /// stored, so the list reloads and only the id is bound; otherwise the unsaved quiz object
        /// is attached to the module.
        /// </summary>
        protected async Task UploadNewQuiz(MouseEventArgs args, CourseModule module)
        {
            Quiz myResult = await DialogService.OpenAsync<AddEditQuiz>("New Quiz", new Dictionary<string, object> { { "courseid", course.id }, { "delayTransaction", true } }, new DialogOptions() { Width = globals.dialogueWidth, });

            if (myResult != null)
            {

                if (myResult.id > 0)
                {   //updtae only - refresh the datasource so that values are loaded on next step, bind the id
                    await quizzesForQuizIdLoadData(new LoadDataArgs());
                    module.quiz_id = myResult.id;
                }
                else
                {   //quiz is not yet saved - bind to child object.
                    module.Quiz = myResult;
                }
            }

        }
        protected async Task EditQuiz(MouseEventArgs args, CourseModule module)
        {
            // Uses the quiz name as the dialog title and opens with delayTransaction false, so
            // module.Quiz must be set. The result is handled the same way as in UploadNewQuiz.
            Quiz myResult = await DialogService.OpenAsync<AddEditQuiz>(module.Quiz.name ?? "", new Dictionary<string, object> { { "quizid", module.quiz_id }, { "courseid", course.id }, { "delayTransaction", false } }, new DialogOptions() { Width = globals.dialogueWidth, });
            if (myResult != null)
            {

                if (myResult.id > 0)
                {   //updtae only - refresh the datasource so that values are loaded on next step, bind the id
                    await quizzesForQuizIdLoadData(new LoadDataArgs());
                    module.quiz_id = myResult.id;
                }
                else
                {   //quiz is not yet saved - bind to child object.
                    module.Quiz = myResult;
                }
            }
        }
    }
}
