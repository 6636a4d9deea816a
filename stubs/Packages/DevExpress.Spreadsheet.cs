// Stands in for DevExpress.Spreadsheet (not served here): the little the module uses, done with ClosedXML.
using System;
using System.Data;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Xlsx }

    public interface Worksheet
    {
        int DefaultColumnWidthInPixels { get; set; }
    }

    public interface WorksheetCollection
    {
        Worksheet this[int index] { get; }
    }

    internal class XLSheet : Worksheet
    {
        internal readonly IXLWorksheet Sheet;
        private int width;

        internal XLSheet(IXLWorksheet sheet) { this.Sheet = sheet; }

        // ClosedXML measures widths in characters of about 7 pixels.
        public int DefaultColumnWidthInPixels
        {
            get => width;
            set { width = value; Sheet.ColumnWidth = value / 7.0; }
        }

        internal void ApplyWidth()
        {
            if (width > 0) foreach (var c in Sheet.ColumnsUsed()) c.Width = width / 7.0;
        }
    }

    public class Workbook : WorksheetCollection
    {
        private readonly XLWorkbook book = new XLWorkbook();
        private readonly List<XLSheet> sheets = new List<XLSheet>();

        public Workbook() { sheets.Add(new XLSheet(book.AddWorksheet("Sheet1"))); }

        public WorksheetCollection Worksheets => this;

        Worksheet WorksheetCollection.this[int index] => sheets[index];

        public void SaveDocument(string fileName, DocumentFormat format)
        {
            sheets.ForEach(s => s.ApplyWidth());
            book.SaveAs(fileName);
        }
    }

    public static class WorksheetExtensions
    {
        // Writes the table at the 0-based cell (firstRowIndex, firstColumnIndex), with a header row when asked.
        public static void Import(this Worksheet sheet, DataTable source, bool addHeader, int firstRowIndex, int firstColumnIndex)
        {
            var ws = ((XLSheet)sheet).Sheet;
            int row = firstRowIndex + 1, col = firstColumnIndex + 1;
            if (addHeader)
            {
                for (var c = 0; c < source.Columns.Count; c++) ws.Cell(row, col + c).SetValue(source.Columns[c].ColumnName);
                row++;
            }
            foreach (DataRow r in source.Rows)
            {
                for (var c = 0; c < source.Columns.Count; c++)
                {
                    var v = r[c];
                    if (v is string s) ws.Cell(row, col + c).SetValue(s);
                    else if (v != null && v != DBNull.Value) ws.Cell(row, col + c).Value = v;
                }
                row++;
            }
        }
    }
}
