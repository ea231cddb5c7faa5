/*
 * Maps a row of dbo.invite_codes, holding a required code string, its creation time and optional
 * links to a user and a tenant.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("invite_codes", Schema = "dbo")]
    public partial class InviteCode
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        /// <summary>
        /// This field is named date_created rather than created as in the other entities, and the
        /// class has no modified or created_by fields.
        /// </summary>
        [Column(TypeName = "datetime2")]
        [Required]
        public DateTime date_created { get; set; }
        public int? user_id { get; set; }
        public User? User { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
        [Required]
        public string invite_code { get; set; }
    }
}
