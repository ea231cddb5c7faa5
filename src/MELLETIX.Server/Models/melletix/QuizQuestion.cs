/*
 * Maps a row of dbo.quiz_questions: one question of a quiz with its type, position, points, text
 * and matching flags. It also links the selectable options, the accepted answers and the responses
 * recorded against it. Copy builds a duplicate whose option and answer lists hold fresh copies,
 * and Quiz.Copy calls it for each question.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace MELLETIX.Server.Models.melletix
{
    [Table("quiz_questions", Schema = "dbo")]
    public partial class QuizQuestion
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? quiz_id { get; set; }
        public Quiz? Quiz { get; set; }
        public QuestionType question_type { get; set; }
        [Required]
        public int index { get; set; }
        public int point_value { get; set; }
        public string? text { get; set; }
        public bool? multi_select { get; set; }
        public bool? case_sensitive { get; set; }
        [Required]
        public bool active { get; set; }
         public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
        public ICollection<QuizAttemptResponse> QuizAttemptResponses { get; set; }
        public ICollection<QuizQuestionOption> QuizQuestionOptions{ get; set; }
        public ICollection<QuizQuestionAnswer> QuizQuestionAnswers{ get; set; }

        //not a db prop
        [JsonIgnore]
        [NotMapped]
        public string? content_link { get; set; }
        /// <summary>
        /// FileLink is a navigation with no foreign key property on this class; the file side holds
        /// quiz_question_id.
        /// </summary>
        public FileLink? FileLink { get; set; }

        /// <summary>
        /// With JsonStringEnumConverter, the type is written to and read from JSON by its name,
        /// Text or Choice, not by 2 or 4.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum QuestionType
        {
            Text = 2,
            Choice = 4
        }

        /// <summary>
        /// Keeps id, quiz_id, and the Quiz and QuizAttemptResponses references; Tenant, FileLink
        /// and content_link are left unset. Both QuizQuestionOptions and QuizQuestionAnswers must
        /// be non-null, or Select throws.
        /// </summary>
        public QuizQuestion Copy()
        {
            return new QuizQuestion
            {
                id = this.id,
                quiz_id = this.quiz_id,
                Quiz = this.Quiz,
                question_type = this.question_type,
                index = this.index,
                point_value = this.point_value,
                text = this.text,
                multi_select = this.multi_select,
                case_sensitive = this.case_sensitive,
                active = this.active,
                tenant_id = this.tenant_id,
                QuizAttemptResponses = this.QuizAttemptResponses,
                QuizQuestionOptions = this.QuizQuestionOptions.Select(x => x.Copy()).ToList(),
                QuizQuestionAnswers = this.QuizQuestionAnswers.Select(x => x.Copy()).ToList()
            };
        }
    }
}
