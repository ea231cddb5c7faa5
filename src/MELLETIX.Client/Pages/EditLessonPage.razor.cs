/*
 * Creates or edits a lesson. When the route carries a positive id, it loads that lesson with its
 * active modules, binds the lesson's name and intro to a validated form, and lists the modules in
 * a grid. Module order is held in each module's index field. The up and down buttons swap index
 * values with a neighbour, re-sort the list and recompute nextModuleIndex, which the add dialog
 * receives as the new module's index. Saving sends the whole lesson and steps back in browser
 * history, while deleting removes a module on the server before removing it from the local list.
 */
using System.Linq.Expressions;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages;
/// <summary>
/// The id segment is optional, so a plain /EditLesson leaves Id null and the page starts from a
/// blank lesson.
/// </summary>
[Route("/EditLesson/{id:int?}")]
public class EditLessonPage : ComponentBase
{
    /// <summary>
    /// A null or zero Id means a new lesson: nothing is loaded and the content section is hidden.
    /// </summary>
    [Parameter] public int? Id { get; set; }

    [Inject] protected melletixService LmsService { get; set; }
    [Inject] protected DialogService DialogService { get; set; }
    [Inject] protected ILogger<EditLessonPage> Logger { get; set; }
    [Inject] protected NavigationManager NavigationManager { get; set; }
    [Inject] protected IJSRuntime JsRuntime { get; set; }

    /// <summary>
    /// Starts as an empty lesson so the form can render before any load, and ExistingLesson
    /// replaces it outright.
    /// </summary>
    private Lesson lesson = new Lesson();
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree and null until the grid has rendered
    /// once.
    /// </summary>
    private RadzenDataGrid<CourseModule> moduleGrid;
    /// <summary>
    /// Index given to the next added module, kept one above the highest index in Modules, so
    /// indexes 1, 2 and 5 give 6.
    /// </summary>
    int nextModuleIndex = 0;

    protected override async Task OnParametersSetAsync()
    {
        // A lifted comparison is false for a null Id as well as for zero or negative values.
        // Because this runs on every parameter change, switching to another id reloads the lesson.
        if (Id > 0)
        {
            await ExistingLesson(Id.Value);
        }
    }
    async Task AddContent()
    {
        // The dialog result is null when it closes without a module, so a cancelled add changes
        // nothing.
        var result = await DialogService.OpenAsync<AddModuleDialog>("Add Module", new Dictionary<string, object> { { "LessonId", lesson.id }, { "ModuleIndex", nextModuleIndex } });

        if (result != null)
        {
            lesson.Modules.Add((CourseModule)(result));
            // Incremented only after a module is actually added, so each add gets a distinct
            // index.
            nextModuleIndex++;

            // The grid is reloaded so it shows the changed Modules collection.
            await moduleGrid?.Reload();
        }
    }
    /// <summary>
    /// Finds the module by reference and swaps its index value with the following module's, then
    /// re-sorts so the swap shows up as a move. For indexes 1, 2, 3, moving the first gives 2, 1,
    /// 3, and after sorting it sits second.
    /// </summary>
    void MoveDown(CourseModule module)
    {
        int index = 0;

        // Get index of the current module
        for (index = 0; index < lesson.Modules.Count(); index++)
        {
            if (lesson.Modules.ElementAt(index) == module)
                break;
        }

        // If we are at the end, do nothing
        if (index == lesson.Modules.Count() - 1) return;

        // Update the index of the other module
        int originalIndex = lesson.Modules.ElementAt(index + 1).index;
        lesson.Modules.ElementAt(index + 1).index = lesson.Modules.ElementAt(index).index;

        // Update the index of the selected module
        lesson.Modules.ElementAt(index).index = originalIndex;

        // Reorder the list
        lesson.Modules = lesson.Modules.OrderBy(x => x.index).ToList();

        // A swap only exchanges existing values, so this keeps nextModuleIndex at the maximum plus
        // one.
        nextModuleIndex = lesson.Modules.Select(x => x.index).Max() + 1;
    }
    /// <summary>
    /// Mirror of MoveDown: swaps index values with the preceding module and re-sorts.
    /// </summary>
    void MoveUp(CourseModule module)
    {
        int index = 0;

        // Get index of the current module
        for (index = 0; index < lesson.Modules.Count(); index++)
        {
            if (lesson.Modules.ElementAt(index) == module)
                break;
        }

        // If we are at the start, do nothing
        if (index == 0) return;

        // Update the index of the other module
        int originalIndex = lesson.Modules.ElementAt(index - 1).index;
        lesson.Modules.ElementAt(index - 1).index = lesson.Modules.ElementAt(index).index;

        // Update the index of the selected module
        lesson.Modules.ElementAt(index).index = originalIndex;

        // Reorder the list
        lesson.Modules = lesson.Modules.OrderBy(x => x.index).ToList();

        nextModuleIndex = lesson.Modules.Select(x => x.index).Max() + 1;
    }

    void ModuleClick(CourseModule module)
    {
        // The path has no leading slash, so NavigationManager resolves it against the app's base
        // URI.
        NavigationManager.NavigateTo($"EditModule/{module.id}");
    }

    /// <summary>
    /// Only this call sends the lesson anywhere; MoveUp and MoveDown change index values in memory
    /// alone, so reordering persists only when the lesson is saved.
    /// </summary>
    async Task Submit()
    {
        // A failure in either the save or the history step shows an alert and the page stays as it
        // is.
        try
        {
            await LmsService.UpsertLesson(lesson);
            await JsRuntime.InvokeVoidAsync("history.back");
        }
        catch (Exception ex)
        {
            DialogService.Alert("There was an issue saving the lesson. Please refres the page and try again.", "Error");
        }
    }

    private async Task DeleteModule(CourseModule module)
    {
        var confirm = await DialogService.Confirm("Are you sure you want to delete this module? This action cannot be undone.", "Confirm");
        // Confirm returns a nullable bool that is null when the dialog is dismissed, so only an
        // explicit yes goes on.
        if (confirm != true)
            return;

        // EnsureSuccessStatusCode throws on a non-success response, so the module leaves the local
        // list only after the server accepted the delete. nextModuleIndex is not lowered, so freed
        // indexes are not reused.
        try
        {
            (await LmsService.DeleteCourseModule(module.id)).EnsureSuccessStatusCode();
            lesson.Modules.Remove(module);
            this.StateHasChanged();

            await moduleGrid?.Reload();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex.ToString());
            await DialogService.Alert("There was an issue deleting the module. Please refresh the page and try again.", "Error");
        }
    }

    private async Task ExistingLesson(int id)
    {
        try
        {
            // The first argument asks for the Modules expanded with an OData-style filter that
            // keeps only active ones.
            lesson = await LmsService.GetLessonById($"Modules($filter=active eq true)", id);
            // Sorting by index makes the grid show the stored order from the start.
            lesson.Modules = lesson.Modules.OrderBy(x => x.index).ToList();

            if (lesson.Modules.Count > 0)
            {
                nextModuleIndex = lesson.Modules.Select(x => x.index).Max() + 1;
            }
            else
            {
                // An empty lesson starts numbering at 1.
                nextModuleIndex = 1;
            }
        }
        catch (Exception ex)
        {
            // On failure, lesson keeps its previous value, which is the blank lesson on first
            // load.
            await DialogService.Alert("Failed to load lesson. Please refresh the page.", "Error");
        }
    }

    /// <summary>
    /// Builds the markup in code. Blazor's diffing matches output by these sequence numbers, so
    /// each must stay unique and fixed to its position, and new elements need new numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Edit Lesson</h3>\r\n\r\n");
        builder.OpenComponent<PageTitle>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(3, "Lesson")));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");

        builder.OpenComponent<RadzenTemplateForm<Lesson>>(5);
        builder.AddComponentParameter(6, "Submit", EventCallback.Factory.Create<Lesson>(this, Submit));
        builder.AddComponentParameter(7, "Data", lesson);
        // The form body binds each input two-way through Value, ValueChanged and ValueExpression;
        // the expression lets validation tie messages to the bound field.
        builder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenElement(9, "div");
            formBuilder.AddAttribute(10, "style", "display: flex; flex-direction: column; gap: 0.5rem; width: 30rem");

            // Lesson title
            formBuilder.OpenElement(11, "div");
            formBuilder.AddMarkupContent(12, "<label class=\"field\">Lesson Title</label>\r\n            ");
            formBuilder.OpenComponent<RadzenTextBox>(13);
            // This Name must match the validator's Component value below, because that is how the
            // validator finds the input.
            formBuilder.AddComponentParameter(14, "Name", "Name");
            formBuilder.AddComponentParameter(15, "Style", "width: 100%");
            formBuilder.AddComponentParameter(16, "Value", lesson.name);
            formBuilder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => lesson.name = value));
            formBuilder.AddComponentParameter(18, "ValueExpression", (Expression<Func<string>>)(() => lesson.name));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(19, "\r\n            ");
            formBuilder.OpenComponent<RadzenRequiredValidator>(20);
            formBuilder.AddComponentParameter(21, "Component", "Name");
            formBuilder.AddComponentParameter(22, "Text", "Name is required.");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(23, "\r\n        ");

            // Lesson introduction
            formBuilder.OpenElement(24, "div");
            formBuilder.AddMarkupContent(25, "<label class=\"field\">Lesson Introduction</label>\r\n            ");
            formBuilder.OpenComponent<RadzenTextArea>(26);
            // Matched by the validator's Component value of "Intro".
            formBuilder.AddComponentParameter(27, "Name", "Intro");
            formBuilder.AddComponentParameter(28, "Rows", 10);
            formBuilder.AddComponentParameter(29, "Style", "width: 100%");
            formBuilder.AddComponentParameter(30, "Value", lesson.intro);
            formBuilder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => lesson.intro = value));
            formBuilder.AddComponentParameter(32, "ValueExpression", (Expression<Func<string>>)(() => lesson.intro));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(33, "\r\n            ");
            formBuilder.OpenComponent<RadzenRequiredValidator>(34);
            formBuilder.AddComponentParameter(35, "Component", "Intro");
            formBuilder.AddComponentParameter(36, "Text", "Introduction text is required.");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();

            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(37, "\r\n\r\n    ");

            // Lesson content, only shown for an existing lesson
            formBuilder.OpenElement(38, "div");
            // The section is hidden with CSS rather than left out, so the grid still renders and
            // its reference is captured for a new lesson too.
            formBuilder.AddAttribute(39, "style", "display: " + (Id == null || Id == 0 ? "none" : "inherit"));
            formBuilder.OpenElement(40, "div");
            formBuilder.AddAttribute(41, "style", "display: flex; justify-content: space-between; padding-bottom: 0.5rem; padding-top: 0.5rem;");
            formBuilder.AddMarkupContent(42, "<h4 style=\"width: fit-content\">Lesson Content</h4>\r\n            ");
            formBuilder.OpenComponent<RadzenButton>(43);
            formBuilder.AddComponentParameter(44, "ButtonStyle", ButtonStyle.Base);
            formBuilder.AddComponentParameter(45, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddContent));
            formBuilder.AddComponentParameter(46, "Text", "Add Content");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(47, "\r\n        ");

            formBuilder.OpenComponent<RadzenDataGrid<CourseModule>>(48);
            formBuilder.AddComponentParameter(49, "Data", lesson.Modules);
            formBuilder.AddComponentParameter(50, "EmptyText", "This lesson has no modules");
            formBuilder.AddAttribute(51, "Columns", (RenderFragment)(columnsBuilder =>
            {
                columnsBuilder.OpenComponent<RadzenDataGridColumn<CourseModule>>(52);
                columnsBuilder.AddComponentParameter(53, "Title", "Name");
                columnsBuilder.AddComponentParameter(54, "Property", "title");
                columnsBuilder.AddAttribute(55, "Template", (RenderFragment<CourseModule>)(data => cellBuilder =>
                {
                    cellBuilder.OpenComponent<RadzenButton>(56);
                    // Each lambda captures its own row's module, so the buttons act on that row.
                    cellBuilder.AddComponentParameter(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveUp(data)));
                    cellBuilder.AddComponentParameter(58, "Text", "^");
                    cellBuilder.AddComponentParameter(59, "Variant", Variant.Text);
                    cellBuilder.CloseComponent();
                    cellBuilder.AddMarkupContent(60, "\r\n                        ");
                    cellBuilder.OpenComponent<RadzenButton>(61);
                    cellBuilder.AddComponentParameter(62, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveDown(data)));
                    cellBuilder.AddComponentParameter(63, "Text", "v");
                    cellBuilder.AddComponentParameter(64, "Variant", Variant.Text);
                    cellBuilder.CloseComponent();
                    cellBuilder.AddMarkupContent(65, "\r\n                        ");
                    cellBuilder.OpenElement(66, "a");
                    // The void href keeps the browser from following the link, leaving navigation
                    // to the onclick handler.
                    cellBuilder.AddAttribute(67, "href", "javascript:void(0)");
                    cellBuilder.AddAttribute(68, "onclick", (Action)(() => ModuleClick(data)));
                    cellBuilder.AddContent(69, data.title);
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(70, "\r\n                ");

                columnsBuilder.OpenComponent<RadzenDataGridColumn<CourseModule>>(71);
                columnsBuilder.AddComponentParameter(72, "Title", "Type");
                columnsBuilder.AddAttribute(73, "Template", (RenderFragment<CourseModule>)(data => cellBuilder =>
                {
                    // Module types other than Basic and Quiz leave the cell empty.
                    if (data.course_module_type == CourseModule.ModuleType.Basic)
                    {
                        cellBuilder.AddMarkupContent(74, "<div>Media / Text</div>");
                    }
                    if (data.course_module_type == CourseModule.ModuleType.Quiz)
                    {
                        cellBuilder.AddMarkupContent(75, "<div>Quiz</div>");
                    }
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(76, "\r\n                ");

                columnsBuilder.OpenComponent<RadzenDataGridColumn<CourseModule>>(77);
                columnsBuilder.AddComponentParameter(78, "Title", "");
                columnsBuilder.AddAttribute(79, "Template", (RenderFragment<CourseModule>)(data => cellBuilder =>
                {
                    cellBuilder.OpenComponent<RadzenButton>(80);
                    cellBuilder.AddComponentParameter(81, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteModule(data)));
                    cellBuilder.AddComponentParameter(82, "Text", "Delete");
                    cellBuilder.CloseComponent();
                }));
                columnsBuilder.CloseComponent();
            }));
            // Stores the grid instance in moduleGrid so AddContent and DeleteModule can reload it.
            formBuilder.AddComponentReferenceCapture(83, value => moduleGrid = (RadzenDataGrid<CourseModule>)value);
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(84, "\r\n\r\n    ");

            // Save
            formBuilder.OpenElement(85, "div");
            formBuilder.AddAttribute(86, "style", "display: flex; padding-top: 0.5rem");
            formBuilder.OpenComponent<RadzenButton>(87);
            formBuilder.AddComponentParameter(88, "Text", "Save");
            // As a submit button it triggers the form's Submit callback, which the form invokes
            // only when the validators pass.
            formBuilder.AddComponentParameter(89, "ButtonType", ButtonType.Submit);
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
