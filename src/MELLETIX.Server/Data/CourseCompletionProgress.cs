namespace MELLETIX.Server.Data
{
    // Root class representing the progress of a course completion
    public class CourseCompletionProgress
    {
        // Course Completion ID
        public int CourseCompletionId { get; set; }

        // Percentage of the course that has been completed (0-100)
        public int PercentComplete { get; set; } = 0;

        // List of lessons and their completion progress
        public List<LessonCompletionProgress> LessonProgress { get; set; } = new List<LessonCompletionProgress>();

        // Nested class representing a lesson and its progress
        public class LessonCompletionProgress
        {
            // Lesson ID
            public int LessonId { get; set; } = 0;

            // Lesson name
            public string LessonName { get; set; } = "";

            // Percentage of the lesson that has been completed (0-100)
            public int PercentComplete { get; set; } = 0;

            // Lesson index
            public int Index { get; set; } = 0;

            // List of completed modules within the lesson
            public List<CompletedModule> CompletedModules { get; set; } = new List<CompletedModule>();
        }

        // Nested class representing a completed module within a lesson
        public class CompletedModule
        {
            // Module ID
            public int ModuleId { get; set; }

            // Module name
            public string ModuleName { get; set; } = "";
        }
    }
}
