using System.Data;
using OfficeOpenXml;

namespace edicenter
{
    public static class ExcelPackageExtensions
    {
        /// <summary>
        /// The first worksheet as a table of text: the first row gives the column names, every
        /// later row up to the last used one becomes a data row.
        /// </summary>
        public static DataTable ToDataTable(this ExcelPackage package)
        {
            ExcelWorksheet sheet = package.Workbook.Worksheets[1];
            DataTable table = new DataTable();
            if (sheet.Dimension == null)
                return table;
            int columns = sheet.Dimension.End.Column;
            for (int col = 1; col <= columns; col++)
                table.Columns.Add(sheet.Cells[1, col].Text);
            for (int row = 2; row <= sheet.Dimension.End.Row; row++)
            {
                DataRow dataRow = table.NewRow();
                for (int col = 1; col <= columns; col++)
                    dataRow[col - 1] = sheet.Cells[row, col].Text;
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
