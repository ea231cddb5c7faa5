/*
 * A Blazor page, open only to signed-in users, that lets the user pick one or more files and
 * upload them to a blob endpoint keyed by the course id from the query string. Initialisation
 * creates an empty FileLink and turns an access token into the Authorization header that the
 * browser-side upload sends. On submit it stamps audit and tenant fields on the FileLink from the
 * cascaded user, runs the held upload, and closes the dialog. If a step fails, an error alert
 * appears instead. The markup is built by hand: a full-screen spinner while saving, then the
 * alert, the upload control, and Save and Cancel buttons.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages;

[Authorize]
[Route("/add-filelink")]
public class AddFileLink : ComponentBase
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

    [Inject]
    protected IAccessTokenProvider TokenProvider { get; set; }

    // the upload component posts from the browser itself, signed in with this header
    protected string uploadAuthorization;

    protected override async Task OnInitializedAsync()
    {
        fileLink = new MELLETIX.Server.Models.melletix.FileLink();
        // If no token can be obtained, TryGetToken returns false and the header value stays null.
        // fileLink is assigned before this await, so the first render already sees a non-null
        // model and shows the form.
        uploadAuthorization = (await TokenProvider.RequestAccessToken()).TryGetToken(out var token) ? $"Bearer {token.Value}" : null;
    }
    protected bool submittingData = false;
    protected bool errorVisible;
    [CascadingParameter]
    public MELLETIX.Server.Models.melletix.User currentUser { get; set; }

    [Parameter, SupplyParameterFromQuery]
    public int? courseid { get; set; }
    protected MELLETIX.Server.Models.melletix.FileLink fileLink;

    /// <summary>
    /// Filled by the reference capture during rendering. FormSubmit depends on it, so the upload
    /// control must have rendered before Save is pressed.
    /// </summary>
    RadzenUpload _uploadComp;

    protected async Task FormSubmit()
    {
        // FormSubmit runs as an EventCallback, so Blazor re-renders at the first await. That is
        // what makes the overlay appear while the upload is in flight, and hides it again when the
        // method finishes.
        submittingData = true;
        try
        {
            fileLink.created = DateTime.UtcNow;
            fileLink.modified = DateTime.UtcNow;
            // A null cascaded user throws here. The catch turns that into the error alert, and the
            // dialog stays open.
            fileLink.created_by = currentUser.email;
            fileLink.modified_by = currentUser.email;
            fileLink.tenant_id = currentUser.selectedTenantId;
            fileLink.course_id = courseid;
            // The control is configured with Auto off, so the chosen files are held until this
            // call sends them. The dialog closes only if the upload completes without throwing.
            await _uploadComp.Upload();
            DialogService.Close(null);
        }
        catch (Exception ex)
        {
            // The flag is only ever set to true in this component, so the alert stays visible once
            // it has appeared.
            errorVisible = true;
        }
        submittingData = false;
    }

    protected async Task CancelButtonClick(MouseEventArgs args)
    {
        DialogService.Close(null);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add File")));
        builder.CloseComponent();

        // Rendered only while a submit is running. The fixed, semi-transparent layer covers the
        // page and blocks clicks on it.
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
            column.AddComponentParameter(22, "Visible", errorVisible);
            column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save File Link")));
            column.CloseComponent();

            column.OpenComponent<RadzenTemplateForm<MELLETIX.Server.Models.melletix.FileLink>>(26);
            column.AddComponentParameter(27, "Data", fileLink);
            column.AddComponentParameter(28, "Visible", fileLink != null);
            // Save has ButtonType Submit, so pressing it raises this form's Submit, which runs
            // FormSubmit.
            column.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.FileLink>(this, FormSubmit));
            column.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<RadzenRow>(31);
                form.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                form.AddAttribute(33, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(34);
                    row.AddComponentParameter(35, "Size", 12);
                    row.AddAttribute(36, "ChildContent", (RenderFragment)(uploadColumn =>
                    {
                        uploadColumn.OpenComponent<RadzenUpload>(37);
                        uploadColumn.AddComponentParameter(38, "Multiple", true);
                        uploadColumn.AddComponentParameter(39, "ChooseText", "Upload Content");
                        uploadColumn.AddComponentParameter(40, "Icon", "upload");
                        uploadColumn.AddComponentParameter(41, "Accept", "*");
                        uploadColumn.AddComponentParameter(42, "Auto", false);
                        // A null courseid interpolates as an empty string, leaving the path ending
                        // in a slash. For example, courseid 7 gives
                        // "upload/blob/UploadBlobCourseData/7".
                        uploadColumn.AddComponentParameter(43, "Url", $"upload/blob/UploadBlobCourseData/{courseid}");
                        uploadColumn.AddAttribute(44, "ChildContent", (RenderFragment)(headers =>
                        {
                            // Each RenderFragment builds into its own sequence space, so numbering
                            // restarts at 0 here without clashing with the outer builder.
                            headers.OpenComponent<RadzenUploadHeader>(0);
                            headers.AddComponentParameter(1, "Name", "Authorization");
                            // The value is read when this fragment renders, so it carries the
                            // header computed during initialisation.
                            headers.AddComponentParameter(2, "Value", uploadAuthorization);
                            headers.CloseComponent();
                        }));
                        uploadColumn.AddComponentReferenceCapture(45, upload => _uploadComp = (RadzenUpload)upload);
                        uploadColumn.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<RadzenStack>(46);
                form.AddComponentParameter(47, "Orientation", Orientation.Horizontal);
                form.AddComponentParameter(48, "AlignItems", AlignItems.Center);
                form.AddComponentParameter(49, "JustifyContent", JustifyContent.End);
                form.AddComponentParameter(50, "Gap", "0.5rem");
                form.AddAttribute(51, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(52);
                    stack.AddComponentParameter(53, "ButtonStyle", ButtonStyle.Primary);
                    stack.AddComponentParameter(54, "ButtonType", ButtonType.Submit);
                    stack.AddComponentParameter(55, "Icon", "save");
                    stack.AddComponentParameter(56, "Text", "Save");
                    stack.AddComponentParameter(57, "Variant", Variant.Flat);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(59);
                    stack.AddComponentParameter(60, "ButtonStyle", ButtonStyle.Light);
                    stack.AddComponentParameter(61, "Text", "Cancel");
                    stack.AddComponentParameter(62, "Variant", Variant.Flat);
                    // Closes the dialog with a null result without calling Upload, so the chosen
                    // files are never sent.
                    stack.AddComponentParameter(63, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    stack.CloseComponent();
                }));
                form.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
