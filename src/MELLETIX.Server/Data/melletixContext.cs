/*
 * Configures the EF Core model behind every controller. OnModelCreating declares each relationship
 * by its foreign key column and the principal's id, then table and view names, one computed column
 * and decimal precision. The DbSets expose the sets used by context.Set<T>() and by the custom
 * actions. Most entities carry a tenant_id linking them to a tenant, and TenantIdsOf returns, as a
 * composable query, the tenants a user has accepted.
 */
using Microsoft.EntityFrameworkCore;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Data
{
    public partial class melletixContext : DbContext
    {
        public melletixContext(DbContextOptions<melletixContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // No OnDelete is set in this method, so EF Core's defaults apply. Dependents on a
            // required foreign key are deleted with their principal. On a nullable key, the loaded
            // dependents get the key set to null, which is why melletixControllerBase.Delete loads
            // collections first.
            base.OnModelCreating(builder);

            // The tenant links follow, one per entity. Each WithMany names the collection on
            // Tenant that the inherited Delete of a tenant loads, and whether a link is required
            // follows from whether tenant_id is nullable on that model.
            builder.Entity<AutomationRule>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.AutomationRules)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<BusinessUnit>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.BusinessUnits)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Category>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Categories)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Course>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Courses)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseAssignment>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.CourseAssignments)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseCompletion>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.CourseCompletions)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseModule>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.CourseModules)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseModuleCompletion>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.CourseModuleCompletions)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<FileLink>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.FileLinks)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Group>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Groups)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<GroupDefaultAssignment>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.GroupDefaultAssignments)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<InstructionType>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.InstructionTypes)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<InviteCode>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.InviteCodes)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Provider>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Providers)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Quiz>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Quizzes)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizAttempt>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.QuizAttempts)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizAttemptResponse>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.QuizAttemptResponses)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizQuestion>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.QuizQuestions)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizQuestionAnswer>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.QuizQuestionAnswers)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizQuestionOption>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.QuizQuestionOptions)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Status>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Statuses)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<SubCategory>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.SubCategories)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Suggestion>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.Suggestions)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            // UserGroupAssignment has its own tenant_id besides its group's; /Users/Upsert fills
            // it with the posted tenant when it adds memberships.
            builder.Entity<UserGroupAssignment>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.UserGroupAssignments)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<UserJobRole>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.UserJobRoles)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<UserRole>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.UserRoles)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<UserRoleAssignment>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.UserRoleAssignments)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            // With the link to User below, UserTenantAssignment joins users to tenants.
            // TenantIdsOf and the tenant choice in MSGraphController.GetGroups both read it.
            builder.Entity<UserTenantAssignment>()
              .HasOne(i => i.Tenant)
              .WithMany(i => i.UserTenantAssignments)
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            // WithMany() takes no argument here: Tenant has no collection of lessons. A tenant's
            // lessons are therefore reached through the Lessons set or a course's Lessons, and
            // deleting a tenant does not load them.
            builder.Entity<Lesson>()
              .HasOne(i => i.Tenant)
              .WithMany()
              .HasForeignKey(i => i.tenant_id)
              .HasPrincipalKey(i => i.id);

            // The course's User is its owner, keyed by owner_id. User has no collection of owned
            // courses, so those are found by querying Courses.
            builder.Entity<Course>()
              .HasOne(i => i.User)
              .WithMany()
              .HasForeignKey(i => i.owner_id)
              .HasPrincipalKey(i => i.id);

            // CourseAssignment and CourseCompletion each point at their user through user_id, with
            // collections on User that the inherited Delete of a user loads.
            builder.Entity<CourseAssignment>()
              .HasOne(i => i.User)
              .WithMany(i => i.CourseAssignments)
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseCompletion>()
              .HasOne(i => i.User)
              .WithMany(i => i.CourseCompletions)
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            // QuizAttempt, like UserRoleAssignment further down, has no inverse collection on
            // User; attempts are queried through QuizAttempts.
            builder.Entity<QuizAttempt>()
              .HasOne(i => i.User)
              .WithMany()
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            // An invite code refers to a user through user_id, listed back on User.InviteCodes.
            builder.Entity<InviteCode>()
              .HasOne(i => i.User)
              .WithMany(i => i.InviteCodes)
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            // Together with the tenant link above, this makes UserTenantAssignment a join that
            // carries tenant_role, active and user_accepted. /Users/Upsert adds one only when the
            // user has none for that tenant.
            builder.Entity<UserTenantAssignment>()
              .HasOne(i => i.User)
              .WithMany(i => i.UserTenantAssignments)
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            // Together with the Group link further down, UserGroupAssignment joins users to
            // groups; AssignController expands a group into its members through these rows.
            builder.Entity<UserGroupAssignment>()
              .HasOne(i => i.User)
              .WithMany(i => i.UserGroupAssignments)
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<UserRoleAssignment>()
              .HasOne(i => i.User)
              .WithMany()
              .HasForeignKey(i => i.user_id)
              .HasPrincipalKey(i => i.id);

            // User points at its business unit and job role. UserTenantAssignmentsController.Get
            // includes both through each assignment's User, and only BusinessUnit has a collection
            // of users back.
            builder.Entity<User>()
              .HasOne(i => i.BusinessUnit)
              .WithMany(i => i.Users)
              .HasForeignKey(i => i.business_unit_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<User>()
              .HasOne(i => i.UserJobRole)
              .WithMany()
              .HasForeignKey(i => i.job_role_id)
              .HasPrincipalKey(i => i.id);

            // The foreign key column user_course_role holds a UserRole id, though its name has no
            // _id suffix.
            builder.Entity<CourseAssignment>()
              .HasOne(i => i.UserRole)
              .WithMany()
              .HasForeignKey(i => i.user_course_role)
              .HasPrincipalKey(i => i.id);

            // UserRoleAssignment gives a user a role through user_role_id. Neither User nor
            // UserRole lists these rows, so they are queried through UserRoleAssignments.
            builder.Entity<UserRoleAssignment>()
              .HasOne(i => i.UserRole)
              .WithMany()
              .HasForeignKey(i => i.user_role_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<UserGroupAssignment>()
              .HasOne(i => i.Group)
              .WithMany(i => i.UserGroupAssignments)
              .HasForeignKey(i => i.group_id)
              .HasPrincipalKey(i => i.id);

            // An assignment belongs to one course; AssignController adds them with approval_status
            // Pending Approval.
            builder.Entity<CourseAssignment>()
              .HasOne(i => i.Course)
              .WithMany(i => i.CourseAssignments)
              .HasForeignKey(i => i.course_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseCompletion>()
              .HasOne(i => i.Course)
              .WithMany(i => i.CourseCompletions)
              .HasForeignKey(i => i.course_id)
              .HasPrincipalKey(i => i.id);

            // A file link can point at a course, a course assignment and a course completion at
            // once, each through its own key.
            builder.Entity<FileLink>()
              .HasOne(i => i.Course)
              .WithMany(i => i.FileLinks)
              .HasForeignKey(i => i.course_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<GroupDefaultAssignment>()
              .HasOne(i => i.Course)
              .WithMany(i => i.GroupDefaultAssignments)
              .HasForeignKey(i => i.course_id)
              .HasPrincipalKey(i => i.id);

            // A quiz may belong to a course through course_id, and Course.Quizzes lists it.
            builder.Entity<Quiz>()
              .HasOne(i => i.Course)
              .WithMany(i => i.Quizzes)
              .HasForeignKey(i => i.course_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Lesson>()
              .HasOne(i => i.Course)
              .WithMany(i => i.Lessons)
              .HasForeignKey(i => i.course_id)
              .HasPrincipalKey(i => i.id);

            // Course's lookups follow: category, instruction type, status and provider. Each has a
            // Courses collection on the lookup, so the lookup's inherited Delete loads its
            // courses.
            builder.Entity<Course>()
              .HasOne(i => i.Category)
              .WithMany(i => i.Courses)
              .HasForeignKey(i => i.category_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Course>()
              .HasOne(i => i.InstructionType)
              .WithMany(i => i.Courses)
              .HasForeignKey(i => i.instruction_type_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Course>()
              .HasOne(i => i.Status)
              .WithMany(i => i.Courses)
              .HasForeignKey(i => i.status_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<Course>()
              .HasOne(i => i.Provider)
              .WithMany(i => i.Courses)
              .HasForeignKey(i => i.provider_id)
              .HasPrincipalKey(i => i.id);

            // Category.SubCategories is the collection that /Categories/Upsert includes and adds
            // to.
            builder.Entity<SubCategory>()
              .HasOne(i => i.Category)
              .WithMany(i => i.SubCategories)
              .HasForeignKey(i => i.category_id)
              .HasPrincipalKey(i => i.id);

            // Group.GroupDefaultAssignments and Group.AutomationRules are loaded by the inherited
            // Delete of a group, next to its memberships.
            builder.Entity<GroupDefaultAssignment>()
              .HasOne(i => i.Group)
              .WithMany(i => i.GroupDefaultAssignments)
              .HasForeignKey(i => i.group_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<AutomationRule>()
              .HasOne(i => i.Group)
              .WithMany(i => i.AutomationRules)
              .HasForeignKey(i => i.group_id)
              .HasPrincipalKey(i => i.id);

            // A course completion may belong to an assignment through course_assignment_id, and an
            // assignment lists its completions.
            builder.Entity<CourseCompletion>()
              .HasOne(i => i.CourseAssignment)
              .WithMany(i => i.CourseCompletions)
              .HasForeignKey(i => i.course_assignment_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<FileLink>()
              .HasOne(i => i.CourseAssignment)
              .WithMany(i => i.FileLinks)
              .HasForeignKey(i => i.course_assignment_id)
              .HasPrincipalKey(i => i.id);

            // CourseCompletion.file_link_id and FileLink.course_completion_id are two separate
            // relationships: setting one leaves the other unset.
            builder.Entity<CourseCompletion>()
              .HasOne(i => i.FileLink)
              .WithMany(i => i.CourseCompletions)
              .HasForeignKey(i => i.file_link_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<FileLink>()
              .HasOne(i => i.CourseCompletion)
              .WithMany(i => i.FileLinks)
              .HasForeignKey(i => i.course_completion_id)
              .HasPrincipalKey(i => i.id);

            // A module belongs to a lesson (Lesson.Modules) and refers to its content through
            // file_link_id and quiz_id.
            builder.Entity<CourseModule>()
              .HasOne(i => i.Lesson)
              .WithMany(i => i.Modules)
              .HasForeignKey(i => i.lesson_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseModule>()
              .HasOne(i => i.FileLink)
              .WithMany(i => i.CourseModules)
              .HasForeignKey(i => i.file_link_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseModule>()
              .HasOne(i => i.Quiz)
              .WithMany(i => i.CourseModules)
              .HasForeignKey(i => i.quiz_id)
              .HasPrincipalKey(i => i.id);

            // A module completion ties a course completion to one of its modules and to the quiz
            // attempt made for it. CourseModuleCompletionsController.Post uses
            // course_completion_id to close the course completion.
            builder.Entity<CourseModuleCompletion>()
              .HasOne(i => i.CourseCompletion)
              .WithMany(i => i.CourseModuleCompletions)
              .HasForeignKey(i => i.course_completion_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseModuleCompletion>()
              .HasOne(i => i.CourseModule)
              .WithMany(i => i.CourseModuleCompletions)
              .HasForeignKey(i => i.course_module_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<CourseModuleCompletion>()
              .HasOne(i => i.QuizAttempt)
              .WithMany(i => i.CourseModuleCompletions)
              .HasForeignKey(i => i.quiz_attempt_id)
              .HasPrincipalKey(i => i.id);

            // The quiz tree: attempts and questions hang off a quiz, options and answers hang off
            // a question through question_id, and each response ties an attempt to a question.
            builder.Entity<QuizAttempt>()
              .HasOne(i => i.Quiz)
              .WithMany(i => i.QuizAttempts)
              .HasForeignKey(i => i.quiz_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizQuestion>()
              .HasOne(i => i.Quiz)
              .WithMany(i => i.QuizQuestions)
              .HasForeignKey(i => i.quiz_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizAttemptResponse>()
              .HasOne(i => i.QuizAttempt)
              .WithMany(i => i.QuizAttemptResponses)
              .HasForeignKey(i => i.quiz_attempt_id)
              .HasPrincipalKey(i => i.id);

            // QuizQuestion.QuizAttemptResponses lists every response given to that question across
            // all attempts.
            builder.Entity<QuizAttemptResponse>()
              .HasOne(i => i.QuizQuestion)
              .WithMany(i => i.QuizAttemptResponses)
              .HasForeignKey(i => i.quiz_question_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizQuestionOption>()
              .HasOne(i => i.QuizQuestion)
              .WithMany(i => i.QuizQuestionOptions)
              .HasForeignKey(i => i.question_id)
              .HasPrincipalKey(i => i.id);

            builder.Entity<QuizQuestionAnswer>()
              .HasOne(i => i.QuizQuestion)
              .WithMany(i => i.QuizQuestionAnswers)
              .HasForeignKey(i => i.question_id)
              .HasPrincipalKey(i => i.id);

            // One-to-one: FileLink holds quiz_question_id, so a question has at most one file
            // link. With HasOne and WithOne, the generic arguments tell EF Core which side holds
            // the key.
            builder.Entity<FileLink>()
              .HasOne(i => i.QuizQuestion)
              .WithOne(i => i.FileLink)
              .HasForeignKey<FileLink>(i => i.quiz_question_id)
              .HasPrincipalKey<QuizQuestion>(i => i.id);

            // Lesson is given the table lessons in schema dbo explicitly; no other table name is
            // set in this method.
            builder.Entity<Lesson>()
              .ToTable("lessons", "dbo");

            // The database computes full_name with this expression. EF Core never writes it and
            // reads it back after each insert and update, so setting it on a model has no effect.
            builder.Entity<User>()
              .Property(p => p.full_name)
              .HasComputedColumnSql("first_name || ' ' || last_name");

            // Mapped to a view, so migrations create no table for it and its rows come from the
            // view's query.
            builder.Entity<VQuizAttemptScore>()
              .ToView("v_quiz_attempt_scores", "dbo");

            // Precision 18, scale 2 keeps two decimal places and up to 16 digits before the point;
            // for example, an estimated_hours of 2.5 is stored as 2.50.
            builder.Entity<Course>().Property(p => p.estimated_hours).HasPrecision(18, 2);
            builder.Entity<Course>().Property(p => p.price).HasPrecision(18, 2);
            // time_spent on assignments and completions, and passing_score on quizzes, keep two
            // decimals the same way.
            builder.Entity<CourseAssignment>().Property(p => p.time_spent).HasPrecision(18, 2);
            builder.Entity<CourseCompletion>().Property(p => p.time_spent).HasPrecision(18, 2);
            builder.Entity<Quiz>().Property(p => p.passing_score).HasPrecision(18, 2);
            // The view's decimals are declared too, so EF Core reads them with the same precision
            // as Quiz.passing_score.
            builder.Entity<VQuizAttemptScore>().Property(p => p.user_grade).HasPrecision(18, 2);
            builder.Entity<VQuizAttemptScore>().Property(p => p.passing_score).HasPrecision(18, 2);
        }

        /// <summary>
        /// The generic controllers reach these sets through context.Set&lt;T&gt;() and the custom
        /// actions through the properties; both are the same set.
        /// </summary>
        public DbSet<AutomationRule> AutomationRules { get; set; }

        public DbSet<BusinessUnit> BusinessUnits { get; set; }

        public DbSet<Category> Categories { get; set; }

        public DbSet<Course> Courses { get; set; }

        public DbSet<CourseAssignment> CourseAssignments { get; set; }

        public DbSet<CourseCompletion> CourseCompletions { get; set; }

        public DbSet<CourseModule> CourseModules { get; set; }

        public DbSet<CourseModuleCompletion> CourseModuleCompletions { get; set; }

        public DbSet<FileLink> FileLinks { get; set; }

        public DbSet<Group> Groups { get; set; }

        public DbSet<GroupDefaultAssignment> GroupDefaultAssignments { get; set; }

        public DbSet<InstructionType> InstructionTypes { get; set; }

        public DbSet<InviteCode> InviteCodes { get; set; }

        public DbSet<Lesson> Lessons { get; set; }

        public DbSet<Provider> Providers { get; set; }

        public DbSet<Quiz> Quizzes { get; set; }

        public DbSet<QuizAttempt> QuizAttempts { get; set; }

        public DbSet<QuizAttemptResponse> QuizAttemptResponses { get; set; }

        public DbSet<QuizQuestion> QuizQuestions { get; set; }

        public DbSet<QuizQuestionAnswer> QuizQuestionAnswers { get; set; }

        public DbSet<QuizQuestionOption> QuizQuestionOptions { get; set; }

        public DbSet<Status> Statuses { get; set; }

        public DbSet<SubCategory> SubCategories { get; set; }

        public DbSet<Suggestion> Suggestions { get; set; }

        public DbSet<Tenant> Tenants { get; set; }

        public DbSet<User> Users { get; set; }

        public DbSet<UserGroupAssignment> UserGroupAssignments { get; set; }

        public DbSet<UserJobRole> UserJobRoles { get; set; }

        public DbSet<UserRole> UserRoles { get; set; }

        public DbSet<UserRoleAssignment> UserRoleAssignments { get; set; }

        /// <summary>
        /// Read by TenantIdsOf and by the overridden Get in UserTenantAssignmentsController.
        /// </summary>
        public DbSet<UserTenantAssignment> UserTenantAssignments { get; set; }

        public DbSet<VQuizAttemptScore> VQuizAttemptScores { get; set; }

        // the tenants the user with this e-mail has joined: the only ones whose rows they may reach
        public IQueryable<int?> TenantIdsOf(string email)
        {
            // Only accepted assignments count, so a user who is still only invited reaches no rows
            // of that tenant. The query is not run here: callers compose it, so Courses.Where(c =>
            // TenantIdsOf(email).Contains(c.tenant_id)) becomes one SQL statement. Example:
            // assignments for tenant 4 (accepted) and tenant 7 (not accepted) give [4].
            return UserTenantAssignments.Where(a => a.User.email == email && a.user_accepted).Select(a => a.tenant_id);
        }
    }
}
