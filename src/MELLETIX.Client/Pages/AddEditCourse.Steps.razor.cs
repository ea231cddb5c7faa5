/*
 * Runs the course editor's step wizard. A step change is refused while courseForm is invalid, and
 * moving forward from step 2 saves the course through the upsert call before advancing. It also
 * tracks a module's file upload: the module stays flagged until the refreshed file list supplies
 * the file that is attached to it. submitCourseModules is a separate save that reconciles the
 * local modules with the server copy by deleting, patching or creating each one. Both saves stamp
 * audit fields with the current user's email and UTC time, and they show failures through
 * errormessage and errorVisible rather than throwing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq;
using System.Threading.Tasks;
using MELLETIX.Server.Models.melletix;
using System.Security.Claims;

namespace MELLETIX.Client.Pages
{
  public partial class AddEditCourse
  {
    /// <summary>
    /// Runs after an upload finishes. It reloads fileLinksForFileLinkId with default load args and
    /// attaches the first entry to the module, so the file chosen depends on the order that load
    /// returns. If the list comes back empty, newfile is null and that null is passed on. The flags
    /// set by TrackProgress are cleared last.
    /// </summary>
    private async Task CompleteUpload(UploadCompleteEventArgs args, CourseModule module)
    {
      // reload the file list and select the first entry for the module
      await this.fileLinksForFileLinkIdLoadData(new Radzen.LoadDataArgs());
      FileLink newfile = fileLinksForFileLinkId.FirstOrDefault();
      await this.moduleFileSelected(newfile, module);

      uploadingFile = false;
      moduleUploadingIndex = -1;
    }

    /// <summary>
    /// Runs on every progress event and only records that an upload is running and for which
    /// module. moduleUploadingIndex holds the module's id, not a list position, and -1 means no
    /// module is uploading.
    /// </summary>
    private void TrackProgress(UploadProgressArgs args, CourseModule module)
    {
      uploadingFile = true;
      moduleUploadingIndex = module.id;
    }

    protected async Task ValidateStepChange(StepsCanChangeEventArgs args)
    {
      // A valid form returns early and lets the step change happen; any other state cancels it
      // through PreventDefault.
      if (courseForm.IsValid)
      {
        return;
      }
      args.PreventDefault();
    }

    protected async Task StepNavigationClick(MouseEventArgs args, bool next)
    {
      // Only a forward move from step 2 saves, and submittingData stays true for the whole await.
      // The step still advances afterwards even when SubmitCourse has shown an error.
      if (currentStep == 2 && next)
      {
        submittingData = true;
        
        await SubmitCourse();
        
        submittingData = false;
      }

      if (next)
      {
        await this.radzenSteps.NextStep();
      }
      else
      {
        await this.radzenSteps.PrevStep();
      }
    }

    /// <summary>
    /// The modified fields are stamped on every save, and the created fields only while id is 0,
    /// meaning a course not yet stored. UpsertCourse writes the returned id back into course, so a
    /// second save from the same dialog updates that row instead of inserting a new one.
    /// </summary>
    protected async Task SubmitCourse()
    {

      try
      {
        //track the modified and modified by
        course.modified = DateTime.UtcNow;
        course.modified_by = currentUser.email;

        if(course.id == 0)
        {
          //new course
          course.created = DateTime.UtcNow;
          course.created_by = currentUser.email;
        }

        course.tenant_id = currentUser.selectedTenantId;

        //Save to db
        await this.melletixService.UpsertCourse(course);
        
        // The dialog closes with a null result after a successful upsert; an exception above skips
        // this line and leaves the dialog open.
        DialogService.Close(null);
      }
      catch (Exception ex)
      {
        errormessage = "ERROR: " + ex.Message;
        errorVisible = true;
      }
    }


    /// <summary>
    /// Example: the server copy holds modules 4, 5 and 6, and the local list holds 5 plus one new
    /// module with id 0. Module 6 is deleted, 5 is patched and one new row is posted. The deletes
    /// run before any update or create.
    /// </summary>
    protected async Task submitCourseModules()
    {
      try
      {

        // delete the records no longer in the course
        var originalCourse = await melletixService.GetCourseById(courseExpand, course.id);
        // ModulesOf is applied to the freshly fetched course. Except yields each server id that is
        // missing locally once, and local id 0 never matches a stored row.
        var itemsToBeDeleted = ModulesOf(originalCourse).Select(x => x.id).Except(course.CourseModules.Select(x => x.id)).ToList();

        foreach (int id in itemsToBeDeleted)
        {
          await this.melletixService.DeleteCourseModule(id);
        }

        //now edit/insert items in the collection
        foreach (CourseModule myCourseModule in course.CourseModules)
        {

          // A positive id means the row already exists. Otherwise a fresh object is posted and
          // bound to the course's lowest-index lesson. An empty Lessons list makes First() throw
          // into the catch after the earlier deletes and updates were already sent.
          if (myCourseModule.id > 0)
          {
            myCourseModule.modified = DateTime.UtcNow;
            myCourseModule.modified_by = currentUser.email;

            await melletixService.UpdateCourseModule(myCourseModule.id, myCourseModule);
          }
          else
          {
            //need to create a new record
            CourseModule newCourseModule = new MELLETIX.Server.Models.melletix.CourseModule()
            {
              created = DateTime.UtcNow,
              created_by = currentUser.email,
              modified = DateTime.UtcNow,
              modified_by = currentUser.email,
              course_module_type = myCourseModule.course_module_type,
              lesson_id = course.Lessons.OrderBy(x => x.index).First().id,

              file_link_id = myCourseModule.file_link_id,
              quiz_id = myCourseModule.quiz_id,
              index = myCourseModule.index,
              title = myCourseModule.title,
              subtitle = myCourseModule.subtitle,
              tenant_id = currentUser.selectedTenantId
            };

            await melletixService.CreateCourseModule(newCourseModule);
          }
        }
        // Unlike SubmitCourse, this save closes the dialog with the course itself as the result.
        DialogService.Close(course);
      }
      catch (Exception ex)
      {
        errormessage = "ERROR: " + ex.Message;
        errorVisible = true;
      }
    }

	  }
}
