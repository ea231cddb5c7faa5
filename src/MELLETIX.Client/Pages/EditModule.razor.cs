/*
 * Code-behind for a Blazor page that edits one course module. When Id is positive it loads the
 * module with its lesson, course, quiz and file link, then fills the quiz and file-link pick lists
 * for the current user's selected tenant. Users can pick an existing file, upload new files to
 * blob storage through a SAS URI returned by the service, or create and edit quizzes in a dialog.
 * Each of these updates the in-memory module, and Submit saves it. The pick-list loaders read the
 * module field, so ExistingModule must assign it before calling them.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Radzen;
using Radzen.Blazor;
using Microsoft.Extensions.Logging;
using Azure.Storage.Blobs;
using System.IO;
namespace MELLETIX.Client.Pages;
public partial class EditModule
{
    [Parameter] public int? Id { get; set; }
    
    [Inject]
    protected melletixService LmsService { get; set; }
    [Inject]
    protected DialogService DialogService { get; set; }
    [Inject]
    protected NotificationService NotificationService { get; set; } 
    [Inject]
    protected ILogger<EditModule> Logger { get; set; }
    [Inject]
    protected NavigationManager NavigationManager { get; set; }
    [Inject]
    public GlobalsService GlobalsService { get; set; }
    [Inject]
    protected IJSRuntime JsRuntime { get; set; }
    [CascadingParameter]
    public User CurrentUser { get; set; }
    CourseModule module = new CourseModule();
    /// <summary>
    /// Holds the id of the module whose file is uploading, or -1 when no upload is running.
    /// </summary>
    int moduleUploadingIndex = -1;
    bool uploadingFile = false;
    protected override async Task OnParametersSetAsync()
    {
        // A null Id compares false here, so a page without an Id keeps the empty module and loads
        // nothing.
        if (Id > 0)
        {
            await ExistingModule(Id.Value);
        }
    }
    async Task Submit()
    {
        try
        {
           await LmsService.UpdateCourseModule(module.id, module);
           // The page goes back in browser history only after the update succeeds; an error shows
           // an alert and the page stays put.
           await JsRuntime.InvokeVoidAsync("history.back");
        }
        catch (Exception)
        {
            DialogService.Alert("There was an issue saving the module. Please refres the page and try again.", "Error");
        }
    }
    private async Task ExistingModule(int id)
    {
        try
        {
            // The expand brings in Lesson with its Course, and the file-link loader reads
            // module.Lesson.Course.id, so it depends on this expand.
            module = await LmsService.GetCourseModuleById("Lesson($expand=Course), Quiz, FileLink", id);
            await quizzesForQuizIdLoadData(new LoadDataArgs());
            await fileLinksForFileLinkIdLoadData(new LoadDataArgs());
            if (module != null && module.FileLink != null)
            {
                module.content_link = await LmsService.GetBlobLinkCourseData(module.FileLink.filename_internal);
            }
        }
        catch (Exception e)
        {
            await DialogService.Alert("Failed to load module. Please refresh the page.", "Error");
            Logger.LogError(e.ToString());
        }
    }
    private async Task ModuleFileSelected(FileLink fileLink, CourseModule module)
    {
        module.file_link_id = fileLink.id; 
        module.FileLink = fileLink;
        // Sets both the foreign key and the navigation object, then replaces content_link with the
        // blob link for the chosen file.
        module.content_link = await LmsService.GetBlobLinkCourseData(fileLink.filename_internal);
    }
    private async Task UploadChange(UploadChangeEventArgs args, CourseModule module)
    {
        if (args.Files.Any())
        {
            foreach (var file in args.Files)
            {
                // Each file gets its own upload target in the module's course and the user's
                // tenant; the response carries the SasUri and the new FileLink.
                var result = await LmsService.RequestFileUpload(module.Lesson.Course.id, file.Name, CurrentUser.selectedTenantId);
                BlobClient blobClient = new BlobClient(new Uri(result.SasUri));
                // The limit is 1073741824 bytes (1 GiB); OpenReadStream throws for a larger file.
                Stream fileToUpload = file.OpenReadStream(1073741824L);
                uploadingFile = true;
                moduleUploadingIndex = module.id;
                await blobClient.UploadAsync(fileToUpload);
                // The list is reloaded so that the FileLink just created by the service can be
                // found by id and selected.
                await fileLinksForFileLinkIdLoadData(new LoadDataArgs());
                FileLink link = fileLinksForFileLinkId.FirstOrDefault(x => x.id == result.FileLink.id);
                await ModuleFileSelected(link, module);
                uploadingFile = false;
                moduleUploadingIndex = -1;
            }
        }
    }
    RadzenUpload _uploadComp;
    IEnumerable<FileLink> fileLinksForFileLinkId;
    async Task fileLinksForFileLinkIdLoadData(LoadDataArgs args)
    {
        if (module == null || CurrentUser == null){ return;}
    // With course 7 and tenant 3 the filter is "course_id eq 7 and tenant_id eq 3". A course id of
    // 0 instead selects files tied to no course, completion or assignment.
    var result = await LmsService.GetFileLinks(filter: $@"{(module.Lesson.Course.id > 0 ? $"course_id eq {module.Lesson.Course.id}" : "( course_id eq null and course_completion_id eq null and course_assignment_id eq null )")} and tenant_id eq {CurrentUser.selectedTenantId}");
        fileLinksForFileLinkId = result.Value.AsODataEnumerable();
    }
    //quiz
    async Task UploadNewQuiz(MouseEventArgs args, CourseModule module)
    {
        Quiz result = await DialogService.OpenAsync<AddEditQuiz>("New Quiz", new Dictionary<string, object>() { { "courseid", module.Lesson.Course.id }, {"delayTransaction", false } }, new DialogOptions() { Width = GlobalsService.dialogueWidth});
        if (result != null)
        {
            // A positive id means the quiz was saved, so the list is reloaded and both quiz_id and
            // Quiz are set. Otherwise only the Quiz object is attached and quiz_id is left
            // unchanged.
            if (result.id > 0)
            {
                await quizzesForQuizIdLoadData(new LoadDataArgs());
                module.quiz_id = result.id;
                module.Quiz = quizzesForQuizId.FirstOrDefault(x => x.id == result.id);
            }
            else
            { 
                module.Quiz = result;
            }
        }
    }
    IEnumerable<Quiz> quizzesForQuizId;
    async Task quizzesForQuizIdLoadData(LoadDataArgs args)
    {
        if (module == null || CurrentUser == null){ return;}
        // Loads every quiz of the tenant, not only the course's, with questions and their options
        // expanded.
        var result = await LmsService.GetQuizzes(filter: $@"tenant_id eq {CurrentUser.selectedTenantId}", expand: $@"QuizQuestions($expand=QuizQuestionOptions)");
        quizzesForQuizId = result.Value.AsODataEnumerable();
    }
    async Task EditQuiz(MouseEventArgs args, CourseModule module)
    {
        // Passing quizid makes the dialog edit the existing quiz; the title falls back to an empty
        // string when the name is null.
        Quiz result = await DialogService.OpenAsync<AddEditQuiz>(module.Quiz.name??"", new Dictionary<string, object>() { { "quizid", module.quiz_id }, { "courseid", module.Lesson.Course.id }, { "delayTransaction", false } }, new DialogOptions() { Width = GlobalsService.dialogueWidth });
        if (result != null)
        {
            if (result.id > 0)
            {
                await quizzesForQuizIdLoadData(new LoadDataArgs());
                module.quiz_id = result.id;
                module.Quiz = quizzesForQuizId.FirstOrDefault(x => x.id == result.id);
            }
            else
            {
                module.Quiz = result;
            }
        }
    }
}
