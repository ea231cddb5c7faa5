/*
 * Entity for the business_units table: a named unit with audit timestamps and authors, an optional
 * short name, notes, an Azure id, an optional tenant, and its users.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MELLETIX.Server.Models.melletix;

[Table("business_units", Schema = "dbo")]
public partial class BusinessUnit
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
    public string name { get; set; }

    public string? notes { get; set; }

    public int? tenant_id { get; set; }

    public Tenant? Tenant { get; set; }
    public string? name_short { get; set; }
    public Guid? associated_azure_id { get; set; }

    /// <summary>
    /// Not initialised here, so it stays null until it is loaded or assigned.
    /// </summary>
    public ICollection<User> Users { get; set; }
}
