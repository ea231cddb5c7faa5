/*
 * Maps a row of dbo.quizzes: a tenant-scoped quiz on a course, with its questions, attempts and
 * linked course modules. Copy builds an in-memory duplicate that shares most references with the
 * source. It rebuilds the question list through QuizQuestion.Copy, which in turn rebuilds each
 * question's options and answers. The copy's question, option and answer objects are therefore new
 * instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;


namespace MELLETIX.Server.Models.melletix
{
    [Table("quizzes", Schema = "dbo")]
    public partial class Quiz
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? created { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? modified { get; set; }
        public string? created_by { get; set; }
        public string? modified_by { get; set; }
        public string? notes { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
        public int? course_id { get; set; }
        public Course? Course { get; set; }
        public string? name { get; set; }
        [Required]
        public bool active { get; set; }
        public bool? required_to_complete_course { get; set; }
        public decimal? passing_score { get; set; }
        public ICollection<QuizAttempt> QuizAttempts { get; set; }
        public ICollection<QuizQuestion> QuizQuestions { get; set; }
        public ICollection<CourseModule> CourseModules { get; set; }

        /// <summary>
        /// The copy keeps the same id and shares the same QuizAttempts collection object, while
        /// CourseModules is left null. QuizQuestions must be non-null, or Select throws
        /// ArgumentNullException. For a quiz with 3 questions, the result holds a new list of 3 new
        /// QuizQuestion objects.
        /// </summary>
        public Quiz Copy()
        {
            return new Quiz
            {
                id = this.id,
                created = this.created,
                modified = this.modified,
                created_by = this.created_by,
                modified_by = this.modified_by,
                notes = this.notes,
                tenant_id = this.tenant_id,
                Tenant = this.Tenant,
                course_id = this.course_id,
                Course = this.Course,
                name = this.name,
                active = this.active,
                required_to_complete_course = this.required_to_complete_course,
                passing_score = this.passing_score,
                QuizAttempts = this.QuizAttempts,
                QuizQuestions = this.QuizQuestions.Select(x => x.Copy()).ToList()
            };
        }
    }
}
