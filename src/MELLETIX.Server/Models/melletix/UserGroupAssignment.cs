/*
 * Maps the dbo.user_group_assignments table, where each row joins a user to a group within a
 * tenant and carries required audit fields and optional notes. All three foreign keys are
 * nullable, so EF treats each relationship as optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("user_group_assignments", Schema = "dbo")]
    public partial class UserGroupAssignment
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
        public int? user_id { get; set; }
        public User? User { get; set; }
        public int? group_id { get; set; }
        public Group? Group { get; set; }
        public string? notes { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
    }
}
