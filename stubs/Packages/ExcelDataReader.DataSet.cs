// Stands in for the package ExcelDataReader.DataSet 3.6.0 (not served here): AsDataSet over ExcelDataReader's IExcelDataReader.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
        public string EmptyColumnNamePrefix { get; set; } = "Column";
    }

    public static class ExcelDataReaderExtensions
    {
        // One table per sheet; as in the package, an unnamed column is called prefix + its 0-based index,
        // a repeated name gets "_1", "_2", ..., empty rows inside the data are kept and trailing ones dropped.
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration = null)
        {
            var result = new DataSet();
            self.Reset();
            do
            {
                var config = configuration?.ConfigureDataTable?.Invoke(self) ?? new ExcelDataTableConfiguration();
                result.Tables.Add(ReadTable(self, config));
            }
            while (self.NextResult());
            result.AcceptChanges();
            self.Reset();
            return result;
        }

        private static DataTable ReadTable(IExcelDataReader self, ExcelDataTableConfiguration config)
        {
            var table = new DataTable { TableName = self.Name };
            var first = true;
            var emptyRows = 0;
            while (self.Read())
            {
                if (first)
                {
                    first = false;
                    for (var i = 0; i < self.FieldCount; i++)
                    {
                        var name = config.UseHeaderRow ? Convert.ToString(self.GetValue(i)) : null;
                        if (string.IsNullOrEmpty(name)) name = config.EmptyColumnNamePrefix + i;
                        var unique = name;
                        for (var n = 1; table.Columns.Contains(unique); n++) unique = name + "_" + n;
                        table.Columns.Add(new DataColumn(unique, typeof(object)) { Caption = name });
                    }
                    if (config.UseHeaderRow) continue;
                }
                var values = new object[table.Columns.Count];
                var empty = true;
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = i < self.FieldCount ? self.GetValue(i) : null;
                    empty &= values[i] == null;
                }
                if (empty) { emptyRows++; continue; }
                for (; emptyRows > 0; emptyRows--) table.Rows.Add(table.NewRow());
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
