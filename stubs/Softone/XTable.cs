// Stands in for SoftOne's Softone.dll: the rows that a query returns.
using System;
using System.Data;

namespace Softone
{
    public class XTable : IDisposable
    {
        private readonly DataTable table;

        public XTable(DataTable table)
        {
            this.table = table;
        }

        public int Count => table.Rows.Count;

        public object this[int row, string column] => table.Rows[row][column];

        public void Dispose()
        {
            table.Dispose();
        }
    }
}
