/*
 * Exercises the manager's approval pages end to end through a logged-in browser against seeded
 * tb_planing_plan rows. PlanLine and SapConnection seed the database, Search logs a new level-1
 * user in at plant 1001 and posts the home search, and the tests then follow the page links from
 * SA to item to schedule lines. SAP responses are faked by writing canned JSON files and checked
 * by reading calls.log, and mail by reading .eml files, both under SiteFixture.RunDir. Rows turns
 * a table of the returned HTML into cell text, so assertions index columns by position.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>Manager (level 1): plan_approve_home, plan_approve_item, plan_approve_seq, plan_revise_mgr.</summary>
[Collection("site")]
public class ManagerApproveTests
{
    /// <summary>A forecast line of plant 1001 released by MP (F1Upload = 1) and waiting for the manager.</summary>
    public static void PlanLine(string vender, string sa, string item, string date, decimal qty, decimal? price,
                                int f0 = 0, int ckd = 0, int workOn = 1, string workDate = "2030-01-01", string statusAck = null) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SAKey,SANo,Item,Sequence,Vender,Company,Plant,Location,MRPControl,MRPName,MatNo,ArticleMat," +
                        "Description,Date,Qty,Unit,Price,StatusAck,StatusModify,F0,CKD,F1Upload,WorkOn,WorkDate) VALUES " +
                        "(@p0,@p1,@p2,'1',@p3,'Company ' + @p3,'1001','L001','A01','Planner','MAT' + @p2,'ART','Part',@p4,@p5,'PC',@p6,@p7,1,@p8,@p9,1,@p10,@p11)",
                sa + item, sa, item, vender, date, qty, price, statusAck ?? date[2..4] + date[5..7] + "$" + date[2..4] + date[5..7] + "$F1",
                f0, ckd, workOn, workDate);

    /// <summary>The SAP logon row Function.SAPConnect reads (shared by every test that calls SAP).</summary>
    public static void SapConnection()
    {
        // Inserts the logon row only when indexes 1 is missing, so any number of tests can call
        // this without duplicating it.
        if (Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_connect_sap WHERE indexes = 1")) == 0)
            Db.Exec(Db.Edi, "INSERT INTO tb_connect_sap VALUES (1,'SAP','PRD','sap.example','900','rfc','pw','EN','5','10')");
    }

    public static Browser Search(string user, string vender, string from, string to, string mode = "Approve")
    {
        // Each call creates a new user, so every test needs a user name of its own.
        var browser = Seed.LoggedIn(user, "1", "1001");
        browser.Get("plan_approve_home.aspx");
        // Dates are posted as dd-MM-yyyy; mode fills ddlF and selects which event the search
        // reads.
        browser.Post("btnSearch", new() { ["txtVender"] = vender, ["ddlF"] = mode, ["txtSearchDate"] = from, ["txtSearchDateLast"] = to });
        return browser;
    }

    /// <summary>
    /// Non-greedy Singleline matching ends each row at its first closing tr tag; cells have inner
    /// tags stripped and are trimmed, so links and labels come back as their text.
    /// </summary>
    static List<string[]> Rows(Browser browser, string cls) =>
        Regex.Matches(browser.Html, "<tr class=\"" + cls + "\".*?</tr>", RegexOptions.Singleline)
             .Select(r => Regex.Matches(r.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline)
                               .Select(c => Regex.Replace(c.Groups[1].Value, "<[^>]+>", "").Trim()).ToArray()).ToList();

    /// <summary>
    /// Returns an empty string before any SAP call is logged, so DoesNotContain checks hold on a
    /// fresh run.
    /// </summary>
    static string SapCalls() => File.Exists(Path.Combine(SiteFixture.RunDir, "sap", "calls.log"))
        ? File.ReadAllText(Path.Combine(SiteFixture.RunDir, "sap", "calls.log")) : "";

    /// <summary>
    /// Returns the first mail whose body holds "SA No:" plus the SA, or null when none was written.
    /// </summary>
    static string Mail(string sa) => Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail"), "*.eml")
        .Select(File.ReadAllText).FirstOrDefault(m => m.Contains("SA No:" + sa));

    /// <summary>The StatusAck an approval writes today for a plan whose two month blocks are equal.</summary>
    static string ApprovedStatus(string marker)
    {
        // Built from the clock when the assertion runs, not from the plan's date, so it matches
        // only while the approval and the check fall in the same month.
        var now = DateTime.Now;
        return now.ToString("yyMM") + "$" + now.ToString("yyMM") + "$" + marker;
    }

    [Fact]
    public void SearchListsOneRowPerSaWithQuantityAndValue()
    {
        // Four lines for three SAs; SA 5581000003 is dated in May and falls outside the April
        // search, which leaves 2 groups.
        PlanLine("0000081001", "5581000001", "00010", "2030-04-10", 40, null);
        PlanLine("0000081001", "5581000001", "00020", "2030-04-12", 10, 2.5m);
        PlanLine("0000081001", "5581000002", "00010", "2030-04-15", 1200, 3m);
        PlanLine("0000081001", "5581000003", "00010", "2030-05-15", 5, 3m);
        var browser = Search("MGR1001s", "81001", "01-04-2030", "30-04-2030");
        var rows = Rows(browser, "sa");
        Assert.Equal("พบ 2 ข้อมูล", browser.Text("lblResultSearch"));
        // A group with an unpriced row shows "Unknown" even when a priced row comes after it.
        Assert.Equal(["5581000001", "0000081001", "Company 0000081001", "50", "Unknown"], rows[0][..5]);
        Assert.Equal(["5581000002", "0000081001", "Company 0000081001", "1,200", "3,600"], rows[1][..5]);
        Assert.Contains("plan_approve_item.aspx?DC=5581000001", browser.Html);
        Assert.Contains("btnApproveAll", browser.Html);

        // A start date of 05-04 does not begin a month, so the Approve search answers with an
        // alert and lists nothing.
        browser.Post("btnSearch", new() { ["txtVender"] = "81001", ["txtSearchDate"] = "05-04-2030", ["txtSearchDateLast"] = "30-04-2030" });
        Assert.Contains("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", browser.Alerts());
        Assert.Empty(Rows(browser, "sa"));
        // A start date after the end date draws the other alert.
        browser.Post("btnSearch", new() { ["txtVender"] = "81001", ["txtSearchDate"] = "01-05-2030", ["txtSearchDateLast"] = "30-04-2030" });
        Assert.Contains("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", browser.Alerts());
        // MP Firm reads tb_planing_status and needs no whole month; nothing firm here.
        browser.Post("btnSearch", new() { ["txtVender"] = "81001", ["ddlF"] = "MP Firm", ["txtSearchDate"] = "05-04-2030", ["txtSearchDateLast"] = "30-04-2030" });
        Assert.Equal("พบ 0 ข้อมูล", browser.Text("lblResultSearch"));
    }

    [Fact]
    public void ApproveAllSendsNormalLinesToSapAndMailsTheBuyersForF0AndCkd()
    {
        SapConnection();
        // A level-2 user at plant 1001; its address is the one expected in the F0 and CKD mails
        // below.
        Seed.User("PCB_1001m", "secret1234", "2", "1001");
        PlanLine("0000081002", "5581000011", "00010", "2030-06-10", 40, 2m);
        PlanLine("0000081002", "5581000012", "00010", "2030-06-11", 10, 2m, f0: 1);
        PlanLine("0000081002", "5581000013", "00010", "2030-06-12", 10, 2m, ckd: 1);
        // Same SA as the first line but FCMP, so approval must leave it alone; the grid still
        // shows 3 SAs.
        PlanLine("0000081002", "5581000011", "00010", "2030-06-20", 10, 2m, statusAck: "3006$3006$FCMP");   // cancelled by MP_Cancel
        var browser = Search("MGR1001a", "81002", "01-06-2030", "30-06-2030");
        Assert.Equal(3, Rows(browser, "sa").Count);
        // slip: a refusal was saved as an approval
        BuyerTests.SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"SA 5581000011 is locked\"}");
        // The first approve gets a refusal from SAP: the call is made, but F2Upload stays NULL and
        // StatusAck keeps its seeded value, built from 2030-06-10 as "3006$3006$F1".
        browser.Post("btnApproveAll");
        Assert.Contains("SA_NO=5581000011", SapCalls());
        // The cast through as string turns a NULL column into null.
        Assert.Equal([null, "3006$3006$F1"], Db.Rows(Db.Edi, "SELECT F2Upload, StatusAck FROM tb_planing_plan WHERE SANo = '5581000011'")[0].Select(v => v as string));
        Assert.Equal("5581000011", Assert.Single(Rows(browser, "sa"))[0]);

        BuyerTests.SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"Update Acknowledge Complete\"}");
        browser.Post("btnApproveAll");

        // On success the SAP call carries the F1*W status, VERSION=1 and the month and year of the
        // plan date, while the row stores F1* with Version 1 and F2Upload 1.
        Assert.Contains("ZMMI009_8 INSERT_OR_UPDATE=U SA_NO=5581000011 SA_ITEM=00010 STATUS=" + ApprovedStatus("F1*W") + " VERSION=1 MONTH=06 YEAR=2030", SapCalls());
        Assert.Equal(["1", "1", ApprovedStatus("F1*")],
            Db.Rows(Db.Edi, "SELECT Version, F2Upload, StatusAck FROM tb_planing_plan WHERE SANo = '5581000011'")[0].Select(Convert.ToString));
        Assert.Equal("3006$3006$FCMP", Db.Scalar(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE SANo = '5581000011' AND Date = '2030-06-20'"));
        // F0 and CKD lines are never sent to SAP; their F0Upload or CKDUpload flag is set and the
        // buyers are mailed instead.
        Assert.DoesNotContain("SA_NO=5581000012", SapCalls());
        Assert.DoesNotContain("SA_NO=5581000013", SapCalls());
        Assert.Equal(1, Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT F0Upload FROM tb_planing_plan WHERE SANo = '5581000012'")));
        Assert.Equal(1, Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT CKDUpload FROM tb_planing_plan WHERE SANo = '5581000013'")));
        foreach (var sa in new[] { "5581000012", "5581000013" })
        {
            Assert.Contains("PCB_1001m@company.example", Mail(sa));
            // The mail links the buyer's login with DC = vendor_plant_from_to, the dates written
            // as ddMMyyyy.
            Assert.Contains("page_login_pc.aspx?DC=0000081002_1001_01062030_30062030", Mail(sa));
            // The mail column holds addresses separated by spaces; the buyer's must be among them.
            Assert.Equal("PCB_1001m@company.example", Db.Rows(Db.Edi, "SELECT mail FROM tb_mrp_sendmail_pc WHERE sa_no = @p0", sa)
                .Select(r => r[0].ToString()).Single().Split(' ', StringSplitOptions.RemoveEmptyEntries).First(m => m.StartsWith("PCB_1001m")));
        }
        Assert.Equal("พบ 0 ข้อมูล", browser.Text("lblResultSearch"));

        // Nothing pending any more when the button is pressed: refused, back to the login.
        PlanLine("0000081002", "5581000014", "00010", "2030-06-13", 10, 2m);
        browser.Post("btnSearch", new() { ["txtVender"] = "81002", ["txtSearchDate"] = "01-06-2030", ["txtSearchDateLast"] = "30-06-2030" });
        // Marks the line uploaded behind the open page, so pressing approve finds nothing pending;
        // the site then redirects to Default.aspx and makes no SAP call.
        Db.Exec(Db.Edi, "UPDATE tb_planing_plan SET F2Upload = 1 WHERE SANo = '5581000014'");
        browser.Post("btnApproveAll");
        Assert.EndsWith("Default.aspx", browser.Url);
        Assert.DoesNotContain("SA_NO=5581000014", SapCalls());
    }

    /// <summary>Home → SA → item, as the links lead.</summary>
    static Browser OpenItem(string user, string vender, string sa)
    {
        // Searches the whole of July, so only July lines are reachable.
        var browser = Search(user, vender, "01-07-2030", "31-07-2030");
        browser.Get("plan_approve_item.aspx?DC=" + sa);
        // Follows the first schedule-line link on the item page; \d+ matches only a numeric DC.
        browser.Get(Regex.Match(browser.Html, "plan_approve_seq.aspx\\?DC=\\d+").Value);
        return browser;
    }

    [Fact]
    public void OpenAnSaAndAnItemThenApproveIt()
    {
        SapConnection();
        PlanLine("0000081003", "5581000021", "00010", "2030-07-10", 40, 2m);
        PlanLine("0000081003", "5581000021", "00010", "2030-07-20", 60, 2m);
        PlanLine("0000081003", "5581000021", "00020", "2030-07-10", 5, null);
        // FCMP line dated between the two open lines; it is left out of the item total and the
        // line list.
        PlanLine("0000081003", "5581000021", "00010", "2030-07-15", 10, 2m, statusAck: "3007$3007$FCMP");   // cancelled by MP_Cancel
        var browser = Search("MGR1001i", "81003", "01-07-2030", "31-07-2030");
        browser.Get("plan_approve_item.aspx?DC=5581000021");
        Assert.Equal("5581000021", browser.Text("lblSANo"));
        Assert.Equal("0000081003", browser.Text("lblVender"));
        var items = Rows(browser, "item");
        // Item 00010 totals 40 + 60 = 100 pieces (the cancelled 10 is excluded), worth 100 × 2 =
        // 200; item 00020 has no price and shows "Unknown".
        Assert.Equal(["00010", "ART", "MAT00010", "Part", "100", "PC", "200"], items[0][..7]);
        Assert.Equal(["00020", "5", "Unknown"], [items[1][0], items[1][4], items[1][6]]);

        browser.Get("plan_approve_seq.aspx?DC=10");
        Assert.Equal("00010", browser.Text("lblItem"));
        // Column 8 is the date as dd-MM-yyyy; only the two open lines are listed.
        Assert.Equal(["10-07-2030", "20-07-2030"], Rows(browser, "line").Select(r => r[8]));
        Assert.Contains("btnApproveAll", browser.Html);
        BuyerTests.SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"SA 5581000021 is locked\"}");
        // A refusal from SAP keeps both lines listed and sets no F2Upload.
        browser.Post("btnApproveAll");
        Assert.Equal(["10-07-2030", "20-07-2030"], Rows(browser, "line").Select(r => r[8]));
        Assert.Empty(Db.Rows(Db.Edi, "SELECT 1 FROM tb_planing_plan WHERE SANo = '5581000021' AND F2Upload = 1"));

        BuyerTests.SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"Update Acknowledge Complete\"}");
        browser.Post("btnApproveAll");
        Assert.Contains("ZMMI009_8 INSERT_OR_UPDATE=U SA_NO=5581000021 SA_ITEM=00010 STATUS=" + ApprovedStatus("F1*W") + " VERSION=1 MONTH=07 YEAR=2030", SapCalls());
        // Ordered by date, so the FCMP line on the 15th sits between the two approved lines and
        // keeps its status.
        Assert.Equal([ApprovedStatus("F1*"), "3007$3007$FCMP", ApprovedStatus("F1*")],
            Db.Rows(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE SANo = '5581000021' AND Item = '00010' ORDER BY Date").Select(r => r[0].ToString()));
        Assert.Empty(Rows(browser, "line"));
        // Approving item 00010's schedule sends nothing for item 00020.
        Assert.DoesNotContain("SA_ITEM=00020", SapCalls());
    }

    [Fact]
    public void VenderFirmLinesShowALineCancelledBeforeTheVendorConfirmed()
    {
        // MP_Cancel made the MP Firm line FCMP before the vendor confirmed it: no vendor date, time or quantity
        BuyerTests.Firm("5581000051", "00010", "0000081006", "2030-07-07", "10:00:00", "FCMP", venderDate: "", venderTime: "", venderQty: "");
        var browser = Search("MGR1001v", "81006", "01-07-2030", "31-07-2030", "Vender Firm");
        browser.Get("plan_approve_item.aspx?DC=5581000051");
        browser.Get("plan_approve_seq.aspx?DC=10");
        // The page must stay on the schedule URL and still list the line, its date shown as
        // dd-MM-yyyy.
        Assert.EndsWith("plan_approve_seq.aspx?DC=10", browser.Url);   // the empty vendor date was cut and sent the manager to the login
        Assert.Contains("07-07-2030", Assert.Single(Rows(browser, "line")));
    }

    [Fact]
    public void ExportAnItemsLinesToExcel()
    {
        PlanLine("0000081004", "5581000031", "00010", "2030-07-11", 40, 2.5m);
        var browser = OpenItem("MGR1001x", "81004", "5581000031");
        browser.Post("btnDLAll");
        // The file name carries SA, item and the searched range as yyyy-MM-dd.
        Assert.Contains("SAS_Plan_Approve_Forecast_5581000031_00010_2030-07-01_to_2030-07-31.xlsx", browser.Disposition);
        using var book = new XLWorkbook(new MemoryStream(browser.Body));
        var sheet = book.Worksheet(1);
        // Columns are found by header name, so the check does not depend on column order.
        var header = sheet.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
        Assert.Equal("5581000031", sheet.Cell(2, header.IndexOf("SANo") + 1).GetString());
        Assert.Equal("2030-07-11", sheet.Cell(2, header.IndexOf("Date") + 1).GetString());
        Assert.Equal(2.5, sheet.Cell(2, header.IndexOf("PriceOfUnit") + 1).GetDouble());
    }

    [Fact]
    public void RevisionHistoryOfALineIncludingOneWithoutPrice()
    {
        // The current line (WorkOn 1, 30 pieces) plus two older revisions with earlier WorkDates,
        // one of them without a price.
        PlanLine("0000081005", "5581000041", "00010", "2030-07-12", 30, 1.5m, workDate: "2030-07-03");
        PlanLine("0000081005", "5581000041", "00010", "2030-07-12", 25, 1.5m, workOn: 0, workDate: "2030-07-02");
        PlanLine("0000081005", "5581000041", "00010", "2030-07-12", 20, null, workOn: 0, workDate: "2030-07-01");
        // Canned ZMMI009_9 answer giving price 3.25 for this SA, item, material and vendor.
        File.WriteAllText(Path.Combine(SiteFixture.RunDir, "sap", "ZMMI009_9.json"),
            "{\"GT_OUTPUT\": [[\"5581000041\", \"00010\", \"MAT00010\", \"0000081005\", \"3.25\"]]}");
        var browser = OpenItem("MGR1001r", "81005", "5581000041");
        browser.Get(Regex.Match(browser.Html, "plan_revise_mgr.aspx\\?DC=\\d+").Value);

        // The revision link carries the indexes of the WorkOn 1 row.
        Assert.EndsWith("plan_revise_mgr.aspx?DC=" + Db.Scalar(Db.Edi, "SELECT indexes FROM tb_planing_plan WHERE SANo = '5581000041' AND WorkOn = 1"), browser.Url);
        Assert.Equal("5581000041", browser.Text("lblSANo"));
        Assert.Equal("00010", browser.Text("lblItem"));
        Assert.Equal("Company 0000081005", browser.Text("lblCompany"));
        var rows = Rows(browser, "rev");
        // Only the two older revisions are listed, oldest WorkDate first, with quantities shown to
        // three decimals.
        Assert.Equal(["20.000", "25.000"], rows.Select(r => r[11]));
        // The unpriced revision shows the 3.25 from SAP; the priced one keeps its own 1.50.
        Assert.Equal(["3.25", "1.50"], rows.Select(r => r[16]));
        // The logged call bounds SA and material to the one line and gives the vendor.
        Assert.Contains("ZMMI009_9 SA_DOC_FROM=5581000041 SA_DOC_TO=5581000041 MATERIAL_FROM=MAT00010 MATERIAL_FROM=MAT00010 VENDOR_FROM=0000081005", SapCalls());
    }
}
