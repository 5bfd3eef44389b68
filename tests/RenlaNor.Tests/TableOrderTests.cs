/*
 * Checks the ordering of table names, field names and table descriptions, both through direct
 * CompareTo calls and through ArrayList.Sort, which uses those comparisons. A change to any
 * ordering rule must keep these expected signs and exact values.
 */
using System.Collections;
using RenlaNor;
using Xunit;

namespace RenlaNor.Tests
{
    public class TableOrderTests
    {
        [Fact]
        public void TablesSortBeforeViewsThenByNameIgnoringCase()
        {
            var list = new ArrayList
            {
                new TableName(TableType.View, "a_view"),
                new TableName(TableType.Table, "Zeta"),
                new TableName(TableType.Table, "alpha"),
            };
            // Sort ranks both tables ahead of the view first; alpha precedes Zeta only because
            // case is ignored.
            list.Sort();
            Assert.Equal(new[] { "alpha", "Zeta", "a_view" }, new[] { list[0].ToString(), list[1].ToString(), list[2].ToString() });
            Assert.Equal(0, new TableName(TableType.Table, "ABC").CompareTo(new TableName(TableType.Table, "abc")));
            Assert.Equal(1, new TableName(TableType.Table, "a").CompareTo(null));
        }

        [Fact]
        public void FieldsOrderByShownNameThenByTheirParts()
        {
            Assert.Equal("Name", new FieldName("F1", "Name", 0).ShownName);
            // Shown names decide here even though the first parts order the other way.
            Assert.True(new FieldName("Z", "Alpha", 0).CompareTo(new FieldName("A", "Beta", 0)) < 0);
            Assert.True(new FieldName("b", null, 0).CompareTo(new FieldName("B", "b", 0)) < 0);
            Assert.True(new FieldName("a", null, 1).CompareTo(new FieldName("A", null, 2)) < 0);
        }

        [Fact]
        public void TableDescsCompareByNameThenFields()
        {
            var name = new TableName(TableType.Table, "Items");
            var one = new TableDesc(name, new ArrayList { new FieldName("Code", null, 0) });
            var same = new TableDesc(new TableName(name), new ArrayList { new FieldName("code", null, 0) });
            var other = new TableDesc(name, new ArrayList { new FieldName("Price", null, 0) });
            var more = new TableDesc(name, new ArrayList { new FieldName("Code", null, 0), new FieldName("Price", null, 1) });

            Assert.Equal(0, one.CompareTo(same));
            Assert.True(one.CompareTo(other) < 0);
            // With the shared field equal, the shorter list yields exactly -1.
            Assert.Equal(-1, one.CompareTo(more));
            Assert.Equal(1, more.CompareTo(one));
            // Type rank outweighs names, so table Items precedes view A despite its null field
            // list.
            Assert.True(one.CompareTo(new TableDesc(new TableName(TableType.View, "A"), null)) < 0);
        }
    }
}
