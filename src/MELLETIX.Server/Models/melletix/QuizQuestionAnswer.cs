/*
 * Maps a row of dbo.quiz_question_answers: one answer string tied to a question and a tenant.
 * QuizQuestion.Copy uses its Copy method to duplicate it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MELLETIX.Server.Models.melletix
{
    [Table("quiz_question_answers", Schema = "dbo")]
    public partial class QuizQuestionAnswer
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? question_id { get; set; }
        public QuizQuestion? QuizQuestion { get; set; }
        /// <summary>
        /// Although the property is declared string?, Required makes validation fail for a null,
        /// empty or whitespace answer.
        /// </summary>
        [Required]
        public string? answer { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }

        /// <summary>
        /// The copy carries only id, question_id, the QuizQuestion reference and answer; tenant_id
        /// and Tenant keep their defaults.
        /// </summary>
        public QuizQuestionAnswer Copy()
        {
            return new QuizQuestionAnswer
            {
                id = this.id,
                question_id = this.question_id,
                QuizQuestion = this.QuizQuestion,
                answer = this.answer
            };
        }
    }
}
