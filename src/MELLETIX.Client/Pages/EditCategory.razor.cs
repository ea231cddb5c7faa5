/*
 * A Blazor page, routed at /edit-category and requiring authorization, that loads one category by
 * the query-string id and lets the user edit its name and notes. OnInitializedAsync fills the
 * shared category field, and BuildRenderTree shows the form only once that field is non-null,
 * binding both inputs directly to the object's properties. On submit, FormSubmit stamps the
 * modification time and the cascaded user's email, sends the object through UpdateCategory and
 * closes the current dialog with it. If the save throws, the dialog stays open and an error alert
 * appears. The submittingData flag draws a full-screen saving overlay while the update is awaited.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages {
    [Authorize]
    [Route("/edit-category")]
    public class EditCategory : ComponentBase {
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

        /// <summary>
        /// Filled from the query string, so /edit-category?id=5 gives 5, and 0 when the key is
        /// absent. The same id is used for both loading and saving, so the record that is updated
        /// is the one that was loaded.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        /// <summary>
        /// Set to true at the start of FormSubmit and back to false after it, on success or
        /// failure. The overlay is visible during the awaited update because Blazor re-renders an
        /// event handler after its first incomplete await.
        /// </summary>
        protected bool submittingData = false;

        /// <summary>
        /// Until this load completes, category is null and the form stays hidden through its
        /// Visible parameter. The meaning of the null first argument is decided by the service.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            category = await melletixService.GetCategoryById(null, id);
        }

        /// <summary>
        /// Supplied by an ancestor as a cascading value; FormSubmit reads its email, so it has to
        /// be set before a save.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }
        /// <summary>
        /// Only a failed save sets this, and nothing here resets it, so once the alert appears it
        /// stays for the life of the component.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// The single object shared by loading, binding and saving; the inputs edit it in place.
        /// </summary>
        protected Category category;

        /// <summary>
        /// Reached through the form's Submit callback. The audit fields are stamped before
        /// UpdateCategory so the stored record carries them. On success the dialog closes with the
        /// edited object as its result. Any exception is caught, leaving the dialog open so the
        /// user can retry.
        /// </summary>
        protected async Task FormSubmit() {
            submittingData = true;
            try {
                category.modified = DateTime.UtcNow;
                category.modified_by = currentUser.email;
                await melletixService.UpdateCategory(id, category);
                DialogService.Close(category);
            } catch (System.Exception) {
                errorVisible = true;
            }
            // Runs after both paths, so the overlay disappears even after a failed save.
            submittingData = false;
        }

        /// <summary>
        /// Closing with null lets the opener tell a cancel from a save, which returns the category.
        /// Edits typed before cancelling stay on the local object but are not sent.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args) {
            DialogService.Close(null);
        }

        /// <summary>
        /// A hand-written render tree. The sequence numbers are fixed per call site so the diffing
        /// algorithm can match frames between renders; they have to stay unique and increasing
        /// within each builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(title => {
                title.AddContent(2, "Edit Category");
            }));
            builder.CloseComponent();

            // Drawn only while a save is in flight. The fixed, full-viewport div with z-index 99
            // covers the form and blocks clicks on it.
            if (submittingData) {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                // The template supplies the text shown with the spinner instead of the numeric
                // value.
                builder.AddAttribute(12, "Template", new RenderFragment(template => {
                    template.AddContent(13, "Saving...");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", new RenderFragment(column => {
                column.OpenComponent<RadzenAlert>(17);
                column.AddComponentParameter(18, "Shade", Shade.Lighter);
                column.AddComponentParameter(19, "Variant", Variant.Flat);
                column.AddComponentParameter(20, "Size", AlertSize.Small);
                column.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
                // Bound to errorVisible, so the alert is hidden until a save fails.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", new RenderFragment(alert => {
                    alert.AddContent(24, "Cannot save Category");
                }));
                column.CloseComponent();
                column.AddMarkupContent(25, "\r\n        ");

                column.OpenComponent<RadzenTemplateForm<Category>>(26);
                column.AddComponentParameter(27, "Data", category);
                // Hidden while category is null, that is, before loading finishes or when the
                // lookup returns nothing.
                column.AddComponentParameter(28, "Visible", category != null);
                // FormSubmit ignores the Category argument and works on the field. Passing this as
                // receiver re-renders the page after the callback.
                column.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<Category>(this, FormSubmit));
                column.AddAttribute(30, "ChildContent", new RenderFragment<EditContext>(context => form => {
                    form.OpenComponent<RadzenRow>(31);
                    form.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                    form.AddAttribute(33, "ChildContent", new RenderFragment(row => {
                        row.OpenComponent<RadzenColumn>(34);
                        row.AddComponentParameter(35, "SizeMD", 3);
                        row.AddAttribute(36, "ChildContent", new RenderFragment(labelColumn => {
                            labelColumn.OpenComponent<RadzenLabel>(37);
                            labelColumn.AddComponentParameter(38, "Text", "Name");
                            labelColumn.AddComponentParameter(39, "Component", "name");
                            labelColumn.AddComponentParameter(40, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                        row.AddMarkupContent(41, "\r\n                ");
                        row.OpenComponent<RadzenColumn>(42);
                        row.AddComponentParameter(43, "SizeMD", 9);
                        row.AddAttribute(44, "ChildContent", new RenderFragment(inputColumn => {
                            // Value, ValueChanged and ValueExpression together are the manual form
                            // of two-way binding. The expression lets the form's EditContext
                            // identify the bound field, and each change writes straight into
                            // category before Save is pressed.
                            Expression<Func<string>> nameExpression = () => category.name;
                            inputColumn.OpenComponent<RadzenTextBox>(45);
                            inputColumn.AddComponentParameter(46, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(47, "Name", "name");
                            inputColumn.AddComponentParameter(48, "Value", category.name);
                            inputColumn.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { category.name = value; }));
                            inputColumn.AddComponentParameter(50, "ValueExpression", nameExpression);
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();
                    form.AddMarkupContent(51, "\r\n            ");

                    form.OpenComponent<RadzenRow>(52);
                    form.AddComponentParameter(53, "style", "margin-bottom: 1rem");
                    form.AddAttribute(54, "ChildContent", new RenderFragment(row => {
                        row.OpenComponent<RadzenColumn>(55);
                        row.AddComponentParameter(56, "SizeMD", 3);
                        row.AddAttribute(57, "ChildContent", new RenderFragment(labelColumn => {
                            labelColumn.OpenComponent<RadzenLabel>(58);
                            labelColumn.AddComponentParameter(59, "Text", "Notes");
                            labelColumn.AddComponentParameter(60, "Component", "notes");
                            labelColumn.AddComponentParameter(61, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                        row.AddMarkupContent(62, "\r\n                ");
                        row.OpenComponent<RadzenColumn>(63);
                        row.AddComponentParameter(64, "SizeMD", 9);
                        row.AddAttribute(65, "ChildContent", new RenderFragment(inputColumn => {
                            // The notes text area uses the same binding pattern as name, writing
                            // changes into category.notes.
                            Expression<Func<string>> notesExpression = () => category.notes;
                            inputColumn.OpenComponent<RadzenTextArea>(66);
                            inputColumn.AddComponentParameter(67, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(68, "Name", "notes");
                            inputColumn.AddComponentParameter(69, "Value", category.notes);
                            inputColumn.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { category.notes = value; }));
                            inputColumn.AddComponentParameter(71, "ValueExpression", notesExpression);
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();
                    form.AddMarkupContent(72, "\r\n          ");

                    form.OpenComponent<RadzenStack>(73);
                    form.AddComponentParameter(74, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(75, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(76, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(77, "Gap", "0.5rem");
                    form.AddAttribute(78, "ChildContent", new RenderFragment(stack => {
                        stack.OpenComponent<RadzenButton>(79);
                        stack.AddComponentParameter(80, "ButtonStyle", ButtonStyle.Primary);
                        // As a submit button it triggers the form's submit path, which raises
                        // Submit and so runs FormSubmit.
                        stack.AddComponentParameter(81, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(82, "Icon", "save");
                        stack.AddComponentParameter(83, "Text", "Save");
                        stack.AddComponentParameter(84, "Variant", Variant.Flat);
                        stack.CloseComponent();
                        stack.AddMarkupContent(85, "\r\n                    ");
                        stack.OpenComponent<RadzenButton>(86);
                        stack.AddComponentParameter(87, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(88, "Text", "Cancel");
                        stack.AddComponentParameter(89, "Variant", Variant.Flat);
                        // A plain click button rather than a submit, so it skips FormSubmit and
                        // never calls UpdateCategory.
                        stack.AddComponentParameter(90, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        stack.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
