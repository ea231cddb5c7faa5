/*
 * Maps a row of dbo.course_module_completions, recording whether one course module is complete
 * within a course completion, optionally tied to the quiz attempt behind it. Every foreign key is
 * nullable and sits beside its navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("course_module_completions", Schema = "dbo")]
    public partial class CourseModuleCompletion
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
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
        public int? course_completion_id { get; set; }
        public CourseCompletion? CourseCompletion { get; set; }
        public int? course_module_id { get; set; }
        public CourseModule CourseModule { get; set; }
        public int? quiz_attempt_id { get; set; }
        public QuizAttempt? QuizAttempt { get; set; }
        /// <summary>
        /// Non-nullable, so a row created without setting it reads as false.
        /// </summary>
        public Boolean complete { get; set; }
    }
}
