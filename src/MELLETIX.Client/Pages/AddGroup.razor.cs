/*
 * Renders a dialog form for creating a group with a name, notes and a grid of default course
 * assignments, then saves the group and its assignments. On initialisation it builds an empty
 * group and loads the current tenant's courses for the grid's dropdown. It also loads the trimmed,
 * lower-cased names of the tenant's existing groups, which the name validator checks against.
 * Adding, editing and deleting rows only change the in-memory list and go through the grid
 * reference captured during rendering. On a valid submit the group gets its audit fields and
 * tenant, is created, and then each assignment is created with the new group id before the dialog
 * closes with the group.
 */
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Collections.Generic;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users reach this page, but the page ends through DialogService.Close,
    /// which hands the result back to whoever opened the dialog.
    /// </summary>
    [Authorize]
    [Route("/add-group")]
    public class AddGroup : ComponentBase
    {

        /// <summary>
        /// Set true for the whole of FormSubmit; while it is true the render tree adds a
        /// full-screen "Saving..." overlay.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Set when saving throws, and bound to the danger alert's Visible; nothing in this class
        /// sets it back to false.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// The entity the form edits. It is created in OnInitializedAsync and returned through
        /// DialogService.Close on success.
        /// </summary>
        protected MELLETIX.Server.Models.melletix.Group group;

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
        /// Data service for queries and inserts. Its filter strings take the form "tenant_id eq
        /// &lt;id&gt;", so every lookup here is limited to the user's selected tenant.
        /// </summary>
        [Inject]
        public melletixService melletixService { get; set; }

        [Inject]
        protected ILogger<AddGroup> Logger { get; set; }

        /// <summary>
        /// Filled by the reference capture when the grid renders and null before that.
        /// onAddDefaultCourse and onEditDefaultCourse need the grid to have rendered at least once.
        /// </summary>
        protected RadzenDataGrid<GroupDefaultAssignment> defaultGrid;


        /// <summary>
        /// Courses are loaded before group names. Both loads read currentUser, so the cascading
        /// user must already be set when initialisation runs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The assignment list starts empty rather than null, so the grid has data to bind and
            // Add and Remove work at once.
            group = new MELLETIX.Server.Models.melletix.Group { GroupDefaultAssignments = new List<GroupDefaultAssignment>() };
            await loadCourseOptions();

            // Only the name column is requested, because uniqueness checks need nothing else, and
            // the tenant filter makes names unique per tenant only.
            var groupResult = await melletixService.GetGroups(filter: $@"tenant_id eq {currentUser.selectedTenantId}", select: "name");
            // Names are stored trimmed and lower-cased, e.g. " Math " becomes "math", so
            // validateGroupName can compare them without regard to case or spacing.
            groupNames = groupResult.Value.Select(x => x.name.Trim().ToLower()).ToList();

        }

        /// <summary>
        /// Supplies selectedTenantId for queries and records, and email for the created_by and
        /// modified_by audit fields.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }



        /// <summary>
        /// Source for the course dropdown in each assignment row's edit template; its id and name
        /// properties become the value and the label.
        /// </summary>
        protected IEnumerable<Course> courseOptions { get; set; }

        protected async Task loadCourseOptions()
        {
            var courseResult = await melletixService.GetCourses(filter: $@"tenant_id eq {currentUser.selectedTenantId}");
            courseOptions = courseResult.Value;
        }


        /// <summary>
        /// Bound to the template form's Submit callback, which runs only after the required and
        /// custom name validators pass.
        /// </summary>
        protected async Task FormSubmit()
        {

            submittingData = true;
            try
            {

                // Created and modified are both stamped with the current UTC time and the user's
                // email, so a new group starts with equal audit pairs.
                group.created = DateTime.UtcNow;
                group.created_by = currentUser.email;
                group.modified = DateTime.UtcNow;
                group.modified_by = currentUser.email;
                group.tenant_id = currentUser.selectedTenantId;

                // Only the group row is created here; the assignments in its list are saved one by
                // one below, once the group id exists.
                var createdGroup = await melletixService.CreateGroup(group);

                // When creation returns null, the assignments are skipped, yet the dialog still
                // closes with the unsaved group.
                if (createdGroup != null)
                {
                    // The new id is copied back so that the object passed to Close carries it.
                    group.id = createdGroup.id;
                    // Each row gets the new group_id and is created in list order with its own
                    // awaited call. If one call throws, the rows after it are not saved, rows
                    // already created stay, and the error alert shows.
                    foreach(GroupDefaultAssignment defaultItem in group.GroupDefaultAssignments)
                    {
                        defaultItem.group_id = createdGroup.id;
                        await melletixService.CreateGroupDefaultAssignment(defaultItem);

                    }

                }

                // Returns the group to the code that opened the dialog; Cancel returns null
                // instead, so callers can tell the two cases apart.
                DialogService.Close(group);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, then the alert is shown and the dialog
                // stays open so the user can try again.
                Logger.LogError(ex.Message);
                errorVisible = true;
            }
            // Reached after both success and failure, so the saving overlay is always removed.
            this.submittingData = false;


        }
        /// <summary>
        /// Closes with null, so the caller can tell that nothing was saved.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Creates a row stamped like the group, with UTC times, the user's email and the selected
        /// tenant. It has no group_id yet; FormSubmit assigns one after the group exists.
        /// </summary>
        protected async Task onAddDefaultCourse()
        {
            GroupDefaultAssignment newItem = new GroupDefaultAssignment
            {
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = currentUser.email,
                modified_by = currentUser.email,
                tenant_id = currentUser.selectedTenantId
            };


            // The grid's Data is this same list, so adding here adds to the grid's source.
            group.GroupDefaultAssignments.Add(newItem);

            // The grid must reload before EditRow, or the new item is not among its rendered rows
            // and cannot enter edit mode.
            await defaultGrid!.Reload();
            onEditDefaultCourse(newItem);

            return;
        }

        /// <summary>
        /// Putting a row into edit mode swaps in the EditTemplates, which are the delete button and
        /// the course dropdown.
        /// </summary>
        protected async Task onEditDefaultCourse(GroupDefaultAssignment assignment)
        {
            defaultGrid.EditRow(assignment);

        }

        /// <summary>
        /// Removes the row from the in-memory list only; assignments reach the service only in
        /// FormSubmit, so nothing stored is deleted.
        /// </summary>
        protected async Task onDeleteDefaultCourse(GroupDefaultAssignment assignment)
        {

            group.GroupDefaultAssignments.Remove(assignment);


        }

        protected List<string> groupNames;
        /// <summary>
        /// Returns false for a null or empty name, and false when the trimmed, lower-cased name is
        /// already taken. For example, "MATH " becomes "math", so it fails if "math" is in
        /// groupNames.
        /// </summary>
        protected bool validateGroupName()
        {
            if(group.name == null || group.name == string.Empty)
            {
                return false;
            }
            return (!groupNames.Contains(group.name.Trim().ToLower()));

        }

        /// <summary>
        /// Hand-built render tree. Each sequence number is a fixed constant for its call site,
        /// which Blazor's diffing relies on, so new calls need new numbers, not renumbered old
        /// ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Add Group");
            }));
            builder.CloseComponent();

            // Overlay covering the whole viewport at z-index 99 while submittingData is true, with
            // an indeterminate circular progress bar showing "Saving...".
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
                builder.AddComponentParameter(12, "Template", (RenderFragment)(progress =>
                {
                    progress.AddContent(13, "Saving...");
                }));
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
                // Shown only after FormSubmit has caught an exception.
                column.AddComponentParameter(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(24, "Cannot save Group");
                }));
                column.CloseComponent();

                // The form binds to group, is hidden while group is null, and calls FormSubmit on
                // a valid submit.
                column.OpenComponent<RadzenTemplateForm<MELLETIX.Server.Models.melletix.Group>>(26);
                column.AddComponentParameter(27, "Data", group);
                column.AddComponentParameter(28, "Visible", group != null);
                column.AddComponentParameter(29, "Submit", EventCallback.Factory.Create<MELLETIX.Server.Models.melletix.Group>(this, FormSubmit));
                column.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(31);
                    form.AddComponentParameter(32, "style", "margin-bottom: 1rem");
                    form.AddAttribute(33, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(34);
                        row.AddComponentParameter(35, "SizeMD", 3);
                        row.AddAttribute(36, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(37);
                            cell.AddComponentParameter(38, "Text", "Name");
                            cell.AddComponentParameter(39, "Component", "name");
                            cell.AddComponentParameter(40, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(42);
                        row.AddComponentParameter(43, "SizeMD", 9);
                        row.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenTextBox>(45);
                            cell.AddComponentParameter(46, "style", "display: block; width: 100%");
                            cell.AddComponentParameter(47, "Name", "name");
                            cell.AddComponentParameter(48, "Value", group.name);
                            // Manual two-way binding: ValueChanged writes the typed value into
                            // group.name, and ValueExpression tells the form which field the
                            // validators check.
                            cell.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { group.name = value; }));
                            cell.AddComponentParameter(50, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => group.name));
                            cell.CloseComponent();

                            // Both validators refer to the text box through its Name "name". The
                            // required check catches an empty field, and the custom one calls
                            // validateGroupName against the loaded names.
                            cell.OpenComponent<RadzenRequiredValidator>(52);
                            cell.AddComponentParameter(53, "Component", "name");
                            cell.AddComponentParameter(54, "Text", "name is required");
                            cell.CloseComponent();

                            cell.OpenComponent<RadzenCustomValidator>(56);
                            cell.AddComponentParameter(57, "Component", "name");
                            cell.AddComponentParameter(58, "Text", "name already exists");
                            cell.AddComponentParameter(59, "Validator", new Func<bool>(() => validateGroupName()));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(61);
                    form.AddComponentParameter(62, "style", "margin-bottom: 1rem");
                    form.AddAttribute(63, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(64);
                        row.AddComponentParameter(65, "SizeMD", 3);
                        row.AddAttribute(66, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(67);
                            cell.AddComponentParameter(68, "Text", "Notes");
                            cell.AddComponentParameter(69, "Component", "notes");
                            cell.AddComponentParameter(70, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(72);
                        row.AddComponentParameter(73, "SizeMD", 9);
                        row.AddAttribute(74, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenTextArea>(75);
                            cell.AddComponentParameter(76, "style", "display: block; width: 100%");
                            cell.AddComponentParameter(77, "Name", "notes");
                            // Notes are bound the same way as the name but have no validator, so
                            // they may be empty.
                            cell.AddComponentParameter(78, "Value", group.notes);
                            cell.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { group.notes = value; }));
                            cell.AddComponentParameter(80, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => group.notes));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(82);
                    form.AddComponentParameter(83, "style", "margin-bottom: 1rem");
                    form.AddAttribute(84, "ChildContent", (RenderFragment)(row =>
                    {
                        row.AddMarkupContent(85, " Default Courses ");
                        row.OpenComponent<RadzenColumn>(86);
                        row.AddComponentParameter(87, "Size", 12);
                        row.AddAttribute(88, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenDataGrid<GroupDefaultAssignment>>(89);
                            // Passes the group's own list, so edits to rows change the entities
                            // that FormSubmit later saves.
                            cell.AddComponentParameter(90, "Data", group?.GroupDefaultAssignments);
                            cell.AddAttribute(91, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<GroupDefaultAssignment>>(92);
                                // The first column holds the controls: an add button in its
                                // header, an edit button in display mode, and a delete button
                                // while a row is in edit mode.
                                columns.AddComponentParameter(93, "HeaderTemplate", (RenderFragment)(header =>
                                {
                                    header.OpenComponent<RadzenButton>(94);
                                    header.AddComponentParameter(95, "Icon", "add");
                                    header.AddComponentParameter(96, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onAddDefaultCourse));
                                    header.CloseComponent();
                                }));
                                columns.AddComponentParameter(97, "Template", (RenderFragment<GroupDefaultAssignment>)(x => template =>
                                {
                                    template.OpenComponent<RadzenButton>(98);
                                    template.AddComponentParameter(99, "Icon", "edit");
                                    template.AddComponentParameter(100, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => onEditDefaultCourse(x)));
                                    template.CloseComponent();
                                }));
                                columns.AddComponentParameter(101, "EditTemplate", (RenderFragment<GroupDefaultAssignment>)(x => template =>
                                {
                                    template.OpenComponent<RadzenButton>(102);
                                    template.AddComponentParameter(103, "Icon", "delete");
                                    template.AddComponentParameter(104, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => onDeleteDefaultCourse(x)));
                                    template.CloseComponent();
                                }));
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<GroupDefaultAssignment>>(106);
                                columns.AddComponentParameter(107, "Title", "Course");
                                // The display text comes from the Course navigation property,
                                // while the edit dropdown sets only course_id.
                                columns.AddComponentParameter(108, "Property", "Course.name");
                                columns.AddComponentParameter(109, "EditTemplate", (RenderFragment<GroupDefaultAssignment>)(x => template =>
                                {
                                    // The nullable int value lets a new row start with no course
                                    // chosen; picking one writes the course id straight into the
                                    // row.
                                    template.OpenComponent<RadzenDropDown<int?>>(110);
                                    template.AddComponentParameter(111, "Data", courseOptions);
                                    template.AddComponentParameter(112, "ValueProperty", "id");
                                    template.AddComponentParameter(113, "TextProperty", "name");
                                    template.AddComponentParameter(114, "Value", x.course_id);
                                    template.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) => { x.course_id = value; }));
                                    template.AddComponentParameter(116, "ValueExpression", (System.Linq.Expressions.Expression<Func<int?>>)(() => x.course_id));
                                    template.CloseComponent();
                                }));
                                columns.CloseComponent();
                            }));
                            // Stores the rendered grid so the add and edit handlers can call
                            // Reload and EditRow on it.
                            cell.AddComponentReferenceCapture(117, value => defaultGrid = (RadzenDataGrid<GroupDefaultAssignment>)value);
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenStack>(119);
                    form.AddComponentParameter(120, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(121, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(122, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(123, "Gap", "0.5rem");
                    form.AddAttribute(124, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(125);
                        stack.AddComponentParameter(126, "ButtonStyle", ButtonStyle.Primary);
                        // A Submit-type button, so clicking it runs the form's validators and, if
                        // they pass, FormSubmit.
                        stack.AddComponentParameter(127, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(128, "Icon", "save");
                        stack.AddComponentParameter(129, "Text", "Save");
                        stack.AddComponentParameter(130, "Variant", Variant.Flat);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(132);
                        stack.AddComponentParameter(133, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(134, "Text", "Cancel");
                        stack.AddComponentParameter(135, "Variant", Variant.Flat);
                        // An ordinary click button, so Cancel closes the dialog without running
                        // validation or saving anything.
                        stack.AddComponentParameter(136, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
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
