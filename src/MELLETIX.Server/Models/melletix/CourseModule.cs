/*
 * Entity for the course_modules table: an item within a lesson, typed as Basic or Quiz. It has an
 * optional file link, an optional quiz link, a required index, a title, a subtitle, an active flag
 * and a tenant.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace MELLETIX.Server.Models.melletix;

[Table("course_modules", Schema = "dbo")]
public partial class CourseModule
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int id { get; set; }

    [Column(TypeName = "datetime2")]
    [Required]
    public DateTime created { get; set; }

    [Column(TypeName = "datetime2")]
    [Required]
    public DateTime modified { get; set; }

    [Required]
    public string created_by { get; set; }

    [Required]
    public string modified_by { get; set; }

    public int lesson_id { get; set; }

    public Lesson Lesson { get; set; }

    /// <summary>
    /// JsonStringEnumConverter makes the enum serialize as its name, so the value appears as "Quiz"
    /// rather than 2.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ModuleType
    {
        Basic = 1,
        Quiz = 2
    }

    public bool active { get; set; } = true;

    public ModuleType course_module_type { get; set; }

    public int? file_link_id { get; set; }
    public FileLink? FileLink { get; set; }
    /// <summary>
    /// This is a public field, not a property, and JsonIgnore keeps it out of serialized output.
    /// Entity Framework does not map fields by convention, so it is not stored either.
    /// </summary>
    [JsonIgnore]
    public string? content_link;

    public int? quiz_id { get; set; }
    public Quiz? Quiz { get; set; }
    
    [Required]
    public int index { get; set; }

    public string? title { get; set; }
    public string? subtitle { get; set; }

    public int? tenant_id { get; set; }
    public Tenant? Tenant { get; set; }

    public ICollection<CourseModuleCompletion> CourseModuleCompletions { get; set; }
}
