/*
 * Maps a row of dbo.sub_categories: an optional name under a category within a tenant, with no
 * audit fields and every foreign key nullable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    [Table("sub_categories", Schema = "dbo")]
    public partial class SubCategory
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? category_id { get; set; }
        public Category? Category { get; set; }
        public string? name { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }
    }
}
