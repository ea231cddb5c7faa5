/*
 * Binds the course_id query-string value to a nullable course id for the AddEditCourse page, which
 * only authorized users can open.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq.Expressions;
using MELLETIX.Server.Models.melletix;
using Radzen;
using Radzen.Blazor;
using Radzen.Blazor.Rendering;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class AddEditCourse 
    {
        /// <summary>
        /// Null when the URL has no course_id query value.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "course_id")]
        public int? EditCourseId { get; set; }
    }
}
