/*
 * Entity for the automation_rules table. A rule compares an attribute such as Department against a
 * target value using an operator, and optionally links to a group and a tenant. The attribute and
 * operator choices come from fixed option lists. getOperator converts the stored operator phrase
 * into a short comparison code. The labels in getOperatorOptions must stay identical to the case
 * labels in getOperator, or a chosen option falls through to INVALID.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MELLETIX.Server.Models.melletix;

[Table("automation_rules", Schema = "dbo")]
public partial class AutomationRule
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int id { get; set; }

    [Required]
    public string attribute { get; set; }

    [Required]
    public string target_value { get; set; }

    public int? group_id { get; set; }

    public Group? Group { get; set; }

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

    public int? tenant_id { get; set; }

    public Tenant? Tenant { get; set; }

    /// <summary>
    /// Stored in the column named operator. The property needs another name because operator is a
    /// C# keyword.
    /// </summary>
    [Column("operator")]
    public string? operator1 { get; set; }

    // Function to retrieve attribute options
    public IEnumerable<string> getAttributeOptions()
    {
        return new List<string>
        {
            "Department",
            "Job Role",
            "Hire Date"
        };
    }

    // Function to retrieve operator options
    public IEnumerable<string> getOperatorOptions()
    {
        return new List<string>
        {
            "equals",
            "does not equal",
            "greater than",
            "less than",
            "greater than or equal to",
            "less than or equal to"
        };
    }

    /// <summary>
    /// Maps the stored phrase to a two-letter code, so "greater than or equal to" gives "ge".
    /// Matching is exact and case-sensitive, so "Equals" or a null operator1 reaches the default
    /// case and yields "INVALID".
    /// </summary>
    public String getOperator()
    {
        string returnStr = string.Empty;
        switch (operator1)
        {
            case "equals":
                returnStr = "eq";
                break;
            case "does not equal":
                returnStr = "ne";
                break;
            case "greater than":
                returnStr = "gt";
                break;
            case "less than":
                returnStr = "lt";
                break;
            case "greater than or equal to":
                returnStr = "ge";
                break;
            case "less than or equal to":
                returnStr = "le";
                break;
            default:
                returnStr = "INVALID";
                break;
        }
        return returnStr;
    }
}
