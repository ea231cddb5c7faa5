/*
 * Entity for the course_assignments table: one course assigned to one user in a tenant. It records
 * assigned, due, completion and renewal dates, a pass result, ratings, time spent, assignment and
 * completion comments, a course role and an approval status. It links to the completions and file
 * links recorded against it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MELLETIX.Server.Models.melletix;

[Table("course_assignments", Schema = "dbo")]
public partial class CourseAssignment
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

    public int? course_id { get; set; }

    public Course? Course { get; set; }

    public int? user_id { get; set; }

    public User? User { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime? due_date { get; set; }

    public int? tenant_id { get; set; }

    public Tenant? Tenant { get; set; }

    /// <summary>
    /// date_assigned is required, while due_date and date_completed may be null.
    /// </summary>
    [Column(TypeName = "datetime2")]
    [Required]
    public DateTime date_assigned { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime? date_completed { get; set; }

    /// <summary>
    /// This is three-valued: null is distinct from false. CourseCompletion.passed, by contrast, is
    /// a plain bool.
    /// </summary>
    public bool? passed { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime? renewal_date { get; set; }

    public int? helpfullness_rating { get; set; }

    public int? difficulty_rating { get; set; }

    public decimal? time_spent { get; set; }

    public string? proof_of_completion { get; set; }

    public string? comments_assign { get; set; }

    public string? comments_complete { get; set; }

    public int? user_course_role { get; set; }

    public UserRole? UserRole { get; set; }

    public string? approval_status { get; set; }

    public ICollection<CourseCompletion> CourseCompletions { get; set; }

    public ICollection<FileLink> FileLinks { get; set; }
}
