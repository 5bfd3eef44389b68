/*
 * Identifies a table or view by kind and name, ordering by kind first and then by name without
 * regard to case.
 */
using System;

namespace RenlaNor
{
    /// <summary>
    /// Kind of a table of an external data source; tables sort before views.
    /// </summary>
    public enum TableType
    {
        Table,
        View
    }

    public class TableName : IComparable<TableName>, IComparable
    {
        public TableType Type { get; set; }
        public string Name { get; set; }

        public TableName() { }
        public TableName(TableType type, string name)
        {
            Type = type;
            Name = name;
        }
        public TableName(TableName clone)
        {
            // Copies both properties into a new, separate instance.
            Type = clone.Type;
            Name = clone.Name;
        }

        public int CompareTo(TableName other)
        {
            if (other == null)
                return 1;
            // Enum values compare by their underlying numbers, Table 0 and View 1.
            if (Type > other.Type)
                return 1;
            if (Type < other.Type)
                return -1;
            return String.Compare(Name, other.Name, true);
        }

        public int CompareTo(Object obj)
        {
            return CompareTo(obj as TableName);
        }

        public override string ToString()
        {
            // Only the name is shown, so a table and a view with the same name display alike.
            return Name;
        }
    }
}
