// Stand-in for ExcelDataReader.DataSet's ExcelDataReaderExtensions.AsDataSet(), called by Domino without a configuration:
// one DataTable per sheet (named as the sheet), no header row, columns "Column0", "Column1", ... of type object,
// empty cells as DBNull, empty rows inside a sheet kept and trailing empty rows dropped, as the library does.
using System;
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader self)
        {
            self.Reset();
            var result = new DataSet();
            do
            {
                result.Tables.Add(AsDataTable(self));
            }
            while (self.NextResult());

            result.AcceptChanges();
            self.Reset();
            return result;
        }

        private static DataTable AsDataTable(IExcelDataReader self)
        {
            var table = new DataTable { TableName = self.Name };
            var first = true;
            var emptyRows = 0;
            while (self.Read())
            {
                if (first)
                {
                    for (var i = 0; i < self.FieldCount; i++)
                    {
                        table.Columns.Add("Column" + i, typeof(object));
                    }
                    first = false;
                }

                var values = new object[table.Columns.Count];
                var empty = true;
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = self.GetValue(i) ?? DBNull.Value;
                    empty &= values[i] == DBNull.Value;
                }

                if (empty)
                {
                    emptyRows++;
                    continue;
                }

                for (; emptyRows > 0; emptyRows--)
                {
                    table.Rows.Add(table.NewRow());
                }
                table.Rows.Add(values);
            }

            return table;
        }
    }
}
