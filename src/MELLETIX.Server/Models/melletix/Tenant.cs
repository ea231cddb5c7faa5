/*
 * Maps a row of dbo.tenant, the record that the tenant_id and Tenant members of the other entities
 * here point to. It holds required audit fields, an optional name and notes, and one collection
 * navigation per tenant-scoped entity type. For each entity shown alongside it, the matching
 * collection mirrors that entity's Tenant navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("tenant", Schema = "dbo")]
    public partial class Tenant
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        [Column(TypeName = "datetime2")]
        [Required]
        public DateTime created { get; set; }
        [Column(TypeName = "datetime2")]
        [Required]
        public DateTime modified { get; set; }
        /// <summary>
        /// Required makes validation reject a tenant whose created_by or modified_by is null, empty
        /// or whitespace, while name and notes may be null.
        /// </summary>
        [Required]
        public string created_by { get; set; }
        [Required]
        public string modified_by { get; set; }
        public string? name { get; set; }
        public string? notes { get; set; }
        /// <summary>
        /// None of the collections has an initializer, so on a new Tenant each one stays null until
        /// it is assigned or loaded.
        /// </summary>
        public ICollection<AutomationRule>AutomationRules { get; set; }
        public ICollection<BusinessUnit>BusinessUnits { get; set; }
        public ICollection<Category>Categories { get; set; }
        public ICollection<CourseAssignment>CourseAssignments { get; set; }
        public ICollection<Course>Courses { get; set; }
        public ICollection<FileLink>FileLinks { get; set; }
        public ICollection<GroupDefaultAssignment>GroupDefaultAssignments { get; set; }
        public ICollection<Group>Groups { get; set; }
        public ICollection<InstructionType>InstructionTypes { get; set; }
        public ICollection<InviteCode>InviteCodes { get; set; }
        public ICollection<Provider>Providers { get; set; }
        public ICollection<Status>Statuses { get; set; }
        public ICollection<UserJobRole>UserJobRoles { get; set; }
        public ICollection<UserRoleAssignment>UserRoleAssignments { get; set; }
        public ICollection<UserRole>UserRoles { get; set; }
        public ICollection<UserTenantAssignment>UserTenantAssignments { get; set; }
        /// <summary>
        /// From here, the list covers course completions, the quiz entities from quizzes down to
        /// attempt responses, module completions, user group assignments and suggestions.
        /// </summary>
        public ICollection<CourseCompletion>CourseCompletions { get; set; }
        public ICollection<Quiz>Quizzes { get; set; }
        public ICollection<CourseModuleCompletion>CourseModuleCompletions { get; set; }
        public ICollection<SubCategory>SubCategories { get; set; }
        public ICollection<QuizQuestionOption>QuizQuestionOptions { get; set; }
        public ICollection<QuizQuestionAnswer>QuizQuestionAnswers { get; set; }
        public ICollection<QuizQuestion>QuizQuestions { get; set; }
        public ICollection<QuizAttemptResponse>QuizAttemptResponses { get; set; }
        public ICollection<QuizAttempt>QuizAttempts { get; set; }
        public ICollection<CourseModule>CourseModules { get; set; }
        public ICollection<UserGroupAssignment>UserGroupAssignments { get; set; }
        public ICollection<Suggestion>Suggestions { get; set; }
    }
}
