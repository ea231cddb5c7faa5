/*
 * Maps a row of dbo.quiz_question_options: one indexed option value for a question.
 * QuizQuestion.Copy uses its Copy method to duplicate it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MELLETIX.Server.Models.melletix
{
    [Table("quiz_question_options", Schema = "dbo")]
    public partial class QuizQuestionOption
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? question_id { get; set; }
        public QuizQuestion? QuizQuestion { get; set; }
        /// <summary>
        /// Required on a non-nullable int always passes validation, since the value is never null;
        /// an unset index is 0.
        /// </summary>
        [Required]
        public int index { get; set; }
        [Required]
        public string? value { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }

        /// <summary>
        /// Copies id, question_id, the QuizQuestion reference, index and value; tenant_id and
        /// Tenant keep their defaults.
        /// </summary>
        public QuizQuestionOption Copy()
        {
            return new QuizQuestionOption
            {
                id = this.id,
                question_id = this.question_id,
                QuizQuestion = this.QuizQuestion,
                index = this.index,
                value = this.value
            };
        }
    }
}
