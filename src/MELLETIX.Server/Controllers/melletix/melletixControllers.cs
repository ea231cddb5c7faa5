/*
 * Declares the OData controller of each entity set. Each one closes melletixControllerBase over
 * its model type and passes on the context it gets from dependency injection. Every action is
 * inherited unless the same partial class overrides it or adds a route, as noted on the
 * constructors below.
 */
using MELLETIX.Server.Data;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Server.Controllers.melletix
{
    public partial class AutomationRulesController : melletixControllerBase<AutomationRule>
    {
        public AutomationRulesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class BusinessUnitsController : melletixControllerBase<BusinessUnit>
    {
        public BusinessUnitsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class CategoriesController : melletixControllerBase<Category>
    {
        /// <summary>
        /// Its other part adds /Categories/Upsert, which saves a category with its sub-categories
        /// in one request.
        /// </summary>
        public CategoriesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class CoursesController : melletixControllerBase<Course>
    {
        /// <summary>
        /// Delete is overridden to set active to false, so a course keeps its assignments,
        /// completions and lessons.
        /// </summary>
        public CoursesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class CourseAssignmentsController : melletixControllerBase<CourseAssignment>
    {
        /// <summary>
        /// Besides the single rows handled here, api/assign/course in AssignController adds one
        /// assignment per picked user and group member.
        /// </summary>
        public CourseAssignmentsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class CourseCompletionsController : melletixControllerBase<CourseCompletion>
    {
        public CourseCompletionsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class CourseModulesController : melletixControllerBase<CourseModule>
    {
        /// <summary>
        /// Delete is overridden to mark the module inactive instead of removing it.
        /// </summary>
        public CourseModulesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class CourseModuleCompletionsController : melletixControllerBase<CourseModuleCompletion>
    {
        /// <summary>
        /// Post is overridden: after the module completion is saved, the course completion it names
        /// may be closed.
        /// </summary>
        public CourseModuleCompletionsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class FileLinksController : melletixControllerBase<FileLink>
    {
        public FileLinksController(melletixContext context) : base(context)
        {
        }
    }

    public partial class GroupsController : melletixControllerBase<Group>
    {
        /// <summary>
        /// Groups also come from the directory sync in MSGraphController, which matches stored
        /// groups by associated_azure_id.
        /// </summary>
        public GroupsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class GroupDefaultAssignmentsController : melletixControllerBase<GroupDefaultAssignment>
    {
        public GroupDefaultAssignmentsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class InstructionTypesController : melletixControllerBase<InstructionType>
    {
        public InstructionTypesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class InviteCodesController : melletixControllerBase<InviteCode>
    {
        public InviteCodesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class LessonsController : melletixControllerBase<Lesson>
    {
        /// <summary>
        /// Delete is overridden to mark the lesson inactive, which leaves its modules in place.
        /// </summary>
        public LessonsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class ProvidersController : melletixControllerBase<Provider>
    {
        public ProvidersController(melletixContext context) : base(context)
        {
        }
    }

    public partial class QuizzesController : melletixControllerBase<Quiz>
    {
        /// <summary>
        /// A quiz with its questions, options and answers is saved in one request through
        /// /Quizzes/Upsert on QuizUpsertController instead.
        /// </summary>
        public QuizzesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class QuizAttemptsController : melletixControllerBase<QuizAttempt>
    {
        public QuizAttemptsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class QuizAttemptResponsesController : melletixControllerBase<QuizAttemptResponse>
    {
        public QuizAttemptResponsesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class QuizQuestionsController : melletixControllerBase<QuizQuestion>
    {
        public QuizQuestionsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class QuizQuestionAnswersController : melletixControllerBase<QuizQuestionAnswer>
    {
        public QuizQuestionAnswersController(melletixContext context) : base(context)
        {
        }
    }

    public partial class QuizQuestionOptionsController : melletixControllerBase<QuizQuestionOption>
    {
        public QuizQuestionOptionsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class StatusesController : melletixControllerBase<Status>
    {
        public StatusesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class SubCategoriesController : melletixControllerBase<SubCategory>
    {
        public SubCategoriesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class SuggestionsController : melletixControllerBase<Suggestion>
    {
        public SuggestionsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class TenantsController : melletixControllerBase<Tenant>
    {
        /// <summary>
        /// The inherited Delete loads every collection of the tenant (categories, courses, groups
        /// and the others mapped to it) before removing it, so EF Core applies each relationship's
        /// delete rule to them.
        /// </summary>
        public TenantsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class UsersController : melletixControllerBase<User>
    {
        /// <summary>
        /// Its other part adds /Users/Upsert, which saves a user with one tenant assignment and
        /// that tenant's group memberships.
        /// </summary>
        public UsersController(melletixContext context) : base(context)
        {
        }
    }

    public partial class UserGroupAssignmentsController : melletixControllerBase<UserGroupAssignment>
    {
        /// <summary>
        /// Rows here are also added and removed by /Users/Upsert, one tenant's groups at a time.
        /// </summary>
        public UserGroupAssignmentsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class UserJobRolesController : melletixControllerBase<UserJobRole>
    {
        public UserJobRolesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class UserRolesController : melletixControllerBase<UserRole>
    {
        public UserRolesController(melletixContext context) : base(context)
        {
        }
    }

    public partial class UserRoleAssignmentsController : melletixControllerBase<UserRoleAssignment>
    {
        public UserRoleAssignmentsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class UserTenantAssignmentsController : melletixControllerBase<UserTenantAssignment>
    {
        /// <summary>
        /// Get is overridden: the $filter runs in the database with the related users, tenants and
        /// groups included, and the rest of the query runs in memory.
        /// </summary>
        public UserTenantAssignmentsController(melletixContext context) : base(context)
        {
        }
    }

    public partial class VQuizAttemptScoresController : melletixControllerBase<VQuizAttemptScore>
    {
        /// <summary>
        /// Its type is mapped to the v_quiz_attempt_scores view, so Get reads the view's scores
        /// rather than a table.
        /// </summary>
        public VQuizAttemptScoresController(melletixContext context) : base(context)
        {
        }
    }
}
