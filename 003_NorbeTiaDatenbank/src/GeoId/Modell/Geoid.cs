/*
 * SQLite mapping of the GEOID table: one grid point per row with an auto-increment ID, Y and X
 * coordinates and the height Z.
 */
using SQLite;

namespace NorbeTia.Datenbank.GeoId.Modell
{

    [Table("GEOID")]
    public class Geoid
    {
        public Geoid()
        {
        }

        [PrimaryKey, AutoIncrement, Column("ID"), NotNull]
        public int ID { get; set; } = 0;
        [Column("Y")] public double Y { get; set; } = 0;
        [Column("X")] public double X { get; set; } = 0;
        [Column("Z")] public double Z { get; set; } = 0;
    }
}
