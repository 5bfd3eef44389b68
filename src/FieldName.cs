/*
 * Describes one column of a data source by its database name, optional caption and ordinal, and
 * gives columns a total order by the name a user sees, then by the raw values, so sorted lists of
 * columns group by display name.
 */
using System;
using System.Data;

namespace RenlaNor
{
    public class FieldName : IComparable<FieldName>, IComparable
    {
        public string DbName { get; set; }
        public string Caption { get; set; }
        public int Ordinal { get; set; }
        public string ShownName
        {
            get
            {
                // A null or empty caption falls back to the database name.
                if (!string.IsNullOrEmpty(Caption))
                    return Caption;
                else
                    return DbName;
            }
        }
        public FieldName() { }
        public FieldName(string dbName, string caption, int ordinal)
        {
            DbName = dbName;
            Caption = caption;
            Ordinal = ordinal;
        }

        public FieldName(DataColumn col)
        {
            DbName = col.ColumnName;
            Caption = col.Caption;
            Ordinal = col.Ordinal;
        }

        public override string ToString()
        {
            return ShownName;
        }
        public int CompareTo(FieldName other)
        {
            if (other == null)
                return 1;
            // Every string step ignores case; e.g. caption "Name" over DbName "a" against no
            // caption over DbName "name" ties here on "Name" and "name", then DbName "a" sorts
            // first.
            int dif = String.Compare(ShownName, other.ShownName, true);
            if (dif != 0)
                return dif;
            dif = String.Compare(DbName, other.DbName, true);
            if (dif != 0)
                return dif;
            dif = String.Compare(Caption, other.Caption, true);
            if (dif != 0)
                return dif;
            return Ordinal - other.Ordinal;
        }

        public int CompareTo(Object other)
        {
            // A non-FieldName argument becomes null, so this instance sorts after it.
            return CompareTo(other as FieldName);
        }
    }
}
