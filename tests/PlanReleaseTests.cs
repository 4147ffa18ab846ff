/*
 * Checks the MRP planner's release pages, from the home search through an SA's items to one item's
 * lines, along with the actions on those lines. PlanLine and FirmLine insert plan and firm rows
 * straight into the database and return each new row's key, taken with MAX. Home and Lines log in
 * as {mrp}_1001 at plant 1001 and walk home → item → lines for March 2031, reusing a browser when
 * one is passed in. Button and FollowScript take the URLs that the rendered buttons and scripts
 * would open. F1Upload, QtyLk, LogRows and Mails read back the database state and the mails
 * written to the run folder. Each test uses its own MRP code and vendor so its rows and mails stay
 * apart.
 */
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The MRP planner releases plans: plan_upload_home → plan_upload_item → plan_upload_seq and the line actions.</summary>
[Collection("site")]
public class PlanReleaseTests
{
    /// <summary>
    /// The range is a whole month; a search starting on 05-03 gets an alert in the home test.
    /// </summary>
    const string From = "01-03-2031", To = "31-03-2031";

    /// <summary>A tb_planing_plan line of MRP controller mrp at plant 1001; returns its indexes.</summary>
    static int PlanLine(string mrp, string vender, string sa, string item, string date = "2031-03-05", string status = "2403$2405$F1", int? f1Upload = null)
    {
        // SAKey is SA + item + date, so each date of an item is its own row. Company is "Company "
        // + vendor, which the item page shows. Qty is always 10, and F1Upload stays NULL unless
        // given.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SAKey,SANo,Item,Sequence,Vender,Company,Plant,Location,MRPControl,MRPName,MatNo,ArticleMat,Description,Date,Qty,Unit,StatusAck,StatusModify,F1Upload,WorkOn) " +
                        "VALUES (@p0,@p1,@p2,'0001',@p3,'Company ' + @p3,'1001','L1',@p4,'Planner','MAT-' + @p2,'ART1','Bolt',@p5,10,'PC',@p6,1,@p7,1)",
                sa + item + date, sa, item, vender, mrp, date, status, f1Upload);
        // MAX(indexes) is the row just inserted, because the "site" collection keeps tests from
        // inserting at the same time.
        return Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT MAX(indexes) FROM tb_planing_plan"));
    }

    /// <summary>A tb_planing_status firm line (Status_ F2 or F2*) of MRP controller mrp at plant 1001; returns its indexes_.</summary>
    static int FirmLine(string mrp, string vender, string sa, string item, string status, bool venderConfirmed = true)
    {
        // @p5 is the status and also ends Status_Ack_. The MRP firm date and time are fixed at
        // 2031-03-10 08:30 with qty 1200. The vendor date, time and qty (2031-03-11, 09:00, 1150)
        // are NULL when the vendor has not confirmed.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SAKey_,SANo_,Item_,Sequence_,VenderID_,Company_,Plant_,Location_,MRP_Control_,MRP_Name_,MatNo_,ArticleMat_,Description_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,Status_,Status_Ack_,Status_Modify_,QtyLk_,WorkOn_) " +
                        "VALUES (@p0,@p1,@p2,'0001',@p3,'Company ' + @p3,'1001','L1',@p4,'Planner','MAT1','ART1','Washer','2031-03-10','08:30:00','1200','PC',@p6,@p7,@p8,@p5,'2403$2405$' + @p5,1,0,1)",
                "K" + sa + item + status, sa, item, vender, mrp, status,
                venderConfirmed ? "2031-03-11" : null, venderConfirmed ? "09:00:00" : null, venderConfirmed ? "1150" : null);
        // Read the same way as in PlanLine, the new row's indexes_ is the largest one.
        return Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT MAX(indexes_) FROM tb_planing_status"));
    }

    /// <summary>Logs in the planner mrp_1001 at plant 1001 and searches the home page.</summary>
    static Browser Home(string mrp, string vender, string ev = "Release", Browser browser = null)
    {
        // When a browser is passed in, its session is reused, so one login serves several
        // searches; the role is "3" and the plant is 1001.
        browser ??= Seed.LoggedIn(mrp + "_1001", "3", "1001");
        browser.Get("plan_upload_home.aspx");
        // The event filter ev goes into ddlF; the default, Release, lists lines that are not yet
        // released.
        browser.Post("btnSearch", new() { ["txtVender"] = vender, ["ddlF"] = ev, ["txtSearchDate"] = From, ["txtSearchDateLast"] = To });
        return browser;
    }

    /// <summary>Home search, then the SA's item page and the item's lines.</summary>
    static Browser Lines(string mrp, string vender, string sa, string item, string ev = "Release", Browser browser = null)
    {
        browser = Home(mrp, vender, ev, browser);
        // The item page takes the SA number; the lines page then takes the item without leading
        // zeros, such as 10 for 00010.
        browser.Get("plan_upload_item.aspx?DC=" + sa);
        browser.Get("plan_upload_seq.aspx?DC=" + item);
        return browser;
    }

    /// <summary>The target of the shown row button with this caption.</summary>
    static string Button(Browser browser, string caption) =>
        Regex.Match(browser.Html, "type='button' value='" + caption + "' onclick=\"[^\"]*window\\.open\\('([^']+)'").Groups[1].Value;

    /// <summary>Follows the page's window.open script, as the browser does.</summary>
    static void FollowScript(Browser browser) => browser.Get(Regex.Match(browser.Html, @"<script>\s*window\.open\('([^']+)'").Groups[1].Value);

    /// <summary>
    /// Returns null when the column holds DBNull, which means the line is not released.
    /// </summary>
    static int? F1Upload(int indexes) => Db.Scalar(Db.Edi, "SELECT F1Upload FROM tb_planing_plan WHERE indexes = @p0", indexes) is object v and not DBNull ? Convert.ToInt32(v) : null;

    static int QtyLk(int indexes) => Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT QtyLk_ FROM tb_planing_status WHERE indexes_ = @p0", indexes));

    /// <summary>
    /// Counts the rows the site logs when it sends a mail for this user; the retry tests compare
    /// this with the mails actually written.
    /// </summary>
    static int LogRows(string user) => Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_planing_logsendmail WHERE id_user = @p0", user));

    /// <summary>The mails (subject and body decoded) that name this vendor.</summary>
    static List<string> Mails(string vender) =>
        Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail"), "*.eml").Select(Decode).Where(m => m.Contains(vender)).ToList();

    static string Decode(string file)
    {
        // Headers and body are split at the first blank line.
        var parts = File.ReadAllText(file).Split("\r\n\r\n", 2);
        // Each Q-encoded word in a header is decoded: =XX becomes that byte, _ becomes a space,
        // and every other character is taken as it is; then the bytes are read as UTF-8. For
        // example, "a_b=41" becomes "a bA".
        var head = Regex.Replace(parts[0], @"=\?utf-8\?Q\?(.*?)\?=", m => Encoding.UTF8.GetString(
            Regex.Matches(m.Groups[1].Value, "=([0-9A-F]{2})|(.)").Select(c => c.Groups[1].Success ? Convert.ToByte(c.Groups[1].Value, 16) : (byte)(c.Value == "_" ? ' ' : c.Value[0])).ToArray()), RegexOptions.IgnoreCase);
        // The body is base64-decoded, with whitespace removed first, when "base64" appears
        // anywhere in the headers.
        var body = head.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(parts[1], @"\s", ""))) : parts[1];
        return head + "\n" + body;
    }

    /// <summary>While this runs, the SMTP stand-in refuses every mail.</summary>
    static void WithMailRefused(Action action)
    {
        // The flag file exists only while the action runs; deleting it in finally keeps later
        // tests' mails flowing even when the action throws.
        var flag = Path.Combine(SiteFixture.RunDir, "smtp", "refuse");
        File.WriteAllText(flag, "");
        try { action(); }
        finally { File.Delete(flag); }
    }

    [Fact]
    public void HomeSearchesTheVendorsSAsAndOpensTheirLines()
    {
        // The Q70 line belongs to another MRP controller, so Q71's search must not list it.
        PlanLine("Q71", "0000071001", "5710000001", "00010");
        PlanLine("Q71", "0000071001", "5710000001", "00020", "2031-03-20");
        PlanLine("Q71", "0000071001", "5710000002", "00010");
        PlanLine("Q70", "0000071001", "5710000003", "00010");   // another MRP controller's SA
        var browser = Seed.LoggedIn("Q71_1001", "3", "1001");
        browser.Get("plan_upload_home.aspx");
        Assert.Equal("Q71", browser.Text("lblMRP"));
        // With the vendor left empty, no search runs.
        browser.Post("btnSearch", new() { ["txtVender"] = "", ["txtSearchDate"] = From, ["txtSearchDateLast"] = To });
        Assert.Contains("กรุณาใส่ข้อมูลที่ต้องการค้นหา", browser.Alerts());
        browser.Post("btnSearch", new() { ["txtVender"] = "71001", ["txtSearchDate"] = "", ["txtSearchDateLast"] = To });
        Assert.Equal(["โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง"], browser.Alerts());   // was HTTP 500
        Assert.DoesNotContain("plan_upload_item.aspx?DC=", browser.Html);
        // An unknown vendor gives an empty result rather than an alert.
        browser.Post("btnSearch", new() { ["txtVender"] = "71999", ["txtSearchDate"] = From, ["txtSearchDateLast"] = To });
        Assert.Equal("พบ 0 ข้อมูล", browser.Text("lblResultSearch"));
        browser.Post("btnSearch", new() { ["txtVender"] = "71001", ["txtSearchDate"] = "05-03-2031", ["txtSearchDateLast"] = To });
        Assert.Contains("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", browser.Alerts());

        // The same session then runs a valid search.
        Home("Q71", "71001", browser: browser);
        Assert.Equal("พบ 2 ข้อมูล", browser.Text("lblResultSearch"));
        foreach (var sa in new[] { "5710000001", "5710000002" })
        {
            Assert.Contains("plan_upload_item.aspx?DC=" + sa, browser.Html);
            Assert.Contains("plan_mrp_label.aspx?DC=" + sa, browser.Html);
        }
        Assert.DoesNotContain("5710000003", browser.Html);
        // SA 5710000001 has two lines of qty 10 each, shown as the total 20.
        Assert.Contains("<td>20</td>", browser.Html);   // the SA's two lines of 10

        browser.Get("plan_upload_item.aspx?DC=5710000001");
        Assert.Equal("Company 0000071001", browser.Text("lblCompany"));
        // DC=10 opens item 00010 of the SA chosen above.
        browser.Get("plan_upload_seq.aspx?DC=10");
        Assert.Equal(("5710000001", "0000071001", "Release", "พบ 1 ข้อมูล"),
                     (browser.Text("lblSANo"), browser.Text("lblVender"), browser.Text("lblEvent"), browser.Text("lblResultSearch")));
    }

    [Fact]
    public void PlantLoginLinkOpensTheHomeSearched()
    {
        PlanLine("Q69", "0000069001", "5690000001", "00010");
        Seed.User("Q69_1001", "secret1234", "3", "1001");
        var browser = new Browser();
        // The link's DC packs vendor_plant_ddMMyyyy_ddMMyyyy; after login, the page opens the home
        // page with those values filled in and the search already run.
        browser.Get("page_login_mp.aspx?DC=0000069001_1001_01032031_31032031");
        browser.Post("btnSubmit", new() { ["txtUser"] = "Q69_1001", ["txtPass"] = "secret1234", ["ddlPlant"] = "1001" });
        FollowScript(browser);
        Assert.EndsWith("plan_upload_home.aspx", browser.Url);
        Assert.Matches("value=\"0000069001\"[^>]*txtVender", browser.Html);
        Assert.Matches("value=\"31-03-2031\"[^>]*txtSearchDateLast", browser.Html);
        Assert.Contains("plan_upload_item.aspx?DC=5690000001", browser.Html);
    }

    [Fact]
    public void LinesOfEachEvent()
    {
        // Only the 05-03 line has F1Upload unset, so the Release event shows one line, while MP
        // Forecast shows both lines.
        PlanLine("Q72", "0000072001", "5720000001", "00010", "2031-03-05");
        PlanLine("Q72", "0000072001", "5720000001", "00010", "2031-03-12", f1Upload: 1);
        FirmLine("Q72", "0000072001", "5720000001", "00010", "F2");
        FirmLine("Q72", "0000072001", "5720000001", "00010", "F2*");

        var browser = Lines("Q72", "72001", "5720000001", "10");
        Assert.Equal("พบ 1 ข้อมูล", browser.Text("lblResultSearch"));
        Assert.Contains("Wait MP Release", browser.Html);
        Assert.Contains("btnUploadAll", browser.Html);

        Lines("Q72", "72001", "5720000001", "10", "MP Forecast", browser);
        Assert.Equal(("MP Forecast", "พบ 2 ข้อมูล"), (browser.Text("lblEvent"), browser.Text("lblResultSearch")));
        Assert.Contains("Wait MNGRMP Approve", browser.Html);
        Assert.DoesNotContain("btnUploadAll", browser.Html);

        // MP Firm shows the F2 line with its MRP firm time, plus a lock button that points at
        // page_qtylock.
        Lines("Q72", "72001", "5720000001", "10", "MP Firm", browser);
        Assert.Equal("พบ 1 ข้อมูล", browser.Text("lblResultSearch"));
        Assert.Contains("Wait Vender Confirm", browser.Html);
        Assert.Contains("<td>08:30:00</td>", browser.Html);
        Assert.StartsWith("page_qtylock.aspx?id=", Button(browser, "LK"));

        // Vender Firm shows the F2* line with the vendor qty 1150 written as 1,150, and no lock
        // button.
        Lines("Q72", "72001", "5720000001", "10", "Vender Firm", browser);
        Assert.Equal("พบ 1 ข้อมูล", browser.Text("lblResultSearch"));
        Assert.Contains("<td>OK</td>", browser.Html);
        Assert.Contains("<td>1,150</td>", browser.Html);
        Assert.Equal("", Button(browser, "LK"));
    }

    [Fact]
    public void ReleaseAllMailsTheManagerAndMarksTheLines()
    {
        // Both dates of item 00010 are released, while item 00020, which is not on the page, keeps
        // F1Upload NULL.
        var a = PlanLine("Q73", "0000073001", "5730000001", "00010", "2031-03-05");
        var b = PlanLine("Q73", "0000073001", "5730000001", "00010", "2031-03-12");
        var other = PlanLine("Q73", "0000073001", "5730000001", "00020");
        var browser = Lines("Q73", "73001", "5730000001", "10");
        browser.Post("btnUploadAll");
        Assert.Equal((1, 1, (int?)null), (F1Upload(a), F1Upload(b), F1Upload(other)));
        Assert.Equal(1, LogRows("Q73_1001"));
        var mail = Assert.Single(Mails("0000073001"));
        Assert.Contains("Subject: โปรดอนุมัติรายการ Q73_1001 Forecast ของ Vender ID:0000073001 Plant:1001 01-03-2031-31-03-2031", mail);
        // The manager's login link carries FA, the planner, the vendor, the plant and the searched
        // range.
        Assert.Contains("pageLogIn_MNGR.aspx?DC=mgrtest_FA_Q73_1001_0000073001_1001_01-03-2031-31-03-2031", mail);
        // Released lines leave the Release list, so the page reloads empty.
        Assert.Equal("พบ 0 ข้อมูล", browser.Text("lblResultSearch"));
    }

    [Fact]
    public void ReleaseAllWithAFailedMailLeavesTheLinesAndMailsOnRetry()
    {
        // While mail is refused, neither the line, the mail folder nor the send log changes.
        var line = PlanLine("Q74", "0000074001", "5740000001", "00010");
        var browser = Lines("Q74", "74001", "5740000001", "10");
        WithMailRefused(() => browser.Post("btnUploadAll"));
        Assert.Null(F1Upload(line));
        Assert.Empty(Mails("0000074001"));
        Assert.Equal(0, LogRows("Q74_1001"));   // slip: the send was logged before the mail
        browser.Get("plan_upload_seq.aspx?DC=10");
        Assert.Contains("ทำรายการไม่สำเร็จ", browser.Alerts());
        // Once mail flows again, a second Release All sends exactly one mail and marks the line.
        browser.Post("btnUploadAll");
        Assert.Single(Mails("0000074001"));      // slip: the retry found the log row and sent nothing
        Assert.Equal(1, F1Upload(line));
    }

    [Fact]
    public void ExportTheLinesToExcel()
    {
        var line = PlanLine("Q75", "0000075001", "5750000001", "00010");
        var browser = Lines("Q75", "75001", "5750000001", "10");
        browser.Post("btnDLAll");
        // The file name carries the SA, the item and the searched range.
        Assert.Contains("SAS_Plan_Release_5750000001_00010_2031-03-01_to_2031-03-31.xlsx", browser.Disposition);
        using var book = new XLWorkbook(new MemoryStream(browser.Body));
        var sheet = book.Worksheet("Sheet1");
        Assert.Equal("FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,Reschedule,RescheduleStatus,Qty,Unit,MRPControl,MRPName",
                     string.Join(",", sheet.Row(1).CellsUsed().Select(c => c.GetString())));
        // The FileNo column holds the line's indexes, and row 3 is empty, so only the one line is
        // exported.
        Assert.Equal(line.ToString(), sheet.Cell(2, 1).GetString());
        Assert.True(sheet.Row(3).IsEmpty());
    }

    [Fact]
    public void LockAndUnlockAFirmLinesQuantity()
    {
        var line = FirmLine("Q76", "0000076001", "5760000001", "00010", "F2");
        var browser = Lines("Q76", "76001", "5760000001", "10", "MP Firm");
        // LK sets QtyLk_ to 1 and returns to the same lines page, where the button becomes Un,
        // which sets it back to 0.
        browser.Get(Button(browser, "LK"));
        Assert.EndsWith("plan_upload_seq.aspx?DC=10", browser.Url);
        Assert.Equal(1, QtyLk(line));
        browser.Get(Button(browser, "Un"));
        Assert.Equal(0, QtyLk(line));
        // A key with no row gets an alert rather than an error page.
        browser.Get("page_qtylock.aspx?id=999999");
        Assert.Contains("ทำรายการไม่สำเร็จ", browser.Alerts());
    }

    [Fact]
    public void CancelPlanAndVendorFirmLines()
    {
        var a = PlanLine("Q77", "0000077001", "5770000001", "00010", "2031-03-05");
        var b = PlanLine("Q77", "0000077001", "5770000001", "00010", "2031-03-12");
        var browser = Lines("Q77", "77001", "5770000001", "10", "MP Forecast");
        // Cancel on one MP Forecast line sets StatusAck to FCMP on both dates of the item.
        browser.Get(Button(browser, "Cancel"));
        Assert.EndsWith("plan_upload_seq.aspx?DC=10", browser.Url);
        Assert.Equal(2, Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_planing_plan WHERE indexes IN (@p0, @p1) AND StatusAck = 'FCMP'", a, b)));

        var firm = FirmLine("Q77", "0000077001", "5770000002", "00010", "F2*");
        var answer = Path.Combine(SiteFixture.RunDir, "sap", "ZMMI009_7.json");
        Lines("Q77", "77001", "5770000002", "10", "Vender Firm", browser);
        try
        {
            // The answer file must hold a row for the vendor firm cancel to go through; it is
            // deleted in finally so later calls see no row.
            File.WriteAllText(answer, "{\"SA_INFORMATION\": [[\"K5770000002\"]]}");
            browser.Get(Button(browser, "Cancel"));
        }
        finally { File.Delete(answer); }
        Assert.EndsWith("plan_upload_seq.aspx?DC=10", browser.Url);
        Assert.Equal("FCMP", Db.Scalar(Db.Edi, "SELECT Status_ FROM tb_planing_status WHERE indexes_ = @p0", firm));
        // The update is logged with status FCMP, quantity 0, and the MRP firm date and time as the
        // F2* delivery date and time.
        Assert.Contains("ZMMI009_7 INSERT_OR_UPDATE=U SA_KEY=K577000000200010F2* STATUS=FCMP VERSION=2 QUANTITY=0 UPDATE_DELIVERY_DATE_4_F2_STAR=2031-03-10 UPDATE_TIME_4_F2_STAR=08:30:00 SCHEDULING_LINE=0001",
                        File.ReadAllLines(Path.Combine(SiteFixture.RunDir, "sap", "calls.log")));
        Assert.Contains("Subject: ยกเลิกรายการ Vender Firm ของ Vender ID:0000077001", Assert.Single(Mails("0000077001")));

        // SAP answers no row: the line stays as it was and the lines show the failure.
        var kept = FirmLine("Q77", "0000077001", "5770000002", "00010", "F2*");
        // Without an answer file, the cancel is started straight from the lines page; the page's
        // script then leads back to the lines with an alert.
        browser.Get("plan_upload_seq.aspx?DC=10");
        browser.Get("MP_Cancel.aspx?id=" + kept);
        FollowScript(browser);
        Assert.Equal("F2*", Db.Scalar(Db.Edi, "SELECT Status_ FROM tb_planing_status WHERE indexes_ = @p0", kept));
        Assert.Contains("ทำรายการไม่สำเร็จ", browser.Alerts());
    }

    [Fact]
    public void VendorFirmLinesShowAFirmLineCancelledBeforeTheVendorConfirmed()
    {
        // The firm line has no vendor date, time or qty, and it is cancelled from MP Firm.
        var line = FirmLine("Q66", "0000066001", "5660000001", "00010", "F2", venderConfirmed: false);
        var browser = Lines("Q66", "66001", "5660000001", "10", "MP Firm");
        browser.Get(Button(browser, "Cancel"));
        Assert.Equal("FCMP", Db.Scalar(Db.Edi, "SELECT Status_ FROM tb_planing_status WHERE indexes_ = @p0", line));
        Lines("Q66", "66001", "5660000001", "10", "Vender Firm", browser);
        // slip: the empty vendor date was cut with Substring and the page sent the planner to the login
        Assert.EndsWith("plan_upload_seq.aspx?DC=10", browser.Url);
        Assert.Equal("พบ 1 ข้อมูล", browser.Text("lblResultSearch"));
        // The cancelled line is the only row and is shown red, with the MRP date 10-03 and no
        // vendor date.
        Assert.Equal(["red"], Regex.Matches(browser.Html, "<tr style='color:(\\w+)'>").Select(m => m.Groups[1].Value));
        Assert.Contains("<td>10-03-2031</td>", browser.Html);
        Assert.DoesNotContain("<td>11-03-2031</td>", browser.Html);
    }

    [Fact]
    public void CancelOfAnUnknownVendorFirmLineReturnsToTheLines()
    {
        FirmLine("Q68", "0000068001", "5680000001", "00010", "F2*");
        var browser = Lines("Q68", "68001", "5680000001", "10", "Vender Firm");
        // An id with no firm line still leads back to the lines page, with an alert.
        browser.Get("MP_Cancel.aspx?id=999999");
        Assert.EndsWith("plan_upload_seq.aspx?DC=10", browser.Url);   // slip: the redirect was caught and went to Default.aspx
        Assert.Contains("ทำรายการไม่สำเร็จ", browser.Alerts());
    }

    [Fact]
    public void ConfirmALineToTheManagerOrReleaseTheWholeSA()
    {
        var line = PlanLine("Q78", "0000078001", "5780000001", "00010");
        var browser = Lines("Q78", "78001", "5780000001", "10", "MP Forecast");
        // The Confirm URL is the line's indexes followed by the plant: indexes 57 gives id=571001.
        Assert.Equal("MP_Confirm.aspx?id=" + line + "1001", Button(browser, "Confirm"));
        Assert.Equal("", Button(browser, "Release SA"));   // FA only
        browser.Get(Button(browser, "Confirm"));
        // Confirm answers with a script that opens the lines page again.
        FollowScript(browser);
        Assert.EndsWith("plan_upload_seq.aspx?DC=10", browser.Url);
        Assert.Equal(1, F1Upload(line));
        Assert.Equal(1, LogRows("Q78_1001"));
        // A single-line confirm mails the manager an F1 link, not FA.
        Assert.Contains("pageLogIn_MNGR.aspx?DC=mgrtest_F1_", Assert.Single(Mails("0000078001")));

        var a = PlanLine("Q78", "0000078001", "5780000002", "00010");
        var b = PlanLine("Q78", "0000078001", "5780000002", "00020");
        Lines("Q78", "78001", "5780000002", "10", "Release", browser);
        // Release SA releases both items of the SA and returns to the home page.
        browser.Get(Button(browser, "Release SA"));
        FollowScript(browser);
        Assert.EndsWith("plan_upload_home.aspx", browser.Url);
        Assert.Equal((1, 1), (F1Upload(a), F1Upload(b)));
        Assert.Single(Mails("0000078001"));   // no mail for the SA release
    }

    [Fact]
    public void ConfirmWithAFailedMailMailsOnRetry()
    {
        var line = PlanLine("Q79", "0000079001", "5790000001", "00010");
        var browser = Lines("Q79", "79001", "5790000001", "10", "MP Forecast");
        var confirm = Button(browser, "Confirm");
        // The Confirm URL is kept so it can be requested again after mail is refused.
        WithMailRefused(() => browser.Get(confirm));
        FollowScript(browser);
        Assert.Contains("ทำรายการไม่สำเร็จ", browser.Alerts());
        Assert.Equal((null, 0), (F1Upload(line), LogRows("Q79_1001")));   // slip: the send was logged before the mail
        // Requesting the same URL again sends one mail and marks the line.
        browser.Get(confirm);
        Assert.Single(Mails("0000079001"));   // slip: the retry found the log row and sent nothing
        Assert.Equal(1, F1Upload(line));
    }

    [Fact]
    public void PlanLinesAreBlackUnlessCancelled()
    {
        PlanLine("Q67", "0000067001", "5670000001", "00010", "2031-03-05");
        // The FCMP status makes the second line the cancelled one, and only that line is shown
        // red.
        PlanLine("Q67", "0000067001", "5670000001", "00010", "2031-03-12", "FCMP");
        var browser = Lines("Q67", "67001", "5670000001", "10", "MP Forecast");
        // slip: Text_Color read the numeric F1Upload for "F1"/"F0", so every plan line was red
        Assert.Equal(new[] { "black", "red" }, Regex.Matches(browser.Html, "<tr style='color:(\\w+)'>").Select(m => m.Groups[1].Value));
    }
}
