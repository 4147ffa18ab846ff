/*
 * Checks the vendor's Insert Invoice pages: search by date range, drill into an SA and an item,
 * and the Excel round trip that fills invoices. Line seeds one confirmed, uninvoiced line in
 * tb_planing_status and a plan row with the same key. Searched logs in a vendor and searches the
 * current month. Roundtrip downloads the sheet, lets the test edit it, and uploads it through the
 * page's file control. The tests then check the Invoice columns of both tables, the upload error
 * alert and the remaining row count. All lines are dated inside the current month, so the searches
 * pass the page's date rules.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The vendor's invoices: plan_invoice_home, plan_invoice_item, plan_invoice.</summary>
[Collection("site")]
public class InvoiceTests
{
    /// <summary>
    /// The first day of the current month. Searches starting earlier are refused, and ranges
    /// crossing a month are refused, so every range here stays in this month.
    /// </summary>
    static readonly DateTime Month = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// The dd-MM-yyyy text the page's date boxes hold.
    /// </summary>
    static string Day(DateTime d) => d.ToString("dd-MM-yyyy");

    /// <summary>A confirmed (F2*) line without invoice, dated in the current month, and its plan row.</summary>
    static void Line(string vender, string sa, string item, string seq, string sakey, string qty, string company = "Acme")
    {
        // The sequence doubles as a day offset: seq "3" gives the third day of the month, so every
        // seeded line falls inside the searched 28 days.
        var date = Month.AddDays(int.Parse(seq) - 1).ToString("yyyy-MM-dd");
        // Line seeds the same quantity as MRP and vendor firm quantity, status 'F2*', WorkOn_ 1
        // and no Invoice_; @p8 becomes the description "Part <item>".
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SAKey_, SANo_, Item_, Sequence_, VenderID_, Company_, Plant_, Location_, " +
                        "MRP_Control_, MRP_Name_, MatNo_, ArticleMat_, Description_, MRP_Firm_Date_, MRP_Firm_Time_, MRP_Firm_Qty_, " +
                        "MRP_Firm_Unit_, Vender_Firm_Date_, Vender_Firm_Time_, Vender_Firm_Qty_, Status_, WorkOn_) VALUES " +
                        "(@p0, @p1, @p2, @p3, @p4, @p5, '1001', 'L01', 'M01', 'Planner', 'MAT1', 'ART', @p8, " +
                        "@p6, '08:00:00', @p7, 'PC', @p6, '08:00:00', @p7, 'F2*', 1)",
                sakey, sa, item, seq, vender, company, date, qty, "Part " + item);
        // The plan row shares the key, so uploads can be checked in both tables.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SAKey) VALUES (@p0)", sakey);
    }

    /// <summary>
    /// DBNull.Value means the line still has no invoice.
    /// </summary>
    static object Invoice(string sakey) => Db.Scalar(Db.Edi, "SELECT Invoice_ FROM tb_planing_status WHERE SAKey_ = @p0", sakey);
    static object PlanInvoice(string sakey) => Db.Scalar(Db.Edi, "SELECT Invoice FROM tb_planing_plan WHERE SAKey = @p0", sakey);

    /// <summary>
    /// Accepts the value attribute before or after the id. With no such input, First throws.
    /// </summary>
    static string Value(Browser b, string id) =>
        Regex.Match(b.Html, "<input[^>]*id=\"[^\"]*" + id + "\"[^>]*value=\"([^\"]*)\"|<input[^>]*value=\"([^\"]*)\"[^>]*id=\"[^\"]*" + id + "\"")
             .Groups.Values.Skip(1).First(g => g.Success).Value;

    /// <summary>Logs the vendor in, opens Insert Invoice and searches the current month.</summary>
    static Browser Searched(string vender)
    {
        var b = Seed.VendorLoggedIn(vender);
        b.Get("plan_invoice_home.aspx");
        // Searches from the 1st to the 28th, which stays inside any month.
        b.Post("btnSearch", new() { ["txtSearchDate"] = Day(Month), ["txtSearchDateLast"] = Day(Month.AddDays(27)) });
        return b;
    }

    /// <summary>Downloads with the button, lets fill change the sheet, uploads it through the Upload Excel button;
    /// returns the download's file name.</summary>
    static string Roundtrip(Browser b, string download, Action<IXLWorksheet> fill)
    {
        b.Post(download);
        var name = b.Disposition;
        // Body is kept in memory because the next request replaces it.
        var sheet = new MemoryStream(b.Body);
        using (var wb = new XLWorkbook(sheet))
        {
            fill(wb.Worksheet(1));
            // The edited workbook is saved to a new stream, which the upload sends.
            sheet = new MemoryStream();
            wb.SaveAs(sheet);
        }
        // The download left Html empty, so the page is fetched again before posting.
        b.Get(b.Url);
        // Opens the upload controls; without them NameOf cannot find btnUpload or FileUpload1 and
        // throws.
        b.Post("btnUpExcel");
        b.Post("btnUpload", file: ("FileUpload1", "invoice.xlsx", sheet.ToArray()));
        return name;
    }

    [Fact]
    public void SearchListsOneRowPerSaAndRefusesBadRanges()
    {
        Line("0000160001", "5516000001", "00010", "1", "K16-1", "100.000", "Acme & Co");
        Line("0000160001", "5516000001", "00020", "2", "K16-2", "50.500", "Acme & Co");
        // SA 5516000001 sums 100 + 50.5 = 150.5; the other shows 1234 with a thousands separator.
        Line("0000160001", "5516000002", "00010", "3", "K16-3", "1234.000", "Beta");
        var b = Seed.VendorLoggedIn("0000160001");
        Assert.Contains("plan_invoice_home.aspx", b.Html);
        b.Get("plan_invoice_home.aspx");
        // The page fills the vendor box with the logged-in vendor and the start date with today.
        Assert.Equal("0000160001", Value(b, "txtVender"));
        Assert.Equal(Day(DateTime.Today), Value(b, "txtSearchDate"));

        // the calendars fill the date boxes
        string DayArg(DateTime d) => (d - new DateTime(2000, 1, 1)).Days.ToString();
        // The image button opens the calendar; the following post passes a full UniqueID, used as
        // is because it has '$'.
        b.Post(eventTarget: "imgCalendar");
        b.Post(eventTarget: "ctl00$MainContent$Calendar", eventArgument: DayArg(Month));
        b.Post(eventTarget: "imgCalendar2");
        b.Post(eventTarget: "ctl00$MainContent$Calendar2", eventArgument: DayArg(Month.AddDays(27)));
        Assert.Equal(Day(Month), Value(b, "txtSearchDate"));
        Assert.Equal(Day(Month.AddDays(27)), Value(b, "txtSearchDateLast"));

        b.Post("btnSearch");
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Contains("<a href='plan_invoice_item.aspx?DC=5516000001'>5516000001</a>", b.Html);
        Assert.Contains("Acme &amp; Co</td>", b.Html);
        Assert.Contains("<td>150.5</td>", b.Html);
        Assert.Contains("<td>1,234</td>", b.Html);
        Assert.Contains("btnDownload", b.Html);

        // The start date is after the end date.
        b.Post("btnSearch", new() { ["txtSearchDate"] = Day(Month.AddDays(1)), ["txtSearchDateLast"] = Day(Month) });
        Assert.Contains("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", b.Alerts());
        // The start date is in the previous month.
        b.Post("btnSearch", new() { ["txtSearchDate"] = Day(Month.AddMonths(-1)), ["txtSearchDateLast"] = Day(Month) });
        Assert.Contains("คุณเลือกเดือนและปีเริ่มต้นค้นหาน้อยกว่าเดือนและปีของระบบ", b.Alerts());
        // The range runs into next month.
        b.Post("btnSearch", new() { ["txtSearchDate"] = Day(Month), ["txtSearchDateLast"] = Day(Month.AddMonths(1)) });
        Assert.Contains("อนุญาตให้เลือกโหลด Insert invoice โดยต้องไม่เลือกโหลดข้ามเดือนกัน", b.Alerts());
        // A refused search lists no SA.
        Assert.DoesNotContain("5516000001", b.Html);
    }

    [Fact]
    public void DownloadAllUninvoicedLinesAndUploadInvoices()
    {
        Line("0000160002", "5516000011", "00010", "1", "K16-11", "100.000");
        Db.Exec(Db.Edi, "UPDATE tb_planing_status SET Description_ = 'Nuts & Bolts' WHERE SAKey_ = 'K16-11'");
        Line("0000160002", "5516000011", "00020", "2", "K16-12", "20.000");
        Line("0000160002", "5516000012", "00010", "3", "K16-13", "7.000");
        var b = Searched("0000160002");

        // one sheet, 20 columns, the invoice of "A&B" stored as typed; a blank invoice and an edited cell are refused
        var name = Roundtrip(b, "btnDownload", ws =>
        {
            Assert.Equal("FileNo_", ws.Cell(1, 1).GetString());
            Assert.Equal("Invoice_", ws.Cell(1, 20).GetString());
            Assert.Equal(4, ws.LastRowUsed().RowNumber());
            // Row 2 is K16-11 and gets "A&B". Row 3, K16-12, has a blank invoice. Row 4, K16-13,
            // has an invoice but an edited cell in column 10. The last two are the 2 errors.
            ws.Cell(2, 20).Value = "A&B";
            ws.Cell(4, 20).Value = "INV-3";
            ws.Cell(4, 10).Value = "changed";
        });
        Assert.Contains("SAS_Insert_Invoice_" + Month.ToString("yyyy-MM-dd"), name);
        Assert.StartsWith("Error มีจำนวน 2 รายการ", b.Alerts().Single());
        Assert.Equal("A&B", Invoice("K16-11"));
        Assert.Equal("A&B", PlanInvoice("K16-11"));
        Assert.Equal(DBNull.Value, Invoice("K16-12"));
        Assert.Equal(DBNull.Value, Invoice("K16-13"));
        Assert.Equal(DBNull.Value, PlanInvoice("K16-13"));
        // Both SAs still have uninvoiced lines, K16-12 and K16-13.
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));

        // The second download holds only the two remaining lines, now in rows 2 and 3.
        Roundtrip(b, "btnDownload", ws =>
        {
            ws.Cell(2, 20).Value = "INV-2";
            ws.Cell(3, 20).Value = "INV-3";
        });
        Assert.Empty(b.Alerts());
        Assert.Equal("INV-2", Invoice("K16-12"));
        Assert.Equal("INV-3", PlanInvoice("K16-13"));
        // Every line is invoiced, so no SA is left.
        Assert.Equal("พบ 0 ข้อมูล", b.Text("lblResultSearch"));
    }

    [Fact]
    public void OpenSaAndItemThenDownloadAndUploadItsInvoices()
    {
        Line("0000160003", "5516000021", "00010", "1", "K16-21", "10.000", "Gamma");
        Line("0000160003", "5516000021", "00010", "2", "K16-22", "2.500", "Gamma");
        // K16-21 and K16-22 share item 00010, so the item page lists 2 items, and 00010 sums 10 +
        // 2.5 = 12.5.
        Line("0000160003", "5516000021", "00020", "3", "K16-23", "4.000", "Gamma");
        var b = Searched("0000160003");
        b.Get("plan_invoice_item.aspx?DC=5516000021");
        Assert.Equal("Gamma", b.Text("lblCompany"));
        Assert.Equal("5516000021", b.Text("lblSANo"));
        Assert.Equal("Insert invoice", b.Text("lblEvent"));
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Contains("<td>12.5</td>", b.Html);
        Assert.Contains("<a href='plan_invoice.aspx?DC=00010'>00010</a>", b.Html);

        b.Get("plan_invoice.aspx?DC=00010");
        Assert.Equal("00010", b.Text("lblItem"));
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        var name = Roundtrip(b, "btnDL", ws =>
        {
            // The lines sheet has 19 columns, with the invoice last.
            Assert.Equal("Invoice_", ws.Cell(1, 19).GetString());
            Assert.Equal(3, ws.LastRowUsed().RowNumber());
            // Only row 2, K16-21, gets an invoice; the blank K16-22 is the single error.
            ws.Cell(2, 19).Value = "X&Y";
        });
        Assert.Contains("SAS_Insert-invoice_" + Month.ToString("yyyy-MM-dd"), name);
        Assert.StartsWith("Error มีจำนวน 1 รายการ", b.Alerts().Single());
        Assert.Equal("X&Y", Invoice("K16-21"));
        Assert.Equal("X&Y", PlanInvoice("K16-21"));
        Assert.Equal(DBNull.Value, Invoice("K16-22"));
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));

        // Only K16-22 is left, in row 2.
        Roundtrip(b, "btnDL", ws => ws.Cell(2, 19).Value = "INV-22");
        Assert.Equal("INV-22", PlanInvoice("K16-22"));
        Assert.Equal("พบ 0 ข้อมูล", b.Text("lblResultSearch"));
        // K16-23 belongs to item 00020, so the item 00010 upload leaves it alone.
        Assert.Equal(DBNull.Value, Invoice("K16-23"));
    }

    [Fact]
    public void AfterAnItemPageTheNextSaOpenedFromTheMenuIsShown()
    {
        Line("0000160004", "5516000031", "00010", "1", "K16-31", "1.000");
        Line("0000160004", "5516000032", "00010", "2", "K16-32", "2.000");
        var b = Searched("0000160004");
        b.Get("plan_invoice_item.aspx?DC=5516000031");
        // "DC=10" without leading zeros still opens item 00010's one line.
        b.Get("plan_invoice.aspx?DC=10");
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));

        // back from the lines page keeps the SA
        b.Get("plan_invoice_item.aspx");
        // Without a DC the item page shows the SA opened last.
        Assert.Equal("5516000031", b.Text("lblSANo"));

        b.Get("plan_invoice.aspx?DC=10");
        b.Get("plan_invoice_home.aspx");
        b.Post("btnSearch", new() { ["txtSearchDate"] = Day(Month), ["txtSearchDateLast"] = Day(Month.AddDays(27)) });
        // After a new search, the SA opened from the list is shown, not the one remembered from
        // before.
        b.Get("plan_invoice_item.aspx?DC=5516000032");
        Assert.Equal("5516000032", b.Text("lblSANo"));
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
    }
}
