/*
 * Maps a row of dbo.groups, a named, tenant-scoped group. Its collections link it to automation
 * rules, default course assignments and user memberships.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("groups", Schema = "dbo")]
    public partial class Group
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
        /// <summary>
        /// Required makes validation reject a null, empty or whitespace name; the four audit fields
        /// above are checked the same way.
        /// </summary>
        [Required]
        public string name { get; set; }
        public string? notes { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
        public Guid? associated_azure_id { get; set; }
        /// <summary>
        /// Unlike FileLink and Lesson, active has no initializer, so a new Group starts inactive
        /// until it is set.
        /// </summary>
        public bool active { get; set; }

        public ICollection<AutomationRule> AutomationRules { get; set; }

        public ICollection<GroupDefaultAssignment> GroupDefaultAssignments { get; set; }

        public ICollection<UserGroupAssignment> UserGroupAssignments { get; set; }

    }
}
