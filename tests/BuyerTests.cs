/*
 * Drives the buyer pages through a logged-in Browser against the shared site run. Each test seeds
 * plan or firm rows straight into the EDI database, logs in a level 2 user on plan_buyer_home and
 * searches. It then checks the rendered HTML, the database rows, the calls written to the SAP call
 * log and the saved mail files. SAP answers are set per function by writing a JSON file before the
 * post that makes the call, so a test can set a refusal, post, then set success and post again.
 * The call log and the mail folder grow over the whole run, so tests use their own SA numbers and
 * compare counts or the last entry.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The buyer (level 2) approves plans: plan_buyer_home, plan_buyer_item, plan_buyer_seq, BU_Cancel.</summary>
[Collection("site")]
public class BuyerTests
{
    /// <summary>
    /// Folder under the run directory that holds the per-function answer files and the calls.log
    /// that SapAnswer and SapCalls work on.
    /// </summary>
    static string Sap => Path.Combine(SiteFixture.RunDir, "sap");

    /// <summary>The SAP logon row SAPConnect reads.</summary>
    public static void SapLogon()
    {
        // Inserts the logon row with indexes 1 only when none exists. Any test that needs SAP can
        // call this, and the shared database still keeps a single row.
        if (Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_connect_sap WHERE indexes = 1")) == 0)
            Db.Exec(Db.Edi, "INSERT INTO tb_connect_sap VALUES (1, 'DEV', 'DEV', '127.0.0.1', '900', 'rfc', 'pw', 'EN', '5', '10')");
    }

    /// <summary>
    /// Overwrites the JSON answer file named after the function, so tests set it just before the
    /// post that is meant to receive that answer; the file stays in place until the next overwrite.
    /// </summary>
    public static void SapAnswer(string function, string json) => File.WriteAllText(Path.Combine(Sap, function + ".json"), json);

    /// <summary>
    /// Keeps the log lines that start with the function name and a space and contain "=", the SA
    /// and a space. SA_NO=5572000001 therefore matches, while a longer SA that only begins with
    /// those digits does not. Before any call is logged there is no file and the result is empty.
    /// </summary>
    public static string[] SapCalls(string function, string sa) =>
        File.Exists(Path.Combine(Sap, "calls.log"))
            ? File.ReadAllLines(Path.Combine(Sap, "calls.log")).Where(l => l.StartsWith(function + " ") && l.Contains("=" + sa + " ")).ToArray()
            : [];

    /// <summary>The saved mails whose envelope goes to this address.</summary>
    public static string[] Mails(string to) =>
        Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail"), "*.eml").Select(File.ReadAllText)
                 .Where(m => m.Contains(to, StringComparison.OrdinalIgnoreCase)).ToArray();

    /// <summary>A forecast line waiting for the buyer's approval (CKD, released, not yet F2).</summary>
    static int Plan(string sa, string item, string vender, string date, decimal? price, decimal qty = 10,
                    string status = "3103$3104$F1", string plant = "1001", string mrp = "A71")
    {
        // Every row gets Sequence '1', Location 'L001' and MatNo 'MAT-' plus the item, with fixed
        // upload flags. The default status is the one the buyer search lists as waiting. The mrp
        // argument sets MRPControl, which the approve tests pair with a planner account whose name
        // starts with it.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SANo, Item, Sequence, Vender, Company, Plant, Location, MRPControl, MRPName, MatNo, ArticleMat, " +
                        "Description, Date, Qty, Unit, Price, StatusAck, StatusModify, F0, CKD, F0Upload, CKDUpload, F1Upload, WorkOn) " +
                        "VALUES (@p0, @p1, '1', @p2, 'Acme Parts', @p3, 'L001', @p4, 'Planner', 'MAT-' + @p1, 'ART', 'Bolt', @p5, @p6, 'PC', @p7, @p8, 0, 0, 1, 0, 1, 1, 1)",
                sa, item, vender, plant, mrp, date, qty, price, status);
        // Returns the largest indexes among the SA's rows. Tests use it as the id of the row just
        // inserted, which holds as long as each insert gets a larger indexes.
        return Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT MAX(indexes) FROM tb_planing_plan WHERE SANo = @p0", sa));
    }

    /// <summary>A firm line (F2 or F2*).</summary>
    public static void Firm(string sa, string item, string vender, string date, string time, string status = "F2", decimal price = 2,
                            string qty = "100.000", string plant = "1001", string location = "L001", string mrp = "A71",
                            string venderDate = null, string venderTime = null, string venderQty = null)
    {
        // The vendor date, time and quantity fall back to the MRP ones only when they are null.
        // Passing "" therefore stores them empty. The quantity is passed last as @p13 although its
        // column comes before Price_.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SANo_, Item_, Sequence_, VenderID_, Company_, Plant_, Location_, MRP_Control_, MRP_Name_, MatNo_, " +
                        "ArticleMat_, Description_, MRP_Firm_Date_, MRP_Firm_Time_, MRP_Firm_Qty_, MRP_Firm_Unit_, Vender_Firm_Date_, Vender_Firm_Time_, " +
                        "Vender_Firm_Qty_, Vender_Firm_Unit_, Price_, Status_, Status_Modify_, QtyLk_, F0_, CKD_, F0_Upload_, CKD_Upload_, F1Upload_, F2Upload_, WorkOn_) " +
                        "VALUES (@p0, @p1, '1', @p2, 'Acme Parts', @p3, @p4, @p5, 'Planner', 'MAT-' + @p1, 'ART', 'Bolt', @p6, @p7, @p8, 'PC', @p9, @p10, " +
                        "@p13, 'PC', @p11, @p12, 0, 0, 0, 1, 0, 1, 1, 1, 1)",
                sa, item, vender, plant, location, mrp, date, time, qty, venderDate ?? date, venderTime ?? time, price, status, venderQty ?? qty);
    }

    /// <summary>The decoded Subject header of a saved mail.</summary>
    public static string Subject(string eml)
    {
        // Takes the first Subject header in multiline mode together with its folded continuation
        // lines, the ones starting with a space or tab. With no such header the group is empty and
        // the method returns an empty string.
        var header = Regex.Match(eml, @"^Subject:(.*(?:\r?\n[ \t].*)*)", RegexOptions.Multiline).Groups[1].Value;
        // Drops the whitespace between adjacent encoded words so they decode as one run, then
        // decodes each word. B words are base64 read as UTF-8, whatever charset is named. Q words
        // have = turned into % and _ into a space before URL-decoding. For example,
        // =?utf-8?Q?a_b=3D?= becomes "a b=".
        return Regex.Replace(Regex.Replace(header, @"\?=\s+=\?", "?==?"), @"=\?[^?]+\?([BbQq])\?([^?]*)\?=", m => m.Groups[1].Value.ToUpper() == "B"
            ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[2].Value))
            : System.Net.WebUtility.UrlDecode(m.Groups[2].Value.Replace("=", "%").Replace("_", " "))).Trim();
    }

    /// <summary>The status the approve sends to SAP for a plan whose two months are gap apart: this month, then gap months on.</summary>
    static string Approved(int gap) => $"{DateTime.Now:yyMM}${DateTime.Now.AddMonths(gap):yyMM}$F1*W";

    /// <summary>The texts of the repeater cells with this class, in row order.</summary>
    public static List<string> Cells(string html, string cls) =>
        Regex.Matches(html, "<td class=\"" + cls + "\">(.*?)</td>", RegexOptions.Singleline).Select(m => m.Groups[1].Value.Trim()).ToList();

    /// <summary>
    /// Logs in at level 2 for the given site and opens plan_buyer_home, so the first Search posts
    /// from that page.
    /// </summary>
    static Browser Buyer(string name, string site = "0000")
    {
        var browser = Seed.LoggedIn(name, "2", site);
        browser.Get("plan_buyer_home.aspx");
        return browser;
    }

    /// <summary>
    /// Posts the home page's search button with both dates in dd-MM-yyyy. The vendor box also
    /// accepts the number without its leading zeros, as "71001" finds vendor 0000071001 below.
    /// </summary>
    static void Search(Browser b, string plant, string vender, string filter, string from, string to) =>
        b.Post("btnSearch", new() { ["txtPlant"] = plant, ["txtVender"] = vender, ["ddlF"] = filter, ["txtSearchDate"] = from, ["txtSearchDateLast"] = to });

    [Fact]
    public void SearchByVendorEventAndRange()
    {
        // Only SAs 5571000001 and 5571000002 are waiting lines of vendor 71001 in March.
        // 5571000003 belongs to another vendor and 5571000004 is a firm line, so the Approve
        // search finds two.
        Plan("5571000001", "00010", "0000071001", "2031-03-10", 2.5m);
        Plan("5571000002", "00010", "0000071001", "2031-03-11", null);
        Plan("5571000002", "00020", "0000071001", "2031-03-12", 2m, 5);
        Plan("5571000003", "00010", "0000071002", "2031-03-12", 1m);
        Firm("5571000004", "00010", "0000071001", "2031-03-05", "08:30:00");
        var b = Buyer("pcsearch");

        Search(b, "1001", "71001", "Approve", "01-03-2031", "31-03-2031");
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Contains("plan_buyer_item.aspx?DC=5571000001", b.Html);
        // Quantities are summed per SA: 10 for the first and 10 + 5 = 15 for the second. The first
        // SA's amount is 10 × 2.5 = 25.
        Assert.Equal(["10", "15"], Cells(b.Html, "qty"));
        // a line without a price makes the SA's amount unknown, whatever lines follow it
        Assert.Equal(["25", "Unknown"], Cells(b.Html, "amount"));
        Assert.Contains("btnApproveAll", b.Html);

        // With the vendor box empty, every vendor of the plant is listed, so the other vendor's SA
        // shows up.
        Search(b, "1001", "", "Approve", "01-03-2031", "31-03-2031");
        Assert.Contains("5571000003", b.Html);

        // The MP Firm filter lists only firm lines, here over half a month. It offers the label
        // button per SA and no approve-all button.
        Search(b, "1001", "0000071001", "MP Firm", "01-03-2031", "15-03-2031");
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Contains("type='button' value=\"Shipping/Label\" onclick=\"window.open('plan_pc_label.aspx?DC=5571000004'", b.Html);
        Assert.DoesNotContain("btnApproveAll", b.Html);

        // The range checks refuse three searches: a start after the end, an Approve search from
        // the fifth to the month's end (while MP Firm accepted a half month above), and a search
        // with neither plant nor vendor.
        Search(b, "1001", "", "Approve", "10-03-2031", "01-03-2031");
        Assert.Contains("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", b.Alerts());
        Search(b, "1001", "", "Approve", "05-03-2031", "31-03-2031");
        Assert.Contains("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", b.Alerts());
        Search(b, "", "", "MP Firm", "01-03-2031", "31-03-2031");
        Assert.Contains("กรุณาใส่ข้อมูลที่ต้องการค้นหา", b.Alerts());
    }

    [Fact]
    public void ApproveAllCallsSapUpdatesRowsAndMailsThePlanner()
    {
        // Planner A72 has a mail address, A73 an empty one and A75 no account, so only one SA can
        // be mailed, yet all three must end up approved.
        SapLogon();
        Seed.User("A72P1001", "secret1234", "3", "1001", email: "planner72@company.example");
        Seed.User("A73P1001", "secret1234", "3", "1001", email: "");
        Plan("5572000001", "00010", "0000072001", "2031-03-10", 2m, mrp: "A72");
        Plan("5572000002", "00020", "0000072001", "2031-03-10", 2m, mrp: "A73");
        Plan("5572000003", "00030", "0000072001", "2031-03-10", 2m, mrp: "A75", status: "3103$3103$F1");   // its planner has no account
        Plan("5572000001", "00010", "0000072001", "2031-03-20", 2m, mrp: "A72", status: "3103$3104$FCMG");   // cancelled by BU_Cancel
        var b = Buyer("pcapprove");
        Search(b, "1001", "72001", "Approve", "01-03-2031", "31-03-2031");

        // an SAP refusal leaves the rows waiting and mails nobody
        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"SA is locked\"}");
        // The single-call assertion relies on this SA number being unused by other tests, since
        // the call log is shared by the run.
        b.Post("btnApproveAll");
        Assert.Single(SapCalls("ZMMI009_8", "5572000001"));
        Assert.Equal("3103$3104$F1", Db.Scalar(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE SANo = '5572000001'"));
        Assert.Empty(Mails("planner72@company.example"));

        // With the success answer the same button approves the whole result, so the repeated
        // search then finds nothing.
        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"Update Acknowledge Complete\"}");
        b.Post("btnApproveAll");
        Assert.Equal("พบ 0 ข้อมูล", b.Text("lblResultSearch"));
        // Last() picks this post's call, because the refused call before it is logged too.
        var call = SapCalls("ZMMI009_8", "5572000001").Last();
        // The status sent is built from the current month, not from the stored fields. The seeded
        // default status takes gap 1 and the SA whose first two fields are equal takes gap 0. The
        // stored StatusAck is that status without its trailing W ([..^1]), with F2Upload 1 and
        // Version 1.
        Assert.Equal($"ZMMI009_8 INSERT_OR_UPDATE=U SA_NO=5572000001 SA_ITEM=00010 STATUS={Approved(1)} VERSION=1 MONTH=03 YEAR=2031", call);
        // every SA is approved, also those whose planner could not be mailed; the cancelled line stays cancelled
        foreach (var (sa, gap) in new[] { ("5572000001", 1), ("5572000002", 1), ("5572000003", 0) })
            Assert.Equal([Approved(gap)[..^1], 1, "1"], Db.Rows(Db.Edi, "SELECT StatusAck, F2Upload, Version FROM tb_planing_plan WHERE SANo = @p0", sa)[0]);
        // Only the waiting line was approved; the FCMG line of the same SA, told apart by its
        // date, is left as it was.
        Assert.Equal("3103$3104$FCMG", Db.Scalar(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE SANo = '5572000001' AND Date = '2031-03-20'"));
        // Exactly one mail arrives because the refused post mailed nobody. Its subject carries the
        // vendor, the SA and the searched range.
        var mail = Assert.Single(Mails("planner72@company.example"));
        Assert.Contains("Vender ID:0000072001 SA No:5572000001 01-03-2031 to 31-03-2031", Subject(mail));
        // The send log records which planner account was mailed and which buyer approved.
        Assert.Equal(["A72P1001", "pcapprove"], Db.Rows(Db.Edi, "SELECT mrp_user, pc_user_approve FROM tb_mrp_sendmail_mp WHERE sa_no = '5572000001'")[0]);
    }

    [Fact]
    public void OpenSaAndItemApproveTheItemWithThePriceFromSap()
    {
        SapLogon();
        Seed.User("A74P1001", "secret1234", "3", "1001", email: "planner74@company.example");
        // The SA has two unpriced waiting lines of item 00010 (4 and 6) and one priced 00020 line
        // (2 × 1.5 = 3). It also has a cancelled 00010 line of 3 that the item page leaves out, so
        // the qty column reads 10 and 2.
        Plan("5574000001", "00010", "0000074001", "2031-03-05", null, 4, status: "3103$3103$F1", mrp: "A74");
        Plan("5574000001", "00010", "0000074001", "2031-03-20", null, 6, status: "3103$3103$F1", mrp: "A74");
        Plan("5574000001", "00020", "0000074001", "2031-03-20", 1.5m, 2, mrp: "A74");
        Plan("5574000001", "00010", "0000074001", "2031-03-12", null, 3, mrp: "A74", status: "3103$3104$FCMG");   // cancelled by BU_Cancel
        var b = Buyer("pcitem");
        Search(b, "1001", "", "Approve", "01-03-2031", "31-03-2031");
        b.Get("plan_buyer_item.aspx?DC=5574000001");
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Equal("0000074001", b.Text("lblVender"));
        Assert.Equal(["10", "2"], Cells(b.Html, "qty"));
        Assert.Equal(["Unknown", "3"], Cells(b.Html, "amount"));
        Assert.Contains("plan_buyer_seq.aspx?DC=00020", b.Html);

        // The price lookup answers 3.50 for item 00010. The sequence page shows that price on both
        // of the item's lines in place of the missing one.
        SapAnswer("ZMMI009_9", "{\"E_MESSAGE\": \"\", \"GT_OUTPUT\": [[\"5574000001\", \"00010\", \"MAT-00010\", \"0000074001\", \"3.50\"]]}");
        // DC=10 is shown as item 00010, so the page accepts the item number without leading zeros.
        b.Get("plan_buyer_seq.aspx?DC=10");
        Assert.Equal("00010", b.Text("lblItem"));
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Equal(["3.50", "3.50"], Cells(b.Html, "price"));
        // The count of four lookups up to this point depends on this SA number being unused
        // elsewhere in the shared log.
        Assert.Equal(4, SapCalls("ZMMI009_9", "5574000001").Length);

        // an SAP refusal leaves the lines waiting and mails nobody
        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"SA is locked\"}");
        b.Post("btnApproveAll");
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Empty(Mails("planner74@company.example"));

        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"Update Acknowledge Complete\"}");
        // On success the approve from the sequence page covers only item 00010. Its status uses
        // gap 0 because both lines have equal first two fields. The 00020 line keeps waiting and
        // the cancelled line stays FCMG, listed in insertion order.
        b.Post("btnApproveAll");
        Assert.Equal("พบ 0 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Contains($"SA_NO=5574000001 SA_ITEM=00010 STATUS={Approved(0)} ", SapCalls("ZMMI009_8", "5574000001").Last());
        Assert.Equal([Approved(0)[..^1], Approved(0)[..^1], "3103$3104$F1", "3103$3104$FCMG"],
                     Db.Rows(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE SANo = '5574000001' ORDER BY indexes").Select(r => r[0]));
        // One mail for the planner, the refused post having sent none.
        Assert.Single(Mails("planner74@company.example"));
    }

    /// <summary>
    /// Reads the last response body as an xlsx workbook from memory.
    /// </summary>
    static XLWorkbook Workbook(Browser b) => new(new MemoryStream(b.Body));

    [Fact]
    public void ExportAnItemsLinesToExcel()
    {
        // One forecast line and two firm lines. The F2* line's vendor date is a day after its MRP
        // date, so the Vender Firm export must show the vendor's date.
        Plan("5575000001", "00010", "0000075001", "2031-03-05", 2m, 4);
        Firm("5575000002", "00010", "0000075001", "2031-03-06", "09:00:00");
        Firm("5575000003", "00010", "0000075001", "2031-03-07", "10:00:00", "F2*", venderDate: "2031-03-08", venderTime: "11:00:00");
        var b = Buyer("pcexport");
        // Each case searches with its filter, opens the SA's item page and then item 00010's
        // sequence page, and downloads. The file name carries the kind, SA, item and range in
        // yyyy-MM-dd, although the search used dd-MM-yyyy.
        foreach (var (filter, sa, file, header, value) in new[]
                 {
                     ("MP Forecast", "5575000001", "SAS_Plan_Forecast_5575000001_00010_2031-03-01_to_2031-03-31.xlsx", "Date", "2031-03-05"),
                     ("MP Firm", "5575000002", "SAS_Plan_Firm_5575000002_00010_2031-03-01_to_2031-03-31.xlsx", "MRP_Firm_Time_", "09:00:00"),
                     ("Vender Firm", "5575000003", "SAS_Plan_Vender_Firm_5575000003_00010_2031-03-01_to_2031-03-31.xlsx", "Vender_Firm_Date_", "2031-03-08"),
                 })
        {
            Search(b, "1001", "75001", filter, "01-03-2031", "31-03-2031");
            b.Get("plan_buyer_item.aspx?DC=" + sa);
            b.Get("plan_buyer_seq.aspx?DC=00010");
            Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
            b.Post("btnDLAll");
            Assert.Contains(file, b.Disposition);
            var sheet = Workbook(b).Worksheet("Sheet1");
            // Finds the column by its header text in row 1, since each kind has its own columns.
            // Column 2 holds the SA in all three kinds, and an empty row 3 means only the one line
            // was written.
            var col = sheet.Row(1).CellsUsed().First(c => c.GetString() == header).Address.ColumnNumber;
            Assert.Equal(value, sheet.Cell(2, col).GetString());
            Assert.Equal(sa, sheet.Cell(2, 2).GetString());
            Assert.True(sheet.Cell(3, 1).IsEmpty());
            // Goes back up to the home page, where the next Search posts its button.
            b.Get("plan_buyer_item.aspx");
            b.Get("plan_buyer_home.aspx");
        }
    }

    [Fact]
    public void VenderFirmLinesShowALineCancelledBeforeTheVendorConfirmed()
    {
        // MP_Cancel made the MP Firm line FCMP before the vendor confirmed it: no vendor date, time or quantity
        Firm("5575000009", "00010", "0000075009", "2031-03-07", "10:00:00", "FCMP", venderDate: "", venderTime: "", venderQty: "");
        // Firm keeps the "" values as they are, since only null falls back to the MRP date, time
        // and quantity.
        var b = Buyer("pccancelled");
        Search(b, "1001", "75009", "Vender Firm", "01-03-2031", "31-03-2031");
        b.Get("plan_buyer_item.aspx?DC=5575000009");
        b.Get("plan_buyer_seq.aspx?DC=00010");
        Assert.EndsWith("plan_buyer_seq.aspx?DC=00010", b.Url);   // the empty vendor date was cut and sent the buyer to the login
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
    }

    [Fact]
    public void CancelALineInSapAndTheTable()
    {
        SapLogon();
        // Both rows carry the status the buyer search lists. kept is cancelled last, against a
        // refusal; id is cancelled first, against success.
        var kept = Plan("5576000001", "00010", "0000076001", "2031-03-05", 2m, status: "3103$3104$F1");
        var id = Plan("5576000002", "00010", "0000076001", "2031-03-05", 2m, status: "3103$3104$F1");
        var b = Buyer("pccancel");
        Search(b, "1001", "76001", "Approve", "01-03-2031", "31-03-2031");
        b.Get("plan_buyer_item.aspx?DC=5576000002");
        b.Get("plan_buyer_seq.aspx?DC=00010");
        // The Cancel button asks for confirmation and opens BU_Cancel with the row's indexes as
        // id.
        Assert.Contains($"type='button' value=\"Cancel\" onclick=\"if (confirm('Cancel?')) window.open('BU_Cancel.aspx?id={id}'", b.Html);
        // Counts the developer mails first, because that mailbox is shared by the run and only its
        // growth by one is checked.
        int before = Mails("it_developer@company.example").Length;

        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"Update Acknowledge Complete\"}");
        // Opening BU_Cancel directly does what the button would and returns to the sequence page.
        b.Get("BU_Cancel.aspx?id=" + id);
        Assert.EndsWith("plan_buyer_seq.aspx?DC=00010", b.Url);
        // One cancel makes two calls: first the row's stored status with *W appended, then the
        // FCMG status. Afterwards the row holds FCMG and one mail goes out with FileNo and the id
        // in its subject.
        Assert.Equal(["ZMMI009_8 INSERT_OR_UPDATE=U SA_NO=5576000002 SA_ITEM=00010 STATUS=3103$3104$F1*W VERSION=1 MONTH=03 YEAR=2031",
                      "ZMMI009_8 INSERT_OR_UPDATE=U SA_NO=5576000002 SA_ITEM=00010 STATUS=3103$3104$FCMG VERSION=1 MONTH=03 YEAR=2031"],
                     SapCalls("ZMMI009_8", "5576000002"));
        Assert.Equal("3103$3104$FCMG", Db.Scalar(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE indexes = @p0", id));
        var mails = Mails("it_developer@company.example");
        Assert.Equal(before + 1, mails.Length);
        Assert.Contains(mails, m => Subject(m).Contains("FileNo" + id));

        // "No data found" counts as done as well; any other SAP answer leaves the row
        var gone = Plan("5576000003", "00010", "0000076001", "2031-03-05", 2m);
        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"No data found\"}");
        b.Get("BU_Cancel.aspx?id=" + gone);
        Assert.Equal("3103$3104$FCMG", Db.Scalar(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE indexes = @p0", gone));
        SapAnswer("ZMMI009_8", "{\"E_MESSAGE\": \"SA is locked\"}");
        // Under a refusal the browser lands on Default.aspx and the row keeps its status, though
        // two calls for this SA are logged.
        b.Get("BU_Cancel.aspx?id=" + kept);
        Assert.EndsWith("Default.aspx", b.Url);
        Assert.Equal(2, SapCalls("ZMMI009_8", "5576000001").Length);
        Assert.Equal("3103$3104$F1", Db.Scalar(Db.Edi, "SELECT StatusAck FROM tb_planing_plan WHERE indexes = @p0", kept));
    }
}
