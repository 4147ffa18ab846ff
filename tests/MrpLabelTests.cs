/*
 * Checks the MRP planner's shipping-round pages for plant 1001 in March 2024. Line seeds
 * tb_planing_status rows. Ftp writes version-07 SL_ and BC_ PDFs, SAP's version answer and, once,
 * an SAP connection row. Planner logs in and runs the plan_upload_home search that the SA and
 * round pages then read. The tests cover round summaries, Excel exports, round lines, zip
 * downloads, PDF previews, mailing a vendor with its send logs and lock, and a line's revisions.
 * Rows, Zip, Mail and Sent reduce tables, downloads, stored mails and log rows to strings joined
 * by J.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The MRP planner's shipping rounds: plan_mrp_label, plan_mrp_label_seq, plan_previewpdf, plan_revise_mrp.</summary>
[Collection("site")]
public class MrpLabelTests
{
    /// <summary>
    /// These are the alerts a round without files, an unmatched set of lists and labels, and a
    /// repeated send each raise.
    /// </summary>
    const string NotFound = "ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว";
    const string Incomplete = "ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง";
    const string Locked = "ระบบ lock กันส่งเมลล์ซ้ำซ้อน ถ้าหากต้องการส่งเมลล์ซ้ำต้องกลับสู่หน้าก่อนหน้านี้หรือหน้าหลัก";

    /// <summary>A current line of plant 1001; vtime is the vendor's confirmed time (default: the MRP time).</summary>
    static void Line(string vender, string sa, string mrp, string item, string loc, string date, string time, string qty,
                     string status = "F2", string vtime = null, string sakey = null, int workOn = 1, string workDate = null)
    {
        // SAKey_ defaults to sa + item + date + time, so each line gets its own key and
        // Status_Modify_ is 0. Passing sakey lets several rows share one key as revisions, with
        // Status_Modify_ 1. The vendor firm date and quantity copy the MRP ones, and the vendor
        // time is vtime or the MRP time.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SAKey_, SANo_, Item_, Sequence_, VenderID_, Company_, Plant_, Location_, " +
                        "MRP_Control_, MRP_Name_, MatNo_, ArticleMat_, Description_, MRP_Firm_Date_, MRP_Firm_Time_, MRP_Firm_Qty_, " +
                        "MRP_Firm_Unit_, Vender_Firm_Date_, Vender_Firm_Time_, Vender_Firm_Qty_, Vender_Firm_Unit_, Status_, " +
                        "Status_Modify_, QtyLk_, WorkOn_, WorkDate_) VALUES (@p0, @p1, @p2, '1', @p3, 'Acme', '1001', @p4, @p5, 'Planner', " +
                        "'MAT' + @p2, 'ART', 'Part ' + @p2, @p6, @p7, @p8, 'PC', @p6, @p9, @p8, 'PC', @p10, @p11, 0, @p12, @p13)",
                sakey ?? sa + item + date + time, sa, item, vender, loc, mrp, date, time, qty, vtime ?? time, status,
                sakey == null ? 0 : 1, workOn, workDate);
    }

    /// <summary>Puts SL_ (shipping list) or BC_ (labels) of version 07 on the FTP server where the pages look;
    /// SAP's ZMMF011VER answers version 07.</summary>
    static string Ftp(string kind, string vender, string sa, string mrpLoc, string yyMMdd, string hhmmss)
    {
        // For example, yyMMdd "240305" gives the folder .../Client_900/190041/2024/03, with the
        // vendor's leading zeros trimmed.
        var dir = Path.Combine(SiteFixture.RunDir, "ftp", kind + "_Document", "Client_900", vender.TrimStart('0'),
                               "20" + yyMMdd[..2], yyMMdd.Substring(2, 2));
        Directory.CreateDirectory(dir);
        // For example, SL_5519000041_M41L01_240305_083000_07.PDF; mrpLoc is the MRP control and
        // location joined, such as "M41" + "L01".
        var name = $"{kind}_{sa}_{mrpLoc}_{yyMMdd}_{hhmmss}_07.PDF";
        // The PDF text is the file name itself, so merged output can be searched for it and a
        // single file compared with PdfFile.Make(name).
        File.WriteAllBytes(Path.Combine(dir, name), PdfFile.Make(name));
        // Every call rewrites the same version answer, 07, which matches the suffix of the file
        // names.
        File.WriteAllText(Path.Combine(SiteFixture.RunDir, "sap", "ZMMF011VER.json"), "{\"GT_RESULT\": [[\"SL\", \"x\", \"07\"]]}");
        // The connection row is added only when the table is empty, so repeated calls do not
        // duplicate it.
        if (Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_connect_sap")) == 0)
            Db.Exec(Db.Edi, "INSERT INTO tb_connect_sap VALUES (1, 'PRD', 'PRD', 'sap.example', '900', 'rfc', 'pw', 'EN', '5', '10')");
        return name;
    }

    /// <summary>Logs in planner &lt;mrp&gt;_1001 and searches March 2024 for the vendor on plan_upload_home.</summary>
    static Browser Planner(string mrp, string vender, string eventName = "MP Firm")
    {
        var b = Seed.LoggedIn(mrp + "_1001", "3", "1001");
        // The search sets the event and the March 2024 range that the SA page shows in lblEvent,
        // lblDateFrm and lblDateTo.
        Search(b, vender, eventName);
        return b;
    }

    static void Search(Browser b, string vender, string eventName)
    {
        b.Get("plan_upload_home.aspx");
        // The range is fixed to March 2024, so a line dated 2024-04-02 falls outside every page.
        b.Post("btnSearch", new() { ["txtVender"] = vender, ["txtSearchDate"] = "01-03-2024", ["txtSearchDateLast"] = "31-03-2024", ["ddlF"] = eventName });
    }

    /// <summary>The cells of each row of the table with that id.</summary>
    static List<string[]> Rows(Browser b, string table) =>
        Regex.Matches(Regex.Match(b.Html, $"<table id=\"{table}\">(.*?)</table>", RegexOptions.Singleline).Groups[1].Value,
                      "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline)
             .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline)
                               .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray())
             .Where(r => r.Length > 0).ToList();

    /// <summary>Opens url, clicks the button and returns the download's name and its zip entries (null if no zip came).</summary>
    static string Zip(Browser b, string url, string button)
    {
        b.Get(url);
        b.Post(button);
        // When no zip comes back, null is returned and the test reads the page's alert instead.
        if (b.ContentType != "application/zip")
            return null;
        using var zip = new ZipArchive(new MemoryStream(b.Body));
        // The result is "filename: entry | entry", with entries sorted by name, so one string
        // compares both.
        return Regex.Match(b.Disposition, "filename=(.*)").Groups[1].Value + ": " + J(zip.Entries.Select(e => e.Name).OrderBy(n => n));
    }

    /// <summary>
    /// One joined string per assertion shows every value in a failure message.
    /// </summary>
    static string J(IEnumerable<object> values) => string.Join(" | ", values);

    /// <summary>The mail about sa with subject text: its attachment's name and the zip's entries.</summary>
    static (string eml, string attachment) Mail(string subject)
    {
        // Exactly one stored mail may contain the subject. Single throws if two sends produced the
        // same subject.
        var eml = Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail")).Select(File.ReadAllText).Single(m => m.Contains(subject));
        // The pattern captures the attachment name, with or without quotes, then skips the part's
        // remaining header lines up to the blank line. It then captures the base64 body.
        var m = Regex.Match(eml, "filename=\"?([^\"\\r\\n]+)\"?(?:\\r?\\n[^\\r\\n]+)*\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
        // Line breaks in the base64 text are removed before decoding.
        using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(Regex.Replace(m.Groups[2].Value, "\\s", ""))));
        return (eml, m.Groups[1].Value + ": " + J(zip.Entries.Select(e => e.Name).OrderBy(n => n)));
    }

    /// <summary>
    /// The result is one "date time" entry per round send-log row, in date then time order.
    /// </summary>
    static string Sent(string sa) =>
        J(Db.Rows(Db.Edi, "SELECT date, time FROM tb_mrp_sendshiplabel_vender_round_kk WHERE sa_no = @p0 ORDER BY date, time", sa)
            .Select(r => r[0] + " " + r[1]));

    [Fact]
    public void RoundSummaryOfFirmAndVenderFirmWithLastSent()
    {
        // each line's quantity used to be rounded before the sum: 10.5 + 0.5 showed 10
        Line("0000190011", "5519000011", "M11", "00010", "L01", "2024-03-05", "08:30:00", "10.5");
        // The 08:30 round sums 10.5 + 0.5 = 11 before display.
        Line("0000190011", "5519000011", "M11", "00020", "L02", "2024-03-05", "08:30:00", "0.5");
        Line("0000190011", "5519000011", "M11", "00010", "L01", "2024-03-05", "14:00:00", "1234");
        Line("0000190011", "5519000011", "M11", "00010", "L01", "2024-03-06", "08:30:00", "7");
        // Status F2FC keeps this line out of the MP Firm rounds, so 06-03 08:30 shows only the
        // quantity 7. The April line below is outside the search range.
        Line("0000190011", "5519000011", "M11", "00030", "L01", "2024-03-06", "08:30:00", "99", status: "F2FC");
        Line("0000190011", "5519000011", "M11", "00030", "L01", "2024-04-02", "08:30:00", "99");
        // This log row gives the 05-03 14:00 round a last-sent value of "16:45 04/03/2024"; the
        // other rounds show "N/A".
        Db.Exec(Db.Edi, "INSERT INTO tb_mrp_sendshiplabel_vender_round_kk (vender_id, date, time, mrp_user, eventF, sa_no, workdate) " +
                        "VALUES ('0000190011', '05-03-2024', '14:00:00', 'M11:P1001', 'F2', '5519000011', '2024-03-04 16:45:00')");
        var b = Planner("M11", "0000190011");
        b.Get("plan_mrp_label.aspx?DC=5519000011");
        Assert.Equal(("Acme", "MP Firm", "01-03-2024", "31-03-2024"), (b.Text("lblCompany"), b.Text("lblEvent"), b.Text("lblDateFrm"), b.Text("lblDateTo")));
        Assert.Equal("พบ 3 ข้อมูล", b.Text("lblResultSearch"));
        var rows = Rows(b, "tblRounds");
        // Cells 1 to 5 hold date, time, round number within the date, quantity sum, and last sent.
        // The two 05-03 rounds are numbered 1 and 2.
        Assert.Equal(J(["05-03-2024", "08:30:00", "1", "11", "N/A"]), J(rows[0][1..6]));
        Assert.Equal(J(["05-03-2024", "14:00:00", "2", "1,234", "16:45 04/03/2024"]), J(rows[1][1..6]));
        Assert.Equal(J(["06-03-2024", "08:30:00", "1", "7", "N/A"]), J(rows[2][1..6]));
        // Round 2 of 05-03 at 14:00 gives the key 20240305 + 1400 + 002.
        Assert.Contains("href='plan_mrp_label_seq.aspx?DC=202403051400002'", b.Html);
        Assert.Contains("href='plan_previewpdf.aspx?DC=202403051400002'", b.Html);

        // Vender Firm: the rounds are the vendor's confirmed dates and times
        Line("0000190011", "5519000012", "M11", "00010", "L01", "2024-03-07", "08:30:00", "3", status: "F2*", vtime: "10:15:00");
        // Searching again with the Vender Firm event changes what the SA page lists.
        Search(b, "0000190011", "Vender Firm");
        b.Get("plan_mrp_label.aspx?DC=5519000012");
        Assert.Equal("Vender Firm", b.Text("lblEvent"));
        Assert.Equal(J(["07-03-2024", "10:15:00", "1", "3", "N/A"]), J(Rows(b, "tblRounds").Single()[1..6]));
    }

    [Fact]
    public void ExcelOfTheRoundsAndOfOneRound()
    {
        // Item 00020 is inserted before 00010, so the export's ordering is tested.
        Line("0000190021", "5519000021", "M21", "00020", "L02", "2024-03-05", "08:30:00", "5");
        Line("0000190021", "5519000021", "M21", "00010", "L01", "2024-03-05", "08:30:00", "10");
        Line("0000190021", "5519000021", "M21", "00010", "L01", "2024-03-12", "09:00:00", "4");
        var b = Planner("M21", "0000190021");
        b.Get("plan_mrp_label.aspx?DC=5519000021");
        b.Post("btnDLAll");
        // The name carries the search range rather than a round date.
        Assert.Contains("GARRETRA_Shipping_Firm_5519000021_2024-03-01_to_2024-03-31.xlsx", b.Disposition);
        using (var wb = new XLWorkbook(new MemoryStream(b.Body)))
        {
            var ws = wb.Worksheet(1);
            Assert.Equal(("FileNo", "MRP_Name_"), (ws.Cell(1, 1).GetString(), ws.Cell(1, 15).GetString()));
            // Column 11 holds the date and column 3 the item, and rows come ordered by date then
            // item.
            Assert.Equal(["2024-03-05 00010", "2024-03-05 00020", "2024-03-12 00010"],
                         Enumerable.Range(2, ws.LastRowUsed().RowNumber() - 1).Select(r => ws.Cell(r, 11).GetString() + " " + ws.Cell(r, 3).GetString()));
        }

        // The round export holds only the two 05-03 08:30 lines; columns 3, 5 and 12 are item,
        // location and quantity.
        b.Get("plan_mrp_label_seq.aspx?DC=202403050830001");
        b.Post("btnDLAll");
        Assert.Contains("SAS_Shipping_Firm_5519000021_2024-03-05.xlsx", b.Disposition);
        using (var wb = new XLWorkbook(new MemoryStream(b.Body)))
        {
            var ws = wb.Worksheet(1);
            Assert.Equal(["00010 L01 10", "00020 L02 5"],
                         Enumerable.Range(2, ws.LastRowUsed().RowNumber() - 1).Select(r => $"{ws.Cell(r, 3).GetString()} {ws.Cell(r, 5).GetString()} {ws.Cell(r, 12).GetString()}"));
        }
    }

    [Fact]
    public void LinesOfARoundForFirmAndVenderFirm()
    {
        Line("0000190031", "5519000031", "M31", "00020", "L02", "2024-03-05", "08:30:00", "1500.5");
        Line("0000190031", "5519000031", "M31", "00010", "L01", "2024-03-05", "08:30:00", "10");
        Line("0000190031", "5519000031", "M31", "00010", "L01", "2024-03-05", "14:00:00", "4");
        // A send-log row for the 08:30 round fills lblSend with its workdate.
        Db.Exec(Db.Edi, "INSERT INTO tb_mrp_sendshiplabel_vender_round_kk (vender_id, date, time, mrp_user, eventF, sa_no, workdate) " +
                        "VALUES ('0000190031', '05-03-2024', '08:30:00', 'M31:P1001', 'F2', '5519000031', '2024-03-04 16:45:00')");
        var b = Planner("M31", "0000190031");
        b.Get("plan_mrp_label.aspx?DC=5519000031");
        b.Get("plan_mrp_label_seq.aspx?DC=202403050830001");
        Assert.Equal(("05 - 03 - 2024", "08:30:00", "Round: 1", "Sent : 16:45 04/03/2024", "พบ 2 ข้อมูล"),
                     (b.Text("lblDate"), b.Text("lblTime"), b.Text("lblRound"), b.Text("lblSend"), b.Text("lblResultSearch")));
        var rows = Rows(b, "tblRoundLines");
        // The first four cells are item, round, date and time.
        Assert.Equal(J(["00010", "1", "05-03-2024", "08:30:00"]), J(rows[0][..4]));
        // Cells 7 and 11 are location and quantity; 1500.5 keeps its fraction as "1,500.5".
        Assert.Equal(("L02", "1,500.5"), (rows[1][7], rows[1][11]));

        // Vender Firm: the round page used to keep only Status_ 'F2' and came out empty
        Line("0000190031", "5519000032", "M31", "00010", "L01", "2024-03-07", "08:30:00", "3", status: "F2*", vtime: "10:15:00");
        Search(b, "0000190031", "Vender Firm");
        b.Get("plan_mrp_label.aspx?DC=5519000032");
        // The Vender Firm round key uses the vendor time, 10:15.
        b.Get("plan_mrp_label_seq.aspx?DC=202403071015001");
        Assert.Equal(("Vender Firm", "Sent : N/A", "พบ 1 ข้อมูล"), (b.Text("lblEvent"), b.Text("lblSend"), b.Text("lblResultSearch")));
        // Cells 4 to 7 are vendor date, vendor time, quantity and location.
        Assert.Equal(J(["07-03-2024", "10:15:00", "3", "L01"]), J(Rows(b, "tblRoundLines").Single()[4..8]));
        Assert.Contains("btnSendMailSB", b.Html);
    }

    [Fact]
    public void ShippingListsAndLabelsAsZipsFromFtp()
    {
        Line("0000190041", "5519000041", "M41", "00010", "L01", "2024-03-05", "08:30:00", "10");
        Line("0000190041", "5519000041", "M41", "00020", "L02", "2024-03-05", "08:30:00", "5");
        Line("0000190041", "5519000041", "M41", "00010", "L01", "2024-03-05", "14:00:00", "4");
        // Round 08:30 has lists and labels for L01 and L02. Round 14:00 has only an L01 list.
        var sl1 = Ftp("SL", "0000190041", "5519000041", "M41L01", "240305", "083000");
        var bc1 = Ftp("BC", "0000190041", "5519000041", "M41L01", "240305", "083000");
        var sl2 = Ftp("SL", "0000190041", "5519000041", "M41L02", "240305", "083000");
        var bc2 = Ftp("BC", "0000190041", "5519000041", "M41L02", "240305", "083000");
        var sl3 = Ftp("SL", "0000190041", "5519000041", "M41L01", "240305", "140000");
        var b = Planner("M41", "0000190041");
        const string sa = "plan_mrp_label.aspx?DC=5519000041", round1 = "plan_mrp_label_seq.aspx?DC=202403050830001",
                     round2 = "plan_mrp_label_seq.aspx?DC=202403051400002";
        b.Get(sa);

        // The SA-wide zip takes every round in the range. Sorted by name, sl3
        // (M41L01_240305_140000) falls between sl1 (M41L01_..._083000) and sl2 (M41L02_...).
        Assert.Equal("Shipping_5519000041_240301_to_240331_M41P1001_0000190041.zip: " + J([sl1, sl3, sl2]), Zip(b, sa, "btnDLSH"));
        // SAP is asked for the version of the 14:00 file's stem, with I_VERSION=0000.
        Assert.Contains("ZMMF011VER I_FILENAME=5519000041_M41L01_240305_140000 I_VERSION=0000",
                        File.ReadAllText(Path.Combine(SiteFixture.RunDir, "sap", "calls.log")));
        Assert.Equal("Label_5519000041_240301_to_240331_M41P1001_0000190041.zip: " + J([bc1, bc2]), Zip(b, sa, "btnDLLB"));
        // the 14:00 round has no label: both together are refused
        Assert.Null(Zip(b, sa, "btnDLCommon"));
        Assert.Equal([Incomplete], b.Alerts());

        Assert.Equal("Shipping_5519000041_240305_083000_M41P1001_0000190041.zip: " + J([sl1, sl2]), Zip(b, round1, "btnDLSH"));
        Assert.Equal("Label_5519000041_240305_083000_M41P1001_0000190041.zip: " + J([bc1, bc2]), Zip(b, round1, "btnDLLB"));
        // In the combined zip, the BC_ entries sort ahead of the SL_ entries.
        Assert.Equal("ShippingAndLabel_5519000041_240305_083000_M41P1001_0000190041.zip: " + J([bc1, bc2, sl1, sl2]), Zip(b, round1, "btnDLCommon"));
        // Round 2 has no label at all, so both its label and its combined downloads answer
        // NotFound.
        Assert.Null(Zip(b, round2, "btnDLLB"));
        Assert.Equal([NotFound], b.Alerts());
        Assert.Null(Zip(b, round2, "btnDLCommon"));
        Assert.Equal([NotFound], b.Alerts());
    }

    [Fact]
    public void PreviewOfARoundsShippingList()
    {
        Line("0000190051", "5519000051", "M51", "00010", "L01", "2024-03-05", "08:30:00", "10");
        Line("0000190051", "5519000051", "M51", "00020", "L02", "2024-03-05", "08:30:00", "5");
        Line("0000190051", "5519000051", "M51", "00010", "L01", "2024-03-05", "14:00:00", "4");
        Line("0000190051", "5519000051", "M51", "00010", "L01", "2024-03-06", "08:30:00", "4");
        var sl1 = Ftp("SL", "0000190051", "5519000051", "M51L01", "240305", "083000");
        var sl2 = Ftp("SL", "0000190051", "5519000051", "M51L02", "240305", "083000");
        var sl3 = Ftp("SL", "0000190051", "5519000051", "M51L01", "240305", "140000");
        var b = Planner("M51", "0000190051");
        b.Get("plan_mrp_label.aspx?DC=5519000051");

        // Two lists are merged under an SL_SA_yyMMdd_hhmmss.PDF name, with L01's content ahead of
        // L02's.
        b.Get("plan_previewpdf.aspx?DC=202403050830001");
        Assert.Equal(("application/pdf", "inline; filename=SL_5519000051_240305_083000.PDF"), (b.ContentType, b.Disposition));
        var merged = Encoding.Latin1.GetString(b.Body);
        Assert.True(merged.IndexOf(sl1) > 0 && merged.IndexOf(sl2) > merged.IndexOf(sl1));

        // With a single list, the file is returned unchanged under its own name.
        b.Get("plan_previewpdf.aspx?DC=202403051400002");
        Assert.Equal(("application/pdf", "inline; filename=" + sl3), (b.ContentType, b.Disposition));
        Assert.Equal(PdfFile.Make(sl3), b.Body);

        // Nothing was written for 06-03, so the preview is Not_found.pdf byte for byte.
        b.Get("plan_previewpdf.aspx?DC=202403060830001");
        Assert.Equal(File.ReadAllBytes(Path.Combine(SiteFixture.Root, "src", "Not_found.pdf")), b.Body);

        // a Vender Firm round (it used to find no line, so always Not_found.pdf)
        Line("0000190051", "5519000052", "M51", "00010", "L01", "2024-03-07", "08:30:00", "3", status: "F2*", vtime: "10:15:00");
        // The vendor's file name carries the vendor time, 101500.
        var sl4 = Ftp("SL", "0000190051", "5519000052", "M51L01", "240307", "101500");
        Search(b, "0000190051", "Vender Firm");
        b.Get("plan_mrp_label.aspx?DC=5519000052");
        b.Get("plan_previewpdf.aspx?DC=202403071015001");
        Assert.Equal(PdfFile.Make(sl4), b.Body);
    }

    [Fact]
    public void RoundPreviewMergesTheShippingListsFound()
    {
        // L01's list is not on the server (550): it used to count as found, and the merge stopped at it
        Line("0000190061", "5519000061", "M61", "00010", "L01", "2024-03-05", "08:30:00", "10");
        Line("0000190061", "5519000061", "M61", "00020", "L02", "2024-03-05", "08:30:00", "5");
        Line("0000190061", "5519000061", "M61", "00030", "L03", "2024-03-05", "08:30:00", "5");
        // L01 has no file; only L02 and L03 are on the server.
        var sl2 = Ftp("SL", "0000190061", "5519000061", "M61L02", "240305", "083000");
        var sl3 = Ftp("SL", "0000190061", "5519000061", "M61L03", "240305", "083000");
        var b = Planner("M61", "0000190061");
        b.Get("plan_mrp_label.aspx?DC=5519000061");
        b.Get("plan_mrp_label_seq.aspx?DC=202403050830001");
        b.Post("btnPreview");
        Assert.Equal(("application/pdf", "inline; filename=SL_5519000061_240305_083000.PDF"), (b.ContentType, b.Disposition));
        var merged = Encoding.Latin1.GetString(b.Body);
        // Both lists found are merged, L02 before L03.
        Assert.True(merged.IndexOf(sl2) > 0 && merged.IndexOf(sl3) > merged.IndexOf(sl2));
    }

    [Fact]
    public void SendShippingListsAndLabelsToTheVendor()
    {
        // names whose directory order puts both 14:00 files first: the round log used to take the
        // first half of that listing, logging 14:00 twice and 08:30 never
        const string v = "0000190070", sa = "5519000070";
        Line(v, sa, "M97", "00010", "L01", "2024-03-05", "08:30:00", "10");
        Line(v, sa, "M97", "00010", "L01", "2024-03-05", "14:00:00", "4");
        // Sorted by name, the list holds the BC_ files before the SL_ files, each kind at 08:30
        // then 14:00, matching the zip's sorted entries.
        var files = new[] { "083000", "140000" }.SelectMany(t => new[] { Ftp("SL", v, sa, "M97L01", "240305", t), Ftp("BC", v, sa, "M97L01", "240305", t) })
                                                 .OrderBy(n => n).ToList();
        // Two addresses for the vendor become the mail's two recipients.
        Db.Exec(Db.Edi, "INSERT INTO tb_user_vender (vendor_sap, mail) VALUES (@p0, 'sales@v70.example'), (@p0, 'ship@v70.example')", v);
        var b = Planner("M97", v);
        b.Get("plan_mrp_label.aspx?DC=" + sa);
        b.Post("btnSendMail");
        Assert.Equal(["ส่งถึง  sales@v70.example  ship@v70.example   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย"], b.Alerts());
        // The subject carries the search range as yyMMdd, the MRP user and plant, the vendor and
        // the planner's login.
        var mail = Mail($"Subject: EDI ShippingAndLabel {sa} 240301 to 240331 M97P1001 {v} by M97_1001 name");
        Assert.Contains("To: sales@v70.example, ship@v70.example", mail.eml);
        Assert.Equal($"ShippingAndLabel_{sa}_240301_to_240331_M97P1001_{v}.zip: " + J(files), mail.attachment);
        // An SA-wide send is logged with time "All" and the addresses space-separated, ending with
        // a trailing space.
        Assert.Equal(J(["01-03-2024", "31-03-2024", "All", "M97:P1001", "F2", "sales@v70.example ship@v70.example "]),
                     J(Db.Rows(Db.Edi, "SELECT dateFrm, dateTo, time, mrp_user, eventF, mail FROM tb_mrp_sendshiplabel_vender WHERE sa_no = @p0", sa).Single()));
        // The per-round log gets one row for each of the two rounds.
        Assert.Equal(J(["05-03-2024 08:30:00", "05-03-2024 14:00:00"]), Sent(sa));
        Assert.All(Rows(b, "tblRounds"), r => Assert.Matches(@"^\d\d:\d\d \d\d/\d\d/\d{4}$", r[5]));

        // a second press sends nothing until the list is opened again from plan_upload_home
        var mails = Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail")).Length;
        b.Post("btnSendMail");
        Assert.Equal([Locked], b.Alerts());
        // The locked press adds neither a mail nor a send-log row.
        Assert.Equal((mails, 1), (Directory.GetFiles(Path.Combine(SiteFixture.RunDir, "mail")).Length,
                                 Db.Rows(Db.Edi, "SELECT 1 FROM tb_mrp_sendshiplabel_vender WHERE sa_no = @p0", sa).Count));
        // Opening the list again from plan_upload_home lets the next press send.
        b.Get("plan_upload_home.aspx");
        b.Get("plan_mrp_label.aspx?DC=" + sa);
        b.Post("btnSendMail");
        Assert.Equal(["ส่งถึง  sales@v70.example  ship@v70.example   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย"], b.Alerts());
        Assert.Equal(2, Db.Rows(Db.Edi, "SELECT 1 FROM tb_mrp_sendshiplabel_vender WHERE sa_no = @p0", sa).Count);

        // one round from its own page
        b.Get("plan_mrp_label_seq.aspx?DC=202403051400002");
        b.Post("btnSendMailSB");
        Assert.Equal(["ส่งถึง  sales@v70.example  ship@v70.example   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย"], b.Alerts());
        // A one-round send puts the round's yyMMdd and hhmmss in the subject and the attachment
        // name.
        mail = Mail($"Subject: Northwind ShippingAndLabel {sa} 240305 140000 M97P1001 {v} by M97_1001 name");
        Assert.Equal($"ShippingAndLabel_{sa}_240305_140000_M97P1001_{v}.zip: " + J(files.Where(f => f.Contains("140000"))), mail.attachment);
        // The round's date serves as both dateFrm and dateTo, with its own time rather than "All".
        Assert.Equal(J(["05-03-2024", "05-03-2024", "14:00:00"]),
                     J(Db.Rows(Db.Edi, "SELECT dateFrm, dateTo, time FROM tb_mrp_sendshiplabel_vender WHERE sa_no = @p0 AND time <> 'All'", sa).Single()));
        // Two SA-wide sends and one round send leave 08:30 logged twice and 14:00 three times.
        Assert.Equal(J(["05-03-2024 08:30:00", "05-03-2024 08:30:00", "05-03-2024 14:00:00", "05-03-2024 14:00:00", "05-03-2024 14:00:00"]), Sent(sa));
        Assert.Matches(@"^Sent : \d\d:\d\d \d\d/\d\d/\d{4}$", b.Text("lblSend"));
        b.Post("btnSendMailSB");
        Assert.Equal([Locked], b.Alerts());
    }

    [Fact]
    public void RevisionHistoryOfALine()
    {
        // Three rows share sakey K81. The two with workOn 0 and a workDate are earlier revisions,
        // and the third is the current line.
        Line("0000190081", "5519000081", "M81", "00010", "L01", "2024-03-02", "07:00:00", "8", sakey: "K81", workOn: 0, workDate: "2024-02-20 09:00:00");
        Line("0000190081", "5519000081", "M81", "00010", "L01", "2024-03-04", "07:00:00", "9", sakey: "K81", workOn: 0, workDate: "2024-02-25 09:00:00");
        Line("0000190081", "5519000081", "M81", "00010", "L01", "2024-03-05", "08:30:00", "10", sakey: "K81");
        // Item 00020 has its own key and no revisions.
        Line("0000190081", "5519000081", "M81", "00020", "L01", "2024-03-05", "08:30:00", "10");
        var b = Planner("M81", "0000190081");
        b.Get("plan_mrp_label.aspx?DC=5519000081");
        b.Get("plan_mrp_label_seq.aspx?DC=202403050830001");
        // Each round line gets an RV input: a button for the line with revisions, hidden for the
        // one without.
        var links = Regex.Matches(b.Html, "<input type='(\\w+)' value='RV' onclick=\"location.href='(plan_revise_mrp.aspx\\?DC=\\d+)'").ToList();
        Assert.Equal(J(["button", "hidden"]), J(links.Select(m => m.Groups[1].Value)));
        b.Get(links[0].Groups[2].Value);
        Assert.Equal(("5519000081", "00010", "MP Firm", "พบ 2 ข้อมูล"), (b.Text("lblSANo"), b.Text("lblItem"), b.Text("lblEvent"), b.Text("lblResultSearch")));
        // Cells 8 to 10 are date, time and quantity of the two earlier revisions, oldest first;
        // the current line is not listed.
        Assert.Equal(J(["02-03-2024 | 07:00:00 | 8", "04-03-2024 | 07:00:00 | 9"]), J(Rows(b, "tblRevisions").Select(r => J(r[8..11]))));
    }
}
