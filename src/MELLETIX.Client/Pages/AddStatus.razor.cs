/*
 * A routed Blazor component lets a signed-in user enter a new Status (a required name and optional
 * notes) and close a Radzen dialog with the result. OnInitializedAsync creates an empty Status,
 * and the form binds its inputs to it. On submit, FormSubmit stamps audit times, the current
 * user's email and the tenant onto it, sends it to melletixService.CreateStatus, and closes the
 * dialog with the saved object. Cancel closes the dialog with null. BuildRenderTree builds the
 * markup by hand: a "Saving..." overlay while submittingData is set, an error alert tied to
 * errorVisible, then the form.
 */
namespace MELLETIX.Client.Pages
{
    using MELLETIX.Server.Models.melletix;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Radzen;
    using Radzen.Blazor;

    /// <summary>
    /// Authorize blocks unauthenticated users before anything renders; the route also makes the
    /// component reachable by URL, while its Close calls act on the DialogService.
    /// </summary>
    [Authorize]
    [Route("/add-status")]
    public class AddStatus : ComponentBase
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

        /// <summary>
        /// This service performs the create call in FormSubmit.
        /// </summary>
        [Inject]
        public melletixService melletixService { get; set; }

        /// <summary>
        /// Set before the await in FormSubmit so the re-render during the call shows the overlay,
        /// and cleared afterwards on both the success and failure paths.
        /// </summary>
        protected bool submittingData;

        /// <summary>
        /// Once set by a failed save, this stays true for the component's lifetime, since nothing
        /// here clears it.
        /// </summary>
        protected bool errorVisible;

        /// <summary>
        /// This one instance is bound to the form, mutated by the inputs, passed to CreateStatus
        /// and handed back through DialogService.Close.
        /// </summary>
        protected Status status;

        /// <summary>
        /// Creating the object before the first render gives the form and the textbox bindings a
        /// non-null model to read from.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            status = new Status();
        }

        /// <summary>
        /// An ancestor must cascade this value; FormSubmit dereferences it for the email and
        /// selectedTenantId.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Called only through the form's Submit callback, after the required-name validator has
        /// passed.
        /// </summary>
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // UtcNow is read twice, so created and modified can differ by a few ticks.
                status.created = DateTime.UtcNow;
                status.modified = DateTime.UtcNow;
                // The same email is recorded as both creator and modifier because this is a new
                // record.
                status.created_by = currentUser.email;
                status.modified_by = currentUser.email; 
                // The tenant comes from the user's current selection at submit time, not from when
                // the form opened.
                status.tenant_id = currentUser.selectedTenantId;
                // Close runs only after the create call completes without throwing, so a failed
                // save leaves the dialog open with the entered values intact.
                await melletixService.CreateStatus(status);
                DialogService.Close(status);
            }
            catch (Exception ex)
            {
                // The exception is not surfaced; the alert just shows the fixed text "Cannot save
                // Status" on the next render.
                errorVisible = true;
            }
            submittingData = false;
        }
        /// <summary>
        /// Closing with null lets the opener tell a cancel apart from a save, which returns the
        /// Status.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Sequence numbers are literal constants so Blazor's diffing can match frames between
        /// renders; the gaps do no harm.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser document title while this component is shown.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Add Status")));
            builder.CloseComponent();

            // A fixed, full-viewport, semi-transparent layer with z-index 99 covers the form while
            // saving, which keeps the user from clicking Save again.
            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                // With Indeterminate mode the value of 100 does not show progress; ShowValue makes
                // the Template text "Saving..." appear inside the circle.
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(templateBuilder => templateBuilder.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // SizeMD 12 makes the content span the full grid width on medium and larger screens.
            builder.OpenComponent<RadzenColumn>(14);
            builder.AddComponentParameter(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<RadzenAlert>(17);
                columnBuilder.AddComponentParameter(18, "Shade", Shade.Lighter);
                columnBuilder.AddComponentParameter(19, "Variant", Variant.Flat);
                columnBuilder.AddComponentParameter(20, "Size", AlertSize.Small);
                columnBuilder.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
                // The alert is always in the tree and only its visibility follows errorVisible.
                columnBuilder.AddComponentParameter(22, "Visible", errorVisible);
                columnBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(alertBuilder => alertBuilder.AddContent(24, "Cannot save Status")));
                columnBuilder.CloseComponent();

                columnBuilder.OpenComponent<RadzenTemplateForm<Status>>(26);
                columnBuilder.AddComponentParameter(27, "Data", status);
                // The form renders only when a model exists; after OnInitializedAsync runs, status
                // is never null here.
                columnBuilder.AddComponentParameter(28, "Visible", status != null);
                // The factory wraps the parameterless FormSubmit, so the Status argument passed by
                // the form is ignored and the field is used directly.
                columnBuilder.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<Status>(this, FormSubmit));
                // The EditContext argument is not used by the fields below.
                columnBuilder.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<RadzenRow>(31);
                    formBuilder.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                    formBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(34);
                        // The label takes 3 of the 12 grid columns and the input takes the
                        // remaining 9, giving a side-by-side layout on medium screens.
                        rowBuilder.AddComponentParameter(35, "SizeMD", 3);
                        rowBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<RadzenLabel>(37);
                            labelBuilder.AddComponentParameter(38, "Text", "Name");
                            labelBuilder.AddComponentParameter(39, "Component", "name");
                            labelBuilder.AddComponentParameter(40, "style", "width: 100%");
                            labelBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<RadzenColumn>(42);
                        rowBuilder.AddComponentParameter(43, "SizeMD", 9);
                        rowBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(inputBuilder =>
                        {
                            inputBuilder.OpenComponent<RadzenTextBox>(45);
                            inputBuilder.AddComponentParameter(46, "style", "display: block; width: 100%");
                            inputBuilder.AddComponentParameter(47, "Name", "name");
                            inputBuilder.AddComponentParameter(48, "Value", status.name);
                            // ValueChanged writes each edit straight into status.name, and
                            // ValueExpression tells the form's validation which model property
                            // this input represents.
                            inputBuilder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => status.name = value));
                            inputBuilder.AddComponentParameter(50, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => status.name));
                            inputBuilder.CloseComponent();

                            // The validator finds the textbox through the matching "name" value.
                            // An empty name blocks submission and shows "Name Required", so
                            // FormSubmit never sees it.
                            inputBuilder.OpenComponent<RadzenRequiredValidator>(52);
                            inputBuilder.AddComponentParameter(53, "Component", "name");
                            inputBuilder.AddComponentParameter(54, "Text", "Name Required");
                            inputBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<RadzenRow>(56);
                    formBuilder.AddComponentParameter(57, "style", "margin-bottom: 1rem");
                    formBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(59);
                        rowBuilder.AddComponentParameter(60, "SizeMD", 3);
                        rowBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<RadzenLabel>(62);
                            labelBuilder.AddComponentParameter(63, "Text", "Notes");
                            labelBuilder.AddComponentParameter(64, "Component", "notes");
                            labelBuilder.AddComponentParameter(65, "style", "width: 100%");
                            labelBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<RadzenColumn>(67);
                        rowBuilder.AddComponentParameter(68, "SizeMD", 9);
                        rowBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(inputBuilder =>
                        {
                            // Notes has no validator, so it may stay null or empty.
                            inputBuilder.OpenComponent<RadzenTextArea>(70);
                            inputBuilder.AddComponentParameter(71, "style", "display: block; width: 100%");
                            inputBuilder.AddComponentParameter(72, "Name", "notes");
                            inputBuilder.AddComponentParameter(73, "Value", status.notes);
                            inputBuilder.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<string>(this, value => status.notes = value));
                            inputBuilder.AddComponentParameter(75, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => status.notes));
                            inputBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<RadzenStack>(77);
                    formBuilder.AddComponentParameter(78, "Orientation", Orientation.Horizontal);
                    formBuilder.AddComponentParameter(79, "AlignItems", AlignItems.Center);
                    formBuilder.AddComponentParameter(80, "JustifyContent", JustifyContent.End);
                    formBuilder.AddComponentParameter(81, "Gap", "0.5rem");
                    formBuilder.AddAttribute(82, "ChildContent", (RenderFragment)(stackBuilder =>
                    {
                        stackBuilder.OpenComponent<RadzenButton>(83);
                        stackBuilder.AddComponentParameter(84, "ButtonStyle", ButtonStyle.Primary);
                        // As a submit-type button, Save triggers form validation and then the
                        // Submit callback rather than calling FormSubmit directly.
                        stackBuilder.AddComponentParameter(85, "ButtonType", ButtonType.Submit);
                        stackBuilder.AddComponentParameter(86, "Icon", "save");
                        stackBuilder.AddComponentParameter(87, "Text", "Save");
                        stackBuilder.AddComponentParameter(88, "Variant", Variant.Flat);
                        stackBuilder.CloseComponent();

                        stackBuilder.OpenComponent<RadzenButton>(90);
                        stackBuilder.AddComponentParameter(91, "ButtonStyle", ButtonStyle.Light);
                        stackBuilder.AddComponentParameter(92, "Text", "Cancel");
                        stackBuilder.AddComponentParameter(93, "Variant", Variant.Flat);
                        // Cancel is a plain click handler, not a submit, so it closes without
                        // running validation or saving.
                        stackBuilder.AddComponentParameter(94, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        stackBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
