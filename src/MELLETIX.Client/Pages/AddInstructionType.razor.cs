/*
 * Renders a dialog form for creating an instruction type, built with direct render-tree calls.
 * OnInitializedAsync creates an empty model, and the form's inputs edit that model in place
 * through their ValueChanged callbacks. When the form is valid, FormSubmit stamps the audit fields
 * and the tenant from the cascaded user, saves through melletixService, and closes the dialog with
 * the saved object. On failure it keeps the dialog open and shows a danger alert instead. Apart
 * from the model, the render reads only submittingData and errorVisible, and changing them
 * switches the saving overlay and the alert on the next render.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// The router lets only authenticated users reach this component at /add-instruction-type.
    /// </summary>
    [Authorize]
    [Route("/add-instruction-type")]
    public class AddInstructionType : ComponentBase
    {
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
        /// Creates the empty model before the first render so the form and its bindings have an
        /// object to read. The method completes without yielding, so the model exists by the time
        /// rendering starts.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            instructionType = new MELLETIX.Server.Models.melletix.InstructionType();
        }

        /// <summary>
        /// True only while FormSubmit runs; while it is true, the render adds a full-screen overlay
        /// with a spinner.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Makes the danger alert visible after a failed save.
        /// </summary>
        protected bool errorVisible;
        protected MELLETIX.Server.Models.melletix.InstructionType instructionType;

        /// <summary>
        /// Supplied by an ancestor's cascading value. FormSubmit reads its email and
        /// selectedTenantId inside the try, so a null user throws there, lands in the catch and
        /// shows the alert.
        /// </summary>
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser { get; set; }
        /// <summary>
        /// Called only after the form's validators pass. Setting submittingData before the first
        /// await matters: Blazor re-renders when the handler first yields, so the overlay is
        /// visible while CreateInstructionType is pending.
        /// </summary>
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // A new record gets the current user in both audit pairs, and its two times come
                // from separate UtcNow reads.
                instructionType.created = DateTime.UtcNow;
                instructionType.created_by = currentUser.email;
                instructionType.modified = DateTime.UtcNow;
                instructionType.modified_by = currentUser.email;
                // The tenant comes from the user's current selection rather than the form, so the
                // record is filed under whichever tenant the user has selected.
                instructionType.tenant_id = currentUser.selectedTenantId;
                await melletixService.CreateInstructionType(instructionType);
                // Hands the created object back as the dialog result; this runs only if the save
                // did not throw.
                DialogService.Close(instructionType);
            }
            catch (Exception ex)
            {
                // Any exception, from the user lookups or from the service, ends here, and the
                // dialog stays open so the user can submit again.
                errorVisible = true;
            }
            // Cleared on both paths, so the overlay disappears when the handler's task completes
            // and Blazor renders again.
            submittingData = false;

        }
        /// <summary>
        /// Closes the dialog with no result, so the caller can tell a cancel from a save by the
        /// missing value.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close();
        }

        /// <summary>
        /// Each sequence number identifies its call site to Blazor's diffing and must stay fixed
        /// and increasing within its builder; reusing or reordering them can make updates rebuild
        /// content instead of patching it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add InstructionType")));
            builder.CloseComponent();

            // The overlay is fixed over the whole viewport with a high z-index, so it blocks
            // clicks on the form while the save runs.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                // Indeterminate mode animates continuously regardless of Value, and the Template
                // supplies the label shown inside the ring.
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(template => template.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(17);
                column.AddComponentParameter(18, "Shade", Shade.Lighter);
                column.AddComponentParameter(19, "Variant", Variant.Flat);
                column.AddComponentParameter(20, "Size", AlertSize.Small);
                column.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
                // Bound to errorVisible, so the alert stays hidden until a save fails.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save Delivery Method")));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<MELLETIX.Server.Models.melletix.InstructionType>>(26);
                column.AddComponentParameter(27, "Data", instructionType);
                // Keeps the form hidden while the model is null.
                column.AddComponentParameter(28, "Visible", instructionType != null);
                // Submit fires only when validation passes. The parameterless handler ignores the
                // model the form passes in, because FormSubmit already works on the same instance.
                column.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.InstructionType>(this, FormSubmit));
                column.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(31);
                    form.AddAttribute(32, "style", "margin-bottom: 1rem");
                    form.AddAttribute(33, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(34);
                        row.AddComponentParameter(35, "SizeMD", 3);
                        row.AddAttribute(36, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(37);
                            cell.AddComponentParameter(38, "Text", "Name");
                            // Component links this label to the input whose Name is "name".
                            cell.AddComponentParameter(39, "Component", "name");
                            cell.AddAttribute(40, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(42);
                        row.AddComponentParameter(43, "SizeMD", 9);
                        row.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenTextBox>(45);
                            cell.AddAttribute(46, "style", "display: block; width: 100%");
                            cell.AddComponentParameter(47, "Name", "name");
                            cell.AddComponentParameter(48, "Value", instructionType.name);
                            // Each edit is written straight into the model, so FormSubmit sees the
                            // latest text without reading from the form.
                            cell.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => instructionType.name = value));
                            // ValueExpression tells the form's EditContext which model property
                            // this input maps to, which is what validation keys on.
                            cell.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => instructionType.name));
                            cell.CloseComponent();

                            // Finds the text box by its Name "name" and blocks Submit while that
                            // box is empty.
                            cell.OpenComponent<RadzenRequiredValidator>(52);
                            cell.AddComponentParameter(53, "Component", "name");
                            cell.AddComponentParameter(54, "Text", "name is required");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(56);
                    form.AddAttribute(57, "style", "margin-bottom: 1rem");
                    form.AddAttribute(58, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(59);
                        row.AddComponentParameter(60, "SizeMD", 3);
                        row.AddAttribute(61, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(62);
                            cell.AddComponentParameter(63, "Text", "Notes");
                            cell.AddComponentParameter(64, "Component", "notes");
                            cell.AddAttribute(65, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(67);
                        row.AddComponentParameter(68, "SizeMD", 9);
                        row.AddAttribute(69, "ChildContent", (RenderFragment)(cell =>
                        {
                            // Notes has no validator, so it may be left blank.
                            cell.OpenComponent<RadzenTextArea>(70);
                            cell.AddAttribute(71, "style", "display: block; width: 100%");
                            cell.AddComponentParameter(72, "Name", "notes");
                            cell.AddComponentParameter(73, "Value", instructionType.notes);
                            cell.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<string>(this, value => instructionType.notes = value));
                            cell.AddComponentParameter(75, "ValueExpression", (Expression<Func<string>>)(() => instructionType.notes));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenStack>(77);
                    form.AddComponentParameter(78, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(79, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(80, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(81, "Gap", "0.5rem");
                    form.AddAttribute(82, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(83);
                        stack.AddComponentParameter(84, "ButtonStyle", ButtonStyle.Primary);
                        // As a submit button it runs form validation, then Submit.
                        stack.AddComponentParameter(85, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(86, "Icon", "save");
                        stack.AddComponentParameter(87, "Text", "Save");
                        stack.AddComponentParameter(88, "Variant", Variant.Flat);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(90);
                        stack.AddComponentParameter(91, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(92, "Text", "Cancel");
                        stack.AddComponentParameter(93, "Variant", Variant.Flat);
                        // Cancel is a plain button, so it closes the dialog without validating.
                        stack.AddComponentParameter(94, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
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
