// Stand-in for Microsoft.Office.Interop.Excel (Excel driven through COM; there is no Excel here).
// Only the members plan_upload_item calls; the work is handed to ClosedXML: Workbooks.Open loads
// the xlsx, Range.Cells[r, c] picks a cell relative to the range's top-left cell as Excel does,
// Interior.Color sets a solid fill, Save / Close(SaveChanges) write the file, Quit drops the rest.
// Members that real Interop types as object (ActiveSheet, Cells[r, c]) return the concrete types,
// so the code's assignments without a cast compile and its casts are identity casts.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    // A coclass in real Interop: `new Application()` works there and here.
    public class Application
    {
        public Application() { Workbooks = new Workbooks(); }

        public Workbooks Workbooks { get; }

        // Excel quits without saving what is still open (no one is there to answer the prompt).
        public void Quit()
        {
            foreach (var book in Workbooks.Open_.ToList()) book.Close();
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Open_ = new List<Workbook>();

        // Real signature: the file name and 14 optional arguments; the optional ones are ignored.
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null,
            object Format = null, object Password = null, object WriteResPassword = null,
            object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null,
            object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            var book = new Workbook(this, new XLWorkbook(Filename));
            Open_.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;
        private XLWorkbook book;

        internal Workbook(Workbooks owner, XLWorkbook book) { this.owner = owner; this.book = book; }

        // The sheet that was active when the file was saved (the first one if none is marked).
        public Worksheet ActiveSheet
        {
            get
            {
                var sheet = book.Worksheets.FirstOrDefault(s => s.TabActive) ?? book.Worksheet(1);
                return new Worksheet(sheet);
            }
        }

        public void Save() { book.Save(); }

        // SaveChanges true saves (to Filename when given); false or omitted drops the changes,
        // as Excel does when it cannot ask.
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (book == null) return;
            if (IsGiven(SaveChanges) && Convert.ToBoolean(SaveChanges))
            {
                if (IsGiven(Filename)) book.SaveAs(Convert.ToString(Filename)); else book.Save();
            }
            book.Dispose();
            book = null;
            owner.Open_.Remove(this);
        }

        private static bool IsGiven(object arg) { return arg != null && !(arg is System.Reflection.Missing); }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet sheet;

        internal Worksheet(IXLWorksheet sheet) { this.sheet = sheet; }

        // Excel's used range: from the first to the last cell that holds a value or a format of its
        // own (merged areas and notes count too); a formatted row widens only the row bounds, a
        // formatted column only the column bounds; A1 on an empty sheet. It need not start at A1.
        public Range UsedRange
        {
            get
            {
                var used = sheet.RangeUsed(XLCellsUsedOptions.AllContents | XLCellsUsedOptions.NormalFormats);
                return used == null ? new Range(sheet.Range(1, 1, 1, 1)) : new Range(used);
            }
        }
    }

    public class Range
    {
        private readonly IXLRange range;

        internal Range(IXLRange range) { this.range = range; }

        // Rows and Cells cover the same cells as the range itself; only indexing them differs in
        // Excel, and the code indexes only through Cells.
        public Range Rows { get { return this; } }

        public Range Cells { get { return this; } }

        // Cells[r, c]: 1-based and relative to the range's top-left cell, like Excel's Range.Item;
        // it may reach beyond the range (Cells[1, 1] of a range starting at B3 is B3, Cells[2, 4] is E4).
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                var first = range.RangeAddress.FirstAddress;
                int row = first.RowNumber + Convert.ToInt32(RowIndex) - 1;
                int column = first.ColumnNumber + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(range.Worksheet.Range(row, column, row, column));
            }
        }

        public Interior Interior { get { return new Interior(range); } }
    }

    public class Interior
    {
        private readonly IXLRange range;

        internal Interior(IXLRange range) { this.range = range; }

        // Real Interop takes an OLE colour number (red + green*256 + blue*65536); the code assigns a
        // System.Drawing.Color, so both are accepted. Either gives a solid fill of that colour.
        public object Color
        {
            get
            {
                var c = range.FirstCell().Style.Fill.BackgroundColor.Color;
                return (double)(c.R + c.G * 256 + c.B * 65536);
            }
            set
            {
                XLColor colour;
                if (value is System.Drawing.Color)
                    colour = XLColor.FromColor((System.Drawing.Color)value);
                else
                {
                    int ole = Convert.ToInt32(value);
                    colour = XLColor.FromArgb(ole & 0xFF, (ole >> 8) & 0xFF, (ole >> 16) & 0xFF);
                }
                range.Style.Fill.PatternType = XLFillPatternValues.Solid;
                range.Style.Fill.BackgroundColor = colour;
            }
        }
    }
}
