/*
 * Builds, by hand with RenderTreeBuilder, the controls for one course module as two pairs of
 * Radzen columns: a media pair (a file picker fed by fileLinksForFileLinkId next to an upload
 * control) and a quiz pair (a quiz picker fed by quizzesForQuizId next to New and Edit buttons).
 * Both methods write into the caller's builder and use the caller's templates and click handlers,
 * so the caller must already have opened the row these columns sit in. Each handler closure
 * captures its module, so one page-level method such as moduleFileSelected or UploadChange serves
 * every module. The shared uploadingFile flag and moduleUploadingIndex decide which pickers are
 * disabled and which module shows a spinner.
 */
using MELLETIX.Server.Models.melletix;
using RestSharp;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Radzen.Blazor;
using System.Security.Cryptography;
using Radzen;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class AddEditCourse : ComponentBase
    {
        #region Module Content

        // media selection and upload columns of a module
        private void BuildModuleMediaRow(RenderTreeBuilder builder, CourseModule module, RenderFragment<object> fileTypeTemplate)
        {
            // Sequence numbers restart at 0 inside each lambda because every RenderFragment gets
            // its own builder; the two top-level columns here use 0 to 3 and 4 to 7 in the
            // caller's builder.
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "SizeMD", 6);
            builder.AddAttribute(2, "Style", "align-content:center;");
            // The left half (SizeMD 6 of 12) holds a nested row split 2 to 10 between the label
            // and the picker.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder => {
                rowBuilder.OpenComponent<RadzenRow>(0);
                rowBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(colBuilder => {
                    colBuilder.OpenComponent<RadzenColumn>(0);
                    colBuilder.AddAttribute(1, "SizeMD", 2);
                    colBuilder.AddAttribute(2, "Style", "align-content:center;");
                    colBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(labelBuilder => {
                        labelBuilder.OpenComponent<RadzenLabel>(0);
                        labelBuilder.AddAttribute(1, "Text", "Select Media:");
                        labelBuilder.CloseComponent();
                    }));
                    colBuilder.CloseComponent();
                    colBuilder.OpenComponent<RadzenColumn>(4);
                    colBuilder.AddAttribute(5, "SizeMD", 10);
                    colBuilder.AddAttribute(6, "Style", "align-content:center");
                    colBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder => {
                        gridBuilder.OpenComponent<RadzenDropDownDataGrid<FileLink>>(0);
                        // Disabled follows the page-wide uploadingFile flag, so while any upload
                        // is running no module's media picker can be changed, not just the one
                        // uploading.
                        gridBuilder.AddAttribute(1, "Disabled", uploadingFile);
                        gridBuilder.AddAttribute(2, "TextProperty", "filename_display");
                        gridBuilder.AddAttribute(3, "Data", fileLinksForFileLinkId);
                        // Value only reflects module.FileLink; no ValueChanged is bound, so a
                        // selection reaches the module solely through moduleFileSelected in the
                        // Change callback.
                        gridBuilder.AddAttribute(4, "Value", module.FileLink);
                        // Change delivers the picked row as object, cast back to FileLink and
                        // passed together with the captured module.
                        gridBuilder.AddAttribute(5, "Change", EventCallback.Factory.Create<object>(this, (object args) => moduleFileSelected((FileLink)args, module)));
                        gridBuilder.AddAttribute(6, "AllowVirtualization", true);
                        gridBuilder.AddAttribute(7, "AllowFiltering", true);
                        gridBuilder.AddAttribute(8, "Style", "width:100%;");
                        gridBuilder.AddAttribute(9, "Columns", (RenderFragment)(columnsBuilder => {
                            columnsBuilder.OpenComponent<RadzenDropDownDataGridColumn>(0);
                            columnsBuilder.AddAttribute(1, "Property", "filename_display");
                            columnsBuilder.AddAttribute(2, "Title", "File Name");
                            columnsBuilder.AddAttribute(3, "Sortable", false);
                            columnsBuilder.AddAttribute(4, "Filterable", false);
                            columnsBuilder.CloseComponent();
                            columnsBuilder.OpenComponent<RadzenDropDownDataGridColumn>(5);
                            columnsBuilder.AddAttribute(6, "Title", "File Type");
                            columnsBuilder.AddAttribute(7, "Sortable", false);
                            columnsBuilder.AddAttribute(8, "Filterable", false);
                            // This column has no Property; its cell content comes entirely from
                            // the caller's fileTypeTemplate, which receives each row item as
                            // object.
                            columnsBuilder.AddAttribute(9, "Template", fileTypeTemplate);
                            columnsBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }));
                    colBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(4);
            builder.AddAttribute(5, "SizeMD", 6);
            builder.AddAttribute(6, "Style", "align-content:center;");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(uploadBuilder => {
                uploadBuilder.OpenComponent<RadzenUpload>(0);
                uploadBuilder.AddAttribute(1, "Multiple", false);
                uploadBuilder.AddAttribute(2, "ChooseText", "Upload Content");
                uploadBuilder.AddAttribute(3, "Icon", "upload");
                uploadBuilder.AddAttribute(4, "Accept", "*");
                // With Auto off, choosing a file does not send it; UploadChange receives the
                // choice together with this module.
                uploadBuilder.AddAttribute(5, "Auto", false);
                uploadBuilder.AddAttribute(6, "Change", EventCallback.Factory.Create<UploadChangeEventArgs>(this, (UploadChangeEventArgs args) => UploadChange(args, module)));
                // Every module's upload control assigns the same _uploadComp field, so the field
                // holds whichever capture callback ran last.
                uploadBuilder.AddComponentReferenceCapture(7, value => _uploadComp = (RadzenUpload)value);
                uploadBuilder.CloseComponent();
                // The spinner appears only beside the module whose index equals
                // moduleUploadingIndex; with an upload running for module index 2, only module 2
                // shows it.
                if (uploadingFile && moduleUploadingIndex == module.index) {
                    uploadBuilder.OpenComponent<RadzenProgressBarCircular>(8);
                    uploadBuilder.AddAttribute(9, "Style", "display:inline-block; overflow:visible; vertical-align: bottom;");
                    uploadBuilder.AddAttribute(10, "ProgressBarStyle", ProgressBarStyle.Primary);
                    // In Indeterminate mode the value is fixed at 100 and hidden, giving a
                    // spinning circle with no percentage.
                    uploadBuilder.AddAttribute(11, "Value", 100d);
                    uploadBuilder.AddAttribute(12, "ShowValue", false);
                    uploadBuilder.AddAttribute(13, "Mode", ProgressBarMode.Indeterminate);
                    uploadBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        // quiz selection and quiz buttons columns of a module
        private void BuildModuleQuizRow(RenderTreeBuilder builder, CourseModule module, RenderFragment quizLabel, Func<MouseEventArgs, Task> newQuizClick, Func<MouseEventArgs, Task> editQuizClick)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "SizeMD", 6);
            builder.AddAttribute(2, "Style", "align-content:center;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder => {
                rowBuilder.OpenComponent<RadzenRow>(0);
                rowBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(colBuilder => {
                    colBuilder.OpenComponent<RadzenColumn>(0);
                    colBuilder.AddAttribute(1, "SizeMD", 2);
                    colBuilder.AddAttribute(2, "Style", "align-content:center;");
                    // Unlike the media row, which hardcodes its "Select Media:" label, the quiz
                    // label fragment comes from the caller.
                    colBuilder.AddAttribute(3, "ChildContent", quizLabel);
                    colBuilder.CloseComponent();
                    colBuilder.OpenComponent<RadzenColumn>(4);
                    colBuilder.AddAttribute(5, "SizeMD", 10);
                    colBuilder.AddAttribute(6, "Style", "align-content:center; width:100%;");
                    colBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder => {
                        gridBuilder.OpenComponent<RadzenDropDownDataGrid<Quiz>>(0);
                        gridBuilder.AddAttribute(1, "TextProperty", "name");
                        gridBuilder.AddAttribute(2, "Data", quizzesForQuizId);
                        // Change copies the picked quiz's id into module.quiz_id, while
                        // ValueChanged stores the Quiz object itself, so both handlers together
                        // keep quiz_id and Quiz in step.
                        gridBuilder.AddAttribute(3, "Change", EventCallback.Factory.Create<object>(this, (object args) => { module.quiz_id = ((Quiz)args).id; }));
                        gridBuilder.AddAttribute(4, "AllowVirtualization", true);
                        gridBuilder.AddAttribute(5, "AllowFiltering", true);
                        gridBuilder.AddAttribute(6, "Style", "width:100%;");
                        gridBuilder.AddAttribute(7, "Value", module.Quiz);
                        gridBuilder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<Quiz>(this, (Quiz value) => { module.Quiz = value; }));
                        // Value, ValueChanged and ValueExpression together form the same triple a
                        // @bind-Value would generate; ValueExpression names module.Quiz as the
                        // bound property.
                        gridBuilder.AddAttribute(9, "ValueExpression", (System.Linq.Expressions.Expression<Func<Quiz>>)(() => module.Quiz));
                        gridBuilder.CloseComponent();
                    }));
                    colBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(4);
            builder.AddAttribute(5, "SizeMD", 6);
            builder.AddAttribute(6, "Style", "align-content:center;");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(buttonBuilder => {
                buttonBuilder.OpenComponent<RadzenButton>(0);
                buttonBuilder.AddAttribute(1, "Text", "New Quiz");
                buttonBuilder.AddAttribute(2, "Icon", "add");
                // Creating the callback with this as receiver makes the page re-render after
                // newQuizClick finishes, which matters because the handler can change module state
                // shown here.
                buttonBuilder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, newQuizClick));
                buttonBuilder.CloseComponent();
                buttonBuilder.OpenComponent<RadzenButton>(4);
                buttonBuilder.AddAttribute(5, "Text", "Edit Quiz");
                buttonBuilder.AddAttribute(6, "Icon", "edit");
                buttonBuilder.AddAttribute(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, editQuizClick));
                // Edit Quiz shows only when quiz_id is above 0, so 0 or less counts as no quiz;
                // picking a quiz with id 7 sets quiz_id to 7 and the next render shows the button,
                // while New Quiz is always shown.
                buttonBuilder.AddAttribute(8, "Visible", module.quiz_id > 0);
                buttonBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion
    }
}
