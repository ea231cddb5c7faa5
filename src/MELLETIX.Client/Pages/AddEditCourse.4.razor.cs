using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MELLETIX.Client.Services;
using MELLETIX.Client.Helpers;
using System.Linq.Expressions;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Shared.Models.ViewModels;
using MELLETIX.Client.Pages.AddCourse;
using MELLETIX.Shared.Services;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Client.Pages.Admin.UserComponents;
using Radzen.Blazor.Rendering;

namespace MELLETIX.Client.Pages
{
    [Authorize]
    public partial class AddEditCourse 
    {
        [Parameter]
        [SupplyParameterFromQuery(Name = "course_id")]
        public int? EditCourseId { get; set; }
    }
}
