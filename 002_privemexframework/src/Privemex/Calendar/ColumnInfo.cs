/*
 * Property bag holding a column's caption, name and data type plus where, operator, from and to
 * clause strings, with no logic of its own.
 */
using System;

namespace Privemex.Framework
{
    public class ColumnInfo
    {
        public string Caption { get; set; }
        public Type DataType { get; set; }
        public string Name { get; set; }
        public string WhereClause { get; set; }
        public string Operator { get; set; }
        public string FromClause { get; set; }
        public string ToClause { get; set; }
    }
}
