/*
 * Keeps course media, quiz images and assignment attachments as blobs in two Azure containers,
 * with one FileLink row per blob, and hands out one-hour SAS URIs so browsers read and write blobs
 * directly. Uploads come in three ways. UploadRequest saves the FileLink first and returns a
 * create/write/read SAS for the browser to fill. The form endpoints take a serialized FileLink
 * plus its content and go through Upload. The id-routed endpoints store every posted file against
 * a course or assignment of the caller's tenants. Reads go through Link, which resolves a blob
 * name to its FileLink and signs a read SAS. Deletes and form uploads first check Owns against the
 * stored FileLink.
 */
using System.Security.Claims;
using System.Text.Json;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;
using MELLETIX.Server.Data;
using MELLETIX.Server.Models;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers
{
    // Course media, quiz images and course-assignment attachments in Azure Blob Storage, one container each for
    // course data and course-assignment data (BlobStorage in appsettings.json, created when missing).
    // A FileLink row names each blob: filename_internal is the blob's name, filename_display the file's own.
    [Authorize]
    public partial class BlobController : ControllerBase
    {
        /// <summary>
        /// Every SAS signed here expires one hour after it is made, so a link kept longer stops
        /// working and has to be requested again.
        /// </summary>
        private static readonly TimeSpan linkLifetime = TimeSpan.FromHours(1);
        /// <summary>
        /// One instance serves all requests and maps by extension only, for example "notes.pdf" to
        /// "application/pdf".
        /// </summary>
        private static readonly FileExtensionContentTypeProvider contentTypes = new FileExtensionContentTypeProvider();

        private readonly melletixContext context;
        private readonly BlobServiceClient blobService;
        private readonly string courseData;
        private readonly string courseAssignmentData;

        public BlobController(melletixContext context, IConfiguration configuration)
        {
            this.context = context;
            // GenerateSasUri signs with the account key, so this connection string has to carry
            // shared-key credentials for Sas to work.
            blobService = new BlobServiceClient(configuration["BlobStorage:ConnectionString"]);
            // These are container names, not clients. Container creates them on first upload,
            // while Link and the delete endpoints address them without creating them.
            courseData = configuration["BlobStorage:CourseDataContainer"];
            courseAssignmentData = configuration["BlobStorage:CourseAssignmentDataContainer"];
        }

        // saves the FileLink of a file the browser uploads itself, and hands it a SAS for that one blob
        [HttpGet("/upload/blob/uploadrequest")]
        public async Task<IActionResult> UploadRequest(int? courseId, string filename, int tenantId, int quizQuestionId = 0)
        {
            // The blob name is a fresh GUID, so two uploads of "a.pdf" never collide and the
            // browser's file name never becomes a storage path.
            var fileLink = NewFileLink(filename, CallerEmail);
            // A missing, zero or negative id is stored as null rather than as a reference to no
            // row; for example, courseId null compares false and gives null.
            fileLink.course_id = courseId > 0 ? courseId : null;
            fileLink.quiz_question_id = quizQuestionId > 0 ? quizQuestionId : null;
            fileLink.tenant_id = tenantId;
            context.FileLinks.Add(fileLink);
            // The row is saved before the browser writes anything, so every blob uploaded through
            // this SAS already has its FileLink.
            await context.SaveChangesAsync();

            var container = await Container(courseData);
            // Read is granted too, so the browser can fetch what it just wrote; Sas fixes the
            // content type and file name from this FileLink.
            return Ok(new UploadRequestResponse { SasUri = Sas(container, fileLink, BlobSasPermissions.Create | BlobSasPermissions.Write | BlobSasPermissions.Read), FileLink = fileLink });
        }

        [HttpGet("upload/blob")]
        public FileLink NewBlob()
        {
            // An unsaved FileLink with a new GUID name and no type (the name is empty). The client
            // fills it in and posts it back as the "data" field, and Upload derives the type then.
            return NewFileLink("", CallerEmail);
        }

        [HttpPost("upload/blob/UploadBlobCourseData")]
        public Task<IActionResult> UploadBlobCourseData([FromForm] string data, IFormFile file)
        {
            // This is the same handling as the assignment form; only the target container differs.
            return Upload(courseData, data, file);
        }

        [HttpPost("upload/blob/UploadBlobCourseAssignmentData")]
        public Task<IActionResult> UploadBlobCourseAssignmentData([FromForm] string data, IFormFile file)
        {
            return Upload(courseAssignmentData, data, file);
        }

        // RadzenUpload posts, signed in by the page's Authorization header, into a course of one of the caller's tenants
        [HttpPost("upload/blob/UploadBlobCourseData/{courseId}")]
        public async Task<IActionResult> UploadBlobCourseData(int courseId)
        {
            var course = await context.Courses.FindAsync(courseId);
            if (course == null)
            {
                return NotFound();
            }
            // An unknown course gives 404 before this check, and a course outside the caller's
            // tenants gives 403.
            if (!await context.TenantIdsOf(CallerEmail).ContainsAsync(course.tenant_id))
            {
                return Forbid();
            }
            // Each stored file is tied to this course and takes its tenant, so Owns later accepts
            // it for anyone in that tenant.
            return await UploadFiles(courseData, CallerEmail, fileLink =>
            {
                fileLink.course_id = course.id;
                fileLink.tenant_id = course.tenant_id;
            });
        }

        // the same for an assignment, whose page saves it right before uploading
        [HttpPost("upload/blob/UploadBlobCourseAssignmentData/{courseAssignmentId}")]
        public async Task<IActionResult> UploadBlobCourseAssignmentData(int courseAssignmentId)
        {
            var assignment = await context.CourseAssignments.FindAsync(courseAssignmentId);
            if (assignment == null)
            {
                return NotFound();
            }
            if (!await context.TenantIdsOf(CallerEmail).ContainsAsync(assignment.tenant_id))
            {
                return Forbid();
            }
            // As with courses, the FileLink takes the assignment's tenant rather than anything the
            // request sends.
            return await UploadFiles(courseAssignmentData, CallerEmail, fileLink =>
            {
                fileLink.course_assignment_id = assignment.id;
                fileLink.tenant_id = assignment.tenant_id;
            });
        }

        [HttpGet("blob/GetCourseDataLink/{name}")]
        public Task<IActionResult> GetCourseDataLink(string name)
        {
            // name is the blob's GUID (filename_internal), not the display name.
            return Link(courseData, name);
        }

        [HttpGet("blob/GetCourseAssignmentDataLink/{name}")]
        public Task<IActionResult> GetCourseAssignmentDataLink(string name)
        {
            return Link(courseAssignmentData, name);
        }

        [HttpGet("/delete/blob/DeleteBlobCourseData/{name}")]
        public async Task<IActionResult> DeleteBlobCourseData(string name)
        {
            // A name with no FileLink row is refused the same way as a foreign one, so a blob
            // without a row cannot be deleted here.
            if (!await Owns(await context.FileLinks.FirstOrDefaultAsync(f => f.filename_internal == name)))
            {
                return Forbid();
            }
            // Only the blob is removed and the FileLink row stays; an already missing blob still
            // answers 200.
            await blobService.GetBlobContainerClient(courseData).DeleteBlobIfExistsAsync(name);
            return Ok();
        }

        [HttpGet("/delete/blob/DeleteBlobCourseAssignmentData/{name}")]
        public async Task<IActionResult> DeleteBlobCourseAssignmentData(string name)
        {
            if (!await Owns(await context.FileLinks.FirstOrDefaultAsync(f => f.filename_internal == name)))
            {
                return Forbid();
            }
            await blobService.GetBlobContainerClient(courseAssignmentData).DeleteBlobIfExistsAsync(name);
            return Ok();
        }

        /// <summary>
        /// The short "email" claim is tried first, then the standard e-mail claim type. The result
        /// is null when neither is present.
        /// </summary>
        private string CallerEmail => User.FindFirstValue("email") ?? User.FindFirstValue(ClaimTypes.Email);

        // a file the caller may change: one of their tenants', or one they made themselves (new blobs get no tenant)
        private async Task<bool> Owns(FileLink fileLink)
        {
            // Null gives false. For example, a file of tenant 3 is accepted for a caller whose
            // tenants include 3, or for its creator with any tenants.
            return fileLink != null && (fileLink.created_by == CallerEmail || await context.TenantIdsOf(CallerEmail).ContainsAsync(fileLink.tenant_id));
        }

        private static FileLink NewFileLink(string filename, string email)
        {
            return new FileLink
            {
                filename_display = filename,
                filename_internal = Guid.NewGuid().ToString(),
                type = filename == "" ? null : ContentType(filename),
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = email,
                modified_by = email,
                active = true
            };
        }

        private static string ContentType(string filename)
        {
            // A name whose extension the table does not know falls back to generic binary.
            return contentTypes.TryGetContentType(filename, out var type) ? type : "application/octet-stream";
        }

        private async Task<BlobContainerClient> Container(string name)
        {
            var container = blobService.GetBlobContainerClient(name);
            // This runs on every call; an existing container is left as it is, and a new one gets
            // the default private access.
            await container.CreateIfNotExistsAsync();
            return container;
        }

        // the blob's own SAS; a read serves it as the FileLink's type and file name, whatever the upload sent
        private static string Sas(BlobContainerClient container, FileLink fileLink, BlobSasPermissions permissions)
        {
            // "inline" asks the browser to show the file rather than save it. SetHttpFileName also
            // writes an encoded filename* form for non-ASCII names.
            var disposition = new ContentDispositionHeaderValue("inline");
            disposition.SetHttpFileName(fileLink.filename_display);
            // Resource "b" scopes the signature to this one blob. ContentType and
            // ContentDisposition become response-header overrides on every read made with this
            // URI.
            var sas = new BlobSasBuilder(permissions, DateTimeOffset.UtcNow.Add(linkLifetime))
            {
                BlobContainerName = container.Name,
                BlobName = fileLink.filename_internal,
                Resource = "b",
                ContentType = fileLink.type,
                ContentDisposition = disposition.ToString()
            };
            return container.GetBlobClient(fileLink.filename_internal).GenerateSasUri(sas).ToString();
        }

        private async Task<IActionResult> Link(string container, string name)
        {
            // A name with no FileLink gives 404 even if the blob exists, because the row supplies
            // the type and download name the SAS needs.
            var fileLink = await context.FileLinks.FirstOrDefaultAsync(f => f.filename_internal == name);
            if (fileLink == null)
            {
                return NotFound();
            }
            // a JSON string: the client deserializes the body as one
            return new JsonResult(Sas(blobService.GetBlobContainerClient(container), fileLink, BlobSasPermissions.Read));
        }

        // the multipart form of the client service: "data" the FileLink (from upload/blob), "file" its content
        private async Task<IActionResult> Upload(string containerName, string data, IFormFile file)
        {
            // The Web options match property names case-insensitively, so the client's camelCase
            // JSON binds to the FileLink's properties.
            var fileLink = data == null ? null : JsonSerializer.Deserialize<FileLink>(data, JsonSerializerOptions.Web);
            if (fileLink == null || file == null)
            {
                return BadRequest();
            }
            // The posted blob name is kept when present, so posting the same FileLink again
            // overwrites the same blob.
            fileLink.filename_internal = string.IsNullOrEmpty(fileLink.filename_internal) ? Guid.NewGuid().ToString() : fileLink.filename_internal;
            // The row is read untracked so the Update below can attach the posted instance without
            // clashing with a tracked one of the same key. No match, as for a fresh NewBlob link,
            // skips the ownership check.
            var saved = await context.FileLinks.AsNoTracking().FirstOrDefaultAsync(f => f.id == fileLink.id || f.filename_internal == fileLink.filename_internal);
            if (saved != null && !await Owns(saved))
            {
                return Forbid();
            }
            // A type the client set is kept; only a missing one is derived from the display name.
            fileLink.type ??= ContentType(fileLink.filename_display);
            fileLink.modified = DateTime.UtcNow;
            fileLink.modified_by = CallerEmail;
            fileLink.created_by ??= CallerEmail;
            // A posted creation time is kept, and only the default value is replaced with now.
            fileLink.created = fileLink.created == default ? DateTime.UtcNow : fileLink.created;
            // The blob is written before the row is saved, so a failed save leaves the new content
            // in storage without the row change.
            await Store(await Container(containerName), fileLink, file);
            // With a store-generated key, EF Core's Update inserts a link whose id is unset and
            // updates one that has an id.
            context.FileLinks.Update(fileLink);
            await context.SaveChangesAsync();
            return Ok();
        }

        private async Task<IActionResult> UploadFiles(string containerName, string email, Action<FileLink> linkTo)
        {
            var container = await Container(containerName);
            // Every file in the form counts, whatever its field name, and each gets its own GUID
            // blob and FileLink.
            foreach (var file in Request.Form.Files)
            {
                var fileLink = NewFileLink(file.FileName, email);
                linkTo(fileLink);
                await Store(container, fileLink, file);
                context.FileLinks.Add(fileLink);
            }
            // One save covers all rows once every blob is written, so a failure partway leaves the
            // earlier blobs without rows.
            await context.SaveChangesAsync();
            return Ok();
        }

        private static async Task Store(BlobContainerClient container, FileLink fileLink, IFormFile file)
        {
            using var stream = file.OpenReadStream();
            // The FileLink's type becomes the blob's stored content type, so it holds even for
            // reads that carry no SAS overrides.
            await container.GetBlobClient(fileLink.filename_internal).UploadAsync(stream, new BlobUploadOptions { HttpHeaders = new BlobHttpHeaders { ContentType = fileLink.type } });
        }
    }
}
