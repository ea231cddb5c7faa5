/*
 * Maps a row of dbo.suggestions, holding a submitted email, a type and free comments along with
 * optional audit fields and a tenant. Every column apart from id is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace MELLETIX.Server.Models.melletix
{
    [Table("suggestions", Schema = "dbo")]
    public partial class Suggestion
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string? email { get; set; }
        public SuggestionType? type { get; set; }
        public string? comments { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? created { get; set; }
        public string? created_by { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime? modified { get; set; }
        public string? modified_by { get; set; }
        public int? tenant_id { get; set; }
        public Tenant? Tenant { get; set; }

        /// <summary>
        /// The converter writes the type to JSON as Comment, Bug or Request rather than 1, 2 or 3,
        /// and reads those names back.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum SuggestionType
        {
            Comment = 1,
            Bug = 2,
            Request = 3
        }
    }
}
