/*
 * Maps a row of dbo.quiz_attempt_responses: the value given for one question within one attempt,
 * stored as a nullable string, and whether it was marked correct.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MELLETIX.Server.Models.melletix
{
    [Table("quiz_attempt_responses", Schema = "dbo")]
    public partial class QuizAttemptResponse
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? quiz_attempt_id { get; set; }
        public QuizAttempt? QuizAttempt { get; set; }
        public int? quiz_question_id { get; set; }
        public QuizQuestion? QuizQuestion { get; set; }
        public string? response_value { get; set; }
        /// <summary>
        /// Non-nullable; it defaults to false when not set.
        /// </summary>
        public bool correct { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
    }
}
