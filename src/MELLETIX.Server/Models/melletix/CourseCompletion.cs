/*
 * Entity for the course_completions table: a completion record for a user and course, optionally
 * tied to a course assignment. It holds completion and renewal dates, pass and complete flags,
 * ratings, time spent and comments. It has one optional file link plus a collection of file links,
 * and a collection of module completions.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MELLETIX.Server.Models.melletix;

[Table("course_completions", Schema = "dbo")]
public partial class CourseCompletion
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int id { get; set; }

    public int? course_id { get; set; }

    public Course? Course { get; set; }

    public int? user_id { get; set; }

    public User? User { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime? date_completed { get; set; }

    public string? comments { get; set; }

    public decimal? time_spent { get; set; }

    public bool passed { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime? renewal_date { get; set; }

    public int? course_assignment_id { get; set; }

    public CourseAssignment? CourseAssignment { get; set; }

    /// <summary>
    /// Unlike most entities here, these audit fields are all nullable and not required.
    /// </summary>
    [Column(TypeName = "datetime2")]
    public DateTime? created { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime? modified { get; set; }

    public string? created_by { get; set; }

    public string? modified_by { get; set; }

    public int? tenant_id { get; set; }

    public Tenant? Tenant { get; set; }

    /// <summary>
    /// complete and passed are separate non-null flags, so a record can be complete without being
    /// passed.
    /// </summary>
    public bool complete { get; set; }
    public int? helpfullness_rating { get; set; }
    public int? difficulty_rating { get; set; }

    public int? file_link_id { get; set; }
    public FileLink? FileLink { get; set; }

    public ICollection<CourseModuleCompletion> CourseModuleCompletions { get; set; }

    public ICollection<FileLink> FileLinks { get; set; }
}
