/*
 * Maps a row of dbo.file_links: a file known by a required display name and a required internal
 * name. Nullable foreign keys can attach it to a course, a course assignment, a quiz question or a
 * course completion. The two collections let course modules and course completions reach it from
 * the other side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("file_links", Schema = "dbo")]
    public partial class FileLink
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        [Required]
        public string filename_display { get; set; }
        [Required]
        public string filename_internal { get; set; }
        public string? type { get; set; }
        public int? course_id { get; set; }
        public Course? Course { get; set; }
        public int? course_assignment_id { get; set; }

        /// <summary>
        /// quiz_question_id pairs with the QuizQuestion navigation further down, not with the
        /// CourseAssignment navigation that follows it.
        /// </summary>
        public int? quiz_question_id { get; set; }
        public CourseAssignment? CourseAssignment { get; set; }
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
        /// <summary>
        /// New instances start active unless the setter is called with false.
        /// </summary>
        public Boolean active { get; set; } = true;
        public QuizQuestion? QuizQuestion { get; set; }
        public int? course_completion_id { get; set; }
        public CourseCompletion? CourseCompletion { get; set; }

        public ICollection<CourseModule> CourseModules { get; set; }

        public ICollection<CourseCompletion> CourseCompletions { get; set; }   
    }
}
