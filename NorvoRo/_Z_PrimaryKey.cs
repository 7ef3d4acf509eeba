/*
 * Maps Z_PRIMARYKEY rows, one per Z_ENT number, each carrying a name, Z_SUPER and Z_MAX.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NorvoRo {
  [Table("Z_PRIMARYKEY")]
  public class Z_PRIMARYKEY {

    [Key]
    public int Z_ENT { get; set; }
    public string Z_NAME { get; set; }
    public int Z_SUPER { get; set; }
    public int Z_MAX { get; set; }
  }
}
