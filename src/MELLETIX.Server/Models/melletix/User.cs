/*
 * Maps the dbo.users table for Entity Framework through data annotations. The database generates
 * id as an identity value and computes full_name. The collections and the nullable business unit
 * and job role keys link a user to tenants, groups, invite codes and course records. The four
 * NotMapped, JsonIgnore properties are never stored or serialized, so they hold only what is set
 * on the loaded instance. IsAdmin reads one of them, so its answer depends on that instance state
 * and not on the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;


namespace MELLETIX.Server.Models.melletix
{
    [Table("users", Schema = "dbo")]
    public partial class User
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
        [Required]
        public string created_by { get; set; }
        [Required]
        public string modified_by { get; set; }
        [Required]
        public string email { get; set; }
        public string? first_name { get; set; }
        public string? last_name { get; set; }
        /// <summary>
        /// With Computed, EF leaves this column out of INSERT and UPDATE and reads the database's
        /// value back after saving, so setting it in code does not change the row.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string? full_name { get; set; }
        public Guid uid { get; set; }
        public bool active { get; set; }
        public bool login { get; set; }
        public int? business_unit_id { get; set; }
        public BusinessUnit? BusinessUnit { get; set; }
        public int? job_role_id { get; set; }
        public UserJobRole? UserJobRole { get; set; }

        public ICollection<UserTenantAssignment> UserTenantAssignments { get; set; }

        public ICollection<UserGroupAssignment> UserGroupAssignments { get; set; }

        public ICollection<InviteCode> InviteCodes { get; set; }

        public ICollection<CourseAssignment> CourseAssignments { get; set; }

        public ICollection<CourseCompletion> CourseCompletions { get; set; }

        //not db props: the tenant chosen in this session
        [JsonIgnore]
        [NotMapped]
        public int selectedTenantId { get; set; }
        [JsonIgnore]
        [NotMapped]
        public string? selectedTenantName { get; set; }
        [JsonIgnore]
        [NotMapped]
        public UserTenantAssignment.Role selectedTenantRole { get; set; }
        [JsonIgnore]
        [NotMapped]
        public int[] userTenantIds { get; set; }

        /// <summary>
        /// selectedTenantRole defaults to 0, which matches no Role member, so this returns false
        /// until a role is assigned; for example, Role.Instructor (2) gives false and Role.Admin
        /// (1) gives true.
        /// </summary>
        public bool IsAdmin()
        {
            return selectedTenantRole == UserTenantAssignment.Role.Admin;
        }
    }
}
