/*
 * Holds one quiz attempt per row: the score, the possible score, the grade, the passing score and
 * whether the user passed. With no [Table] attribute, EF takes its table or view name from the
 * context's mapping.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    public partial class VQuizAttemptScore
    {
        [Key]
        public int id { get; set; }
        public int? quiz_id { get; set; }
        public int? tenant_id { get; set; }
        public string? quiz_name { get; set; }
        public string? full_name { get; set; }
        public string? course_name { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime response_datetime_utc { get; set; }
        public int attempt_score { get; set; }
        public int possible_score { get; set; }
        public decimal? user_grade { get; set; }
        public decimal? passing_score { get; set; }
        public bool user_passed { get; set; }
    }
}
