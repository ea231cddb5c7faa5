/*
 * Lets a signed-in user edit one provider record's name and notes and save it back through
 * melletixService. OnInitializedAsync fetches the record for the id taken from the query string.
 * Until that record arrives, the form's Visible flag is false because it tests provider for null.
 * BuildRenderTree lays out the page by hand and binds each input's value, change callback and
 * value expression directly to fields of provider, so typing changes that object in place.
 * FormSubmit stamps who changed the record and when, sends the update, and closes the open dialog
 * with the saved record; Cancel closes it with null.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users reach this route; the record to edit comes from the query string,
    /// as in /edit-provider?id=7.
    /// </summary>
    [Authorize]
    [Route("/edit-provider")]
    public class EditProvider : ComponentBase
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
        /// Provides both the initial load and the update call for the provider record.
        /// </summary>
        [Inject]
        public melletixService melletixService { get; set; }
        /// <summary>
        /// Must be supplied by an ancestor, because FormSubmit reads its email to stamp
        /// modified_by.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Filled from the query string: ?id=7 gives 7, and a missing value leaves the int default
        /// of 0.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public int id { get; set; }

        protected bool submittingData = false; // True while data is being submitted, else false
        /// <summary>
        /// Feeds the danger alert's Visible parameter; FormSubmit sets it when the update throws.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// Null until OnInitializedAsync completes; the form inputs write straight into this
        /// object, so it holds unsaved edits.
        /// </summary>
        protected Provider provider;

        protected override async Task OnInitializedAsync()
        {
            // The form renders as not visible while this await is pending and provider is still
            // null.
            provider = await melletixService.GetProviderById(null, id);
        }

        protected async System.Threading.Tasks.Task FormSubmit()
        {
            // Set before the await so that the re-render at the first yield shows the saving
            // overlay while the update runs.
            submittingData = true;

            try
            {
                provider.modified = System.DateTime.UtcNow; // Set Date Modified
                provider.modified_by = currentUser.email; // Set User Which Modified Record
                // If this throws, the dialog stays open and the alert appears, but the modified
                // stamps set above remain on the local object.
                await melletixService.UpdateProvider(id, provider);
                // Hands the updated record to whoever opened the dialog as its result.
                DialogService.Close(provider);
            }
            catch (System.Exception)
            {
                errorVisible = true;
            }
            // Reached after success or failure, so the overlay is removed either way once the
            // handler finishes and the component re-renders.
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // A null result lets the caller tell a cancel apart from a save, which passes the
            // record.
            DialogService.Close(null);
        }

        /// <summary>
        /// The sequence numbers are fixed literals that Blazor uses to diff renders; each must stay
        /// unique and in order, so new elements need new numbers rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Edit Provider")));
            builder.CloseComponent();

            // Busy overlay shown while saving
            if (submittingData)
            {
                // A fixed, full-screen, half-transparent layer at z-index 99 covers the page and
                // blocks clicks while a save is in progress.
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
                builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddComponentParameter(9, "Value", 100d);
                builder.AddComponentParameter(10, "ShowValue", true);
                // Indeterminate mode animates continuously, so the Value of 100 only gives the
                // spinner a full ring, and the template replaces the number with text.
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
                // Hidden until a save fails.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save Provider")));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<Provider>>(25);
                column.AddComponentParameter(26, "Data", provider);
                // Keeps the form hidden until the record has loaded.
                column.AddComponentParameter(27, "Visible", provider != null);
                // Radzen raises Submit for a valid form submission; the Provider argument is
                // dropped because FormSubmit works on the provider field.
                column.AddComponentParameter(28, "Submit", EventCallback.Factory.Create<Provider>(this, FormSubmit));
                // The EditContext argument is not used; the inputs bind to provider directly.
                column.AddAttribute(29, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Name row
                    form.OpenComponent<RadzenRow>(30);
                    form.AddComponentParameter(31, "style", "margin-bottom: 1rem");
                    form.AddAttribute(32, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(33);
                        row.AddComponentParameter(34, "SizeMD", 3);
                        row.AddAttribute(35, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(36);
                            labelColumn.AddComponentParameter(37, "Text", "Name");
                            // This value matches the text box's Name below, which ties the label
                            // to that input.
                            labelColumn.AddComponentParameter(38, "Component", "name");
                            labelColumn.AddComponentParameter(39, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(40);
                        row.AddComponentParameter(41, "SizeMD", 9);
                        row.AddAttribute(42, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            inputColumn.OpenComponent<RadzenTextBox>(43);
                            inputColumn.AddComponentParameter(44, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(45, "Name", "name");
                            inputColumn.AddComponentParameter(46, "Value", provider.name);
                            // Writes each change straight into provider.name, so the edit exists
                            // only in memory until Save.
                            inputColumn.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => provider.name = value));
                            // The expression names the bound field so the form's edit context can
                            // track it for validation.
                            inputColumn.AddComponentParameter(48, "ValueExpression", (Expression<Func<string>>)(() => provider.name));
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    // Notes row
                    form.OpenComponent<RadzenRow>(49);
                    form.AddComponentParameter(50, "style", "margin-bottom: 1rem");
                    form.AddAttribute(51, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(52);
                        row.AddComponentParameter(53, "SizeMD", 3);
                        row.AddAttribute(54, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(55);
                            labelColumn.AddComponentParameter(56, "Text", "Notes");
                            // Matches the text area's Name "notes", pairing this label with that
                            // field.
                            labelColumn.AddComponentParameter(57, "Component", "notes");
                            labelColumn.AddComponentParameter(58, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(59);
                        row.AddComponentParameter(60, "SizeMD", 9);
                        row.AddAttribute(61, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            inputColumn.OpenComponent<RadzenTextArea>(62);
                            inputColumn.AddComponentParameter(63, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(64, "Name", "notes");
                            inputColumn.AddComponentParameter(65, "Value", provider.notes);
                            // Same in-place binding as the name field, here for provider.notes.
                            inputColumn.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => provider.notes = value));
                            inputColumn.AddComponentParameter(67, "ValueExpression", (Expression<Func<string>>)(() => provider.notes));
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    // Buttons
                    form.OpenComponent<RadzenStack>(68);
                    form.AddComponentParameter(69, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(70, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(71, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(72, "Gap", "0.5rem");
                    form.AddAttribute(73, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(74);
                        stack.AddComponentParameter(75, "ButtonStyle", ButtonStyle.Primary);
                        // As a submit button it triggers the form's Submit callback instead of a
                        // Click handler.
                        stack.AddComponentParameter(76, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(77, "Icon", "save");
                        stack.AddComponentParameter(78, "Text", "Save");
                        stack.AddComponentParameter(79, "Variant", Variant.Flat);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(80);
                        stack.AddComponentParameter(81, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(82, "Text", "Cancel");
                        stack.AddComponentParameter(83, "Variant", Variant.Flat);
                        // No ButtonType is set, so this button only raises Click and does not
                        // submit the form.
                        stack.AddComponentParameter(84, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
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
