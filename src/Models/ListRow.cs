using System.Collections.Generic;

namespace WelsaZa.Models
{
    /// <summary>
    /// One row of a tile list; the tile view binds RowItems[i] for each tile of the row.
    /// </summary>
    public class ListRow
    {
        public List<RowItem> RowItems { get; } = new List<RowItem>();
    }
}
