/*
 * Saves a category and its sub-categories with one SaveChangesAsync. The stored category is loaded
 * with its sub-categories, or created, and its fields are overwritten. Each posted sub-category
 * either renames a stored one with the same positive id or is added. Stored sub-categories that
 * were not posted are kept.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class CategoriesController
    {
        // AddEditCategory posts the category with its sub-categories; removed ones it deletes itself afterwards
        [HttpPost("/Categories/Upsert")]
        public async Task<IActionResult> Upsert([FromBody] Category category)
        {
            var email = User.FindFirst("email")?.Value;
            var saved = await context.Categories.Include(i => i.SubCategories).FirstOrDefaultAsync(i => i.id == category.id);
            if (saved == null)
            {
                // tenant_id and the creation stamps are set only here, so an update never moves a
                // category to another tenant.
                saved = new Category { tenant_id = category.tenant_id, created = DateTime.UtcNow, created_by = email, SubCategories = new List<SubCategory>() };
                context.Categories.Add(saved);
            }
            saved.name = category.name;
            saved.notes = category.notes;
            saved.modified = DateTime.UtcNow;
            saved.modified_by = email;
            foreach (var subCategory in category.SubCategories ?? new List<SubCategory>())
            {
                // The id > 0 test keeps a second new sub-category (id 0) from matching one added
                // earlier in this loop and renaming it.
                var savedSubCategory = saved.SubCategories.FirstOrDefault(i => i.id == subCategory.id && subCategory.id > 0);
                if (savedSubCategory == null)
                {
                    savedSubCategory = new SubCategory { tenant_id = subCategory.tenant_id ?? saved.tenant_id };
                    saved.SubCategories.Add(savedSubCategory);
                }
                savedSubCategory.name = subCategory.name;
            }
            await context.SaveChangesAsync();
            return Ok(saved);
        }
    }
}
