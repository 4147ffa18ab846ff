/*
 * Drives the planner's SA item page through a browser session and checks its item listings, its
 * vendor mail and its two workbook downloads. Each test seeds forecast lines with Line, opens the
 * page with ItemPage, and then posts one of the page's buttons. ItemPage logs in, searches the
 * vendor over the current month and follows the SA link. Workbook bytes come either from a
 * download body or from the attachment found by Mail. Sheet opens them, and the tests read them by
 * cell address or through Day, which maps a day of the plan month to its column. When a test
 * reuses one browser, it relies on the page keeping the chosen SA and event between requests.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The planner's item page plan_upload_item and its Format A-02 workbooks.</summary>
[Collection("site")]
public class PlanUploadItemTests
{
    /// <summary>
    /// First day of the current month. Lines are dated as offsets from it so they fall inside or
    /// just past the one-month search window. For example, AddDays(11) is day 12 of this month and
    /// AddMonths(1).AddDays(1) is day 2 of the next.
    /// </summary>
    static readonly DateTime Month = new(DateTime.Now.Year, DateTime.Now.Month, 1);

    /// <summary>A forecast line (F1) of the planner's MRP controller in plant 1001.</summary>
    static void Line(string mrp, string vender, string sa, string item, string mat, DateTime date, int qty,
                     string code = "", string resched = "", int? released = null) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SANo, Item, Sequence, Vender, Company, Plant, MRPControl, MatNo, ArticleMat, " +
                        "Description, Date, Qty, Unit, ReschedDate, ExmStr, StatusAck, F1Upload, WorkOn) " +
                        "VALUES (@p0, @p1, '1', @p2, 'ACME Co', '1001', @p3, @p4, 'ART', 'Part', @p5, @p6, 'PC', @p7, @p8, 'F1', @p9, 1)",
                sa, item, vender, mrp, mat, date.ToString("yyyy-MM-dd"), qty, resched, code, released);

    /// <summary>Logs in as the planner of MRP controller mrp in plant 1001, searches the vendor for the
    /// current month on plan_upload_home and opens the SA.</summary>
    static Browser ItemPage(string mrp, string vender, string sa, string ev = "MP Forecast", Browser b = null)
    {
        // Logging in is skipped when a browser is passed in, so a test can switch event or SA
        // within one session. The login name joins the MRP controller and the plant with an
        // underscore.
        b ??= Seed.LoggedIn(mrp + "_1001", "3", "1001");
        b.Get("plan_upload_home.aspx");
        // The window runs from the month's first day to its last: Month.AddMonths(1).AddDays(-1)
        // gives the final day whatever the month's length. Dates are sent in day-month-year form.
        b.Post("btnSearch", new() { ["txtVender"] = vender, ["ddlF"] = ev, ["txtSearchDate"] = Month.ToString("dd-MM-yyyy"),
                                    ["txtSearchDateLast"] = Month.AddMonths(1).AddDays(-1).ToString("dd-MM-yyyy") });
        // Fails early if the search did not list the SA, before the item page is opened directly
        // by its DC query value.
        Assert.Contains("plan_upload_item.aspx?DC=" + sa, b.Html);
        b.Get("plan_upload_item.aspx?DC=" + sa);
        return b;
    }

    static IXLWorksheet Sheet(byte[] xlsx) => new XLWorkbook(new MemoryStream(xlsx)).Worksheet("Plan");

    /// <summary>
    /// Day d sits in column 7 + d, so day 12 is column 19 and day 31 is column 38 (AL), just before
    /// the total columns AM to AP.
    /// </summary>
    static string Day(IXLWorksheet s, int row, int day) => s.Cell(row, 7 + day).GetString();   // day 1 in H

    [Fact]
    public void ItemPageListsTheSAsItemsForTheEvent()
    {
        Line("Q81", "0000081001", "5581000001", "00010", "MAT-81A", Month.AddDays(11), 5);
        // The second item gets an F1Upload value, which decides whether the Release event lists
        // it.
        Line("Q81", "0000081001", "5581000001", "00020", "MAT-81B", Month.AddDays(19), 4, released: 1);
        var b = ItemPage("Q81", "0000081001", "5581000001");
        Assert.Equal("5581000001", b.Text("lblSANo"));
        Assert.Equal("0000081001", b.Text("lblVender"));
        Assert.Equal("ACME Co", b.Text("lblCompany"));
        Assert.Equal("MP Forecast", b.Text("lblEvent"));
        Assert.Contains("plan_upload_seq.aspx?DC=00010", b.Html);
        Assert.Contains("plan_upload_seq.aspx?DC=00020", b.Html);
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));

        // Release lists only the lines not yet released.
        ItemPage("Q81", "0000081001", "5581000001", "Release", b);
        Assert.Equal("Release", b.Text("lblEvent"));
        Assert.Contains("plan_upload_seq.aspx?DC=00010", b.Html);
        // Only item 00020 carries a released value, so the Release listing leaves it out while the
        // forecast listing above showed both.
        Assert.DoesNotContain("plan_upload_seq.aspx?DC=00020", b.Html);

        // An item's lines, then the Back link (no DC) returns to the same SA.
        b.Get("plan_upload_seq.aspx?DC=00010");
        Assert.Contains("plan_upload_item.aspx", b.Html);
        // No DC in the query: the page falls back to the SA opened last in this session, so the
        // same SA and its item link come back.
        b.Get("plan_upload_item.aspx");
        Assert.Equal("5581000001", b.Text("lblSANo"));
        Assert.Contains("plan_upload_seq.aspx?DC=00010", b.Html);

        // An SA with no items for the search.
        b.Get("plan_upload_item.aspx?DC=5581999999");
        Assert.Equal("พบ 0 ข้อมูล", b.Text("lblResultSearch"));
        Assert.DoesNotContain("plan_upload_seq.aspx", b.Html);
    }

    /// <summary>The xlsx attached to the mail whose subject names the SA.</summary>
    static (string mail, byte[] xlsx) Mail(string sa)
    {
        // Every saved .eml in the run's mail folder is read, and exactly one must name this SA in
        // its subject, since Single throws on none or several. That is why the test below reads
        // the attachment before sending a second time.
        var mail = Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail"), "*.eml").Select(File.ReadAllText)
                            .Single(m => m.Contains("Subject: Northwind Plan Forecast " + sa));
        // Matches the xlsx part: the filename header line, any further header lines, a blank line,
        // then the base64 body. Group 1 stops at the first character that is neither base64 nor a
        // line break, such as the next boundary's dashes.
        var part = Regex.Match(mail, "filename=\"?[^\"\\r\\n]+\\.xlsx\"?\\r?\\n(?:[^\\r\\n]+\\r?\\n)*\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
        // Wrapped base64 lines are joined by removing CR and LF before decoding.
        return (mail, Convert.FromBase64String(part.Groups[1].Value.Replace("\r", "").Replace("\n", "")));
    }

    [Fact]
    public void SendFormatA02MailsThePlanToEveryVendorAddress()
    {
        Seed.User("Q82P1001", "x", "3", "1001", email: "mrp82@company.example");
        Db.Exec(Db.Edi, "INSERT INTO tb_user_vender (mail, vendor_sap) VALUES ('a82@vendor.example', '0000082001'), ('b82@vendor.example', '0000082001')");
        Db.Exec(Db.Vender, "INSERT INTO tb_vender (VID2, VCTel1) VALUES ('82001', '02-555-0182')");
        // Two day-12 lines (5 and 3) must add up to 8 in one cell. The day-2 line of the next
        // month (7) must count only in the next month's total.
        Line("Q82", "0000082001", "5582000001", "00010", "MAT-82", Month.AddDays(11), 5);
        Line("Q82", "0000082001", "5582000001", "00010", "MAT-82", Month.AddDays(11), 3);
        Line("Q82", "0000082001", "5582000001", "00010", "MAT-82", Month.AddMonths(1).AddDays(1), 7);
        var b = ItemPage("Q82", "0000082001", "5582000001");

        b.Post("btnMailA2");
        Assert.Equal("ส่ง Plan Forecast Format#A-02 Rev.0  a82@vendor.example  b82@vendor.example   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย", b.Alerts().Single());
        var log = Db.Rows(Db.Edi, "SELECT dateFrm, dateTo, mrp_user, eventF FROM tb_mrp_sendmail_vender WHERE sa_no = '5582000001'").Single();
        // Both date fields hold the plan month as a two-digit month. The planner is logged as
        // controller, a colon, then P and the plant.
        Assert.Equal(new object[] { Month.ToString("MM"), Month.ToString("MM"), "Q82:P1001", "F1" }, log);
        var (mail, xlsx) = Mail("5582000001");
        Assert.Contains("a82@vendor.example", mail);
        Assert.Contains("b82@vendor.example", mail);
        var s = Sheet(xlsx);
        Assert.Equal("MAT-82:1001", s.Cell("C11").GetString());
        Assert.Equal("8", Day(s, 11, 12));
        // AM11 is the month total (5 + 3 = 8) and AN11 the next month's total (7). AN111 and AO7
        // are fixed cells that must hold 7 and 0.
        Assert.Equal(new[] { "8", "7", "7", "0" }, new[] { "AM11", "AN11", "AN111", "AO7" }.Select(c => s.Cell(c).GetString()));
        Assert.Equal("0000082001:ACME Co", s.Cell("Y2").GetString());
        // The phone comes from the vendor record keyed by the number without leading zeros; AM4
        // shows the planner's own address.
        Assert.Equal("02-555-0182", s.Cell("Y3").GetString());
        Assert.Equal("mrp82@company.example", s.Cell("AM4").GetString());

        b.Post("btnMailA2");
        // A second send of the same SA raises the revision from Rev.0 to Rev.1.
        Assert.StartsWith("ส่ง Plan Forecast Format#A-02 Rev.1", b.Alerts().Single());

        // A vendor with no address in tb_user_vender: no mail, no log row.
        Line("Q82", "0000082002", "5582000002", "00010", "MAT-82", Month.AddDays(11), 5);
        ItemPage("Q82", "0000082002", "5582000002", b: b).Post("btnMailA2");
        Assert.Equal("ไม่สามารถส่งเมลล์ถึงผู้ขาย เนื่องจากไม่มีอีเมลล์แอดเดรสในฐานข้อมูล", b.Alerts().Single());
        // COUNT(*) arrives as a provider integer type, so it is converted to long before
        // comparing.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_mrp_sendmail_vender WHERE sa_no = '5582000002'")));
    }

    [Fact]
    public void DownloadThePlanWithAndWithoutColours()
    {
        // The coloured download used to keep only the last of a day's lines, leave lines without an
        // exception code out of the totals and write 0 over day 12 for the next month's day-12 line.
        Line("Q83", "0000083001", "5583000001", "00010", "MAT-83A", Month.AddDays(11), 5);
        // A second day-12 line: the day cell must show 5 + 3 = 8, not the last line alone.
        Line("Q83", "0000083001", "5583000001", "00010", "MAT-83A", Month.AddDays(11), 3);
        Line("Q83", "0000083001", "5583000001", "00010", "MAT-83A", Month.AddDays(19), 4, "U1");
        // Day 12 of the next month must count only in AN11 and leave the plan month's day-12 cell
        // at 8.
        Line("Q83", "0000083001", "5583000001", "00010", "MAT-83A", Month.AddMonths(1).AddDays(11), 7);
        Line("Q83", "0000083001", "5583000001", "00020", "MAT-83B", Month.AddDays(4), 10, "U3");
        var b = ItemPage("Q83", "0000083001", "5583000001");

        b.Post("btnLoadA1");
        Assert.Equal("application/ms-excel", b.ContentType);
        Assert.Contains("Northwind_Plan_Forecast_5583000001_", b.Disposition);
        var coloured = Sheet(b.Body);
        // The download replaced the page in the browser, so the item page is fetched again before
        // the second button is posted.
        b.Get("plan_upload_item.aspx?DC=5583000001");
        b.Post("btnLoadA2");
        Assert.Contains("Example_Plan_Forecast_5583000001_", b.Disposition);
        var plain = Sheet(b.Body);

        // All 31 day cells plus the four total columns of a row, so the two sheets can be compared
        // cell for cell.
        static string[] Numbers(IXLWorksheet s, int row) =>
            Enumerable.Range(1, 31).Select(d => Day(s, row, d)).Concat(new[] { "AM", "AN", "AO", "AP" }.Select(c => s.Cell(c + row).GetString())).ToArray();
        Assert.Equal(("MAT-83A:1001", "MAT-83B:1001"), (coloured.Cell("C11").GetString(), coloured.Cell("C12").GetString()));
        // AM11 is 5 + 3 + 4 = 12: every plan-month line counts, with or without an exception code.
        Assert.Equal(("8", "4", "12", "7"), (Day(plain, 11, 12), Day(plain, 11, 20), plain.Cell("AM11").GetString(), plain.Cell("AN11").GetString()));
        Assert.Equal(Numbers(plain, 11), Numbers(coloured, 11));
        Assert.Equal(("10", "10"), (Day(plain, 12, 5), Day(coloured, 12, 5)));
        // U1 fills the day-20 cell yellow and U3 fills row 12's day 5 red, while uncoded or plain
        // cells stay unfilled.
        Assert.Equal(Color.Yellow.ToArgb(), coloured.Cell(11, 7 + 20).Style.Fill.BackgroundColor.Color.ToArgb());
        Assert.Equal(Color.Red.ToArgb(), coloured.Cell(12, 7 + 5).Style.Fill.BackgroundColor.Color.ToArgb());
        Assert.Equal(XLFillPatternValues.None, coloured.Cell(11, 7 + 12).Style.Fill.PatternType);
        Assert.Equal(XLFillPatternValues.None, plain.Cell(11, 7 + 20).Style.Fill.PatternType);
    }

    [Fact]
    public void ColouredDownloadTakesLinesOfLaterMonthsWithoutRescheduleDate()
    {
        // S8: the reschedule date of a line outside the plan month was cut before it was checked.
        Line("Q84", "0000084001", "5584000001", "00010", "MAT-84", Month.AddDays(11), 5, "U1");
        // A later-month line with code U2 and an empty reschedule date must still reach AN11, the
        // next-month total, as 6.
        Line("Q84", "0000084001", "5584000001", "00010", "MAT-84", Month.AddMonths(1).AddDays(4), 6, "U2");
        var b = ItemPage("Q84", "0000084001", "5584000001");
        b.Post("btnLoadA1");
        Assert.Equal("application/ms-excel", b.ContentType);
        Assert.Equal("6", Sheet(b.Body).Cell("AN11").GetString());
    }
}
