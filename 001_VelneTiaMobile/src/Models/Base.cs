using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// Common base of every local table: the SQLite row key.
    /// </summary>
    public class Base
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
    }
}
