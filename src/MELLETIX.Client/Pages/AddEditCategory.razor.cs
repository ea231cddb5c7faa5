/*
 * Razor component for creating or editing a category and its subcategories inside a dialog. On
 * init it either builds a new category for the current user's selected tenant or loads the stored
 * one with its subcategories. Subcategory rows are added and removed in memory. Removals of saved
 * rows are queued and only sent after the category upsert returns without throwing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Client;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    [Route("/addedit-category")]
    public partial class AddEditCategory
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

        [CascadingParameter]
        public User currentUser { get; set; }

        [Parameter]
        public int? categoryid { get; set; }
        protected bool submittingData = false;
        protected bool errorVisible;
        protected Category category;

        protected override async Task OnInitializedAsync()
        {
            category = new Category();
            category.tenant_id = currentUser.selectedTenantId;

            // A null or zero categoryid compares false here, so the blank category built above
            // stays in place.
            if (categoryid > 0)
            {
                var result = await melletixService.GetCategories(filter: $"id eq {categoryid}", expand: "SubCategories");
                // The loaded category replaces the blank one, so its tenant_id comes from the
                // stored row.
                category = result.Value.FirstOrDefault();
            }
        }

        protected async Task AddSubCategory()
        {
            if (category.SubCategories == null)
            {
                category.SubCategories = new List<SubCategory>();
            }
            var subcategory = new SubCategory();

            subcategory.tenant_id = currentUser.selectedTenantId;
            category.SubCategories.Add(subcategory);
        }

        protected List<SubCategory> deletedSubCategories = new List<SubCategory>();
        protected async Task RemoveSubCategory(SubCategory subcategory)
        {
            // Rows with no positive id were never saved, so dropping them from the list is enough;
            // saved rows must also be deleted on the server at submit.
            if (subcategory.id > 0)
            {
                deletedSubCategories.Add(subcategory);
            }
            category.SubCategories.Remove(subcategory);
        }
        protected async Task FormSubmit()
        {
            submittingData = true;
            try
            {
                await melletixService.UpsertCategory(category);
                if (deletedSubCategories?.Count() > 0)
                {
                    foreach (var subcategory in deletedSubCategories)
                    {
                        await melletixService.DeleteSubCategory(subcategory.id);
                    }
                }
                // The caller receives the saved category as the dialog result.
                DialogService.Close(category);
            }
            catch (Exception ex)
            {
                // On any failure the dialog stays open and the error flag is set.
                errorVisible = true;
            }
            // Reached on both success and failure, re-enabling submission.
            submittingData = false;
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
                // A null result tells the caller nothing was saved.
                DialogService.Close(null);
        }
    }
}
