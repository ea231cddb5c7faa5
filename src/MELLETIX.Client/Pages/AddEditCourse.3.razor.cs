using System;
using System.Threading.Tasks;
using System.Dynamic;
using System.ComponentModel.Design;
using MELLETIX.Server.Models.melletix;
using MELLETIX.Client.Models;
using MELLETIX.Client.Shared;
using MELLETIX.Client.Shared.Data;
using Microsoft;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Microsoft.Graph;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;
using System.Net.Http.Json;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Graph.Applications.Item.AddKey;
using Microsoft.Graph.Reports.GetAzureADApplicationSignInActivitiesWithAppId;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using DocumentFormat.OpenXml.Drawing.Charts;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Numerics;
using System.Formats.Asn1;
using DocumentFormat.OpenXml;
using Microsoft.Graph.Drives.Item.Items.Item.GetActivitiesByInterval;
using System.Net.NetworkInformation;
using System.Text.Json;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Graph.Reports;
using Microsoft.Graph.Sites.GetAllSites;
using Microsoft.Graph.Users.GetMemberGroups;

namespace MELLETIX.Client.Pages
{
    public partial class AddEditCourse
    {


        async Task UploadNewQuiz(MouseEventArgs args, CourseModule module)
        {
            await QuizEditor!.UploadNewQuiz(args, module);
        }
        async Task EditQuiz(MouseEventArgs args, CourseModule module)
        {
            await QuizEditor!.EditQuiz(args, module);
        }
        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (course.id != null)
                {
                }
            }
            catch (Exception e)
            {
                errormessage = $"ERROR: {e.Message}";
                errorVisible = true;
            }

        }
    }
}
