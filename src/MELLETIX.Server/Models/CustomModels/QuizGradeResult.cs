/*
 * Reports one quiz's grading outcome: a pass flag, an auto-grade flag and a percentage that
 * defaults to zero.
 */
namespace MELLETIX.Server.Models.CustomModels
{
    public class QuizGradeResult
    {
        public int QuizId { get; set; }
        public bool Passed { get; set; }
        public bool AutoGrade { get; set; }
        public int Percentage { get; set; } = 0;
    }

}
