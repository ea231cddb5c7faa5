/*
 * Maps a row of dbo.quiz_attempts: one user's attempt at a quiz, with a pass flag and a response
 * time. It also links the per-question responses the attempt holds and the module completions that
 * point at it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MELLETIX.Server.Models.melletix
{
    [Table("quiz_attempts", Schema = "dbo")]
    public partial class QuizAttempt
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? quiz_id { get; set; }
        public Quiz? Quiz { get; set; }
        public int? user_id { get; set; }
        public User? User { get; set; }
        public bool passed { get; set; }
        /// <summary>
        /// Non-nullable, so an attempt always carries a time; if unset, it reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime response_datetime_utc { get; set; }
        public ICollection<QuizAttemptResponse> QuizAttemptResponses { get; set; }
        public ICollection<CourseModuleCompletion> CourseModuleCompletions { get; set; }

        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
    }
}
