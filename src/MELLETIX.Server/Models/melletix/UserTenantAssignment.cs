/*
 * Maps the dbo.user_tenant_assignments table, where each row gives a user a role in a tenant and
 * flags whether the user accepted and whether the assignment is active. Unlike the other entities
 * here, its audit fields are nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;


namespace MELLETIX.Server.Models.melletix
{
    [Table("user_tenant_assignments", Schema = "dbo")]
    public partial class UserTenantAssignment
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? created { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? modified { get; set; }
        public string? created_by { get; set; }
        public string? modified_by { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
        public int? user_id { get; set; }
        public User? User { get; set; }
        public Role tenant_role { get; set; }
        public bool user_accepted { get; set; }
        public bool active { get; set; }

        /// <summary>
        /// The converter makes System.Text.Json read and write Role by name, such as "Admin",
        /// instead of by number; EF stores tenant_role as its int value.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum Role
        {
            Admin = 1,
            Instructor = 2,
            User = 3
        }
    }
}
