/*
 * Entity for the courses table: a named course with a description, a price, estimated hours, audit
 * fields, and optional links to a tenant, category, instruction type, status, provider and owning
 * user. It also holds certification and renewal settings. Its navigation collections cover
 * assignments, completions, file links, default group assignments, quizzes and lessons.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MELLETIX.Server.Models.melletix;

[Table("courses", Schema = "dbo")]
public partial class Course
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

    public int? tenant_id { get; set; }

    public Tenant? Tenant { get; set; }

    [Required]
    public string name { get; set; }

    public string? description { get; set; }

    public int? category_id { get; set; }

    public Category? Category { get; set; }

    public int? instruction_type_id { get; set; }

    public InstructionType? InstructionType { get; set; }

    public string? link { get; set; }

    public bool certification_on_completion { get; set; }

    public bool separate_certification_available { get; set; }

    [Required]
    public decimal estimated_hours { get; set; }

    [Required]
    public decimal price { get; set; }

    public string? notes { get; set; }

    public bool permanent { get; set; }

    /// <summary>
    /// The renewal interval in months. It is nullable, so a course may have none.
    /// </summary>
    public int? renewal_period_months { get; set; }

    public int? status_id { get; set; }

    public Status? Status { get; set; }

    public int? provider_id { get; set; }

    public Provider? Provider { get; set; }

    public string? instructor { get; set; }

    public int? owner_id { get; set; }

    public User? User { get; set; }

    public string? course_number { get; set; }

    public int? sub_category_id { get; set; }

    public bool generate_certificate { get; set; }

    /// <summary>
    /// Defaults to true, so a new course is active unless it is cleared explicitly.
    /// </summary>
    public bool active { get; set; } = true;

    public ICollection<CourseAssignment> CourseAssignments { get; set; }

    public ICollection<CourseCompletion> CourseCompletions { get; set; }

    public ICollection<FileLink> FileLinks { get; set; }

    public ICollection<GroupDefaultAssignment> GroupDefaultAssignments { get; set; }

    /// <summary>
    /// NotMapped excludes this from Entity Framework's table mapping. It is never loaded from the
    /// database with the course, and it stays null unless code sets it.
    /// </summary>
    [NotMapped]
    public ICollection<CourseModule>? CourseModules { get; set; }

    public ICollection<Quiz> Quizzes { get; set; }

    public ICollection<Lesson> Lessons { get; set; }
}
