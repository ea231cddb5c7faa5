/*
 * Edits one Status record inside a Radzen dialog, using a render tree built by hand.
 * OnInitializedAsync loads the record named by the id query value, and the form binds its name and
 * notes fields straight to that object. When the form is submitted, FormSubmit stamps the change
 * time and the user's email, saves through melletixService, and closes the dialog with the saved
 * object. Cancel closes the dialog with null instead. The two flags, submittingData and
 * errorVisible, decide whether the next render shows the saving overlay and the error alert.
 */
using MELLETIX.Server.Models.melletix;
using MELLETIX.Server.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;

namespace MELLETIX.Client.Pages
{
  [Authorize]
  [Route("/edit-status")]
  public class EditStatus : ComponentBase
  {
    /// <summary>
    /// Set for the whole time a save is running, so the overlay covers the form and the user cannot
    /// start a second submit.
    /// </summary>
    protected bool submittingData = false;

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
    /// Filled from the query string. If the value is missing, it stays at 0, which is then used
    /// both for loading and for the update call.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public int id { get; set; }
    /// <summary>
    /// Stays null until OnInitializedAsync has finished. The form is hidden while it is null.
    /// </summary>
    protected Status status;
    protected bool errorVisible;


    protected override async Task OnInitializedAsync()
    {
      // The fetched object is the same instance the inputs edit, so the user's changes go straight
      // into it before submit.
      status = await melletixService.GetStatusById(null, id);
    }
    [CascadingParameter]
    public User currentUser { get; set; }
    /// <summary>
    /// Runs as the form's Submit callback. The callback was created with this component as
    /// receiver, so the component re-renders after it completes and the flag changes show up.
    /// </summary>
    protected async Task FormSubmit()
    {
      submittingData = true;
      try
      {
        // The audit fields are set on the bound object just before saving, so the service receives
        // them together with the user's edits.
        status.modified = System.DateTime.UtcNow;
        // If no currentUser is cascaded, this line throws inside the try block, and the user sees
        // the same error alert as for a failed save.
        status.modified_by = currentUser.email;
        await melletixService.UpdateStatus(id, status);
        // Passing the saved object lets whoever opened the dialog tell a save apart from a cancel,
        // which passes null.
        DialogService.Close(status);
      }
      catch (Exception ex)
      {
        // The alert is bound to this flag and appears on the next render. The dialog stays open so
        // the user can retry.
        errorVisible = true;
      }
      submittingData = false;
    }
    protected async Task CancelButtonClick(MouseEventArgs args)
    {
      // Closing with null tells the opener that nothing was saved.
      DialogService.Close(null);
    }

    /// <summary>
    /// Every sequence number below is a fixed literal, unique within this method, and tied to its
    /// place in the code. Blazor diffs renders by these numbers, so computing them at runtime or
    /// reusing one would make the diff confuse elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
      {
        title.AddContent(2, "Edit Status");
      }));
      builder.CloseComponent();

      // Because the overlay is only added while a save runs, it disappears once submittingData is
      // reset and the component re-renders.
      if (submittingData)
      {
        builder.OpenElement(3, "div");
        // A fixed, full-viewport, semi-transparent layer with z-index 99. It sits above the form
        // and takes the clicks meant for it.
        builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
        builder.OpenComponent<RadzenProgressBarCircular>(5);
        builder.AddComponentParameter(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
        builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Large);
        builder.AddComponentParameter(8, "ProgressBarStyle", ProgressBarStyle.Primary);
        builder.AddComponentParameter(9, "Value", 100d);
        builder.AddComponentParameter(10, "ShowValue", true);
        // In indeterminate mode the spinner animates without tracking progress, so the fixed Value
        // of 100 only fills the ring.
        builder.AddComponentParameter(11, "Mode", ProgressBarMode.Indeterminate);
        builder.AddAttribute(12, "Template", (RenderFragment)(template =>
        {
          template.AddContent(13, "Saving...");
        }));
        builder.CloseComponent();
        builder.CloseElement();
      }

      builder.OpenComponent<RadzenColumn>(14);
      builder.AddComponentParameter(15, "SizeMD", 12);
      builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
      {
        content.OpenComponent<RadzenAlert>(17);
        content.AddComponentParameter(18, "Shade", Shade.Lighter);
        content.AddComponentParameter(19, "Variant", Variant.Flat);
        content.AddComponentParameter(20, "Size", AlertSize.Small);
        content.AddComponentParameter(21, "AlertStyle", AlertStyle.Danger);
        content.AddComponentParameter(22, "Visible", errorVisible);
        content.AddAttribute(23, "ChildContent", (RenderFragment)(alert =>
        {
          alert.AddContent(24, "Cannot save Status");
        }));
        content.CloseComponent();

        content.OpenComponent<RadzenTemplateForm<Status>>(25);
        content.AddComponentParameter(26, "Data", status);
        // While status is null, the form gets Visible false, which keeps it hidden until the
        // record has loaded.
        content.AddComponentParameter(27, "Visible", status != null);
        // A Submit-type button inside this form triggers this callback, which goes through the
        // form and into FormSubmit.
        content.AddComponentParameter(28, "Submit", EventCallback.Factory.Create<Status>(this, FormSubmit));
        content.AddAttribute(29, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
          form.OpenComponent<RadzenRow>(30);
          form.AddComponentParameter(31, "style", "margin-bottom: 1rem");
          form.AddAttribute(32, "ChildContent", (RenderFragment)(row =>
          {
            row.OpenComponent<RadzenColumn>(33);
            row.AddComponentParameter(34, "SizeMD", 3);
            row.AddAttribute(35, "ChildContent", (RenderFragment)(column =>
            {
              column.OpenComponent<RadzenLabel>(36);
              column.AddComponentParameter(37, "Text", "Name");
              // This matches the Name given to the text box further down, which links the label to
              // its input.
              column.AddComponentParameter(38, "Component", "name");
              column.AddComponentParameter(39, "style", "width: 100%");
              column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(40);
            row.AddComponentParameter(41, "SizeMD", 9);
            row.AddAttribute(42, "ChildContent", (RenderFragment)(column =>
            {
              column.OpenComponent<RadzenTextBox>(43);
              column.AddComponentParameter(44, "style", "display: block; width: 100%");
              column.AddComponentParameter(45, "Name", "name");
              // Value, ValueChanged and ValueExpression together make up a two-way binding.
              // ValueChanged writes the edit back into status, and ValueExpression tells the
              // form's EditContext which field is being edited.
              column.AddComponentParameter(46, "Value", status.name);
              column.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => status.name = value));
              column.AddComponentParameter(48, "ValueExpression", (Expression<Func<string>>)(() => status.name));
              column.CloseComponent();
            }));
            row.CloseComponent();
          }));
          form.CloseComponent();

          form.OpenComponent<RadzenRow>(49);
          form.AddComponentParameter(50, "style", "margin-bottom: 1rem");
          form.AddAttribute(51, "ChildContent", (RenderFragment)(row =>
          {
            row.OpenComponent<RadzenColumn>(52);
            // Each row splits the 12-column grid into 3 columns for the label and 9 for the input
            // at medium width and up.
            row.AddComponentParameter(53, "SizeMD", 3);
            row.AddAttribute(54, "ChildContent", (RenderFragment)(column =>
            {
              column.OpenComponent<RadzenLabel>(55);
              column.AddComponentParameter(56, "Text", "Notes");
              column.AddComponentParameter(57, "Component", "notes");
              column.AddComponentParameter(58, "style", "width: 100%");
              column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(59);
            row.AddComponentParameter(60, "SizeMD", 9);
            row.AddAttribute(61, "ChildContent", (RenderFragment)(column =>
            {
              column.OpenComponent<RadzenTextArea>(62);
              column.AddComponentParameter(63, "style", "display: block; width: 100%");
              column.AddComponentParameter(64, "Name", "notes");
              column.AddComponentParameter(65, "Value", status.notes);
              // Uses the same binding triple as the name field, pointed at notes.
              column.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => status.notes = value));
              column.AddComponentParameter(67, "ValueExpression", (Expression<Func<string>>)(() => status.notes));
              column.CloseComponent();
            }));
            row.CloseComponent();
          }));
          form.CloseComponent();

          form.OpenComponent<RadzenStack>(68);
          form.AddComponentParameter(69, "Orientation", Orientation.Horizontal);
          form.AddComponentParameter(70, "AlignItems", AlignItems.Center);
          form.AddComponentParameter(71, "JustifyContent", JustifyContent.End);
          form.AddComponentParameter(72, "Gap", "0.5rem");
          form.AddAttribute(73, "ChildContent", (RenderFragment)(stack =>
          {
            stack.OpenComponent<RadzenButton>(74);
            stack.AddComponentParameter(75, "ButtonStyle", ButtonStyle.Primary);
            // Because the button type is Submit, clicking it submits the surrounding form rather
            // than calling a click handler.
            stack.AddComponentParameter(76, "ButtonType", ButtonType.Submit);
            stack.AddComponentParameter(77, "Icon", "save");
            stack.AddComponentParameter(78, "Text", "Save");
            stack.AddComponentParameter(79, "Variant", Variant.Flat);
            stack.CloseComponent();

            stack.OpenComponent<RadzenButton>(80);
            stack.AddComponentParameter(81, "ButtonStyle", ButtonStyle.Light);
            stack.AddComponentParameter(82, "Text", "Cancel");
            stack.AddComponentParameter(83, "Variant", Variant.Flat);
            // The Cancel button has no submit type, so it only closes the dialog and skips the
            // form's Submit callback.
            stack.AddComponentParameter(84, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            stack.CloseComponent();
          }));
          form.CloseComponent();
        }));
        content.CloseComponent();
      }));
      builder.CloseComponent();
    }

  }
}
