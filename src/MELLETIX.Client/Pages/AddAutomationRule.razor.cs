/*
 * Shows a form for creating an automation rule, built by hand with a RenderTreeBuilder, and closes
 * its dialog with either the saved rule or null. OnInitializedAsync creates the empty rule, and
 * every editor binds to that one instance through paired Value and ValueChanged attributes, so
 * edits land on it directly. The group and tenant dropdowns fill their option lists only when
 * their LoadData callbacks fire. The group list can also grow when a group is created in a nested
 * dialog. On submit, the audit and tenant fields are stamped from the cascaded user before the
 * rule goes to melletixService, and the dialog closes only if that call does not throw.
 */
using MELLETIX.Client.Shared;
using MELLETIX.Server.Models.melletix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;

namespace MELLETIX.Client.Pages
{
    [Route("/add-automation-rule")]
    public class AddAutomationRule : ComponentBase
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
        protected GlobalsService globals { get; set; }

        /// <summary>
        /// Cascaded from an ancestor. Its email and selectedTenantId are read during group loading
        /// and on submit, so a user must be cascaded before either of those runs.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Drives the full-screen "Saving..." overlay in BuildRenderTree and is true only while
        /// FormSubmit is running.
        /// </summary>
        protected bool submittingData = false;
        /// <summary>
        /// Set when stamping or CreateAutomationRule throws. It is bound to the danger alert's
        /// Visible attribute.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// The one rule instance that every editor reads and writes. The form's Visible attribute
        /// hides the form while this is null.
        /// </summary>
        protected AutomationRule automationRule;

        /// <summary>
        /// Option list for the group dropdown. With groupsForgroupIdCount, it stays null and zero
        /// until the dropdown's LoadData calls groupsForgroupIdLoadData.
        /// </summary>
        protected IEnumerable<MELLETIX.Server.Models.melletix.Group> groupsForgroupId;

        protected IEnumerable<MELLETIX.Server.Models.melletix.Tenant> tenantsFortenantId;

        protected int groupsForgroupIdCount;
        protected MELLETIX.Server.Models.melletix.Group groupsForgroupIdValue;

        protected int tenantsFortenantIdCount;
        protected MELLETIX.Server.Models.melletix.Tenant tenantsFortenantIdValue;

        /// <summary>
        /// Completes without awaiting, so the rule exists before the first render and no binding
        /// ever reads a null rule.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            automationRule = new MELLETIX.Server.Models.melletix.AutomationRule();
        }


        /// <summary>
        /// Called through the group dropdown's LoadData. The args (filter text and paging) are
        /// ignored, so every call fetches all groups of the user's selected tenant through an OData
        /// filter. For example, a selectedTenantId of 7 gives the filter "tenant_id eq 7". On
        /// failure a notification is shown, and the previous list and count are kept.
        /// </summary>
        protected async Task groupsForgroupIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetGroups(filter: $"tenant_id eq {currentUser.selectedTenantId}");
                groupsForgroupId = result.Value.AsODataEnumerable();
                // The count comes from the service result, not from counting the list, and the
                // dropdown uses it as its Count.
                groupsForgroupIdCount = result.Count;
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Group" });
            }
        }

        /// <summary>
        /// Follows the same pattern as group loading but without a filter, so every tenant from
        /// GetTenants becomes an option whatever tenant the user has selected.
        /// </summary>
        protected async Task tenantsFortenantIdLoadData(LoadDataArgs args)
        {
            try
            {
                var result = await melletixService.GetTenants();
                tenantsFortenantId = result.Value.AsODataEnumerable();
                tenantsFortenantIdCount = result.Count;
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Unable to load Tenant" });
            }
        }

        /// <summary>
        /// submittingData is set first so the overlay can render while the create call is awaited.
        /// Blazor re-renders after an event handler's task yields and again when it completes.
        /// </summary>
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                // These assignments overwrite whatever was entered in the created, modified,
                // created_by, modified_by and Tenant editors. Those fields therefore change only
                // what is displayed, not what is saved. The two UtcNow reads are separate, so
                // created and modified can differ slightly.
                automationRule.created = DateTime.UtcNow;
                automationRule.modified = DateTime.UtcNow;
                automationRule.created_by = currentUser.email;
                automationRule.modified_by = currentUser.email;
                automationRule.tenant_id = currentUser.selectedTenantId;

                var result = await melletixService.CreateAutomationRule(automationRule);
                // The dialog returns the local automationRule object as filled in here, not the
                // value returned by CreateAutomationRule.
                DialogService.Close(automationRule);
            }
            catch (Exception)
            {
                // On failure the dialog stays open with the alert shown, and the user's entries
                // remain on the same instance for another attempt.
                errorVisible = true;
            }
            // Reached after both success and failure, because the catch accepts every Exception.
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Closing with null tells the opener that no rule was created.
            DialogService.Close(null);
        }

        /// <summary>
        /// Opens AddGroup as a nested dialog. A non-null result is treated as the new group: its id
        /// becomes this rule's group_id, and the group is appended to the dropdown's options so it
        /// can be shown without reloading.
        /// </summary>
        protected async Task createNewGroup()
        {
            var result = await DialogService.OpenAsync<AddGroup>("Add New Group", null, new DialogOptions() { Width = globals.dialogueWidth });

            if (result != null)
            {
                // Copies to a list because IEnumerable has no Add. The copy then replaces the
                // field below.
                var grps = groupsForgroupId.ToList();
                automationRule.group_id = result.id; // assigns the newly created group as the chosen group for the automation rule

                grps.Add(result); // adds the newly created group to the list of groups in the dropdown

                groupsForgroupId = grps;
            }

            // Runs whether or not a group was returned. It re-renders so the dropdown picks up the
            // new Data and Value.
            StateHasChanged();
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diffing can match frames between
        /// renders. The overlay's 3–13 are simply absent when submittingData is false.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Add AutomationRule")));
            builder.CloseComponent();

            if (submittingData)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "position:fixed; top:0; left:0; width:100%; height:100%; background-color:rgba(0,0,0,0.5); z-index:99; align-content:center; text-align:-webkit-center;");
                builder.OpenComponent<RadzenProgressBarCircular>(5);
                builder.AddAttribute(6, "Style", "font-size:0.9rem; display:inline-block; overflow:visible; vertical-align: bottom;");
                builder.AddAttribute(7, "Size", ProgressBarCircularSize.Large);
                builder.AddAttribute(8, "ProgressBarStyle", ProgressBarStyle.Primary);
                builder.AddAttribute(9, "Value", 100d);
                builder.AddAttribute(10, "ShowValue", true);
                builder.AddAttribute(11, "Mode", ProgressBarMode.Indeterminate);
                builder.AddAttribute(12, "Template", (RenderFragment)(template => template.AddContent(13, "Saving...")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenComponent<RadzenColumn>(14);
            builder.AddAttribute(15, "SizeMD", 12);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(17);
                column.AddAttribute(18, "Shade", Shade.Lighter);
                column.AddAttribute(19, "Variant", Variant.Flat);
                column.AddAttribute(20, "Size", AlertSize.Small);
                column.AddAttribute(21, "AlertStyle", AlertStyle.Danger);
                // Passing errorVisible on every render is what shows or hides the alert after
                // FormSubmit changes it.
                column.AddAttribute(22, "Visible", errorVisible);
                column.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Cannot save AutomationRule")));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<AutomationRule>>(26);
                column.AddAttribute(27, "Data", automationRule);
                column.AddAttribute(28, "Visible", automationRule != null);
                column.AddAttribute(29, "Submit", EventCallback.Factory.Create<AutomationRule>(this, FormSubmit));
                // The EditContext is ignored, and BuildFormFields is returned as the fragment.
                // Validators rendered inside it still work with the form's own context.
                column.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormFields));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each field row sits in its own region at sequence 10, 20, up to 90 through AddFieldRow,
        /// so every editor fragment can number from 0 without collisions. The button stack uses
        /// 100–116 outside any region.
        /// </summary>
        private void BuildFormFields(RenderTreeBuilder form)
        {
            AddFieldRow(form, 10, "attribute", "attribute", editor =>
            {
                editor.OpenComponent<RadzenDropDown<string>>(0);
                // The options come from the rule model's own getAttributeOptions.
                editor.AddAttribute(1, "Data", automationRule.getAttributeOptions());
                editor.AddAttribute(2, "AllowClear", true);
                editor.AddAttribute(3, "Placeholder", "Choose Attribute");
                editor.AddAttribute(4, "style", "display: block; width: 100%");
                editor.AddAttribute(5, "Name", "attribute");
                editor.AddAttribute(6, "Value", automationRule.attribute);
                editor.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { automationRule.attribute = value; }));
                // ValueExpression identifies the bound property so the EditContext and the
                // required validator can track this field. Without it, validation cannot link to
                // the value.
                editor.AddAttribute(8, "ValueExpression", (Expression<Func<string>>)(() => automationRule.attribute));
                editor.CloseComponent();
                // Starts at 9 to stay clear of the dropdown's 0–8.
                AddRequiredValidator(editor, 9, "attribute");
            });

            AddFieldRow(form, 20, "operator", "operator", editor =>
            {
                editor.OpenComponent<RadzenDropDown<string>>(0);
                editor.AddAttribute(1, "Data", automationRule.getOperatorOptions());
                editor.AddAttribute(2, "AllowClear", true);
                editor.AddAttribute(3, "Placeholder", "Choose Operator");
                editor.AddAttribute(4, "style", "display: block; width: 100%");
                editor.AddAttribute(5, "Name", "operator");
                // The model property is operator1, while the input's Name and its validator both
                // use "operator".
                editor.AddAttribute(6, "Value", automationRule.operator1);
                editor.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { automationRule.operator1 = value; }));
                editor.AddAttribute(8, "ValueExpression", (Expression<Func<string>>)(() => automationRule.operator1));
                editor.CloseComponent();
                AddRequiredValidator(editor, 9, "operator");
            });

            AddFieldRow(form, 30, "targetvalue", "target_value", editor =>
            {
                // AddTextBox takes sequences 0–5 here, which leaves 9 free for the validator.
                AddTextBox(editor, 0, "target_value", automationRule.target_value, value => { automationRule.target_value = value; }, () => automationRule.target_value);
                AddRequiredValidator(editor, 9, "target_value");
            });

            // This row has no required validator, so a rule can be submitted with group_id null.
            AddFieldRow(form, 40, "Group", "Group", editor =>
            {
                editor.OpenComponent<RadzenDropDown<int?>>(0);
                editor.AddAttribute(1, "Data", groupsForgroupId);
                editor.AddAttribute(2, "TextProperty", "name");
                editor.AddAttribute(3, "ValueProperty", "id");
                editor.AddAttribute(4, "AllowClear", true);
                editor.AddAttribute(5, "Placeholder", "Choose Group");
                editor.AddAttribute(6, "style", "display: block; width: 100%");
                editor.AddAttribute(7, "Name", "group_id");
                editor.AddAttribute(8, "Count", groupsForgroupIdCount);
                // Until this callback runs, Data is null and Count is 0. Group loading is
                // triggered only through it.
                editor.AddAttribute(9, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, groupsForgroupIdLoadData));
                editor.AddAttribute(10, "Value", automationRule.group_id);
                editor.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { automationRule.group_id = value; }));
                editor.AddAttribute(12, "ValueExpression", (Expression<Func<int?>>)(() => automationRule.group_id));
                editor.CloseComponent();

                editor.OpenComponent<RadzenButton>(13);
                editor.AddAttribute(14, "Text", "New Group");
                // Wired to createNewGroup, which may add an option and set group_id on the same
                // rule.
                editor.AddAttribute(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, createNewGroup));
                editor.CloseComponent();
            });

            AddFieldRow(form, 50, "created", "created", editor =>
            {
                // AddDatePicker takes sequences 0–6. As with the other audit fields, FormSubmit
                // replaces the chosen date.
                AddDatePicker(editor, 0, "created", automationRule.created, value => { automationRule.created = value; }, () => automationRule.created);
                AddRequiredValidator(editor, 9, "created");
            });

            AddFieldRow(form, 60, "modified", "modified", editor =>
            {
                AddDatePicker(editor, 0, "modified", automationRule.modified, value => { automationRule.modified = value; }, () => automationRule.modified);
                AddRequiredValidator(editor, 9, "modified");
            });

            AddFieldRow(form, 70, "createdby", "created_by", editor =>
            {
                AddTextBox(editor, 0, "created_by", automationRule.created_by, value => { automationRule.created_by = value; }, () => automationRule.created_by);
                AddRequiredValidator(editor, 9, "created_by");
            });

            AddFieldRow(form, 80, "modifiedby", "modified_by", editor =>
            {
                AddTextBox(editor, 0, "modified_by", automationRule.modified_by, value => { automationRule.modified_by = value; }, () => automationRule.modified_by);
                AddRequiredValidator(editor, 9, "modified_by");
            });

            // This row has no validator either. Whatever tenant is picked is replaced by the
            // user's selectedTenantId on submit.
            AddFieldRow(form, 90, "Tenant", "Tenant", editor =>
            {
                editor.OpenComponent<RadzenDropDown<int?>>(0);
                editor.AddAttribute(1, "Data", tenantsFortenantId);
                editor.AddAttribute(2, "TextProperty", "name");
                editor.AddAttribute(3, "ValueProperty", "id");
                editor.AddAttribute(4, "AllowClear", true);
                editor.AddAttribute(5, "Placeholder", "Choose Tenant");
                editor.AddAttribute(6, "style", "display: block; width: 100%");
                editor.AddAttribute(7, "Name", "tenant_id");
                editor.AddAttribute(8, "Count", tenantsFortenantIdCount);
                editor.AddAttribute(9, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, tenantsFortenantIdLoadData));
                editor.AddAttribute(10, "Value", automationRule.tenant_id);
                editor.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { automationRule.tenant_id = value; }));
                editor.AddAttribute(12, "ValueExpression", (Expression<Func<int?>>)(() => automationRule.tenant_id));
                editor.CloseComponent();
            });

            // Save is a ButtonType.Submit, so it runs form validation and then the Submit
            // callback, FormSubmit. Cancel is a plain click handler and skips validation.
            form.OpenComponent<RadzenStack>(100);
            form.AddAttribute(101, "Orientation", Orientation.Horizontal);
            form.AddAttribute(102, "AlignItems", AlignItems.Center);
            form.AddAttribute(103, "JustifyContent", JustifyContent.End);
            form.AddAttribute(104, "Gap", "0.5rem");
            form.AddAttribute(105, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(106);
                stack.AddAttribute(107, "ButtonStyle", ButtonStyle.Primary);
                stack.AddAttribute(108, "ButtonType", ButtonType.Submit);
                stack.AddAttribute(109, "Icon", "save");
                stack.AddAttribute(110, "Text", "Save");
                stack.AddAttribute(111, "Variant", Variant.Flat);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(112);
                stack.AddAttribute(113, "ButtonStyle", ButtonStyle.Light);
                stack.AddAttribute(114, "Text", "Cancel");
                stack.AddAttribute(115, "Variant", Variant.Flat);
                stack.AddAttribute(116, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                stack.CloseComponent();
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Lays out one label and editor row: the label takes 3 of 12 medium-width columns and the
        /// editor takes 9. The label's Component is passed through unchanged for RadzenLabel to tie
        /// the label to an input by name.
        /// </summary>
        private static void AddFieldRow(RenderTreeBuilder builder, int sequence, string labelText, string component, RenderFragment editor)
        {
            // OpenRegion starts a fresh sequence scope, which lets every row reuse 0–12 internally
            // while the caller's sequence keeps the rows apart.
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "SizeMD", 3);
                row.AddAttribute(5, "ChildContent", (RenderFragment)(labelColumn =>
                {
                    labelColumn.OpenComponent<RadzenLabel>(6);
                    labelColumn.AddAttribute(7, "Text", labelText);
                    labelColumn.AddAttribute(8, "Component", component);
                    labelColumn.AddAttribute(9, "style", "width: 100%");
                    labelColumn.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(10);
                row.AddAttribute(11, "SizeMD", 9);
                // The caller's fragment is rendered as the column content, so its own sequence
                // numbers belong to a separate builder frame.
                row.AddAttribute(12, "ChildContent", editor);
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses offsets +0 to +5 from the caller's sequence, so a caller passing 0 occupies 0–5 and
        /// must start anything after it at 6 or above.
        /// </summary>
        private void AddTextBox(RenderTreeBuilder builder, int sequence, string name, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<RadzenTextBox>(sequence);
            builder.AddAttribute(sequence + 1, "style", "display: block; width: 100%");
            builder.AddAttribute(sequence + 2, "Name", name);
            builder.AddAttribute(sequence + 3, "Value", value);
            // Wrapping setValue in an EventCallback bound to this component makes Blazor re-render
            // the page after each change.
            builder.AddAttribute(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(sequence + 5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses offsets +0 to +6 and always shows dates as MM/dd/yyyy, whatever the culture. The
        /// value is a non-nullable DateTime, so there is no empty state to clear.
        /// </summary>
        private void AddDatePicker(RenderTreeBuilder builder, int sequence, string name, DateTime value, Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
        {
            builder.OpenComponent<RadzenDatePicker<DateTime>>(sequence);
            builder.AddAttribute(sequence + 1, "DateFormat", "MM/dd/yyyy");
            builder.AddAttribute(sequence + 2, "style", "display: block; width: 100%");
            builder.AddAttribute(sequence + 3, "Name", name);
            builder.AddAttribute(sequence + 4, "Value", value);
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, setValue));
            builder.AddAttribute(sequence + 6, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// The component string must match the editor's Name for the validator to find its input.
        /// The same string builds the message, so "target_value" gives "target_value is required".
        /// It uses offsets +0 to +2.
        /// </summary>
        private static void AddRequiredValidator(RenderTreeBuilder builder, int sequence, string component)
        {
            builder.OpenComponent<RadzenRequiredValidator>(sequence);
            builder.AddAttribute(sequence + 1, "Component", component);
            builder.AddAttribute(sequence + 2, "Text", $"{component} is required");
            builder.CloseComponent();
        }
    }
}
