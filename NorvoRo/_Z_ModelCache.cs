/*
 * Maps the Z_MODELCACHE table's byte content to an entity, using Dummy as its key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NorvoRo {
  [Table("Z_MODELCACHE")]
  public class Z_MODELCACHE {

    [Key]
    public int Dummy { get; set; }
    public byte[] Z_CONTENT { get; set; }
  }
}
