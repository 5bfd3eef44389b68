/*
 * Describes a table or view with its list of FieldName columns and orders descriptions by
 * TableName, then by field count, then field by field.
 */
using System;
using System.Collections;

namespace RenlaNor
{
    public class TableDesc : IComparable<TableDesc>, IComparable
    {
        public TableName Name { get; set; }
        public ArrayList Fields { get; set; }

        public int FieldCount
        {
            get
            {
                // A null list counts as zero fields, so it ties with an empty list at the count
                // step.
                if (Fields != null)
                    return Fields.Count;
                return 0;
            }
        }

        public TableDesc() { }
        public TableDesc(TableName name, ArrayList fields)
        {
            Name = name;
            Fields = fields;
        }

        /// <summary>
        /// Equal names with different field counts put the one with fewer fields first.
        /// </summary>
        public int CompareTo(TableDesc other)
        {
            if (other == null)
                return 1;
            int dif = Name.CompareTo(other.Name);
            if (dif != 0)
                return dif;
            if (this.FieldCount != other.FieldCount)
                return this.FieldCount < other.FieldCount ? -1 : 1;
            // Counts are equal at this point, so indexing other.Fields stays within range.
            for (int i = 0; i < FieldCount; i++)
            {
                dif = (Fields[i] as FieldName).CompareTo(other.Fields[i] as FieldName);
                if (dif != 0)
                    return dif;
            }
            return 0;
        }

        public int CompareTo(Object other)
        {
            // A non-TableDesc argument becomes null, so this instance sorts after it.
            return CompareTo(other as TableDesc);
        }
    }
}
