/*
 * Holds the name, value type and ordinal position of one table column, the shape that IDatabase
 * uses to report and create columns. Compare reads only ordinal, so two columns at the same
 * position compare as equal whatever their names or types.
 */
using System.Collections.Generic;

namespace PelnoVik.Database
{
    /// <summary>
    /// A table column; as a comparer it orders columns by their ordinal.
    /// </summary>
    public class DatabaseColumn : IComparer<DatabaseColumn>
    {
        public enum ColumnType
        {
            COLUMNTYPE_BOOLEAN,
            COLUMNTYPE_DATE,
            COLUMNTYPE_DATETIME,
            COLUMNTYPE_DECIMAL,
            COLUMNTYPE_INTEGER,
            COLUMNTYPE_STRING,
            COLUMNTYPE_TIME
        }

        public string name;
        public ColumnType type;
        public int ordinal;

        public DatabaseColumn(string name, ColumnType type, int ordinal)
        {
            this.name = name;
            this.type = type;
            this.ordinal = ordinal;
        }

        public int Compare(DatabaseColumn x, DatabaseColumn y)
        {
            // A null x or y makes this line throw NullReferenceException.
            return x.ordinal.CompareTo(y.ordinal);
        }
    }
}
